/*
 * Throws ArgumentException or ArgumentNullException named after the value an F# quotation such as
 * <@ x @> captures; neither method ever returns, so the generic T lets a call sit where any value
 * is expected.
 */
namespace PointsLib.Utility
{
    using System;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Quotations;

    /// <summary>
    /// Raises argument exceptions named after the argument a quotation holds.
    /// </summary>
    public static class ReflectionUtils
    {
        private static string argumentName(FSharpExpr expr)
        {
            // A quotation that is no named value gives null, so the exception carries no parameter
            // name.
            FSharpOption<Tuple<object, Type, string>> named = PatternsModule.ValueWithNamePattern(expr);
            return named == null ? null : named.Value.Item3;
        }

        public static T raiseReflectiveArgumentException<T>(FSharpExpr expr, string message) =>
            throw new ArgumentException(message, argumentName(expr));

        public static T raiseReflectiveArgumentNullException<T>(FSharpExpr expr) =>
            throw new ArgumentNullException(argumentName(expr));
    }
}
