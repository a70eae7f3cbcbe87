/*
 * A keyboard handler with a fixed priority, binding list and fallthrough rule.
 */
using System.Collections.Generic;

namespace Game.Services.Input
{
    public class BasicKeyboardHandler : KeyboardHandler
    {
        private readonly Priority _priority;
        private readonly Fallthrough _fallthrough;
        private List<KeyInput> _keyhandlers;

        /// <summary>
        /// By default no key reaches a handler of lower priority.
        /// </summary>
        public BasicKeyboardHandler(Priority priority, List<KeyInput> keyhandlers, Fallthrough fallthrough = Fallthrough.Never)
        {
            _priority = priority;
            _keyhandlers = keyhandlers;
            _fallthrough = fallthrough;
        }

        public override Priority priority { get { return _priority; } }
        public override List<KeyInput> keyhandlers { get { return _keyhandlers; } }
        public override Fallthrough fallthrough { get { return _fallthrough; } }

        public override void Reset()
        {
            _keyhandlers = null;
        }
    }
}
