/*
 * Supplies one shared F# function object per point type that wraps an I2DCoordinate in a new
 * Lexigraphic2D, so F# collection functions can map points to that type.
 */
using PointsLib;
using System;
using Microsoft.FSharp.Core;
namespace PointsLib.Closures
{   
    internal static class Lexigraphic2DFactories
    {
        [Serializable]
        internal sealed class Lexigraphic2DFactory<T> : FSharpFunc<T, Lexigraphic2D> where T: I2DCoordinate
        {
            internal Lexigraphic2DFactory()
            {
            }

            public override Lexigraphic2D Invoke(T point)
            {
                return new Lexigraphic2D(point);
            }

            /// <summary>
            /// Created once for each T when the generic type is first used; the factory holds no
            /// state.
            /// </summary>
            internal static readonly Lexigraphic2DFactory<T> Instance = new Lexigraphic2DFactory<T>();
        }
    }
}
