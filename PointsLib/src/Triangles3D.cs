namespace PointsLib
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    /// <summary>
    /// A triangle in space.
    /// </summary>
    public partial interface ITriangle
    {
        I3DCoordinate Vertex1 { get; }
        I3DCoordinate Vertex2 { get; }
        I3DCoordinate Vertex3 { get; }
    }

    /// <summary>
    /// A triangle drawn in one colour.
    /// </summary>
    public interface IColourableTriangle : ITriangle
    {
        Color Colour { get; }
    }

    /// <summary>
    /// A triangle given by the indices of its three vertices in a vertex list.
    /// </summary>
    [Serializable]
    public sealed record IndexTriangle(int P1, int P2, int P3);

    /// <summary>
    /// A triangle mesh with its distinct vertices listed once each, in first-seen order; vertices
    /// at the same coordinates are one vertex.
    /// </summary>
    public sealed class IndexTripleMesh<T> where T : ITriangle
    {
        private readonly Dictionary<Tuple<double, double, double>, int> index = new Dictionary<Tuple<double, double, double>, int>();
        private readonly List<I3DCoordinate> vertexList = new List<I3DCoordinate>();

        public IndexTripleMesh(IEnumerable<T> mesh)
        {
            this.mesh = mesh.ToArray();
            foreach (T tri in this.mesh)
            {
                foreach (I3DCoordinate v in new[] { tri.Vertex1, tri.Vertex2, tri.Vertex3 })
                {
                    if (this.index.TryAdd(Key(v), this.vertexList.Count))
                    {
                        this.vertexList.Add(v);
                    }
                }
            }
        }

        public IEnumerable<T> mesh { get; }

        public IEnumerable<I3DCoordinate> vertices => this.vertexList;

        /// <summary>
        /// The triangle's vertex indices, counted from 0 in the order of vertices.
        /// </summary>
        public IndexTriangle IndexTriangleZeroToN(T triangle) =>
            new IndexTriangle(this.index[Key(triangle.Vertex1)], this.index[Key(triangle.Vertex2)], this.index[Key(triangle.Vertex3)]);

        private static Tuple<double, double, double> Key(I3DCoordinate v) => Tuple.Create(v.X, v.Y, v.Z);
    }
}
