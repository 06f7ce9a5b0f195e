/*
 * Exposes one shared builder instance per builder type through a nested static class, both classes
 * marked as F# modules.
 */
namespace PointsLib.Closures
{
    using Microsoft.FSharp.Core;
    using PointsLib.Expressions;

    /// <summary>
    /// The shared computation-expression builders.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Builders
    {
        [CompilationMapping(SourceConstructFlags.Module)]
        public static class ComputationBuilders
        {
            /// <summary>
            /// Get-only with an initializer, so it is created once and every caller receives the
            /// same instance.
            /// </summary>
            public static MaybeBuilder Maybe { get; } = new MaybeBuilder();

            public static PassFailBuilder PassFail { get; } = new PassFailBuilder();
        }
    }
}
