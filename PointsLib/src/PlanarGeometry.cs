/*
 * Models plane geometry in an F#-style module: a two-case Line union (a vertical line at an x
 * value, or a y-intercept with a gradient), an internal point record, and an internal circle
 * record stored as centre plus squared radius. Each type has hand-written ordering, equality and
 * hashing that visit fields in a fixed order, and the typed Equals overloads accept two NaNs as
 * equal. Static functions build lines from a point and a direction or from two points, intersect
 * lines, form bisector lines and test collinearity, returning F# options where null means None.
 * Circumcircles come from a closed-form centre passed to a closure that sets the squared radius
 * from p1. Further closure classes can chain bisector, intersection and circle building through
 * Option.bind, so a None at any step passes through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.FSharp.Core;
using PointsLib.Expressions;

using MathsLib;

namespace PointsLib
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class PlanarGeometry
    {
        #region Line
        /// <summary>
        /// Two-case union. Vertical holds the x value where the line crosses the x-axis.
        /// InterceptGradient holds the y value at x = 0 (item1) and the slope (item2), so it is y =
        /// item2·x + item1. lineFrom, pointOn and tryIntersection all rely on this reading of the
        /// fields. In every ordering here, Vertical values sort before InterceptGradient values.
        /// </summary>
        [Serializable]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public abstract class Line :
                               System.IEquatable<Line>,
                               System.Collections.IStructuralEquatable,
                               System.IComparable<Line>,
                               System.IComparable,
                               System.Collections.IStructuralComparable
        {
            #region PrimaryConstructors
            /// <summary>
            /// Every point on a Vertical line has x equal to Item: lineFrom builds it from point.X,
            /// and pointOn returns (Item, 0).
            /// </summary>
            [Serializable]
            [System.Diagnostics.DebuggerTypeProxy(typeof(Line.VerticalDebugView))]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class Vertical: Line
            {
                /// <summary>
                /// Read directly by comparison, equality, hashing and intersection code. It is
                /// hidden from the debugger so that the proxy's Item is shown instead.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly double item;
                /// <summary>
                /// The constructor is internal, so code outside the assembly creates this case
                /// through Line.NewVertical.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                internal Vertical(double item) {
                    this.item = item;
                }
                /// <summary>
                /// Tells F# reflection that this is field 0 of union case 0.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                public double Item { [System.Diagnostics.DebuggerNonUserCodeAttribute]
                        get { return this.item; }
                }
            }
            /// <summary>
            /// The sloped case, y = Item2·x + Item1. lineFrom fills Item1 with point.Y −
            /// gradient·point.X, so Item1 is the value of y where x = 0.
            /// </summary>
            [Serializable]
            [System.Diagnostics.DebuggerTypeProxy(typeof(Line.InterceptGradientDebugView))]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            public class InterceptGradient : Line
            {
                /// <summary>
                /// The intercept: the y coordinate where the line crosses x = 0.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly double item1;
                /// <summary>
                /// The gradient: the change in y per unit of x. areParallel compares it with exact
                /// ==.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal readonly double item2;
                /// <summary>
                /// Internal, like Vertical's constructor. Callers outside the assembly use
                /// NewInterceptGradient.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                internal InterceptGradient(double item1, double item2) {
                    this.item1 = item1;
                    this.item2 = item2;
                }
                /// <summary>
                /// Tells F# reflection that this is field 0 of union case 1.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                public double Item1 { [System.Diagnostics.DebuggerNonUserCodeAttribute]
                        get { return this.item1; }
                }
                /// <summary>
                /// Tells F# reflection that this is field 1 of union case 1.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                public double Item2 { [System.Diagnostics.DebuggerNonUserCodeAttribute]
                        get { return this.item2; }
                }
            }
            /// <summary>
            /// Debugger proxy named by Vertical's DebuggerTypeProxy attribute. It shows the hidden
            /// field as Item.
            /// </summary>
            internal class VerticalDebugView
            {
                [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Line.Vertical _obj;
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                public VerticalDebugView(Line.Vertical obj) {
                    _obj = obj;
                }
                [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                public double Item { [System.Diagnostics.DebuggerNonUserCodeAttribute]
                        get { return _obj.item; }
                }
            }
            /// <summary>
            /// Debugger proxy for InterceptGradient. It shows both hidden fields under their
            /// property names.
            /// </summary>
            internal class InterceptGradientDebugView
            {
                [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
                internal Line.InterceptGradient _obj;
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                public InterceptGradientDebugView(Line.InterceptGradient obj) {
                    _obj = obj;
                }
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                public double Item1 { [System.Diagnostics.DebuggerNonUserCodeAttribute]
                        get { return _obj.item1; }
                }
                [CompilationMapping(SourceConstructFlags.Field, 1, 1)]
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                public double Item2 { [System.Diagnostics.DebuggerNonUserCodeAttribute]
                        get { return _obj.item2; }
                }
            }
            #endregion 
            #region Constructors
            /// <summary>
            /// Factory for the vertical case. The result is typed as Line, so callers tell the
            /// cases apart with IsVertical, Tag or a type test.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            public static Line NewVertical(double item) { return new Line.Vertical(item); }
            /// <summary>
            /// Holds if the discriminated union value was constructed with the given discriminator. Calling this property may cause computation of a value associated with a lazily bound property.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool IsVertical { [System.Diagnostics.DebuggerNonUserCodeAttribute]
            get { return this is Line.Vertical; }
            }
            /// <summary>
            /// Factory that takes the intercept first and the gradient second, the same order
            /// lineFrom passes them in.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Line NewInterceptGradient(double item1, double item2) { return new Line.InterceptGradient(item1, item2); }
            /// <summary>
            /// Holds if the discriminated union value was constructed with the given discriminator. Calling this property may cause computation of a value associated with a lazily bound property.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public bool IsInterceptGradient { [System.Diagnostics.DebuggerNonUserCodeAttribute]
            get { return this is Line.InterceptGradient; }
            }
            /// <summary>
            /// Tag is 0 for Vertical and 1 for InterceptGradient. The comparison methods compute
            /// the same numbers and subtract them, which is why vertical lines sort first.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            public int Tag {
                [System.Diagnostics.DebuggerNonUserCodeAttribute]
                get { 
                    int tag; 
                    // Anything that is not InterceptGradient gets 0. With only two cases, and
                    // internal constructors, that is Vertical.
                    if (this is Line.InterceptGradient) { tag = 1; }     
                    else  { tag = 0; 
                    }

                    return tag; 
                } 
            }
            #endregion
            /// <summary>
            /// The internal constructor stops outside code from deriving new cases, which keeps
            /// every two-way tag test in this file complete.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal Line() { }
            #region Object display
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal object __DebugDisplay()
            {
                // Debugger text uses F# printf with the %+0.8A format, where ToString uses %+A.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Line, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }
            public override string ToString()
            {
                // F# %A structured printing shows the case name and its field values.
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Line, string>, Unit, string, string, Line>("%+A")).Invoke(this);
            }
            #endregion
            #region Equality
            #region Structural Comparison
            /// <summary>
            /// Orders by tag first, then by fields through CompareLines. Example: Vertical 5
            /// against InterceptGradient(0, 0) has tags 0 and 1, so the result is −1 and no field
            /// is read.
            /// </summary>
            public int CompareTo(Line obj)
            {
                if (this != null) {

                    // A null argument sorts before any line, so a non-null receiver returns 1.
                    if (obj != null) 
                    {
                        int thisTag;
                        if (this is Line.InterceptGradient) { thisTag = 1; }
                        else  { thisTag = 0; }
                     
                        int otherTag;
                        if (obj is Line.InterceptGradient) { otherTag = 1; }
                        else  { otherTag = 0; }

                        if (thisTag == otherTag) 
                        {
                            // Equal tags mean both values are the same case, so the casts inside
                            // CompareLines succeed.
                            return PlanarGeometry.CompareLines(this, obj, null);
                        }

                        // Both tags are 0 or 1, so this difference is −1 or 1.
                        return thisTag - otherTag;
                    }

                    return 1;
                }

                if (obj != null) {
                    return -1;
                }

                return 0;
            }
            /// <summary>
            /// The cast throws InvalidCastException for an object that is not a Line. A null
            /// argument reaches the typed overload as null.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo(((Line)obj)); 
            }
            /// <summary>
            /// Same ordering as the typed CompareTo, but the caller's comparer is passed on and
            /// only decides between NaN fields.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                // The cast throws for input that is not a Line instead of returning a sign.
                var other = ((Line)obj);
                if (this != null) {

                    if (other != null) 
                    {
                        int thisTag;
                        if (this is Line.InterceptGradient) { thisTag = 1; }
                        else  { thisTag = 0; }
                     
                        int otherTag;
                        if (other is Line.InterceptGradient) { otherTag = 1; }
                        else  { otherTag = 0; }

                        if (thisTag == otherTag) 
                        {
                            // Field comparison uses the supplied comparer only when a NaN makes <,
                            // > and == all false.
                            return PlanarGeometry.CompareLinesWithComparer(comp, this, other, null);
                        }

                        return thisTag - otherTag;
                    }

                    return 1;
                }

                if (other != null) {
                    return -1;
                }

                return 0;
            }

            #endregion 
            #region Structural Equality

            /// <summary>
            /// Typed equality delegates to LinesEqual, which treats two NaN fields as equal, so a
            /// line containing NaN still equals itself.
            /// </summary>
            public bool Equals(Line obj)
            {
                if (this != null) 
                {
                    if (obj != null) 
                    {return PlanarGeometry.LinesEqual(this, obj, null);}

                    return false;
                }

                return obj == null;
            }

            /// <summary>
            /// Only another Line can be equal. Null or any other type gives false without calling
            /// the typed overload.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var other = obj as Line;
                if (other != null) {return this.Equals(other);}
                return false;
            }

            /// <summary>
            /// Fields are compared with == and the comparer argument is never consulted. Unlike
            /// Equals(Line), a NaN field makes two otherwise identical lines unequal here.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (this != null) {
                    Line other = obj as Line;
                    if (other != null) 
                    {
                        int thisTag; 
                        if (this is Line.InterceptGradient) { thisTag = 1; }
                        else  { thisTag = 0; }  

                        int otherTag; 
                        if (other is Line.InterceptGradient) { otherTag = 1; }
                        else  { otherTag = 0; }  

                        if (thisTag == otherTag)
                        {
                            // The tags match, so other is also Vertical and the as-cast cannot
                            // give null.
                            if (this is Line.Vertical)
                            {
                                return (this as Line.Vertical).item 
                                    == (other as Line.Vertical).item;
                            }
                            // Intercept and gradient must both match exactly. Lines (0, 1) and (0,
                            // 1.0000001) are unequal.
                            return (this as Line.InterceptGradient).item1 
                                == (other as Line.InterceptGradient).item1
                                && (this as Line.InterceptGradient).item2 
                                == (other as Line.InterceptGradient).item2;
                        }

                        return false;
                    }

                    return false;
                }

                return obj == null;
            }

            /// <summary>
            /// The parameterless hash goes through F#'s generic equality comparer and so uses the
            /// same mixing as the structural overload.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Each field is folded into a running hash as hash = K + h(field) + (hash &lt;&lt; 6)
            /// + (hash &gt;&gt; 2), where K is the negative constant below. Vertical starts from 0,
            /// so its hash is K + h(item). InterceptGradient starts from its tag 1, so the first
            /// step adds 64 (1&lt;&lt;6 is 64, 1&gt;&gt;2 is 0). It then mixes the gradient before
            /// the intercept.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    if (this is Line.Vertical)
                    {
                        hash = 0;  
                        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp,
                            ((Vertical)this).item) 
                            + ((hash << 6)
                            + (hash >> 2)));
                        return hash;
                    }

                    // Seeding with the tag 1 gives the two cases different starting states even
                    // when their field hashes are equal.
                    hash = 1;
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp,
                        ((InterceptGradient)this).item2) 
                        + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp,
                        ((InterceptGradient)this).item1)
                        + ((hash << 6) + (hash >> 2)));
                    return hash;
                }

                return 0;
            }
            #endregion
            #endregion
        }
        #endregion
        #region Point Factory
        /// <summary>
        /// Internal point record of two doubles. It implements I2DCoordinate, so it can be returned
        /// wherever a coordinate is expected. Circle stores its centre as this concrete type.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class Bare2DPoint : 
            System.IEquatable<Bare2DPoint>, 
            System.Collections.IStructuralEquatable, 
            System.IComparable<Bare2DPoint>, 
            System.IComparable, 
            System.Collections.IStructuralComparable, 
            I2DCoordinate
        {
            /// <summary>
            /// The fields are read directly by comparison, equality and hashing. Inside the
            /// assembly the X and Y properties expose them; outside it, the explicit I2DCoordinate
            /// members do.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal double xCoordinate;
            [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal double yCoordinate;
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal double X{get { return this.xCoordinate; }}
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal double Y { get { return this.yCoordinate; } }
            /// <summary>
            /// Stores the two coordinates as given, with no check for NaN or infinity.
            /// </summary>
            internal Bare2DPoint(double x, double y)
            {
                this.xCoordinate = x;
                this.yCoordinate = y;
            }
            /// <summary>
            /// F# %A printing shows the record's fields.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Bare2DPoint, string>, Unit, string, string, Bare2DPoint>("%+A")).Invoke(this);
            }


            #region Structural Comparison


            /// <summary>
            /// Orders by x, then by y. Example: (1, 5) against (2, 0) gives −1 from x alone, and y
            /// is never read. When &lt;, &gt; and == are all false, a NaN is involved and the F#
            /// generic comparer decides.
            /// </summary>
            public int CompareTo(Bare2DPoint obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        System.Collections.IComparer comp = LanguagePrimitives.GenericComparer;
                        int xComparison;
                        if (this.xCoordinate < obj.xCoordinate)
                        {
                            xComparison = -1;
                        }
                        else if (this.xCoordinate > obj.xCoordinate)
                        {
                            xComparison = 1;
                        }
                        else if (this.xCoordinate == obj.xCoordinate)
                        {
                            xComparison = 0;
                        }
                        else
                        {
                            // Reached only when a NaN x makes all three tests false. The generic
                            // comparer then returns an ordering instead of leaving the result
                            // undefined.
                            xComparison = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, this.xCoordinate, obj.xCoordinate);
                        }
                        // x must tie exactly before y is consulted. Example: (1, 2) against (1, 3)
                        // gives −1.
                        if (xComparison == 0)
                        {
                            comp = LanguagePrimitives.GenericComparer;
                            if (this.yCoordinate < obj.yCoordinate)
                            {
                                return -1;
                            }
                            else if (this.yCoordinate > obj.yCoordinate)
                            {
                                return 1;
                            }
                            else if (this.yCoordinate == obj.yCoordinate)
                            {
                                return 0;
                            }
                            // A NaN y falls through to the generic comparer in the same way a NaN
                            // x does.
                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, this.yCoordinate, obj.yCoordinate);

                        }
                        return xComparison;

                    }
                    // A null argument sorts first, so a non-null receiver returns 1.
                    return 1;
                }

                if (obj != null)
                {
                    return -1;
                }

                return 0;
            }
            /// <summary>
            /// The cast throws for objects that are not Bare2DPoint.
            /// </summary>
            public int CompareTo(object obj)
            {
                return CompareTo((Bare2DPoint)obj); 
            }
            /// <summary>
            /// Same x-then-y ordering, but the caller's comparer decides NaN cases.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                Bare2DPoint other = (Bare2DPoint)obj;
                if (this != null)
                {
                    if (other != null)
                    {
                        int xComparison;
                        if (this.xCoordinate < other.xCoordinate)
                        {
                            xComparison = -1;
                        }
                        else if (this.xCoordinate > other.xCoordinate)
                        {
                            xComparison = 1;
                        }
                        else if (this.xCoordinate == other.xCoordinate)
                        {
                            xComparison = 0;
                        }
                        else
                        {
                            xComparison = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, this.xCoordinate, other.xCoordinate);
                        }
                        if (xComparison == 0)
                        {
                            if (this.yCoordinate < other.yCoordinate)
                            {
                                return -1;
                            }
                            else if (this.yCoordinate > other.yCoordinate)
                            {
                                return 1;
                            }
                            else if (this.yCoordinate == other.yCoordinate)
                            {
                                return 0;
                            }
                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, this.yCoordinate, other.yCoordinate);
                        }
                        return xComparison;
                    }
                    return 1;
                }

                if (other != null) {
                    return -1;
                }

                return 0;
            }
            #endregion 
            #region Structural Equality

            /// <summary>
            /// Mixes y first and then x with the same shift-and-add step that Line uses, starting
            /// from 0. After the first step the hash is K + h(y). The second step gives K + h(x) +
            /// (that value &lt;&lt; 6) + (that value &gt;&gt; 2).
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {

                    var hash = 0;
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.yCoordinate) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.xCoordinate) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return 0;
            }

            /// <summary>
            /// Uses F#'s generic equality comparer as the element hasher.
            /// </summary>
            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Plain == on both coordinates, and the comparer is not used, so a point with a NaN
            /// coordinate is unequal to itself here.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    var other = obj as Bare2DPoint;
                    if (other != null)
                    {
                        return (this.xCoordinate == other.xCoordinate && this.yCoordinate == other.yCoordinate);
                    }

                    return false;
                }

                return obj == null;
            }

            /// <summary>
            /// NaN-aware: (NaN, 1) equals (NaN, 1). Equals(object, IEqualityComparer) returns false
            /// for the same pair.
            /// </summary>
            public bool Equals(PlanarGeometry.Bare2DPoint obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        return (this.xCoordinate == obj.xCoordinate
                            || (double.IsNaN(this.xCoordinate) && double.IsNaN(obj.xCoordinate)))
                        && (this.yCoordinate == obj.yCoordinate
                            || (double.IsNaN(this.yCoordinate) && double.IsNaN(obj.yCoordinate)));
                    }
                    return false;

                }
                return   obj == null;
            }

            /// <summary>
            /// Only another Bare2DPoint can be equal. Any other I2DCoordinate with the same
            /// coordinates gives false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var other = obj as Bare2DPoint;
                if (other != null) { return this.Equals(other); }
                return false;
            }

            #endregion
            #region I2DCoordinate

            /// <summary>
            /// Explicit interface members give outside callers the coordinates, while the X and Y
            /// properties stay internal.
            /// </summary>
            double I2DCoordinate.X{get { return this.xCoordinate; }}
            double I2DCoordinate.Y{get { return this.yCoordinate; }}
            /// <summary>
            /// Distance from the origin. Example: (3, 4) gives sqrt(9 + 16) = 5.
            /// </summary>
            double I2DCoordinate.R{get { return Math.Sqrt((this.xCoordinate * this.xCoordinate) + (this.yCoordinate * this.yCoordinate)); }}
            /// <summary>
            /// Atan2(y, x) covers all four quadrants. Example: (0, 1) gives π/2 and (−1, 0) gives
            /// π.
            /// </summary>
            Angle I2DCoordinate.Phi { get { return new Angle( Math.Atan2(this.yCoordinate, this.xCoordinate)); }}
           

            #endregion
        }
        #endregion
        #region Planar Geometry  

        #region Circles 
        /// <summary>
        /// Circle record of a centre and a squared radius. Contains compares squared quantities
        /// directly, and Radius takes the square root only when it is asked for.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
        internal sealed class Circle : 
                                     System.IEquatable<Circle>,
                                     System.Collections.IStructuralEquatable,
                                     System.IComparable<Circle>,
                                     System.IComparable,
                                     System.Collections.IStructuralComparable,
                                     I2DCircle
        {
            /// <summary>
            /// Stored as the concrete Bare2DPoint, so comparison, equality and hashing call its
            /// structural members directly.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Bare2DPoint centre;
            /// <summary>
            /// The squared radius: a circle of radius 3 stores 9.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal double squareRadius;
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            internal Bare2DPoint Centre { get { return this.centre; } }
            [CompilationMapping(SourceConstructFlags.Field, 1)]
            internal double SquareRadius{get { return this.squareRadius; }}
            /// <summary>
            /// The second argument is the squared radius, not the radius.
            /// CircleThroughPointFunction passes sqDist from the centre to a point.
            /// </summary>
            internal Circle(Bare2DPoint centre, double squareRadius)
            {
                this.centre = centre;
                this.squareRadius = squareRadius;
            }
            #region Object display
            /// <summary>
            /// F# %A printing of the centre and squared radius.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<Circle, string>, Unit, string, string, PlanarGeometry.Circle>("%+A")).Invoke(this);
            }

            #region Structural Comparison


            /// <summary>
            /// Orders by centre (x, then y) and only then by squared radius. Example: two circles
            /// centred at (0, 0) with squared radii 4 and 9 give −1.
            /// </summary>
            public int CompareTo(Circle obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        System.Collections.IComparer comp = LanguagePrimitives.GenericComparer;
                        int centreComparison;
                        // The centre comparison goes through Bare2DPoint's structural CompareTo
                        // with the F# generic comparer.
                        centreComparison = this.centre.CompareTo(obj.centre, comp);
                        if (centreComparison == 0)
                        {
                            comp = LanguagePrimitives.GenericComparer;
                            if (this.squareRadius < obj.squareRadius)
                            {
                                return -1;
                            }
                            else if (this.squareRadius > obj.squareRadius)
                            {
                                return 1;
                            }
                            else if (this.squareRadius == obj.squareRadius)
                            {
                                return 0;
                            }
                            // Reached only when a NaN squared radius makes <, > and == all false.
                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, this.squareRadius, obj.squareRadius);
                        }
                        return centreComparison;
                    }
                    return 1;
                }


                if (obj != null)
                {
                    return -1;
                }

                return 0;
            }
            /// <summary>
            /// The cast throws for objects that are not Circle.
            /// </summary>
            public int CompareTo(object obj)
            {
                 return CompareTo((Circle)obj); 
            }
            /// <summary>
            /// Passes the caller's comparer to the centre comparison and uses it for a NaN squared
            /// radius.
            /// </summary>
            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                var other = (Circle)obj;
                if (this != null)
                {
                    if (other != null)
                    {
                        int centreComparison;
                        centreComparison = this.centre.CompareTo(other.centre, comp);
                        if (centreComparison == 0)
                        {
                            if (this.squareRadius < other.squareRadius)
                            {
                                return -1;
                            }
                            else if (this.squareRadius > other.squareRadius)
                            {
                                return 1;
                            }
                            else if (this.squareRadius == other.squareRadius)
                            {
                                return 0;
                            }
                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, this.squareRadius, other.squareRadius);
                        }
                        return centreComparison;
                    }
                    return 1;
                }
                if (other != null) {
                    return -1;
                }

                return 0;
            }
            #endregion 
            #region Structural Equality

            /// <summary>
            /// Mixes the squared radius first, then the centre's own structural hash under the same
            /// comparer.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, this.squareRadius) + ((hash << 6) + (hash >> 2)));
                    hash = -1640531527 + (this.centre.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                return 0;
            }

            public sealed override int GetHashCode()
            {
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// The centre is checked with Bare2DPoint.Equals(object, comp) and the radius with ==.
            /// Both use plain ==, so a NaN anywhere makes circles unequal.
            /// </summary>
            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this != null)
                {
                    var other = obj as Circle;
                    if (other != null)
                    {
                        if (this.centre.Equals(other.centre, comp))
                        {
                            return this.squareRadius == other.squareRadius;
                        }
                        return false;
                    }

                    return false;
                }

                return obj == null;
            }

            /// <summary>
            /// NaN-aware throughout: the centre uses Bare2DPoint.Equals(Bare2DPoint), and two NaN
            /// squared radii count as equal.
            /// </summary>
            public bool Equals(Circle obj)
            {
                if (this != null)
                {
                    if (obj != null)
                    {
                        if (this.centre.Equals(obj.centre))
                        {
                            return this.squareRadius == obj.squareRadius
                                || (double.IsNaN(this.squareRadius) && double.IsNaN(obj.squareRadius));
                        }
                        return false;
                    }
                    return false;
                }
                return obj == null;
            }

            /// <summary>
            /// Only another Circle can be equal. Null or other types give false.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                var other = obj as Circle;
                if (other != null) return Equals(other);
                return false; 
            }

            #endregion
            #endregion
            #region I2DCoordinate

            /// <summary>
            /// Returns the stored Bare2DPoint itself as the coordinate.
            /// </summary>
            I2DCoordinate I2DCircle.Centre { get { return this.centre; }}
            double I2DCircle.SquareRadius{get { return this.squareRadius; }}
            /// <summary>
            /// Example: a squared radius of 9 gives 3. A negative squared radius gives NaN from
            /// Math.Sqrt.
            /// </summary>
            double I2DCircle.Radius{ get { return Math.Sqrt(this.squareRadius); } }

            /// <summary>
            /// The test is strict less-than against sqDist, so a point whose sqDist equals the
            /// squared radius counts as outside.
            /// </summary>
            bool I2DCircle.Contains(I2DCoordinate point) 
            {
                return PlanarGeometry.sqDist(this.centre, point) < this.squareRadius; 
            }
            #endregion
        }


        #region functions needed to use I2DCoordinate as a value here

        /// <summary>
        /// Copies X and Y from any coordinate into a new Bare2DPoint. Circle needs this because its
        /// centre field has that concrete type.
        /// </summary>
        internal static Bare2DPoint toBare<a>(a point) where a : I2DCoordinate { return new Bare2DPoint(point.X, point.Y); }
        #endregion
        #endregion
        #region Monadic Expression Syntax

        /// <summary>
        /// Exposes the Maybe computation builder from the Closures module. Each read fetches it
        /// from there again.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Value)]
        internal static MaybeBuilder maybe
        {
            get { return PointsLib.Closures.Builders.ComputationBuilders.Maybe; }
        }

        #endregion

        #region Line

        /// <summary>
        /// Field ordering for two lines already known to share a case. CompareTo calls it only
        /// after the tags match, because the casts of obj would throw otherwise. Vertical lines
        /// compare by x. Sloped lines compare by intercept, then gradient. Example: (intercept 1,
        /// gradient 5) against (intercept 2, gradient 0) gives −1, and the gradients are never
        /// read.
        /// </summary>
        internal static int CompareLines(Line @this, Line obj, Unit unit)
        {
            System.Collections.IComparer comparer;
            double thisValue;
            double otherValue;
            if (@this is Line.Vertical)
            {
                Line.Vertical thisVertical = (Line.Vertical)@this;
                Line.Vertical otherVertical = (Line.Vertical)obj;
                // The comparer is used only in the NaN fallback below.
                comparer = LanguagePrimitives.GenericComparer;
                thisValue = thisVertical.item;
                otherValue = otherVertical.item;
                if (thisValue < otherValue)
                {
                    return -1;
                }
                else if (thisValue > otherValue)
                {
                    return 1;
                }
                else if (thisValue == otherValue)
                {
                    return 0;
                }
                // When <, > and == are all false, one x is NaN and the generic comparer decides.
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comparer, thisValue, otherValue);
            }
            else
            {
                Line.InterceptGradient thisInterceptGradient = (Line.InterceptGradient)@this;
                Line.InterceptGradient otherInterceptGradient = (Line.InterceptGradient)obj;
                comparer = LanguagePrimitives.GenericComparer;
                thisValue = thisInterceptGradient.item1;
                otherValue = otherInterceptGradient.item1;
                int interceptComparison;
                if (thisValue < otherValue)
                {
                    interceptComparison = -1;
                }
                else if (thisValue > otherValue)
                {
                    interceptComparison = 1;
                }
                else if (thisValue == otherValue)
                {
                    interceptComparison = 0;
                }
                else
                {
                    interceptComparison = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comparer, thisValue, otherValue);
                }
                // A non-zero intercept result decides the order. Only equal intercepts fall
                // through to the gradient.
                if (interceptComparison < 0)
                {
                    return interceptComparison;
                }
                else if (interceptComparison > 0)
                {
                    return interceptComparison;
                }
                comparer = LanguagePrimitives.GenericComparer;
                thisValue = thisInterceptGradient.item2;
                otherValue = otherInterceptGradient.item2;
                if (thisValue < otherValue)
                {
                    return -1;
                }
                else if (thisValue > otherValue)
                {
                    return 1;
                }
                else if (thisValue == otherValue)
                {
                    return 0;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comparer, thisValue, otherValue);
            }
        }
        /// <summary>
        /// Same ordering as CompareLines, but the caller's comparer handles the NaN fallback for
        /// both fields.
        /// </summary>
        internal static int CompareLinesWithComparer(IComparer comp, Line @this, Line obj,
            Unit unit)
        {
            double thisValue;
            double otherValue;
            if (@this is Line.Vertical)
            {
                Line.Vertical thisVertical = (Line.Vertical)@this;
                Line.Vertical otherVertical = (Line.Vertical)obj;
                thisValue = thisVertical.item;
                otherValue = otherVertical.item;
                if (thisValue < otherValue)
                {
                    return -1;
                }
                else if (thisValue > otherValue)
                {
                    return 1;
                }
                else if (thisValue == otherValue)
                {
                    return 0;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, thisValue, otherValue);
            }
            else
            {
                Line.InterceptGradient thisInterceptGradient = (Line.InterceptGradient)@this;
                Line.InterceptGradient otherInterceptGradient = (Line.InterceptGradient)obj;
                thisValue = thisInterceptGradient.item1;
                otherValue = otherInterceptGradient.item1;
                int interceptComparison;
                if (thisValue < otherValue)
                {
                    interceptComparison = -1;
                }
                else if (thisValue > otherValue)
                {
                    interceptComparison = 1;
                }
                else if (thisValue == otherValue)
                {
                    interceptComparison = 0;
                }
                else
                {
                    interceptComparison = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, thisValue, otherValue);
                }
                // A non-zero intercept result is final. Only an exact tie reaches the gradient
                // comparison.
                if (interceptComparison < 0)
                {
                    return interceptComparison;
                }
                else if (interceptComparison > 0)
                {
                    return interceptComparison;
                }
                thisValue = thisInterceptGradient.item2;
                otherValue = otherInterceptGradient.item2;
                if (thisValue < otherValue)
                {
                    return -1;
                }
                else if (thisValue > otherValue)
                {
                    return 1;
                }
                else if (thisValue == otherValue)
                {
                    return 0;
                }
                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, thisValue, otherValue);
            }
        }
        /// <summary>
        /// Used by the typed Equals. Different cases are never equal. Within a case, each field
        /// matches when it is == or when both sides are NaN.
        /// </summary>
        internal static bool LinesEqual(Line @this, Line obj, Unit unit)
        {
            int thisTag;
            if (@this is Line.InterceptGradient) { thisTag = 1; } 
            else  { thisTag = 0; }

            int otherTag;
            if (obj is Line.InterceptGradient) { otherTag = 1; }
            else  { otherTag = 0; }
            if (thisTag == otherTag)
            {
                Line.Vertical thisVertical, otherVertical;
                // The tags match, so if this is Vertical, obj is too and its cast succeeds.
                if (@this is Line.Vertical)
                {
                    thisVertical =  (Line.Vertical)@this; 
                    otherVertical = (Line.Vertical)obj;  
                    return thisVertical.item == otherVertical.item
                        || (double.IsNaN(thisVertical.item) && double.IsNaN(otherVertical.item));
                }

                var thisInterceptGradient = (Line.InterceptGradient)@this;
                var otherInterceptGradient = (Line.InterceptGradient)obj;

                // Both intercept and gradient must match under the NaN-aware rule.
                return (thisInterceptGradient.item1 == otherInterceptGradient.item1
                        || (double.IsNaN(thisInterceptGradient.item1) && double.IsNaN(otherInterceptGradient.item1)))
                    && (thisInterceptGradient.item2 == otherInterceptGradient.item2
                        || (double.IsNaN(thisInterceptGradient.item2) && double.IsNaN(otherInterceptGradient.item2)));
            }

            return false;

        }
        /// <summary>
        /// A direction vector along the line. A sloped line with gradient m gives (1, m) passed
        /// through Normalised. A vertical line gives (0, 1), pointing up the y axis.
        /// </summary>
        public static Vector2d directionAlong(Line line)
        {
            if (line is Line.InterceptGradient )
            {
                Line.InterceptGradient interceptGradient = (Line.InterceptGradient  ) line; 
                               
                // Example: gradient 2 starts from (1, 2) before Normalised.
                return new Vector2d(1, interceptGradient.item2).Normalised;
            }

            // (0, 1) already has length 1.
            return new Vector2d( 0d, 1d);
        }

        /// <summary>
        /// return true if they both go in the same direction OR
        /// if they are both the same as being vertical. 
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static bool areParallel(Line line1, Line line2) 
        {
            // A sloped line is parallel only to another sloped line with exactly the same
            // gradient. Identical lines count as parallel, and a NaN gradient matches nothing.
            if( line1 is Line.InterceptGradient 
                 )
            {
                Line.InterceptGradient interceptGradient = (Line.InterceptGradient)line1; 
                
                if (line2 is Line.InterceptGradient)
                {
                    Line.InterceptGradient interceptGradient2 = (Line.InterceptGradient) line2;
                    return interceptGradient.item2 == interceptGradient2.item2;
                }

                // A sloped line and a vertical line are never parallel.
                return false;
            }    

            // A vertical line1 is parallel to every vertical line2, whatever their x values.
            return line2 is Line.Vertical ;
        }

        /// <summary>
        /// Angle to the x axis from Atan of the gradient, so it lies strictly between −π/2 and π/2.
        /// Example: gradient 1 gives π/4 and gradient −1 gives −π/4.
        /// </summary>
        public static Angle angle(Line line)
        {
            if (line is Line.InterceptGradient)
            {
                Line.InterceptGradient interceptGradient = (Line.InterceptGradient)line;
                return new Angle(Math.Atan(interceptGradient.item2));
            }
            // Vertical lines get π/2, the limit of Atan for steep positive gradients.
            return new Angle(Math.PI * 0.5); 

        }

        /// <summary>
        /// Returns the point where the line meets an axis. Example: y = 2x + 3 gives (0, 3).
        /// Vertical x = 4 gives (4, 0).
        /// </summary>
        public static I2DCoordinate pointOn(Line line)
        {
            if( line is Line.InterceptGradient )
            {
                Line.InterceptGradient interceptGradient = (Line.InterceptGradient) line;
                return Point2D.Create(0, interceptGradient.item1);
            }

            // Anything that is not InterceptGradient is Vertical, so this cast succeeds.
            Line.Vertical vertical = (Line.Vertical)line;
            return Point2D.Create(vertical.item, 0);
        }
        #endregion
        #endregion
        /// <summary>
        /// Generic accessor that reads the squared radius through I2DCircle.
        /// </summary>
        internal static double squareRadius<a >(a circle) where a : I2DCircle { return circle.SquareRadius; }
        /// <summary>
        /// Generic accessor that reads the centre through I2DCircle.
        /// </summary>
        internal static I2DCoordinate centre<a >(a circle) where a : I2DCircle { return circle.Centre; }

        #region F# compatible

        #region alt methods for creation (as opposed to using images of standard object in the static class PointFactory2D
        /// <summary>
        /// one point that it definitely passes through
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static I2DCoordinate aPointOn(Line line)
        {
            // Gives the same axis crossing as pointOn: (0, intercept) for a sloped line, (x, 0)
            // for a vertical one.
            if (line is Line.InterceptGradient)
            {
                Line.InterceptGradient interceptGradient = (Line.InterceptGradient)line;
                return Point2D.Create(0d, interceptGradient.item1);
            }
            Line.Vertical vertical = (Line.Vertical)line;
            return Point2D.Create(vertical.item, 0d);
        }

        #endregion
        /// <summary>
        /// Builds the line through a point along a direction. The zero vector throws
        /// ArgumentException. A direction with X exactly 0 gives a vertical line at point.X,
        /// whatever Y is. Otherwise gradient = Y/X and intercept = point.Y − gradient·point.X.
        /// Example: point (2, 3) and direction (1, 2) give gradient 2 and intercept 3 − 4 = −1, so
        /// y = 2x − 1.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static Line lineFrom<a>(a point, Vector2d direction) where a : I2DCoordinate
        {
            double x = direction.X, y = direction.Y;
            // Exact zero test: a very small but non-zero X gives a very steep sloped line, not a
            // vertical one.
            if (x == 0)
            {
                if (y == 0) { throw new System.ArgumentException("direction cannot be the zero vector "); }
                else{ return Line.NewVertical(point.X);}
            }

            // Negating both parts of the direction gives the same ratio, so the sign of the
            // direction does not change the line.
            var gradient = direction.Y / direction.X;
            return Line.NewInterceptGradient(point.Y - (gradient * point.X), gradient);
        }

        /// <summary>
        /// Line through two points. p1 is copied into a Bare2DPoint as the anchor, and
        /// displacement(p1, p2) gives the direction. Points with exactly equal coordinates throw
        /// ArgumentException.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static Line lineThrough<a, b>(a p1, b p2) where a : I2DCoordinate where b : I2DCoordinate
        {
            // Exact comparison: points that differ only by rounding count as distinct and still
            // produce a line.
            if (!(p1.X == p2.X && p1.Y == p2.Y))
            {
                return lineFrom(new Bare2DPoint(p1.X, p1.Y), displacement(p1, p2));
            }
            throw new System.ArgumentException(" the points are equal so we cannot calculate a unique line through them");
        }

        /// <summary>
        /// Intersection of two lines as an F# option, where null is None. Parallel lines give None.
        /// That includes identical lines, which have no single crossing point, and any two vertical
        /// lines.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpOption<I2DCoordinate> tryIntersection(Line line1, Line line2)
        {
            // Computed once up front and reused by each branch below.
            bool parallel = areParallel(line1, line2);

            if (line1 is Line.InterceptGradient )
            {
                Line.InterceptGradient gradientLine1 = (Line.InterceptGradient) line1; 

                if (line2 is Line.InterceptGradient)
                {
                    Line.InterceptGradient gradientLine2 = (Line.InterceptGradient)line2; 
                    // Unequal gradients keep the divisor below from being zero.
                    if (!parallel)
                    {
                        // Setting m1·x + c1 equal to m2·x + c2 gives x = (c1 − c2)/(m2 − m1).
                        // Example: y = x + 1 and y = −x + 3 give x = (1 − 3)/(−1 − 1) = 1, and
                        // then y = 1·1 + 1 = 2.
                        var interceptDifference = gradientLine1.item1 - gradientLine2.item1;
                        var gradientDifference = gradientLine2.item2 - gradientLine1.item2;
                        var intersectXCoord = interceptDifference / gradientDifference;
                        return 
                            FSharpOption<I2DCoordinate>.Some(
                                new Bare2DPoint(
                                intersectXCoord,
                                    (gradientLine1.item2 * intersectXCoord) + gradientLine1.item1
                                    )
                                );
                    }

                    return null;
                }

                // line2 is vertical. The crossing has its x, and y comes from line1's equation.
                // Example: y = 2x + 1 meets x = 3 at (3, 7).
                Line.Vertical verticalLine2 = (Line.Vertical)line2; 
                if (!parallel)
                {
                    return 
                        FSharpOption<I2DCoordinate>.Some(
                            new Bare2DPoint(
                                verticalLine2.item,
                                (gradientLine1.item2 * verticalLine2.item) + gradientLine1.item1
                                )
                            );
                }
                return null;
            }
            // line1 is vertical. It crosses only a sloped line2, and two vertical lines give None.
            Line.Vertical verticalLine1 = (Line.Vertical)line1; 
            if (line2 is Line.InterceptGradient && !parallel )
            {
                Line.InterceptGradient gradientLine2 = (Line.InterceptGradient)line2;
                return
                    FSharpOption<I2DCoordinate>.Some(new Bare2DPoint
                    (
                        verticalLine1.item,
                        (gradientLine2.item2 * verticalLine1.item) + gradientLine2.item1
                    )
                    );
            }
            else {return null; }
        }

        /// <summary>
        /// Bisector of two distinct points as an option: the line through their midpoint along Perp
        /// of p1 − p2. Points with equal coordinates give None. Example: p1 (0, 0) and p2 (2, 0)
        /// give midpoint (1, 0) and difference (−2, 0).
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpOption<Line> tryBisector<a, b>(a p1, b p2) where a : I2DCoordinate where b : I2DCoordinate
        {
            if (!(p1.X == p2.X && p1.Y == p2.Y))
            {
                // The midpoint is half the vector sum. For (0, 0) and (2, 0) it is (1, 0).
                Vector2d vector = Coordinate2DExtensions.AsVector2d(p1) + Coordinate2DExtensions.AsVector2d(p2);
                I2DCoordinate midPoint = CoordinateFactory2D.make2DCoordinateFromVector(vector * 0.5);
                // Built from p1 − p2. lineFrom ignores the direction's sign, so p2 − p1 would give
                // the same line.
                Vector2d deltap1p2 = Coordinate2DExtensions.AsVector2d(p1) - Coordinate2DExtensions.AsVector2d(p2);
                return FSharpOption<Line>.Some
                    (
                    lineFrom(midPoint, deltap1p2.Perp)
                    );
            }
            return null;
        }

        /// <summary>
        /// Delegates to the circle's own Contains. For Circle that makes boundary points count as
        /// outside.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static bool isIn<a>(a circle, I2DCoordinate point) where a : I2DCircle
        {
            return circle.Contains(point);
        }

        /// <summary>
        /// Three points are collinear if any two of them are equal under F# generic equality, or if
        /// lines p1p2 and p1p3 are parallel. Both lines pass through p1, so parallel means they are
        /// the same line. Example: (0, 0), (1, 1), (2, 2) give gradient 1 twice, so the result is
        /// true. Gradients are compared exactly, so rounding in Y/X decides borderline cases.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static bool areColinear<a>(a p1, a p2, a p3) where a : I2DCoordinate
        {
            // The equality checks run before lineThrough because lineThrough throws on equal
            // points.
            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(p1, p2))
            {
                return true;
            }

            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(p1, p3))
            {
                return true;
            }
            if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic(p2, p3))
            {
                return true;
            }
            // Two vertical lines count as parallel, so three points sharing one x value give true.
            return areParallel(lineThrough(p1, p2), lineThrough(p1, p3));
        }

        /// <summary>
        /// Circle through three points as an option. The closed-form centre is passed to
        /// CircleThroughPointFunction, which sets the squared radius to sqDist from that centre to
        /// p1.
        /// </summary>
        [Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static FSharpOption<I2DCircle> tryCircumcircle(I2DCoordinate p1, I2DCoordinate p2, I2DCoordinate p3)
        {
            // The circumcentre from the determinant formula, relative to p1, which keeps it when a
            // chord is nearly level. Collinear or repeated points (d = 0) have none.
            double bx = p2.X - p1.X, by = p2.Y - p1.Y, cx = p3.X - p1.X, cy = p3.Y - p1.Y, d = 2.0 * (bx * cy - by * cx);
            // b2 and c2 are the squared lengths of the offsets from p1 to p2 and from p1 to p3.
            double b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            // Example: p1 (0, 0), p2 (2, 0), p3 (0, 2) give bx = 2, by = 0, cx = 0, cy = 2, d = 8
            // and b2 = c2 = 4. The offset is ((2·4 − 0)/8, (2·4 − 0)/8) = (1, 1), so the centre is
            // (1, 1). The test is d == 0 exactly, so nearly collinear points pass with a tiny d
            // and a distant centre.
            return d == 0.0 ? null : new CircleThroughPointFunction(p1).Invoke(new Bare2DPoint(p1.X + (cy * b2 - by * c2) / d, p1.Y + (bx * c2 - cx * b2) / d));
        }

        [Serializable]
        internal sealed partial class LineDistanceFunction : Microsoft.FSharp.Core.FSharpFunc<I2DCoordinate, double>
        {
            // Fields
            public Line line;

            // Methods
            [DebuggerNonUserCode]
            internal LineDistanceFunction(Line line)
            {
                // Keeps the line this function object was built with.
                this.line = line;
            }
        }

        [Serializable]
        internal sealed partial class ComposedDistanceFunction : Microsoft.FSharp.Core.FSharpFunc<I2DCoordinate, double>
        {
            // Fields
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<I2DCoordinate, double> signedDistance;

            // Methods
            [DebuggerNonUserCode]
            internal ComposedDistanceFunction(Microsoft.FSharp.Core.FSharpFunc<I2DCoordinate, double> signedDistance)
            {
                // Keeps the wrapped coordinate-to-double function given at construction.
                this.signedDistance = signedDistance;
            }
        }

        /// <summary>
        /// F# closure that fixes p1. Given a centre, it returns Some circle through p1 and never
        /// None. tryCircumcircle invokes it directly, and IntersectionCircleFunction passes it to
        /// Option.bind.
        /// </summary>
        [Serializable]
        internal sealed class CircleThroughPointFunction : Microsoft.FSharp.Core.FSharpFunc<I2DCoordinate, Microsoft.FSharp.Core.FSharpOption<I2DCircle>>
        {
            // Fields
            public I2DCoordinate p1;

            // Methods
            [DebuggerNonUserCode]
            internal CircleThroughPointFunction(I2DCoordinate p1)
            {
                // p1 is the point the resulting circle is made to pass through.
                this.p1 = p1;
            }

            /// <summary>
            /// The centre passed in is the circumcentre. The squared radius is its squared distance
            /// to p1, so the circle passes through p1, and by the bisector property through p2 and
            /// p3 too.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpOption<I2DCircle> Invoke(I2DCoordinate centre)
            {
                // The squared radius is sqDist from the centre to p1. Example: centre (1, 1) and
                // p1 (0, 0) give 2 if sqDist is the squared distance.
                double squareRadius = PlanarGeometry.sqDist(centre, p1); 
                // toBare copies the centre into a new Bare2DPoint, so the circle holds its own
                // point whatever I2DCoordinate type was passed in.
                return FSharpOption<I2DCircle>.Some(new Circle(toBare(centre), squareRadius));
            }
        }

        /// <summary>
        /// Middle closure of the chain. It holds p1 and the first bisector, and given a second
        /// bisector it intersects the two and builds the circle around the crossing point.
        /// </summary>
        [Serializable]
        internal sealed class IntersectionCircleFunction : Microsoft.FSharp.Core.FSharpFunc<Line,
            Microsoft.FSharp.Core.FSharpOption<I2DCircle>>
        {
            // Fields
            public I2DCoordinate p1;
            /// <summary>
            /// The bisector captured at construction. It is intersected with whatever bisector
            /// Invoke receives.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Line firstBisector;

            // Methods
            [DebuggerNonUserCode]
            internal IntersectionCircleFunction(I2DCoordinate p1, Line firstBisector)
            {
                // p1 only sets the squared radius of the final circle.
                this.p1 = p1;
                this.firstBisector = firstBisector;
            }

            /// <summary>
            /// When the two bisectors do not meet, tryIntersection gives None and no circle is
            /// built.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpOption<I2DCircle> Invoke(Line secondBisector) 
            {
                // Option.bind calls CircleThroughPointFunction only when tryIntersection returns
                // Some, so parallel or identical bisectors give None.
                return OptionModule.Bind<I2DCoordinate, I2DCircle>(
                    new CircleThroughPointFunction(p1),
                    tryIntersection(firstBisector, secondBisector)); 
            }
        }

        /// <summary>
        /// Outer closure of the chain. Given the bisector of p1 and p2, it builds the bisector of
        /// p2 and p3 and passes both on to IntersectionCircleFunction.
        /// </summary>
        [Serializable]
        internal sealed class CircumcircleFunction : Microsoft.FSharp.Core.FSharpFunc<Line, Microsoft.FSharp.Core.FSharpOption<I2DCircle>>
        {
            // Fields
            public I2DCoordinate p1;
            /// <summary>
            /// p2 and p3 are used only to build the second bisector.
            /// </summary>
            public I2DCoordinate p2;
            public I2DCoordinate p3;

            // Methods
            [DebuggerNonUserCode]
            internal CircumcircleFunction(I2DCoordinate p1, I2DCoordinate p2, I2DCoordinate p3)
            {
                // p1 is passed on unchanged to set the final radius.
                this.p1 = p1;
                this.p2 = p2;
                this.p3 = p3;
            }

            /// <summary>
            /// Builds the circumcircle in three steps. The bisector of p1,p2 arrives as firstBisector,
            /// the bisector of p2,p3 is made here, and their intersection becomes the centre. Any step
            /// that yields None makes the whole result None, so equal p2 and p3 or parallel
            /// bisectors give no circle.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpOption<I2DCircle> Invoke(Line firstBisector) 
            {
                // tryBisector(p2, p3) runs on each Invoke. Its None, for equal p2 and p3, stops
                // the chain before any intersection is tried.
                return OptionModule.Bind<Line, I2DCircle>(
                    new IntersectionCircleFunction(p1, firstBisector),
                    tryBisector<I2DCoordinate, I2DCoordinate>(p2, p3)); 
            }
        }

        #endregion

    }
}
