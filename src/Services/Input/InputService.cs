/*
 * Keeps the stack of input handlers (the input modes) and, each frame, lets its input sources turn
 * the engine's pointer input into calls on the handler on top. Only the top handler is active: it
 * is deactivated when another goes over it or it is popped, and activated again when it comes back
 * on top. Pushing a handler that reports the same replacement type as the top one replaces it
 * instead of stacking a second one.
 */
using System.Collections.Generic;
using MideTra.Services;
using UnityEngine;

namespace Game.Services.Input
{
    public class InputService : IUpdateService
    {
        /// <summary>
        /// Used when the screen reports no density.
        /// </summary>
        private const float DEFAULT_DPI = 96f;

        private List<IInputHandler> _handlers;
        private List<InputSource> _sources;
        private float _lastInputTime;

        public float dpi
        {
            get { return Screen.dpi > 0f ? Screen.dpi : DEFAULT_DPI; }
        }

        public float secondsSinceLastInput
        {
            get { return Time.realtimeSinceStartup - _lastInputTime; }
        }

        public void Initialize()
        {
            _handlers = new List<IInputHandler>();
            _sources = new List<InputSource> { new DesktopInputSource() };
            _sources.ForEach(source => source.Initialize(this));
            _lastInputTime = Time.realtimeSinceStartup;
        }

        public void Release()
        {
            Flush();
            _sources.ForEach(source => source.Release());
            _sources = null;
            _handlers = null;
        }

        public void Update()
        {
            for (int i = 0, count = _sources.Count; i < count; i++)
            {
                if (_sources[i].Update())
                {
                    _lastInputTime = Time.realtimeSinceStartup;
                }
            }
        }

        /// <summary>
        /// Null when the stack is empty.
        /// </summary>
        public IInputHandler Peek()
        {
            return _handlers.Count > 0 ? _handlers[_handlers.Count - 1] : null;
        }

        public void Push(IInputHandler handler)
        {
            var top = Peek();
            var replacement = handler.GetReplacement();
            if (top != null && replacement != ReplacementType.None && top.GetReplacement() == replacement)
            {
                Replace(handler);
                return;
            }

            if (top != null)
            {
                top.OnHandlerDeactivated();
            }
            _handlers.Add(handler);
            handler.OnHandlerActivated();
        }

        public void Pop()
        {
            var top = Peek();
            if (top == null)
            {
                return;
            }

            _handlers.RemoveAt(_handlers.Count - 1);
            top.OnHandlerDeactivated();

            var next = Peek();
            if (next != null)
            {
                next.OnHandlerActivated();
            }
        }

        /// <summary>
        /// Swaps the top handler for this one; the one beneath is not woken in between.
        /// </summary>
        public void Replace(IInputHandler handler)
        {
            var top = Peek();
            if (top != null)
            {
                _handlers.RemoveAt(_handlers.Count - 1);
                top.OnHandlerDeactivated();
            }
            _handlers.Add(handler);
            handler.OnHandlerActivated();
        }

        /// <summary>
        /// Drops every handler, deactivating the active one.
        /// </summary>
        public void Flush()
        {
            var top = Peek();
            _handlers.Clear();
            if (top != null)
            {
                top.OnHandlerDeactivated();
            }
        }
    }
}
