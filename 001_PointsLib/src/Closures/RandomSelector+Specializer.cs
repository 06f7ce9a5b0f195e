namespace PointsLib.Closures
{
    using System;
    using System.Reflection;
    using Microsoft.FSharp.Core;

    internal static partial class RandomSelector
    {
        /// <summary>
        /// SelectRandom over any randomness source of type b that has an int Next(int) method.
        /// </summary>
        [Serializable]
        internal sealed class DynamicRandomSpecializer<b> : FSharpTypeFunc
        {
            public b ran;

            internal DynamicRandomSpecializer(b ran)
            {
                this.ran = ran;
            }

            public override object Specialize<a>()
            {
                Random random = this.ran as Random ?? new NextAdapter(this.ran);
                return FuncConvert.FromFunc<a[], a[], int, a[]>((possible, keep, n) => SelectRandom(random, possible, keep, n));
            }
        }

        /// <summary>
        /// A Random whose Next(int) is the source's own Next(int).
        /// </summary>
        private sealed class NextAdapter : Random
        {
            private readonly object source;
            private readonly MethodInfo next;

            internal NextAdapter(object source)
            {
                this.source = source;
                this.next = source.GetType().GetMethod("Next", new[] { typeof(int) })
                    ?? throw new ArgumentException("The randomness source has no Next(int) method.", nameof(source));
            }

            public override int Next(int maxValue) => (int)this.next.Invoke(this.source, new object[] { maxValue });
        }
    }
}
