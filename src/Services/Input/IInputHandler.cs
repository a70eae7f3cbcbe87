/*
 * Receives touch, zoom, pan and cancel input, each returning a bool, and is told when it becomes
 * active or inactive. The zoom position is nullable, so a zoom can arrive without a point.
 */
using UnityEngine;

namespace Game.Services.Input
{
    public interface IInputHandler
    {
        void OnHandlerActivated();
        void OnHandlerDeactivated();
        bool OnTouch(Vector2 pos, InputPhase phase);
        bool OnZoom(Vector2? pos, float zoom, bool tween);
        bool OnPan(Vector2 delta, bool tween);
        bool OnCancel();
        ReplacementType GetReplacement();
    }
}
