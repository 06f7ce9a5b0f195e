namespace PointsLib.Images.PointClouds
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Microsoft.FSharp.Collections;
    using PointsLib.Closures;

    /// <summary>
    /// A point cloud seen as an image of voxels: its points grouped by the cells of a regular grid.
    /// </summary>
    public static class ContiguousRegions
    {
        /// <summary>
        /// The offsets to the 26 cells around a cell (sharing a face, an edge or a corner).
        /// </summary>
        private static readonly Tuple<int, int, int>[] s_Neighbours =
            (from x in Enumerable.Range(-1, 3) from y in Enumerable.Range(-1, 3) from z in Enumerable.Range(-1, 3)
             where x != 0 || y != 0 || z != 0 select Tuple.Create(x, y, z)).ToArray();

        /// <summary>
        /// The points grouped into regions: the points of cells (cubes of edge voxelSize) that
        /// touch one another through occupied cells fall in one region.
        /// </summary>
        public static List<List<T>> regions<T>(IEnumerable<T> points, double voxelSize, CancellationToken cancellationToken = default) where T : I3DCoordinate
        {
            var cells = points
                .GroupBy(p => Tuple.Create((int)Math.Floor(p.X / voxelSize), (int)Math.Floor(p.Y / voxelSize), (int)Math.Floor(p.Z / voxelSize)))
                .ToDictionary(g => g.Key, g => g.ToList());
            var voxelSet = new VoxelSet(new FSharpSet<Tuple<int, int, int>>(cells.Keys));
            var seen = new HashSet<Tuple<int, int, int>>();
            var regions = new List<List<T>>();
            foreach (var start in cells.Keys.Where(seen.Add))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var region = new List<T>();
                var open = new Stack<Tuple<int, int, int>>(new[] { start });
                while (open.Count > 0)
                {
                    var cell = open.Pop();
                    region.AddRange(cells[cell]);
                    var finder = new VoxelClosures.TupleOffsetFinder { voxelSet = voxelSet, offsetX = cell.Item1, offsetY = cell.Item2, offsetZ = cell.Item3 };
                    foreach (var next in SeqModule.Choose(finder, s_Neighbours).Where(seen.Add))
                    {
                        open.Push(next);
                    }
                }
                regions.Add(region);
            }
            return regions;
        }
    }
}
