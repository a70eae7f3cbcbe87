using Game.Session;

namespace Game.AI.Actions
{
    /// <summary>Notify performer to potential listener that doesn't have connection to eventspace.</summary>
    public class ActionEventspaceNotify : GameAction
    {
        public ActionEventspaceNotify()
        {
        }

        public override GameAction Clone()
        {
            return new ActionEventspaceNotify();
        }

        /// <summary>
        /// Hands the performer to the eventspace system and succeeds at once.
        /// </summary>
        internal override void OnStarted()
        {
            base.OnStarted();
            Game.ctx.sim.eventspaces.OnNotifiedByPerformer(agent);
            Stop(true);
        }
    }
}
