using MideTra.AI;
using Game.Session.Entities;

namespace Game.AI
{
    /// <summary>
    /// Base for actions queued in game scripts; the accessors walk script, queue and context and
    /// return null at the first missing link.
    /// </summary>
    public abstract class GameAction : Action
    {
        public GameScriptQueue queue {
            get {
                return Script == null ? null : Script.Queue as GameScriptQueue;
            }
        }

        public GameActionContext context {
            get {
                var queue = this.queue;
                return queue == null ? null : queue.context;
            }
        }

        public Entity agent {
            get {
                var context = this.context;
                return context == null ? null : context.agent;
            }
        }

        public GameScript gamescript {
            get {
                return Script as GameScript;
            }
        }

        public string taskname {
            get {
                var gamescript = this.gamescript;
                return gamescript == null ? null : gamescript.task;
            }
        }

        /// <summary>
        /// Each subclass copies only its configuration fields; runtime state such as start values
        /// is set again in OnStarted.
        /// </summary>
        public abstract GameAction Clone();
    }
}
