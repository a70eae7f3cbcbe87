/*
 * Extension helpers: vector offsets that return a new vector and leave the receiver as it was, and
 * a pair of helpers that make Unity recompute a RectTransform at once, so a position read later in
 * the same frame reflects the current layout rather than the last frame's.
 */
namespace Game.Util
{
   using UnityEngine;

   public static class VectorExtensions
   {
      /// <summary>
      /// The Vector3 built here converts implicitly to Vector2, which keeps x and y; for example
      /// (1, 2).Add(3, 4) gives (4, 6).
      /// </summary>
      public static Vector2 Add(this Vector2 vec, float x, float y)
      {
         return new Vector3(vec.x + x, vec.y + y);
      }

      /// <summary>
      /// Offsets only x and y; z carries over unchanged.
      /// </summary>
      public static Vector3 Add(this Vector3 vec, float x, float y)
      {
         return new Vector3(vec.x + x, vec.y + y, vec.z);
      }

      public static Vector3 Add(this Vector3 vec, float x, float y, float z)
      {
         return new Vector3(vec.x + x, vec.y + y, vec.z + z);
      }

      public static Vector3 SetZ(this Vector3 vec, float z)
      {
         return new Vector3(vec.x, vec.y, z);
      }
   }

   public static class UnityKluges
   {
      /**
       * Unity actually updates RectTransforms on the next frame, not immediately.
       * In addition, RectTransforms can be the source for ParticleSystem positions.
       * Why does this matter to us?  We "do UI first, simulate s'new" and created
       * a new InternalParticle on every UpdateParticles call.  With reparenting,
       * we are kluging the localPosition of the spawning particle to be some
       * random stale position.  If we did "simulate s'new first, UI later"
       * then the localPosition wouldn't have had time to update.
       *
       * This didn't exist in Unity 5.3, but it does in Unity 2017.
       * It's also a source of potential extra operations, but we have no hard evidence if
       * it's actually hurting performance.
       */
      public static void KlugeGoddamnUnity2017LocalPositionBug(this GameObject go)
      {
         // Objects without a RectTransform are skipped, so this can be called on any GameObject.
         RectTransform rect = go.GetComponent<RectTransform>();
         if (rect != null)
         {
            rect.ForceUpdateRectTransforms();
         }
      }

      public static void KlugeGoddamnUnity2017LocalPositionBug(this RectTransform rect)
      {
         if (rect != null)
         {
            rect.ForceUpdateRectTransforms();
         }
      }
   }
}
