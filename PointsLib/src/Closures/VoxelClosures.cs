/*
 * Supplies F# function objects for voxel neighbour lookups. One adds an offset to a base
 * coordinate and returns that coordinate only if a VoxelSet contains it. Another shifts a Voxel
 * when its set allows the move. Two identity functions pass these optional results through
 * unchanged. A null return is read by F# as None.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

using MathsLib;
using PointsLib;

namespace PointsLib.Closures{
internal static class VoxelClosures{

[Serializable()]
internal sealed class TupleOffsetFinder: FSharpFunc<Tuple<int,int,int>,FSharpOption<Tuple<int,int,int>>>{
public VoxelSet voxelSet;
public int offsetX;
public int offsetY;
public int offsetZ;
/// <summary>
/// With base (1,2,3) and offset (1,0,-1), this checks (2,2,2). It returns Some of that tuple if the
/// set holds it, otherwise None.
/// </summary>
public override FSharpOption<Tuple<int,int,int>> Invoke(Tuple<int,int,int> offset){
int dx=offset.Item1;int dy=offset.Item2;int dz=offset.Item3;
if(voxelSet.@set.Contains(new Tuple<int,int,int>(offsetX+dx,offsetY+dy,offsetZ+dz))){
return FSharpOption<Tuple<int,int,int>>.Some(new Tuple<int,int,int>(offsetX+dx,offsetY+dy,offsetZ+dz));
}
return null;
}
}

[Serializable()]
internal sealed class OptionTupleIdentity: FSharpFunc<FSharpOption<Tuple<int,int,int>>,FSharpOption<Tuple<int,int,int>>> {
[System.Diagnostics.DebuggerNonUserCode()]
internal OptionTupleIdentity() { }
public override FSharpOption<Tuple<int,int,int>> Invoke(FSharpOption<Tuple<int, int, int>> x){return x; }
internal static readonly OptionTupleIdentity Instance=new OptionTupleIdentity();
}

[Serializable()]
internal sealed class VoxelTranslator: OptimizedClosures.FSharpFunc<int,int,int,FSharpOption<Voxel>> { 
public Voxel voxel;
public override FSharpOption<Voxel> Invoke(int x,int y,int z) {
// The voxel's own set decides whether the move is allowed. The new voxel keeps that set, so
// (4,5,6) moved by (1,-1,0) becomes (5,4,6) in the same set.
if(voxel.@set.CanTranslate(voxel,x,y,z)){
return FSharpOption<Voxel>.Some(new Voxel(voxel.@set,voxel.x+x,voxel.y+y,voxel.z+z));
}
return null;
}
}

[Serializable()]
internal sealed class OptionVoxelIdentity: FSharpFunc<FSharpOption<Voxel>,FSharpOption<Voxel>>{
[System.Diagnostics.DebuggerNonUserCode()]
internal OptionVoxelIdentity() {}
public override FSharpOption<Voxel> Invoke(FSharpOption<Voxel> x) { return x; }
internal static readonly OptionVoxelIdentity Instance=new OptionVoxelIdentity();
}


}}
