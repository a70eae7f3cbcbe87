using Game.Session;
using UnityEngine;

namespace Game.AI.Actions
{
    // Out-dated action. Expensive and might still be usefull for debugging.
    // Will at least maintain hierarchy of actions in editor
    public class ActionDebugText : GameAction
    {
        /// <summary>
        /// Kept and copied by Clone, but OnStarted never reads it.
        /// </summary>
        public string text;

        public ActionDebugText() : this(string.Empty)
        {
        }

        public ActionDebugText(string text)
        {
            this.text = text;
        }

        public override GameAction Clone()
        {
            ActionDebugText newAction = new ActionDebugText();
            newAction.text = this.text;
            return newAction;
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            // The debug branch does nothing, so this action only stops at once with success and
            // keeps its place in the action list.
            if (Game.ctx.schedule.debug)
            {
            }
            Stop(true);
        }
    }
}
