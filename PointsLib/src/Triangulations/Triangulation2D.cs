/*
 * Supplies function objects for 2D triangulation. They convert points to bare form and expose a
 * set of triangle records as I2DTriangle values wrapped in a Pass result.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using PointsLib;
using PointsLib.Expressions;
using MathsLib;

namespace PointsLib.Triangulations{
public static partial class Triangulation2D{
[Serializable()]
internal sealed class PointToBareConverter<TPoint>: FSharpFunc<TPoint,PointsLib.PlanarGeometry.Bare2DPoint> where TPoint: PointsLib.I2DCoordinate {
internal PointToBareConverter() { }
public override PointsLib.PlanarGeometry.Bare2DPoint Invoke(TPoint point) { return PointsLib.PlanarGeometry.toBare<TPoint> (point); }
/// <summary>
/// Each TPoint gets its own Instance, since every closed generic type keeps separate static fields.
/// </summary>
internal static readonly PointToBareConverter<TPoint> Instance=new PointToBareConverter<TPoint>();
}

[Serializable()]
internal sealed class TriangleToInterfaceConverter: FSharpFunc<Triangle2DRecord,I2DTriangle>{
internal TriangleToInterfaceConverter() { }
/// <summary>
/// Returns the record itself, typed as the interface.
/// </summary>
public override I2DTriangle Invoke(Triangle2DRecord tri) { return tri;}
internal static readonly TriangleToInterfaceConverter Instance=new TriangleToInterfaceConverter();
}

[Serializable()]
internal sealed class TriangleSetMapper: FSharpFunc<FSharpSet<Triangle2DRecord>,PassFail<IEnumerable<I2DTriangle>,FSharpList<TwoDEdge>>>{
internal TriangleSetMapper() { }
/// <summary>
/// Always returns Pass and never a failure edge list. Seq.map is lazy, so each record is converted
/// only when the sequence is enumerated.
/// </summary>
public override PassFail<IEnumerable<I2DTriangle>,FSharpList<TwoDEdge>> Invoke(FSharpSet<Triangle2DRecord> triangles){return PassFail<IEnumerable<I2DTriangle>,FSharpList<TwoDEdge>>.NewPass(SeqModule.Map<Triangle2DRecord,I2DTriangle>(TriangleToInterfaceConverter.Instance,triangles));}
internal static readonly TriangleSetMapper Instance=new TriangleSetMapper();
}



}    
}
