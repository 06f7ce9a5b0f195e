namespace PointsLib
{
    using System;
    using Microsoft.FSharp.Collections;

    /// <summary>
    /// A set of occupied cells of a regular 3-D grid, each cell named by its integer indices.
    /// </summary>
    [Serializable]
    public sealed class VoxelSet
    {
        public readonly FSharpSet<Tuple<int, int, int>> set;

        public VoxelSet(FSharpSet<Tuple<int, int, int>> set)
        {
            this.set = set;
        }

        /// <summary>
        /// Whether the cell the voxel reaches when shifted by (x, y, z) is occupied.
        /// </summary>
        public bool CanTranslate(Voxel voxel, int x, int y, int z) =>
            this.set.Contains(new Tuple<int, int, int>(voxel.x + x, voxel.y + y, voxel.z + z));
    }

    /// <summary>
    /// One cell (x, y, z) of a voxel set.
    /// </summary>
    [Serializable]
    public sealed record Voxel(VoxelSet set, int x, int y, int z);
}
