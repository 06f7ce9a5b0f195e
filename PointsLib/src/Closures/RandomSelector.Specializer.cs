namespace PointsLib.Closures
{
    using System;
    using Microsoft.FSharp.Core;

    internal static partial class RandomSelector
    {
        /// <summary>
        /// SelectRandom over a randomness source of type b, a Random (such as MailBoxRandom).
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
                Random random = (Random)(object)this.ran;
                return FuncConvert.FromFunc<a[], a[], int, a[]>((possible, keep, n) => SelectRandom(random, possible, keep, n));
            }
        }
    }
}
