/*
 * Wraps rigid-transform operations and filter comparisons as F# function objects, so F# code can
 * pass them around as values, and builds point filters from text. Most closures hold no state:
 * they are reached through a static Instance field and forward to RigidTransform methods.
 * RotationToArrayFunc instead reads a transform stored in its own field. Filters.CreateFromString
 * parses a line that starts with '#', looks up the named type by reflection and hands the rest of
 * the line to that type's CreateFromString. Filtering maps a FilterSelection to a curried
 * comparison or to localised text, and FilterParsing exposes shared parsers and the selection's
 * name.
 */
using System;

namespace PointsLib.Closures
{
    static class RigidTransformFunctions
    { [Serializable()]
      internal sealed class RotationToArrayFunc : Microsoft.FSharp.Core.FSharpFunc<MathsLib.Vector3d, double[]>
      { public PointsLib.Maths.RigidTransform @this;
        /// <summary>
        /// Rotates vec by the versor of the stored rotation and returns a four-element array of X,
        /// Y, Z and 0.0; the versor and the rotation are evaluated again for each component.
        /// </summary>
        public override double[] Invoke(MathsLib.Vector3d vec)
        { return new double[] { this.@this.rotation.Versor().Rotate(vec).X, this.@this.rotation.Versor().Rotate(vec).Y, this.@this.rotation.Versor().Rotate(vec).Z, 0.0 }; } }

      [Serializable()]
      internal sealed class ApplyTransformFunc : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<PointsLib.Maths.RigidTransform, PointsLib.I3DCoordinate, PointsLib.I3DCoordinate>
      { [System.Diagnostics.DebuggerNonUserCode()]
        internal ApplyTransformFunc() { }
        /// <summary>
        /// The transform comes first and the point second; because the class derives from the
        /// optimized two-argument closure, callers can pass both at once instead of applying them
        /// one by one.
        /// </summary>
        public override PointsLib.I3DCoordinate Invoke(PointsLib.Maths.RigidTransform transform, PointsLib.I3DCoordinate point)
        { return transform.Apply(point); }
        /// <summary>
        /// One shared instance is enough because the closure holds no fields.
        /// </summary>
        internal static readonly ApplyTransformFunc Instance = new ApplyTransformFunc(); }

      [Serializable()]
      internal sealed class ComposeTransformFunc : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<PointsLib.Maths.RigidTransform, PointsLib.Maths.RigidTransform, PointsLib.Maths.RigidTransform>
      { [System.Diagnostics.DebuggerNonUserCode()]
        internal ComposeTransformFunc() { }
        /// <summary>
        /// Composes a with b in that order. Swapping the arguments changes the result, since
        /// rigid transforms do not commute in general.
        /// </summary>
        public override PointsLib.Maths.RigidTransform Invoke(PointsLib.Maths.RigidTransform a, PointsLib.Maths.RigidTransform b)
        { return a.Compose(b); }
        internal static readonly ComposeTransformFunc Instance = new ComposeTransformFunc(); }

      [Serializable()]
      internal sealed class ToVectorNFunc : Microsoft.FSharp.Core.FSharpFunc<PointsLib.Maths.RigidTransform, MathsLib.VectorNd>
      { [System.Diagnostics.DebuggerNonUserCode()]
        internal ToVectorNFunc() { }
        /// <summary>
        /// Flattens a transform into an N-dimensional vector through RigidTransform.ToVectorN;
        /// FromVectorNFunc below calls FromVectorN for the other direction.
        /// </summary>
        public override MathsLib.VectorNd Invoke(PointsLib.Maths.RigidTransform transform)
        { return PointsLib.Maths.RigidTransform.ToVectorN(transform); }
        internal static readonly ToVectorNFunc Instance = new ToVectorNFunc(); }

      [Serializable()]
      internal sealed class FromVectorNFunc : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, PointsLib.Maths.RigidTransform>
      { [System.Diagnostics.DebuggerNonUserCode()]
        internal FromVectorNFunc() { }
        public override PointsLib.Maths.RigidTransform Invoke(MathsLib.VectorNd vector)
        { return PointsLib.Maths.RigidTransform.FromVectorN(vector); }
        internal static readonly FromVectorNFunc Instance = new FromVectorNFunc(); }

      [Serializable()]
      internal sealed class FromCorrespondencesFunc : Microsoft.FSharp.Core.FSharpFunc<System.Collections.Generic.IEnumerable<Tuple<PointsLib.I3DCoordinate, PointsLib.I3DCoordinate>>, PointsLib.Maths.RigidTransform>
      { [System.Diagnostics.DebuggerNonUserCode()]
        internal FromCorrespondencesFunc() { }
        /// <summary>
        /// Each tuple pairs two coordinates, and the whole sequence is passed to
        /// RigidTransform.FromCors, which builds the transform, so any handling of empty or short
        /// input happens there.
        /// </summary>
        public override PointsLib.Maths.RigidTransform Invoke(System.Collections.Generic.IEnumerable<Tuple<PointsLib.I3DCoordinate, PointsLib.I3DCoordinate>> correspondences)
        { return PointsLib.Maths.RigidTransform.FromCors(correspondences); }
        internal static readonly FromCorrespondencesFunc Instance = new FromCorrespondencesFunc(); }

      [Serializable()]
      internal sealed class FromTranslationFunc : Microsoft.FSharp.Core.FSharpFunc<MathsLib.Vector3d, PointsLib.Maths.RigidTransform>
      { [System.Diagnostics.DebuggerNonUserCode()]
        internal FromTranslationFunc() { }
        /// <summary>
        /// (1, 0, 0, 0) is the identity quaternion, so the result only moves points by translation.
        /// </summary>
        public override PointsLib.Maths.RigidTransform Invoke(MathsLib.Vector3d translation)
        { return new PointsLib.Maths.RigidTransform(new MathsLib.Quaternion(1.0, 0.0, 0.0, 0.0), translation); }
        internal static readonly FromTranslationFunc Instance = new FromTranslationFunc(); }
    }
}

namespace PointsLib.Filtering
{
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class Filters
    { [Microsoft.FSharp.Core.CompilationSourceName("fromString")]
      public static IPointFilter<a> CreateFromString<a>(string data) where a : I3DCoordinate
      { var parserResult = FParsec.CharParsers.run<Tuple<string, string>>(FParsec.Primitives.op_DotGreaterGreaterDot(FParsec.Primitives.op_GreaterGreaterDot(
                               FParsec.CharParsers.pstring<Microsoft.FSharp.Core.Unit>("#"), FilterParsing.charSnippet), FParsec.CharParsers.restOfLine<Microsoft.FSharp.Core.Unit>(true)), data);
        // On success the result is a pair: the text that charSnippet matched after the leading
        // '#', used as the type name, and the rest of that line, used as the argument;
        // restOfLine(true) also consumes the line break.
        if (parserResult is FParsec.CharParsers.ParserResult<Tuple<string, string>, Microsoft.FSharp.Core.Unit>.Success)
        { Tuple<string, string> typeNameAndArgument = ((FParsec.CharParsers.ParserResult<Tuple<string, string>, Microsoft.FSharp.Core.Unit>.Success)parserResult).Item1;
          // Type.GetType returns null when the name does not resolve; without an
          // assembly-qualified name it looks only in the calling assembly and mscorlib.
          Type type = Type.GetType(typeNameAndArgument.Item1);
          // Only a public static method named CreateFromString is considered; if the type has
          // several such overloads, GetMethod throws AmbiguousMatchException instead of returning
          // null.
          System.Reflection.MethodInfo mi = type == null ? null : type.GetMethod("CreateFromString", System.Reflection.BindingFlags.Static |
                                                            System.Reflection.BindingFlags.Public);
          // The return-type check makes the cast below succeed; the target method must take
          // exactly one string, because Item2 is passed as its only argument.
          if (mi != null && !mi.ContainsGenericParameters && typeof(IPointFilter<a>).IsAssignableFrom(mi.ReturnType))
          { return (IPointFilter<a>)mi.Invoke(null, new object[] { typeNameAndArgument.Item2 }); } }
        // Reached when parsing fails, when the type is not found, or when the method does not
        // match; raises an argument exception with the given message and a quotation that carries
        // the input under the name data.
        return Utility.ReflectionUtils.raiseReflectiveArgumentException<IPointFilter<a>>(Microsoft.FSharp.Quotations.FSharpExpr.Cast<string>(Microsoft.FSharp.Quotations.FSharpExpr.Deserialize40(typeof(PointsLib.Closures.FilterParsers), new Type[] { typeof(string), typeof(Tuple<,>), typeof(Tuple<,,,,>), typeof(int) }, new Type[] { }, new Microsoft.FSharp.Quotations.FSharpExpr[] { Microsoft.FSharp.Quotations.FSharpExpr.ValueWithName<string>(data, "data") }, new byte[] { 1, 1, 48, 1, 0, 1, 1, 49, 1, 1, 50, 1, 1, 51, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 60, 68, 58, 92, 65, 110, 97, 108, 121, 115, 105, 115, 92, 83, 111, 117, 114, 99, 101, 92, 70, 83, 104, 97, 114, 112, 76, 105, 98, 114, 97, 114, 105, 101, 115, 92, 80, 111, 105, 110, 116, 115, 70, 83, 104, 97, 114, 112, 92, 70, 105, 108, 116, 101, 114, 105, 110, 103, 46, 102, 115, 0, 128, 177, 5, 3, 1, 2, 0, 1, 0, 0, 1, 0, 8, 1, 1, 2, 2, 1, 1, 1, 2, 0, 1, 0, 1, 1, 2, 3, 1, 1, 1, 2, 0, 1, 0, 1, 1, 2, 4, 1, 0, 1, 1, 2, 4, 1, 0, 1, 1, 2, 4, 1, 0, 1, 1, 2, 4, 1, 0, 0, 0, 0, 1, 0, 12, 5, 1, 1, 2, 0, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 3, 1, 1, 1, 2, 0, 1, 0, 1, 1, 2, 4, 1, 0, 1, 1, 2, 4, 1, 0, 1, 1, 2, 4, 1, 0, 1, 1, 2, 4, 1, 0, 0, 0, 1, 0, 12, 6, 1, 1, 2, 0, 1, 0, 0, 0, 1, 0, 20, 128, 238, 1, 1, 2, 4, 1, 0, 0, 0, 1, 0, 20, 48, 1, 1, 2, 4, 1, 0, 0, 0, 1, 0, 20, 128, 238, 1, 1, 2, 4, 1, 0, 0, 0, 1, 0, 20, 52, 1, 1, 2, 4, 1, 0, 0, 0, 0, 0, 0 })), "Supplied string could not be parsed into a valid filter.");
      }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    static class FilterParsing
    { [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
      internal static Microsoft.FSharp.Core.FSharpFunc<FParsec.CharStream<Microsoft.FSharp.Core.Unit>, FParsec.Reply<string>> charSnippet
      { get { return PointsLib.Closures.FilterParsers.charSnippet; } }
      /// <summary>
      /// Both properties return the parser values held in FilterParsers, so every caller shares the
      /// same parser objects.
      /// </summary>
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Value)]
      internal static Microsoft.FSharp.Core.FSharpFunc<FParsec.CharStream<Microsoft.FSharp.Core.Unit>, FParsec.Reply<FilterSelection>> parseFilterSelection
      { get { return PointsLib.Closures.FilterParsers.parseFilterSelection; } }
      /// <summary>
      /// Above is the default branch, so any tag other than Below and StandardDev yields "Above".
      /// </summary>
      internal static string createFilterSelectionString(FilterSelection selection)
      { switch (selection.Tag)
        { case FilterSelection.Tags.Below:
            return "Below";
          case FilterSelection.Tags.StandardDev:
            return "StandardDev";
          default:
            return "Above"; } }

      [Serializable()]
      internal sealed class CommentCharTest : Microsoft.FSharp.Core.FSharpFunc<char, bool>
      { [System.Diagnostics.DebuggerNonUserCode()]
        internal CommentCharTest() { }
        /// <summary>
        /// True for every character except '#'.
        /// </summary>
        public override bool Invoke(char c)
        { return !(c == '#'); }
        internal static readonly CommentCharTest Instance = new CommentCharTest(); }
    }

    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class Filtering
    { public static Microsoft.FSharp.Core.FSharpFunc<a, Microsoft.FSharp.Core.FSharpFunc<a, bool>> filterOperator<a>(FilterSelection selection)
      { switch (selection.Tag)
        { case FilterSelection.Tags.Above:
            return GreaterThanFunc<a>.Instance;
          // The returned closure is curried, so applying x and then y tests x < y; with Below,
          // applying 2 and then 5 gives true.
          case FilterSelection.Tags.Below:
            return LessThanFunc<a>.Instance;
          // StandardDev has no comparison here: it leaves the switch and reaches the
          // MatchFailureException, as does any tag that is not listed.
          case FilterSelection.Tags.StandardDev:
            break; } throw new Microsoft.FSharp.Core.MatchFailureException("D:\\Analysis\\Source\\FSharpLibraries\\PointsFSharp\\Filtering.fs", 21, 8); }
      /// <summary>
      /// Above and Below map to localised threshold labels; StandardDev and any other tag return an
      /// empty string.
      /// </summary>
      public static string filterSelectionDisplayString(FilterSelection selection)
      { switch (selection.Tag)
        { case FilterSelection.Tags.Above:
            return LocalisationLib.Filtering.THRESHOLD_GREATER_THAN;
          case FilterSelection.Tags.Below:
            return LocalisationLib.Filtering.THRESHOLD_LESS_THAN;
          case FilterSelection.Tags.StandardDev:
            break; } return ""; }

      [Serializable()]
      internal sealed class GreaterThanFunc<a> : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<a, a, bool>
      { [System.Diagnostics.DebuggerNonUserCode()]
        internal GreaterThanFunc() { }
        /// <summary>
        /// Uses F# generic comparison, so values of type a must be comparable at runtime; for 5.0
        /// and 3.0 the result is true.
        /// </summary>
        public override bool Invoke(a x, a y)
        { return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericGreaterThanIntrinsic<a>(x, y); }
        internal static readonly GreaterThanFunc<a> Instance = new GreaterThanFunc<a>(); }

      [Serializable()]
      internal sealed class LessThanFunc<a> : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<a, a, bool>
      { [System.Diagnostics.DebuggerNonUserCode()]
        internal LessThanFunc() { }
        /// <summary>
        /// Mirrors GreaterThanFunc with the comparison reversed; for 5.0 and 3.0 the result is
        /// false.
        /// </summary>
        public override bool Invoke(a x, a y)
        { return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<a>(x, y); }
        /// <summary>
        /// Each closed type a gets its own instance, because static fields are created separately
        /// for every generic instantiation.
        /// </summary>
        internal static readonly LessThanFunc<a> Instance = new LessThanFunc<a>(); }
    }
}
