/*
 * The music component on the scene's MusicPlayer object. It keeps the master music and effects
 * volumes and one volume per music track channel, and starts the tracks on request. Sound output
 * belongs to the engine, so the component only holds these values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Music
{
   public class MusicPlayer : MonoBehaviour
   {
      private float _musicVolume = 1f;
      private float _sfxVolume = 1f;

      /// <summary>
      /// Volume per track channel; a channel is added when its volume is first set.
      /// </summary>
      private readonly Dictionary<int, float> _trackVolumes = new Dictionary<int, float>();

      private bool _playing;

      public float GetMusicVolume()
      {
         return _musicVolume;
      }

      public void SetMusicVolume(float volume)
      {
         _musicVolume = Mathf.Clamp01(volume);
      }

      public float GetSFXVolume()
      {
         return _sfxVolume;
      }

      public void SetSFXVolume(float volume)
      {
         _sfxVolume = Mathf.Clamp01(volume);
      }

      public void SetVolume(int channel, float volume)
      {
         _trackVolumes[channel] = Mathf.Clamp01(volume);
      }

      public void StartAllTracks()
      {
         _playing = true;
      }
   }
}
