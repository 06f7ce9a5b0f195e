namespace Geometry
{
    using System.Collections;
    using Microsoft.FSharp.Core;

    public abstract partial class Polyhedron
    {
        /// <summary>
        /// Equal when both are Everything, or both cut by the same planes in the same order.
        /// </summary>
        public bool Equals(Polyhedron obj) => this.Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Equal when both are Everything, or both cut by the same planes in the same order; planes
        /// compare through comp.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (!(obj is Polyhedron other) || this.Tag != other.Tag)
            {
                return false;
            }
            return !(this is Constrained c) || (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, c.item1, ((Constrained)other).item1)
                && c.item2.Equals(((Constrained)other).item2, comp));
        }
    }
}
