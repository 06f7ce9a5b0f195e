/*
 * Wraps operations on a rotation-and-uniform-scale-plus-translation transform as F# function
 * objects, so they can be passed to code that takes FSharpFunc values. A static helper builds such
 * a transform from a point and two vectors. The nested classes apply a transform to a coordinate,
 * compose two transforms, convert to and from a VectorNd, fit one from point correspondences, or
 * build a pure translation. Each class except TransformVectorFunc exposes one shared Instance,
 * while TransformVectorFunc reads its transform from a public field that must be set before
 * Invoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MathsLib;
using Microsoft.FSharp.Core;
using PointsLib;

namespace PointsLib.Closures
{
  internal static class  RigidTimesScalingFunctions
  {
    /// <summary>
    /// The scale is the length of vec1 divided by the length of vec0, the rotation comes from
    /// FromVectors given the X and Y unit axes and the two vectors, and p becomes the translation.
    /// For example, |vec0| = 2 and |vec1| = 6 give scale 3. A zero-length vec0 makes the double
    /// division yield infinity or NaN instead of throwing.
    /// </summary>
    internal static PointsLib.Maths.RigidTimesScaling BuildRigidTimesScaling (I3DCoordinate p, Vector3d vec0, Vector3d vec1)
    {
      double scale = vec1.Magnitude / vec0.Magnitude;
      Quaternion rotation = Quaternion.FromVectors(Vector3d.Xhat, Vector3d.Yhat, vec0, vec1);
      return (new PointsLib.Maths.RigidTimesScaling(scale, rotation, p.AsVector3d()));
    }

    [Serializable]
    internal sealed class TransformVectorFunc : FSharpFunc<Vector3d, double []>
    {
      /// <summary>
      /// The transform to use. It is read on every Invoke, so it must be assigned first, and a
      /// later change affects later calls.
      /// </summary>
      public PointsLib.Maths.RigidTimesScaling @this;

      /// <summary>
      /// Rotates vec by the rotation's versor, then scales it, and never adds the translation, so
      /// the fourth element is 0.0 as for a direction. For example, an identity rotation, scale 2
      /// and vec (1, 0, 0) give {2, 0, 0, 0}.
      /// </summary>
      public override double [] Invoke (Vector3d vec)
      {
        double s = @this.scaleFactor;
        Vector3d dr = @this.rotation.Versor().Rotate(vec);
        Vector3d drs = (dr * s);
        return (new double [] {(drs.X), (drs.Y), (drs.Z), 0.0});
      }
    }

    [Serializable]
    internal sealed class RigidApplyFunc : OptimizedClosures.FSharpFunc<PointsLib.Maths.RigidTimesScaling, I3DCoordinate, I3DCoordinate>
    {
      internal RigidApplyFunc ()
      {
      }
      public override I3DCoordinate Invoke (PointsLib.Maths.RigidTimesScaling transform, I3DCoordinate point)
      {
        return transform.Apply(point);
      }
      /// <summary>
      /// Holds no state, so one shared instance serves all callers.
      /// </summary>
      internal static readonly RigidApplyFunc Instance = new RigidApplyFunc();
    }

    [Serializable]
    internal sealed class ComposeFunc : OptimizedClosures.FSharpFunc<PointsLib.Maths.RigidTimesScaling, PointsLib.Maths.RigidTimesScaling, PointsLib.Maths.RigidTimesScaling>
    {
      internal ComposeFunc ()
      {
      }
      public override PointsLib.Maths.RigidTimesScaling Invoke (PointsLib.Maths.RigidTimesScaling a, PointsLib.Maths.RigidTimesScaling b)
      {
        // Arguments pass through in the order given as a.Compose(b); rotations do not commute in
        // general, so swapping them can change the result.
        return a.Compose(b);
      }
      internal static readonly ComposeFunc Instance = new ComposeFunc();
    }

    [Serializable]
    internal sealed class RigidToVectorNdFunc : FSharpFunc<PointsLib.Maths.RigidTimesScaling, VectorNd>
    {
      internal RigidToVectorNdFunc ()
      {
      }
      public override VectorNd Invoke (PointsLib.Maths.RigidTimesScaling transform)
      {
        // Pairs with RigidFromVectorNdFunc, which performs the reverse conversion.
        return PointsLib.Maths.RigidTimesScaling.ToVectorN(transform);
      }
      internal static readonly RigidToVectorNdFunc Instance = new RigidToVectorNdFunc();
    }

    [Serializable]
    internal sealed class RigidFromVectorNdFunc : FSharpFunc<VectorNd, PointsLib.Maths.RigidTimesScaling>
    {
      internal RigidFromVectorNdFunc ()
      {
      }
      public override PointsLib.Maths.RigidTimesScaling Invoke (VectorNd vector)
      {
        return PointsLib.Maths.RigidTimesScaling.FromVectorN(vector);
      }
      internal static readonly RigidFromVectorNdFunc Instance = new RigidFromVectorNdFunc();
    }

    [Serializable]
    internal sealed class RigidFromCorrespondencesFunc : FSharpFunc<IEnumerable<Tuple<I3DCoordinate, I3DCoordinate>>, PointsLib.Maths.RigidTimesScaling>
    {
      internal RigidFromCorrespondencesFunc ()
      {
      }
      public override PointsLib.Maths.RigidTimesScaling Invoke (IEnumerable<Tuple<I3DCoordinate, I3DCoordinate>> correspondences)
      {
        // Each tuple pairs two coordinates, and FromCors does the fit from them.
        return PointsLib.Maths.RigidTimesScaling.FromCors(correspondences);
      }
      internal static readonly RigidFromCorrespondencesFunc Instance = new RigidFromCorrespondencesFunc();
    }

    [Serializable]
    internal sealed class FromVectorFunc : FSharpFunc<Vector3d, PointsLib.Maths.RigidTimesScaling>
    {
      internal FromVectorFunc ()
      {
      }
      public override PointsLib.Maths.RigidTimesScaling Invoke (Vector3d translation)
      {
        // A pure translation: scale 1.0 and the identity quaternion (w = 1, x = y = z = 0), so
        // points only shift by translation.
        return new PointsLib.Maths.RigidTimesScaling(1.0, new Quaternion(1.0, 0.0, 0.0, 0.0), translation);
      }
      internal static readonly FromVectorFunc Instance = new FromVectorFunc();
    }
  }
}
