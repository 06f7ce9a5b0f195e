// A short tour of PointsLib's public entry points: a Delaunay triangulation of a few points, and their nearest
// neighbours from a k-d tree.
using System;
using System.Collections.Generic;
using System.Linq;
using MathsLib;
using Microsoft.FSharp.Collections;
using PointsLib;
using PointsLib.DataStructures;
using PointsLib.Expressions;
using PointsLib.Triangulations;

Random random = new Random(7);
List<I2DCoordinate> points = Enumerable.Range(0, 10).Select(_ => (I2DCoordinate)Point2D.Create(Math.Round(random.NextDouble() * 10, 2), Math.Round(random.NextDouble() * 10, 2))).ToList();
string Show(I2DCoordinate p) => $"({p.X:F2}, {p.Y:F2})";
Console.WriteLine("Points: " + string.Join(" ", points.Select(Show)));

switch (Triangulation2D.triangulate(points))
{
    case PassFail<IEnumerable<I2DTriangle>, FSharpList<TwoDEdge>>.Pass pass:
        List<I2DTriangle> triangles = pass.Item.ToList();
        Console.WriteLine($"Delaunay triangulation, {triangles.Count} triangles:");
        triangles.ForEach(t => Console.WriteLine($"  {Show(t.Vertex1)} {Show(t.Vertex2)} {Show(t.Vertex3)}"));
        break;
    case PassFail<IEnumerable<I2DTriangle>, FSharpList<TwoDEdge>>.Fail fail:
        Console.WriteLine("Triangulation stopped at edges: " + string.Join(", ", fail.Item));
        break;
}

KDSpatialTree<Point3D> tree = new KDSpatialTree<Point3D>(points.Select(p => new Point3D(new Vector3d(p.X, p.Y, 0))));
Console.WriteLine("Nearest neighbours (k-d tree):");
foreach (I2DCoordinate p in points.Take(4))
{
    Point3D[] nearest = tree.NearestN(new Point3D(new Vector3d(p.X, p.Y, 0)), 3).Skip(1).ToArray();
    Console.WriteLine($"  {Show(p)} -> " + string.Join(" ", nearest.Select(q => $"({q.X:F2}, {q.Y:F2}) at {Math.Sqrt((q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y)):F2}")));
}
