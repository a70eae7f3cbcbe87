/*
 * Routes sound requests to the right component. UI effects go to whichever UIEffects first owns
 * the type, searching the objects of this mixer's AudioSource fields. Character reactions go to
 * the CharacterEffects beside the CharacterFX source. Start must run before either call.
 */
using System.Collections.Generic;
using System.Linq;

using MideTra.Serializer;

using UnityEngine;

using Game.Session.Entities;
using Game.Session.Entities.Data;


namespace Assets.Code.Music
{
   public class UIEffectsMixer : MonoBehaviour 
   {
      #region Audio sources

      [SerializeField] public AudioSource ClickFX;
      [SerializeField] public AudioSource EventFX;

      [SerializeField] public AudioSource BuildFX;
      [SerializeField] public AudioSource UIFX;
      [SerializeField] public AudioSource CharacterFX;

      #endregion

      private List<UIEffects> _allUIFX;
      private CharacterEffects _charFX;

      private int _allFXCount;

      private void Start()
      {
         _charFX = CharacterFX.gameObject.GetComponent<CharacterEffects>();

         // Collects every AudioSource member by reflection, drops unassigned ones, and takes the
         // UIEffects on each source's object, in member order, dropping objects without one.
         _allUIFX = TypeUtils.GetMembersByType<AudioSource>(this)
            .Select(member => TypeUtils.GetValue(member, this) as AudioSource)
            .Where(source => source != null)
            .Select(source => source.gameObject.GetComponent<UIEffects>())
            .Where(effects => effects != null)
            .ToList();

         _allFXCount = _allUIFX.Count;
      }

      /**
       * Assuming a one-to-one mapping between UIEffects and UIEffectTypes, we either
       * play the effect or log a warning if the effect is missing.
       */
      public void PlayUIFX(UIEffectType fx)
      {
         // Stops at the first component that plays the type, so if two register the same type the
         // earlier one wins.
         for (int i = 0; i < _allFXCount; i++)
         {
            if (_allUIFX[i].PlayFX(fx))
            {
               return;
            }
         }

         Logger.Warning("No AudioClip registered for UI effect: " + fx);
      }

      public void PlayCharacterFX(Entity e, bool happy)
      {
         // Entities that are not residents make no sound.
         if (e.components.peep == null)
         {
            return;
         }

         bool male = e.data.peep.gender == Gender.M;
         bool child = e.config.peep.child;
         // The entity id keeps each resident's voice the same every time.
         int id = e.id;

         _charFX.PlayCharacterFX(male, child, happy, id);
      }
   }
}
