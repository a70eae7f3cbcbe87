/*
 * Plays a short voice clip when a resident is clicked or reacts, choosing the list by mood, then
 * age, then sex, and the clip within it by entity id. Start shuffles every list once with a fixed
 * seed, so the order differs from the inspector's but is the same on every run, and the same id
 * always maps to the same clip. PlayCharacterFX needs Start to have run, as it uses the
 * AudioSource found there.
 */
using System.Collections.Generic;
using UnityEngine;
using MideTra.Math;


namespace Assets.Code.Music
{
   public class CharacterEffects : MonoBehaviour
   {
      #region CharacterFX clips

      public List<AudioClip> ChildClick;
      public List<AudioClip> ChildUnhappy;

      public List<AudioClip> FemaleClick;
      public List<AudioClip> FemaleUnhappy;

      public List<AudioClip> MaleClick;
      public List<AudioClip> MaleUnhappy;

      #endregion

      private AudioSource _source;

      private void Start()
      {
         _source = GetComponent<AudioSource>();

         /*
          * Unity's AudioSource has a maximum number of voices, and these clips
          * tend to be shorter in duration than the UIEffects.
          *
          * In order to maximize voices, randomly reorder the clip lists at the
          * start of the game.
          *
          * However, to keep save-games aligned with the playback experience,
          * it's essential to maintain deterministic order, which is why we
          * fix the random seed.
          */
         MideTra.Math.IRandom rng = new MideTra.Math.Xorshift();
         rng.Init(1);

         rng.Shuffle(ChildClick);
         rng.Shuffle(ChildUnhappy);
         rng.Shuffle(FemaleClick);
         rng.Shuffle(FemaleUnhappy);
         rng.Shuffle(MaleClick);
         rng.Shuffle(MaleUnhappy);
      }

      internal void PlayCharacterFX(bool male, bool child, bool happy, int id)
      {
         List<AudioClip> clipGroup;
         if (happy)
         {
            // Children get one list regardless of sex; sex only matters for adults.
            clipGroup = child ? ChildClick : (male ? MaleClick : FemaleClick);
         }
         else
         {
            clipGroup = child ? ChildUnhappy : (male ? MaleUnhappy : FemaleUnhappy);
         }

         if (clipGroup == null || clipGroup.Count == 0)
         {
            Logger.Warning(string.Format("Invalid character fx for params M{0} C{1} H{2} I{3}", male, child, happy, id));
            return;
         }

         // For example id 17 with 5 clips picks index 2.
         int index = id % clipGroup.Count;
         AudioClip clip = clipGroup[index];
         _source.PlayOneShot(clip);
      }
   }
}
