/*
 * Represents a 3D line as an immutable record of an anchor point and a direction vector, with
 * structural equality and hashing over those two fields. The constructor stores its arguments as
 * given, with no check or normalisation. Two lines through the same points with different anchors
 * or scaled directions therefore compare unequal.
 */
namespace PointsLib
{
    using Microsoft.FSharp.Core;
    using MathsLib;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Utility;

    [CompilationMapping(SourceConstructFlags.RecordType), Serializable]
    public sealed class Line : IEquatable<Line>, IStructuralEquatable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal I3DCoordinate anchorPoint;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Vector3d directionVector;

        public Line(I3DCoordinate pointOnLine, Vector3d direction)
        {
            this.anchorPoint = pointOnLine;
            this.directionVector = direction;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public I3DCoordinate PointOnLine =>
            this.anchorPoint;

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public Vector3d Direction =>
            this.directionVector;

        /// <summary>
        /// The "%+A" format prints the record structurally, field by field, through F# printf.
        /// </summary>
        public override string ToString() => 
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Line, string>>(new PrintfFormat<FSharpFunc<Line, string>, Unit, string, string, Line>("%+A")).Invoke(this);

        /// <summary>
        /// Starts from 0 and folds in the direction hash, then the anchor hash, each step adding a
        /// constant, the field's hash and the running hash shifted left 6 and right 2. Swapping the
        /// two steps changes every hash value, so any matching Equals must keep its field set in
        /// step.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Vector3d>(comp, this.directionVector) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<I3DCoordinate>(comp, this.anchorPoint) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        /// <summary>
        /// Uses the same generic comparer as the Equals overloads below, so lines that are equal
        /// there hash alike.
        /// </summary>
        public override int GetHashCode() => 
            this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Returns false for null or for an object that is not a Line, and compares the anchor
        /// before the direction.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            Line line = obj as Line;
            return ((line != null) ? (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<I3DCoordinate>(comp, this.anchorPoint, line.anchorPoint) && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Vector3d>(comp, this.directionVector, line.directionVector)) : false);
        }

        public bool Equals(Line obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Uses the ER form of generic equality for each field, with the anchor checked first
            // and the direction skipped if the anchor differs.
            return (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<I3DCoordinate>(this.anchorPoint, obj.anchorPoint) && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Vector3d>(this.directionVector, obj.directionVector));
        }

        public override bool Equals(object obj) => 
            ((obj is Line) && this.Equals((Line) obj));
    }
}
