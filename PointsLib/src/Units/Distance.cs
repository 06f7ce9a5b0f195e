/*
 * Represents a distance as one of two cases, metres or millimetres, each wrapping a single double.
 * The constructors are internal, so callers build values through NewMetres, NewMillimetres,
 * FromMetres or FromMillimetres. Tag, the Is properties, equality, hashing and the unit properties
 * all branch on the runtime case type. Equality is unit-aware: a value only equals one of the same
 * unit, so InMetres or InMillimetres must convert first when comparing across units. Ordering is
 * handed to a shared comparer in PointsLib.Closures, and text output to F# printf-style %A
 * formatting.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace PointsLib.Units
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class Distance : IEquatable<Distance>, IStructuralEquatable, IComparable<Distance>, IComparable, IStructuralComparable, IDimensionalUnit
    {
        /// <summary>
        /// Being internal, this constructor keeps subclasses outside the assembly from adding
        /// cases, so every instance is either Metres or Millimetres and the two-way type tests
        /// below cover all values.
        /// </summary>
        [DebuggerNonUserCode]
        internal Distance(){}
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static Distance NewMetres(double item) { return new Metres(item); }
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsMetres { [DebuggerNonUserCode]get { return this is Metres; } }

        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static Distance NewMillimetres(double item) { return new Millimetres(item); }
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsMillimetres { [DebuggerNonUserCode]get { return this is Millimetres; } }
        /// <summary>
        /// Tag is 1 for Millimetres and 0 otherwise, matching the UnionCase indices on the factory
        /// methods.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get{ return this is Millimetres?1:0;}
        }
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            // The "%+0.8A" format lets the debugger show the case name together with its value, as
            // set by DebuggerDisplay on the class and both cases.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Distance,string>>(new PrintfFormat<FSharpFunc<Distance,string>, Microsoft.FSharp.Core.Unit, string, string, string>("%+0.8A")).Invoke(this);
        }
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Distance,string>>(new PrintfFormat<FSharpFunc<Distance,string>, Microsoft.FSharp.Core.Unit, string, string, Distance>("%+A")).Invoke(this);
        }
        public int CompareTo(Distance obj)
        {
            return this==null? (obj==null? 0:-1):PointsLib.Closures.UnionComparers.CompareDistance(this,obj,null);
        }
        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for a non-Distance argument, while null passes
            // through as a null Distance.
            return CompareTo((Distance) obj);
        }
        public int CompareTo(object obj, System.Collections.IComparer comp)
        {
            Distance other = ((Distance) obj);
            return this==null? (other == null? 0:-1 ):PointsLib.Closures.UnionComparers.CompareDistanceWith(comp, this, obj, other, null);
        }
        public int GetHashCode(System.Collections.IEqualityComparer comp)
        {
            if(this == null) return 0;
            int hash=0;
            if(this is Distance.Metres)
            {
                var metres=((Distance.Metres)this);
                hash=0;
                // The tag is mixed in as (hash << 6) + (hash >> 2), which adds 0 for Metres and 64
                // for Millimetres. This keeps equal numbers in different units from always sharing
                // a hash.
                return -1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp,metres.item)+((hash<<6)+(hash>>2)));
            }
            else
            {
                var millimetres=((Distance.Millimetres)this);
                hash=1;
                // Must stay in step with the Metres branch apart from the starting hash; otherwise
                // equal values could hash differently.
                return -1640531527+(LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp,millimetres.item)+((hash << 6)+(hash >> 2)));
            }
        }
        public sealed override int GetHashCode()
        {
            // Uses the F# generic equality comparer so that this hash matches the one the
            // comparer-taking overload gives under default equality.
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, System.Collections.IEqualityComparer comp)
        {
            if(this == null) return (obj==null);
            Distance other = obj as Distance;
            if(other != null)
            {
                // Checking Tag first guarantees the casts below succeed; it also means 1 m against
                // 1000 mm returns false.
                if(this.Tag != other.Tag) return false;
                if(this is Distance.Metres)
                {
                    return ((Distance.Metres)this).item == ((Distance.Metres)other).item;
                }
                return ((Distance.Millimetres)this).item == ((Distance.Millimetres)other).item;
            }
            else
            {
                return false;
            }
        }
        public Distance InMetres
        {
            // Millimetres are divided by 1000, so 1500 mm becomes Metres 1.5; a Metres value is
            // rewrapped in a new instance with the same number.
            get { return this is Millimetres ? Distance.NewMetres(((Millimetres) this).item / 1000.0) : Distance.NewMetres(((Metres) this).item); }
        }
        public Distance InMillimetres
        {
            // Metres are multiplied by 1000, so 2 m becomes Millimetres 2000.
            get { return this is Millimetres ? Distance.NewMillimetres(((Millimetres) this).item) : Distance.NewMillimetres(((Metres) this).item*1000.0); }
        }
        public string UnitSymbol{get { return this is Millimetres ? "mm" : "m"; }}
        public string UnitName { get { return this is Millimetres ? "Millimetres" : "Metre"; } }
        /// <summary>
        /// Returns the stored number in the value's own unit without converting, so 1500 mm gives
        /// 1500 and 1.5 m gives 1.5.
        /// </summary>
        public double UnitValue { get { return this is Millimetres ? ((Distance.Millimetres)this).item : ((Distance.Metres)this).item; } }
        public static Distance FromMetres(double m) { return NewMetres(m); }
        public static Distance FromMillimetres(double mm) { return NewMillimetres(mm); }
        #region IDimensionalUnit Members
        /// <summary>
        /// These explicit interface members repeat the symbol and name strings of the public
        /// properties, so any change to one pair must be made in the other as well.
        /// </summary>
        string IDimensionalUnit.UnitSymbol
        {
            get { return this is Millimetres ? "mm" :  "m"; }
        }

        string IDimensionalUnit.UnitName
        {
            get { return this is Millimetres ? "Millimetres" : "Metre"; }
        }

        double IDimensionalUnit.UnitValue
        {
            get { return this.UnitValue; }
        }
        #endregion

        /// <summary>
        /// Compares the raw numbers only after the tags match, so no unit conversion happens here.
        /// </summary>
        public bool Equals(Distance obj)
        {
            if(this == null) return obj==null;
            if(obj == null || this.Tag != obj.Tag) return false;
            double mine = this.UnitValue;
            double theirs = obj.UnitValue;
            if(mine == theirs) return true;
            // Two NaN values of the same unit count as equal here, although NaN == NaN is false
            // for plain doubles.
            return double.IsNaN(mine) && double.IsNaN(theirs);
        }
        public sealed override bool Equals(object obj)
        {
            // Null and objects of any other type fall to the default branch and give false.
            switch(obj)
            {
                case Distance other: return Equals(other);
                default: return false;
            }
        }
        [System.Serializable]
        [System.Runtime.CompilerServices.SpecialName]
        [System.Diagnostics.DebuggerTypeProxy(typeof(MetresDebugView))]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Metres : Distance
        {
            /// <summary>
            /// The readonly field makes each case immutable after construction, which keeps hash
            /// codes stable while a value sits in a dictionary or set.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly double item;
            [DebuggerNonUserCode]
            internal Metres(double item) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            [DebuggerNonUserCode]
            public double Item { [DebuggerNonUserCode] get { return this.item; } }
        }
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(MillimetresDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Millimetres : Distance
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly double item;
            [DebuggerNonUserCode]
            internal Millimetres(double item) { this.item = item; }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            [DebuggerNonUserCode]
            public double Item { [DebuggerNonUserCode] get { return this.item; } }
        }
        /// <summary>
        /// Serves as the debugger proxy for Metres, exposing only Item while the hidden field stays
        /// collapsed.
        /// </summary>
        [SpecialName]
        internal class MetresDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Distance.Metres _obj;
            [DebuggerNonUserCode]
            public MetresDebugView(Distance.Metres obj) { _obj = obj; }
            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public double Item
            {
                [DebuggerNonUserCode]
                get{return _obj.item;}
            }
        }
        /// <summary>
        /// Does the same for Millimetres; its Item is tagged with case index 1 to match the
        /// Millimetres case.
        /// </summary>
        [SpecialName]
        internal class MillimetresDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Distance.Millimetres _obj;
            [DebuggerNonUserCode]
            public MillimetresDebugView(Distance.Millimetres obj) { _obj = obj; }
            [DebuggerNonUserCode]
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public double Item
            {
                [DebuggerNonUserCode]
                get{return _obj.item;}
            }
        }
    }
}
