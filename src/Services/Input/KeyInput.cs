/*
 * One key binding: a key, given directly or through a KeyAction and its default key, and the
 * callback it runs. Pressed bindings fire on the frame the key goes down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Services.Input
{
    public class KeyInput
    {
        public enum PressType
        {
            Pressed,
        }

        /// <summary>
        /// Default key of each action that has one; an action missing here never fires.
        /// </summary>
        private static readonly Dictionary<KeyAction, KeyCode> DEFAULT_BINDINGS = new Dictionary<KeyAction, KeyCode>
        {
            { KeyAction.SpeedPauseToggle, KeyCode.Space },
            { KeyAction.SpeedStandard, KeyCode.Alpha1 },
            { KeyAction.SpeedFast, KeyCode.Alpha2 },
            { KeyAction.ToggleUI, KeyCode.Tab },
            { KeyAction.ShowGround, KeyCode.Home },
            { KeyAction.CycleCamera, KeyCode.V },
            { KeyAction.Save, KeyCode.F5 },
            { KeyAction.Deleter, KeyCode.B },
            { KeyAction.NewFloor, KeyCode.N },
            { KeyAction.Elevator, KeyCode.E },
            { KeyAction.ToggleNotifReport, KeyCode.R },
        };

        private readonly KeyCode _key;
        private readonly Action _callback;

        /// <summary>
        /// Pressed is the only press type.
        /// </summary>
        public KeyInput(KeyCode key, Action callback, PressType press = PressType.Pressed)
        {
            _key = key;
            _callback = callback;
        }

        public KeyInput(KeyAction action, Action callback, PressType press = PressType.Pressed)
            : this(DEFAULT_BINDINGS.TryGetValue(action, out KeyCode key) ? key : KeyCode.None, callback, press)
        {
        }

        /// <summary>
        /// Runs the callback when the key went down this frame.
        /// </summary>
        public void RunIfPressed()
        {
            if (_key != KeyCode.None && UnityEngine.Input.GetKeyDown(_key))
            {
                _callback();
            }
        }
    }
}
