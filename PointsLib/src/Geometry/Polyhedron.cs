/*
 * Represents a polyhedron as an F#-style union with two cases. Everything is one shared instance
 * with tag 0. Constrained pairs a Plane with another Polyhedron, which may itself be Constrained,
 * so a value forms a chain of planes. Case tests, Tag and GetHashCode tell the cases apart by type
 * checks. Hashing recurses along the chain, and both ToString and the debugger display go through
 * the F# printf formatter.
 */
namespace Geometry
{
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Serializable, StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), DebuggerDisplay("{__DebugDisplay(),nq}"), CompilationMapping(SourceConstructFlags.SumType)]
    public abstract partial class Polyhedron : IEquatable<Polyhedron>, IStructuralEquatable
    {
        /// <summary>
        /// The Everything property returns this one instance on every read.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Polyhedron _unique_Everything = new _Everything();

        /// <summary>
        /// Because the constructor is internal, code outside this assembly cannot derive new cases.
        /// </summary>
        [DebuggerNonUserCode]
        internal Polyhedron()
        {
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public static Polyhedron Everything
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get =>
                _unique_Everything;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public bool IsEverything
        {
            // This is a type test, so it holds for any _Everything instance, not only the shared
            // one.
            [DebuggerNonUserCode]
            get => 
                (this is _Everything);
        }

        /// <summary>
        /// Allocates a new Constrained on every call; unlike Everything, instances are not shared.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static Polyhedron NewConstrained(PointsLib.Maths.Plane item1, Polyhedron item2) => 
            new Constrained(item1, item2);

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public bool IsConstrained
        {
            [DebuggerNonUserCode]
            get => 
                (this is Constrained);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
        public int Tag
        {
            // Everything gives 0 and Constrained gives 1, matching the union case numbers in the
            // CompilationMapping attributes.
            [DebuggerNonUserCode]
            get
            {
                if (this is Constrained)
                {
                    return 1;
                }
                return 0;
            }
        }

        [SpecialName, DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // Builds the debugger display text through the F# printf machinery with the %+0.8A
            // format.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Polyhedron, string>>(new PrintfFormat<FSharpFunc<Polyhedron, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString()
        {
            // Uses the %+A format, so the text is the F# structured rendering of the case and its
            // fields.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Polyhedron, string>>(new PrintfFormat<FSharpFunc<Polyhedron, string>, Unit, string, string, Polyhedron>("%+A")).Invoke(this);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            // A null receiver hashes to 0.
            if (this == null)
            {
                return 0;
            }
            int hash = 0;
            // Only Constrained values reach the mixing steps. Everything falls through to return
            // 0, which is also what the recursive call yields at the end of a chain. A chain of n
            // constraints recurses n levels deep.
            Constrained constrained = this as Constrained;
            if (constrained != null)
            {
                hash = 1;
                // Hash mixing starts from the case tag 1, folds in the inner polyhedron's hash and
                // then the plane's; -1640531527 is the mixing constant, and each step adds (hash <<
                // 6) + (hash >> 2) of the running value.
                hash = -1640531527 + (constrained.item2.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                // For Constrained(p, Everything) the step above gives -1640531527 + 0 + 64 =
                // -1640531463, which this line then mixes with the plane's hash. The arithmetic
                // wraps on overflow in the default unchecked context.
                hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<PointsLib.Maths.Plane>(comp, constrained.item1) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            if (this is Constrained)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Hashes with the F# generic equality comparer, which the recursion passes on to item2 and
        /// item1.
        /// </summary>
        public sealed override int GetHashCode() => 
            this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Any non-Polyhedron, including null, compares unequal; otherwise the typed Equals
        /// decides.
        /// </summary>
        public sealed override bool Equals(object obj) => 
            (!(obj is Polyhedron) ? false : this.Equals((Polyhedron) obj));

        [Serializable, SpecialName, DebuggerTypeProxy(typeof(EverythingDebugProxy)), DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class _Everything : Polyhedron
        {
            [DebuggerNonUserCode]
            internal _Everything()
            {
            }
        }

        [Serializable, SpecialName, DebuggerTypeProxy(typeof(ConstrainedDebugProxy)), DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Constrained : Polyhedron
        {
            /// <summary>
            /// Both fields are readonly and set only by the constructor, so a Constrained cannot
            /// change after it is created.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly PointsLib.Maths.Plane item1;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Polyhedron item2;

            [DebuggerNonUserCode]
            internal Constrained(PointsLib.Maths.Plane item1, Polyhedron item2)
            {
                this.item1 = item1;
                this.item2 = item2;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0), DebuggerNonUserCode]
            public PointsLib.Maths.Plane Item1 =>
                this.item1;

            [CompilationMapping(SourceConstructFlags.Field, 1, 1), DebuggerNonUserCode]
            public Polyhedron Item2 =>
                this.item2;
        }

        /// <summary>
        /// Debugger proxy for Everything. It holds the object but exposes no members, since that
        /// case has no fields.
        /// </summary>
        [SpecialName]
        internal class EverythingDebugProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Polyhedron._Everything _obj;

            [DebuggerNonUserCode]
            public EverythingDebugProxy(Polyhedron._Everything obj)
            {
                this._obj = obj;
            }
        }

        /// <summary>
        /// Debugger proxy that shows the two fields of a Constrained as Item1 and Item2.
        /// </summary>
        [SpecialName]
        internal class ConstrainedDebugProxy
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Polyhedron.Constrained _obj;

            [DebuggerNonUserCode]
            public ConstrainedDebugProxy(Polyhedron.Constrained obj)
            {
                this._obj = obj;
            }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0), DebuggerNonUserCode]
            public PointsLib.Maths.Plane Item1 =>
                this._obj.item1;

            [CompilationMapping(SourceConstructFlags.Field, 1, 1), DebuggerNonUserCode]
            public Polyhedron Item2 =>
                this._obj.item2;
        }
    }
}
