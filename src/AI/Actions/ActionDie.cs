using Game.Services;
using Game.Session;
using Game.UI.Session.Ada;

namespace Game.AI.Actions
{
    public class ActionDie : GameAction
    {
        public ActionDie()
        {
        }

        public override GameAction Clone()
        {
            return new ActionDie();
        }

        /// <summary>
        /// Never calls Stop; the performer is removed along with its script.
        /// </summary>
        internal override void OnStarted()
        {
            base.OnStarted();
            Game.ctx.sim.peeps.KillAndRemovePeep(agent.id);
        }
    }
}
