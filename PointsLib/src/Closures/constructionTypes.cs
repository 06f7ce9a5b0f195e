/*
 * Holds function objects used to compute volumes from triangles and tetrahedra. A triangle becomes
 * a tetrahedron whose fourth vertex is the centre of a TertaheadralSegmentVolume, and small
 * getters read tetrahedron or triangle volumes. Points are mapped onto a plane, packed into
 * PointAssco records and compared by squared displacement. Stateless closures share one static
 * Instance. Stateful ones read from an object held in a public field, and that field must be set
 * before Invoke.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

using MathsLib;
using PointsLib;
using PointsLib.Volumes;
using PointsLib.Triangulations;

namespace PointsLib.Closures{
 internal static partial class VolumeClosures{
/// <summary>
/// Returns the vector from vertex4 to v. For example, v at (3,2,1) and vertex4 at (1,1,1) give
/// (2,1,0).
/// </summary>
internal static Vector3d OffsetFromVertex4(Teteraheadron tetrahedron,I3DCoordinate v){
Vector3d point=v.AsVector3d();
Vector3d vertex=tetrahedron.vertex4.AsVector3d();
return (point-vertex);
}

[Serializable()]
internal sealed class Point2DCreator: OptimizedClosures.FSharpFunc<double,double,I2DCoordinate>{
[System.Diagnostics.DebuggerNonUserCode()]
internal Point2DCreator() { }
public override I2DCoordinate Invoke(double x,double y) { return Point2D.Create(x,y); }
internal static readonly Point2DCreator Instance=new Point2DCreator();
}

[Serializable()]
internal sealed class TetrahedronFactory: FSharpFunc<ITriangle,Teteraheadron>{ 
/// <summary>
/// Must be set before Invoke. Its centre becomes the fourth vertex of every tetrahedron built, so
/// all tetrahedra from one instance share that apex.
/// </summary>
public TertaheadralSegmentVolume segmentVolume;
public override Teteraheadron Invoke(ITriangle tri) {
return new Teteraheadron(tri.Vertex1,tri.Vertex2,tri.Vertex3,segmentVolume.centre);
}
}

[Serializable()]
internal sealed class TetrahedronVolumeGetter: FSharpFunc<Teteraheadron,double>{ 
[System.Diagnostics.DebuggerNonUserCode()]
internal TetrahedronVolumeGetter() {}
public override double Invoke(Teteraheadron tetra) { return tetra.Volume; }
internal static readonly TetrahedronVolumeGetter Instance=new TetrahedronVolumeGetter();
}

[Serializable()]
internal sealed class Point2DFactory: OptimizedClosures.FSharpFunc<double,double,I2DCoordinate>{
[System.Diagnostics.DebuggerNonUserCode()]
internal Point2DFactory() { }
public override I2DCoordinate Invoke(double x,double y) { return Point2D.Create(x,y); }
internal static readonly Point2DFactory Instance=new Point2DFactory();
}

[Serializable()]
internal sealed class TriangleVolumeFunction: FSharpFunc<ITriangle,double>{
/// <summary>
/// Must be set before Invoke, because each triangle's volume comes from its triVolume.
/// </summary>
public TrianglesToPlaneVolume volume;
public override double Invoke(ITriangle tri) { return volume.triVolume(tri); }
}

[Serializable()]
internal sealed class StringFunctionWrapper: FSharpFunc<string,string>{
[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
public FSharpFunc<string,string> innerFunction;
[System.Diagnostics.DebuggerNonUserCode()]
internal StringFunctionWrapper(FSharpFunc<string,string> innerFunction){ this.innerFunction=innerFunction; }
/// <summary>
/// Forwards the text to the wrapped function and returns that result unchanged.
/// </summary>
public override string Invoke(string text) {
FSharpFunc<string,string> innerFunction=this.innerFunction;
return innerFunction.Invoke(text);
}}

[Serializable()]
internal sealed class StringFunctionCurry: FSharpFunc<string,FSharpFunc<string,string>>{
[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
public FSharpFunc<string,FSharpFunc<string,string>> outerFunction;
[System.Diagnostics.DebuggerNonUserCode()]
internal StringFunctionCurry(FSharpFunc<string,FSharpFunc<string,string>> outerFunction){ this.outerFunction=outerFunction; }
/// <summary>
/// Applies the outer function to the first string and wraps the function it returns. The second
/// string is therefore applied later, through StringFunctionWrapper.
/// </summary>
public override FSharpFunc<string,string> Invoke(string text) { FSharpFunc<string,string> inner=outerFunction.Invoke(text);
return new StringFunctionWrapper(inner);
}}

[Serializable()]
internal sealed class PlaneCrossingMapper: FSharpFunc<I3DCoordinate,Tuple<I3DCoordinate,I3DCoordinate,Vector3d>>{
[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
public TrianglesToPlaneVolume volume;
public override Tuple<I3DCoordinate,I3DCoordinate,Vector3d> Invoke(I3DCoordinate point) {
Maths.Plane plane=volume.plane;
// The crossing is sought from the given point along the plane's normalised normal.
Vector3d normal=plane.normalisedNormal;
I3DCoordinate crossing=plane.crossingPointAlong<I3DCoordinate>(point,normal);
// The input point and its crossing point go to pointCrossingAndDisplacement, which returns the triple that
// PointAssocoBuilder unpacks.
return pointCrossingAndDisplacement(point,crossing);
}}

[Serializable()]
internal sealed class PointAssocoBuilder: FSharpFunc<I3DCoordinate,PointAssco>{
[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
public FSharpFunc<I3DCoordinate,Tuple<I3DCoordinate,I3DCoordinate,Vector3d>> pointMapper;
[System.Diagnostics.DebuggerNonUserCode()]
internal PointAssocoBuilder(FSharpFunc<I3DCoordinate,Tuple<I3DCoordinate,I3DCoordinate,Vector3d>> pointMapper){ this.pointMapper=pointMapper; }
public override PointAssco Invoke(I3DCoordinate point) {
// The triple's three items go to the PointAssco constructor in the same order they arrive.
Tuple<I3DCoordinate,I3DCoordinate,Vector3d> mapping=pointMapper.Invoke(point);
I3DCoordinate mappedpoint=mapping.Item1;
I3DCoordinate closestPoint=mapping.Item2;
Vector3d closestPointvec=mapping.Item3;
return new PointAssco(mappedpoint,closestPoint,closestPointvec);
}}


[Serializable()]
internal sealed class SqMagnitudeSelector: FSharpFunc<PointAssco,double>{ 
[System.Diagnostics.DebuggerNonUserCode()]
internal SqMagnitudeSelector() { }
/// <summary>
/// Squared length avoids a square root and orders values the same way as true length, so it suits
/// comparing distances.
/// </summary>
public override double Invoke(PointAssco pa) { return pa.distancevec.SqMagnitude; }
internal static readonly SqMagnitudeSelector Instance=new SqMagnitudeSelector();
}

}}
