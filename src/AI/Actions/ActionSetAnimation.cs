using UnityEngine;
using MideTra.AI;
using MideTra.Math;
using Game.Session;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Board;

namespace Game.AI.Actions
{
    /// <summary>
    /// Plays a fixed animation and finishes at once.
    /// </summary>
    public class ActionSetAnimation : GameAction
    {
        public PeepAnim name;
        public bool forcerestart;

        public ActionSetAnimation()
        {
        }

        public override GameAction Clone()
        {
            ActionSetAnimation cloned = new ActionSetAnimation();
            cloned.name = this.name;
            cloned.forcerestart = this.forcerestart;
            return cloned;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            this.context.agent.components.peep.PlayAnimation(name, forcerestart, false);
            this.Stop(true);
        }
    }
}
