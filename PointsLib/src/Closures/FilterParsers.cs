namespace PointsLib.Closures
{
    using FParsec;
    using Microsoft.FSharp.Core;
    using PointsLib.Filtering;

    /// <summary>
    /// The FParsec parsers of the filter text.
    /// </summary>
    internal static class FilterParsers
    {
        /// <summary>
        /// The snippet between "#" marks: one or more characters other than '#', then the closing
        /// '#', which is dropped.
        /// </summary>
        internal static readonly FSharpFunc<CharStream<Unit>, Reply<string>> charSnippet =
            Primitives.op_DotGreaterGreater(CharParsers.many1Satisfy<Unit>(FilterParsing.CommentCharTest.Instance), CharParsers.skipChar<Unit>('#'));

        /// <summary>
        /// "Above", "Below" or "StandardDev", the names createFilterSelectionString writes.
        /// </summary>
        internal static readonly FSharpFunc<CharStream<Unit>, Reply<FilterSelection>> parseFilterSelection =
            Primitives.choice(new[]
            {
                CharParsers.stringReturn<FilterSelection, Unit>("Above", FilterSelection.Above),
                CharParsers.stringReturn<FilterSelection, Unit>("Below", FilterSelection.Below),
                CharParsers.stringReturn<FilterSelection, Unit>("StandardDev", FilterSelection.StandardDev),
            });
    }
}
