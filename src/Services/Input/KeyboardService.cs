/*
 * Hands each frame's key presses to the pushed keyboard handlers, highest priority first and, at
 * equal priority, the most recently pushed first. Every binding of a handler whose key went down
 * runs; a handler whose fallthrough is Never then keeps the keys from all handlers after it.
 */
using System.Collections.Generic;
using System.Linq;
using MideTra.Services;

namespace Game.Services.Input
{
    public class KeyboardService : IUpdateService
    {
        private List<IKeyboardHandler> _handlers;

        public void Initialize()
        {
            _handlers = new List<IKeyboardHandler>();
        }

        public void Release()
        {
            _handlers = null;
        }

        public void PushHandler(IKeyboardHandler handler)
        {
            _handlers.Add(handler);
        }

        public void RemoveHandler(IKeyboardHandler handler)
        {
            _handlers.Remove(handler);
        }

        public void Update()
        {
            // Only Pressed bindings exist, so nothing can fire on a frame without a key going down.
            if (!UnityEngine.Input.anyKeyDown)
            {
                return;
            }

            // A snapshot, since callbacks may push or remove handlers; OrderBy keeps the reversed
            // push order among equal priorities.
            var ordered = Enumerable.Reverse(_handlers)
                .Select(handler => handler.GetKeyHandler())
                .Where(keyhandler => keyhandler != null)
                .OrderByDescending(keyhandler => keyhandler.priority)
                .ToList();

            foreach (var keyhandler in ordered)
            {
                var inputs = keyhandler.keyhandlers;
                if (inputs != null)
                {
                    foreach (var input in inputs.ToList())
                    {
                        input.RunIfPressed();
                    }
                }

                if (keyhandler.fallthrough == KeyboardHandler.Fallthrough.Never)
                {
                    break;
                }
            }
        }
    }
}
