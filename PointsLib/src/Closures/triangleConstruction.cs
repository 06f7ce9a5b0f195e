/*
 * Provides function objects that join a 2D triangulation to 3D space. Coordinates are paired with
 * their bare form. A bare point is turned back into its original coordinate through the
 * triangulation's barePoints dictionary and then projected to 3D. 2D triangle records are rebuilt
 * as 3D triangles from that mapping. A generic predicate tests whether a triangle contains a given
 * 2D coordinate.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

using MathsLib;
using PointsLib;
using PointsLib.Triangulations;

namespace PointsLib.Closures{
 internal static class ProjectionClosures{

[Serializable()]
internal sealed class BarePointPairing: FSharpFunc<I2DCoordinate,Tuple<PointsLib.PlanarGeometry.Bare2DPoint,I2DCoordinate>>{
[System.Diagnostics.DebuggerNonUserCode()]
internal BarePointPairing() { }
public override Tuple<PlanarGeometry.Bare2DPoint,I2DCoordinate> Invoke(I2DCoordinate co) {
// Keeping the original coordinate next to its bare form lets the coordinate be recovered later
// from the bare point.
PlanarGeometry.Bare2DPoint barePoint=PlanarGeometry.toBare<I2DCoordinate>(co);
return new Tuple<PlanarGeometry.Bare2DPoint,I2DCoordinate>(barePoint,co);
}
internal static readonly BarePointPairing Instance=new BarePointPairing();
}

[Serializable()]
internal sealed class ProjectionMapper: FSharpFunc<I2DCoordinate,I3DCoordinate>{
[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
public IProjection<I2DCoordinate,I3DCoordinate> projection;
[System.Diagnostics.DebuggerNonUserCode()]
internal ProjectionMapper(IProjection<I2DCoordinate,I3DCoordinate> projection){ this.projection=projection; }
public override I3DCoordinate Invoke(I2DCoordinate point) {
return projection.Corresponding3DPoint(point);
}
}

[Serializable()]
internal sealed class BarePointProjector: FSharpFunc<PlanarGeometry.Bare2DPoint,I3DCoordinate>{
public DelauneyTriangulation triangulation;
[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
public FSharpFunc<I2DCoordinate,I3DCoordinate> projection;
public override I3DCoordinate Invoke(PlanarGeometry.Bare2DPoint point) {
Dictionary<PlanarGeometry.Bare2DPoint,I2DCoordinate> barePoints=triangulation.barePoints;
// Both fields must be set first. The dictionary indexer throws KeyNotFoundException for a bare
// point missing from barePoints, so only points known to this triangulation can be projected.
return projection.Invoke(barePoints[point]);
}}

[Serializable()]
internal sealed class MappedTriangleFactory: FSharpFunc<Triangle2DRecord,ITriangle>{
[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
public FSharpFunc<PlanarGeometry.Bare2DPoint,I3DCoordinate> bareToPointFunction;
[System.Diagnostics.DebuggerNonUserCode()]
internal MappedTriangleFactory(FSharpFunc<PlanarGeometry.Bare2DPoint,I3DCoordinate> bareToPointFunction){ this.bareToPointFunction=bareToPointFunction; }
public override ITriangle Invoke(Triangle2DRecord triangle) {
// The whole 2D record and the bare-to-3D function go to mappedFrom2D, which yields the 3D
// triangle.
return Triangle3D.mappedFrom2D<I3DCoordinate> (bareToPointFunction,triangle);
}
}


[Serializable()]
internal sealed class TriangleContainsPointTest<TTriangle>: FSharpFunc<TTriangle,bool> where TTriangle: ITriangle {
public ITriangulation<TTriangle> triangulation;
public I2DCoordinate coord;
[System.Diagnostics.DebuggerNonUserCode()]
internal TriangleContainsPointTest(ITriangulation<TTriangle> triangulation,I2DCoordinate coord){ this.triangulation=triangulation;this.coord=coord; }
public override bool Invoke(TTriangle tri) {
// The containment test needs the triangulation's point set as well as the coordinate, so that set
// is passed alongside it.
return tri.Is2DPointInTriangle(coord,triangulation.TriangulablePointSet);
}}

}}
