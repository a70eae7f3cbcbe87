using MideTra.AI;
using MideTra.Util;
using Game.Session.Entities;

namespace Game.AI
{
    public class GameScriptQueue : ScriptQueue
    {
        // called when the player script is stopped (either from success or failure)
        public Listeners<GameScript, bool, object> OnScriptStopped;

        // shared context among actions in this script
        public GameActionContext context;

        public GameScriptQueue() {
        }

        /// <summary>
        /// Must run before any stop call, since the stop methods invoke OnScriptStopped without a
        /// null check.
        /// </summary>
        public void Initialize(Entity agent) {
            OnScriptStopped = new Listeners<GameScript, bool, object>();
            context = new GameActionContext {
                agent = agent,
            };
        }

        public void Release() {
            // Scripts are stopped before the context is cleared so listeners still see the agent
            // while scripts stop.
            StopAllScripts(true, null);
            context.agent = null;
            context = null;
            OnScriptStopped.Clear();
        }

        // make sure to pass script to OnScriptStopped listeners
        public override void StopCurrentScript(bool success, object context)
        {
            // Assumes the head is a GameScript; a non-GameScript or empty head makes the Name
            // check throw.
            var script = Head as GameScript;

            // on failure, if the script has a name, it's a meaningful script
            // and it means we cannot complete that action, so abort the
            // other actions as well
            if (!success && script.Name != null) {
                // A named script failing clears the whole queue, not just itself.
                base.StopAllScripts(false, context);
            } else {
                base.StopCurrentScript(success, context);
            }

            // Listeners receive the script captured before stopping, since the head has changed by
            // now.
            OnScriptStopped.Invoke(script, success, context);
        }

        public override void StopAllScripts(bool success, object context)
        {
            // Captured first because the base call empties the queue; listeners get it, or null if
            // it was not a GameScript.
            var script = Head;
            base.StopAllScripts(success, context);
            OnScriptStopped.Invoke(script as GameScript, success, context);
        }
    }
}
