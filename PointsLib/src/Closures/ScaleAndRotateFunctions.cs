/*
 * Exposes operations on a transform held as a single quaternion as F# function objects, plus a
 * helper that turns a transformed vector into a four-element array. The nested classes apply the
 * transform to a coordinate, multiply two transforms, convert to and from a VectorNd, and fit one
 * from point correspondences. None of them keeps state, so each offers a single shared Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MathsLib;
using Microsoft.FSharp.Core;
using PointsLib;

namespace PointsLib.Closures
{
  internal static class  ScaleAndRotateFunctions
  {
    /// <summary>
    /// Applies the transform to vec once per component, three calls in all, and appends 0.0 so the
    /// result reads as a direction with no translation. For example, a transform that maps vec to
    /// (1, 2, 3) yields {1, 2, 3, 0}.
    /// </summary>
    internal static double [] ToHomogeneousArray (PointsLib.Maths.ScaleAndRotate @this, Vector3d vec)
    {
      return new double [] {(@this.Apply(vec).X), (@this.Apply(vec).Y), (@this.Apply(vec).Z), 0.0};
    }

    [Serializable]
    internal sealed class ApplyCoordinateFunc : OptimizedClosures.FSharpFunc<PointsLib.Maths.ScaleAndRotate, I3DCoordinate, I3DCoordinate>
    {
      internal ApplyCoordinateFunc ()
      {
      }
      public override I3DCoordinate Invoke (PointsLib.Maths.ScaleAndRotate transform, I3DCoordinate point)
      {
        return transform.Apply(point);
      }
      internal static readonly ApplyCoordinateFunc Instance = new ApplyCoordinateFunc();
    }

    [Serializable]
    internal sealed class MultiplyFunc : OptimizedClosures.FSharpFunc<PointsLib.Maths.ScaleAndRotate, PointsLib.Maths.ScaleAndRotate, PointsLib.Maths.ScaleAndRotate>
    {
      internal MultiplyFunc ()
      {
      }
      public override PointsLib.Maths.ScaleAndRotate Invoke (PointsLib.Maths.ScaleAndRotate a, PointsLib.Maths.ScaleAndRotate b)
      {
        // Each transform lives entirely in its quaternion, so combining them is one quaternion
        // product with a on the left. Quaternion products do not commute, so swapping a and b can
        // give a different transform.
        return new PointsLib.Maths.ScaleAndRotate(a.quaternion.Multiply(b.quaternion));
      }
      internal static readonly MultiplyFunc Instance = new MultiplyFunc();
    }

    [Serializable]
    internal sealed class ToVectorNdFunc : FSharpFunc<PointsLib.Maths.ScaleAndRotate, VectorNd>
    {
      internal ToVectorNdFunc ()
      {
      }
      public override VectorNd Invoke (PointsLib.Maths.ScaleAndRotate transform)
      {
        return PointsLib.Maths.ScaleAndRotate.ToVectorNd(transform);
      }
      internal static readonly ToVectorNdFunc Instance = new ToVectorNdFunc();
    }

    [Serializable]
    internal sealed class FromVectorNdFunc : FSharpFunc<VectorNd, PointsLib.Maths.ScaleAndRotate>
    {
      internal FromVectorNdFunc ()
      {
      }
      public override PointsLib.Maths.ScaleAndRotate Invoke (VectorNd vector)
      {
        // Reverses ToVectorNdFunc, building the transform back from its vector form.
        return PointsLib.Maths.ScaleAndRotate.FromVectorNd(vector);
      }
      internal static readonly FromVectorNdFunc Instance = new FromVectorNdFunc();
    }

    [Serializable]
    internal sealed class FromCorrespondencesFunc : FSharpFunc<IEnumerable<Tuple<I3DCoordinate, I3DCoordinate>>, PointsLib.Maths.ScaleAndRotate>
    {
      internal FromCorrespondencesFunc ()
      {
      }
      public override PointsLib.Maths.ScaleAndRotate Invoke (IEnumerable<Tuple<I3DCoordinate, I3DCoordinate>> correspondences)
      {
        // Each tuple pairs two coordinates, and FromCors does the fit from them.
        return PointsLib.Maths.ScaleAndRotate.FromCors(correspondences);
      }
      internal static readonly FromCorrespondencesFunc Instance = new FromCorrespondencesFunc();
    }
  }
}
