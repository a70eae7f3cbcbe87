/*
 * Plays its configured UI sound through the game's shared audio service as soon as a pointer is
 * pressed on this object, not on release.
 */
using UnityEngine;
using UnityEngine.EventSystems;


namespace Assets.Code.Music
{
   public class PlayUISound : MonoBehaviour, IPointerDownHandler
   {
      [SerializeField] public UIEffectType EffectCategory = UIEffectType.ButtonClick; 

      /*
       * The way handlers got set up originally (clicked on which object) the time between the
       * mouse going down and coming up on a button, we didn't do anything.  This should account
       * for that case.
       */
      public void OnPointerDown(PointerEventData eventData)
      {
         Game.Game.serv.audio.PlayUISFX(EffectCategory);
      }
     
   }
}
