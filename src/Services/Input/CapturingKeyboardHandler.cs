/*
 * Takes every key while its condition holds, for example while a text field has focus, so typing
 * triggers no shortcut; otherwise keys pass through untouched.
 */
using System;
using System.Collections.Generic;

namespace Game.Services.Input
{
    public class CapturingKeyboardHandler : KeyboardHandler
    {
        private static readonly List<KeyInput> NO_KEYS = new List<KeyInput>();

        private Func<bool> _capturing;

        public CapturingKeyboardHandler(Func<bool> capturing)
        {
            _capturing = capturing;
        }

        public override Priority priority { get { return Priority.HighestModalDialog; } }
        public override List<KeyInput> keyhandlers { get { return NO_KEYS; } }

        public override Fallthrough fallthrough
        {
            get { return (_capturing != null && _capturing()) ? Fallthrough.Never : Fallthrough.Always; }
        }

        public override void Reset()
        {
            _capturing = null;
        }
    }
}
