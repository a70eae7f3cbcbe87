/*
 * Reads the mouse each frame and drives the top input handler: a left press begins a touch, moves
 * while it is held continue it and its release ends it, moves without a press are hovers; a right
 * click cancels, a middle drag pans and the wheel zooms around the pointer.
 */
using UnityEngine;

namespace Game.Services.Input
{
    internal class DesktopInputSource : InputSource
    {
        /// <summary>
        /// One wheel notch zooms by a factor of 1.1 (see BaseInputMode.OnZoom).
        /// </summary>
        private const float ZOOM_PER_NOTCH = 0.2f;

        private Vector2 _lastPos;
        private bool _down;

        public override void Initialize(InputService service)
        {
            base.Initialize(service);
            _lastPos = UnityEngine.Input.mousePosition;
        }

        /// <summary>
        /// True when the player did anything this frame.
        /// </summary>
        public override bool Update()
        {
            Vector2 pos = UnityEngine.Input.mousePosition;
            bool moved = pos != _lastPos;
            float scroll = UnityEngine.Input.mouseScrollDelta.y;
            IInputHandler handler = _service.Peek();

            if (handler != null)
            {
                if (UnityEngine.Input.GetMouseButtonDown(0))
                {
                    handler.OnTouch(pos, InputPhase.TouchBegan);
                    _down = true;
                }
                else if (moved)
                {
                    handler.OnTouch(pos, _down ? InputPhase.TouchMoved : InputPhase.HoverMoved);
                }

                if (_down && UnityEngine.Input.GetMouseButtonUp(0))
                {
                    handler.OnTouch(pos, InputPhase.TouchEnded);
                    _down = false;
                }

                if (UnityEngine.Input.GetMouseButtonUp(1))
                {
                    handler.OnCancel();
                }

                if (moved && UnityEngine.Input.GetMouseButton(2))
                {
                    handler.OnPan(pos - _lastPos, false);
                }

                if (scroll != 0f)
                {
                    handler.OnZoom(pos, scroll * ZOOM_PER_NOTCH, true);
                }
            }

            _lastPos = pos;
            return moved || scroll != 0f || UnityEngine.Input.anyKeyDown;
        }
    }
}
