using MideTra.AI;
using MideTra.Math;
using Game.Session;
using Game.Session.Entities;
using Game.Session.Entities.Config;

namespace Game.AI.Actions
{
    /// <summary>
    /// Resets the script's point of interest to 0.
    /// </summary>
    public class ActionClearPoi : GameAction
    {
        public ActionClearPoi() {}

        public override GameAction Clone()
        {
            return new ActionClearPoi();
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            gamescript.ctx.poi = 0;
            Stop(true);
        }
    }
}
