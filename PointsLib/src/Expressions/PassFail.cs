namespace PointsLib.Expressions
{
    using System;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// The outcome of a step that either passes with a value or fails with a reason.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class PassFail<TPass, TFail>
    {
        public static class Tags
        {
            public const int Pass = 0;
            public const int Fail = 1;
        }

        public abstract int Tag { get; }

        public bool IsPass => this.Tag == Tags.Pass;

        public bool IsFail => this.Tag == Tags.Fail;

        public static PassFail<TPass, TFail> NewPass(TPass item) => new Pass(item);

        public static PassFail<TPass, TFail> NewFail(TFail item) => new Fail(item);

        [Serializable]
        public sealed class Pass : PassFail<TPass, TFail>
        {
            internal readonly TPass item;

            internal Pass(TPass item)
            {
                this.item = item;
            }

            public TPass Item => this.item;

            public override int Tag => Tags.Pass;
        }

        [Serializable]
        public sealed class Fail : PassFail<TPass, TFail>
        {
            internal readonly TFail item;

            internal Fail(TFail item)
            {
                this.item = item;
            }

            public TFail Item => this.item;

            public override int Tag => Tags.Fail;
        }
    }

    /// <summary>
    /// The computation-expression builder for options ("maybe"); the code names it but binds through
    /// FSharpOption directly.
    /// </summary>
    [Serializable]
    public sealed class MaybeBuilder
    {
    }

    /// <summary>
    /// The computation-expression builder for PassFail: a Fail stops the chain, a Pass feeds the next step.
    /// </summary>
    [Serializable]
    public sealed class PassFailBuilder
    {
        /// <summary>
        /// Applies binder to a Pass value; passes a Fail on unchanged.
        /// </summary>
        public PassFail<TOut, TFail> Bind<TIn, TFail, TOut>(PassFail<TIn, TFail> input, FSharpFunc<TIn, PassFail<TOut, TFail>> binder) =>
            input is PassFail<TIn, TFail>.Pass pass
                ? binder.Invoke(pass.item)
                : PassFail<TOut, TFail>.NewFail(((PassFail<TIn, TFail>.Fail)input).item);
    }
}
