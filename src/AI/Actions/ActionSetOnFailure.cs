using System;
using MideTra.AI;
using MideTra.Math;
using Game.Session;
using Game.Session.Entities;
using Game.Session.Entities.Config;

namespace Game.AI.Actions
{
    /// <summary>
    /// Sets the failure handler name for the rest of this script's context.
    /// </summary>
    public class ActionSetOnFailure : GameAction
    {
        public String handler;

        public ActionSetOnFailure() {}

        public override GameAction Clone()
        {
            ActionSetOnFailure cloned = new ActionSetOnFailure();
            cloned.handler = this.handler;
            return cloned;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            context.onfail = handler;
            Stop(true);
        }
    }
}
