/*
 * A set of key bindings with a priority among the pushed handlers and a rule for whether the keys
 * go on to handlers of lower priority.
 */
using System.Collections.Generic;

namespace Game.Services.Input
{
    public abstract class KeyboardHandler
    {
        /// <summary>
        /// Higher values are asked first.
        /// </summary>
        public enum Priority
        {
            Lowest,
            LowKeyboardShortcuts,
            HighNonModalDialog,
            HighestModalDialog,
        }

        /// <summary>
        /// Continue is another name for Always, and Stop for Never.
        /// </summary>
        public enum Fallthrough
        {
            Always,
            Never,
            Continue = Always,
            Stop = Never,
        }

        public abstract Priority priority { get; }
        public abstract List<KeyInput> keyhandlers { get; }
        public abstract Fallthrough fallthrough { get; }

        /// <summary>
        /// Called when the handler goes away; it drops its bindings.
        /// </summary>
        public abstract void Reset();
    }
}
