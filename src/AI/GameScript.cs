using MideTra.AI;
using System.Collections.Generic;

namespace Game.AI
{

    /// <summary>
    /// Game script context
    /// </summary>
    public struct GameScriptContext
    {
        public int poi;

        /// <summary>
        /// Zero is the not-set value, so 0 cannot be used as a point of interest.
        /// </summary>
        public bool IsPoiSet { get { return poi != 0; } }

        public static GameScriptContext Make(int poi) {
            return new GameScriptContext { poi = poi };
        }
    }

    /// <summary>
    /// Extension of the standard Script class which has
    /// game simulation-specific parameters.
    /// </summary>
    public class GameScript : Script
    {
        public string task; // task this script serves for
        public GameScriptContext ctx; // scrip context

        /// <summary>
        /// Leaves task null and ctx at its default, whose poi is 0 and therefore not set.
        /// </summary>
        public GameScript(List<Action> actions) : base(null, actions)
        {
        }

        public GameScript(string name, string task, List<Action> actions) : base(name, actions)
        {
            this.task = task;
            this.ctx = GameScriptContext.Make(0);
        }

        public GameScript(string name, string task, List<Action> actions, GameScriptContext ctx) : base(name, actions)
        {
            this.task = task;
            this.ctx = ctx;
        }

        public void InterruptWithActions(List<Action> actions) {
            // Arguments go to the (name, task) constructor in the order Name then task; the
            // interrupting script is pushed to the head so it runs before the current one.
            var script = new GameScript(Name, task, actions);
            Queue.PushHead(script);
        }
    }
}
