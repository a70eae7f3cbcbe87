/*
 * Maps UI effect types to audio clips for one AudioSource and plays them on request. Start builds
 * a lookup from the inspector's Clips list. PlayFX reports whether this component owns the type,
 * which lets the mixer try several of these in turn until one answers. The static lists group
 * interchangeable variants of one action, such as four construction snaps, for callers to pick
 * from.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


using MideTra.Serializer;
using Game.Util;

namespace Assets.Code.Music
{
   /// <summary>
   /// Compares by value and hashes to the underlying integer, so each distinct enum value gets its
   /// own hash.
   /// </summary>
   public class UIEffectTypeComparator : IEqualityComparer<UIEffectType>
   {
      public bool Equals(UIEffectType x, UIEffectType y)
      {
         return x == y;
      }

      public int GetHashCode(UIEffectType t)
      {
         return (int)t;
      }
   }

   public class UIEffects : MonoBehaviour
   {
      // lists of effects that can be played back at random
      public static readonly List<UIEffectType> CONSTRUCTION_SNAP = new List<UIEffectType>() {
         UIEffectType.ConstructionSnap1,
         UIEffectType.ConstructionSnap2,
         UIEffectType.ConstructionSnap3,
         UIEffectType.ConstructionSnap4
      };

      public static readonly List<UIEffectType> BULLDOZER_SNAP = new List<UIEffectType>() {
         UIEffectType.BulldozerSnap1,
         UIEffectType.BulldozerSnap2,
         UIEffectType.BulldozerSnap3,
         UIEffectType.BulldozerSnap4
      };

      public static readonly List<UIEffectType> ADDPOWER_SNAP = new List<UIEffectType>() {
         UIEffectType.AddPowerSnap1,
         UIEffectType.AddPowerSnap2,
         UIEffectType.AddPowerSnap3,
         UIEffectType.AddPowerSnap4
      };

      public static readonly List<UIEffectType> ADDPHONE_SNAP = new List<UIEffectType>() {
         UIEffectType.AddPhoneSnap1,
         UIEffectType.AddPhoneSnap2,
         UIEffectType.AddPhoneSnap3,
         UIEffectType.AddPhoneSnap4
      };

      public static readonly List<UIEffectType> ADDCABLE_SNAP = new List<UIEffectType>() {
         UIEffectType.AddCableSnap1,
         UIEffectType.AddCableSnap2,
         UIEffectType.AddCableSnap3,
         UIEffectType.AddCableSnap4
      };

      public static readonly List<UIEffectType> ADDWATER_SNAP = new List<UIEffectType>() {
         UIEffectType.AddWaterSnap1,
         UIEffectType.AddWaterSnap2,
         UIEffectType.AddWaterSnap3,
         UIEffectType.AddWaterSnap4
      };

      public static readonly List<UIEffectType> ADDGAS_SNAP = new List<UIEffectType>() {
         UIEffectType.AddGasSnap1,
         UIEffectType.AddGasSnap2,
         UIEffectType.AddGasSnap3,
         UIEffectType.AddGasSnap4
      };

      /// <summary>
      /// Has five variants, where the other snap groups have four.
      /// </summary>
      public static readonly List<UIEffectType> ADDHVAC_SNAP = new List<UIEffectType>() {
         UIEffectType.AddHVACSnap1,
         UIEffectType.AddHVACSnap2,
         UIEffectType.AddHVACSnap3,
         UIEffectType.AddHVACSnap4,
         UIEffectType.AddHVACSnap5
      };

      /// <summary>
      /// The destroy groups have three variants each.
      /// </summary>
      public static readonly List<UIEffectType> DESTROY_MAJOR = new List<UIEffectType>() {
         UIEffectType.DestroyDeleteMajor1,
         UIEffectType.DestroyDeleteMajor2,
         UIEffectType.DestroyDeleteMajor3
      };

      public static readonly List<UIEffectType> DESTROY_MINOR = new List<UIEffectType>() {
         UIEffectType.DestroyDeleteMinor1,
         UIEffectType.DestroyDeleteMinor2,
         UIEffectType.DestroyDeleteMinor3
      };

      #region UIEffects clips

      /// <summary>
      /// Inspector entries pairing an effect type with its clip; each type may appear only once.
      /// </summary>
      public List<UIEffectClip> Clips;      

      #endregion

      private Dictionary<UIEffectType, AudioClip> _clips;

      private AudioSource _source;

      private void Start()
      {
         _source = GetComponent<AudioSource>();
         _clips = new Dictionary<UIEffectType, AudioClip>(new UIEffectTypeComparator());

         foreach (UIEffectClip fx in Clips)
         {
            // Dictionary.Add throws on a duplicate key, so a repeated type in Clips stops Start
            // partway and leaves later entries unregistered.
            _clips.Add(fx.fx, fx.clip);
         }
      }

      /**
       * Play the associated clip, if present.
       *
       * @return true if the clip was found and played; false otherwise
       */
      internal bool PlayFX(UIEffectType fx)
      {
         AudioClip clip = _clips.FindOrNull(fx);
         // A type this component does not own returns false so the mixer can move on to the next
         // source.
         if (clip == null)
         {
            return false;
         }

         // PlayOneShot lets overlapping effects mix on the same source instead of cutting each
         // other off.
         _source.PlayOneShot(clip);
         return true;
      }
   }
}
