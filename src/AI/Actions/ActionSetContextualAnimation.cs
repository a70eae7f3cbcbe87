using System;
using UnityEngine;
using MideTra.AI;
using MideTra.Math;

using Game.Session;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Board;
using Game.Services.Settings;
using Game.Session.Entities.Data;

namespace Game.AI.Actions
{
    /// <summary>
    /// Picks an animation from the agent's surroundings, falling back to the default animation when
    /// no workstation is found.
    /// </summary>
    public class ActionSetContextualAnimation : GameAction
    {
        public enum Type
        {
            Workstation,
        }

        public Type type;
        public bool forcerestart;

        public ActionSetContextualAnimation()
        {
        }

        public override GameAction Clone()
        {
            ActionSetContextualAnimation cloned = new ActionSetContextualAnimation();
            cloned.type = this.type;
            cloned.forcerestart = this.forcerestart;
            return cloned;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            PeepAnim anim = FindAnimationName();
            context.agent.components.peep.PlayAnimation(anim, this.forcerestart, false);

            this.Stop(true);
        }

        private PeepAnim FindAnimationName()
        {
            switch (type)
            {
                case Type.Workstation:
                    AnchorWorkstationDef? dspec = this.agent.components.peep.FindWorkstation();
                    if (dspec != null) return dspec.Value.anim;
                    break;
                default:
                    Logger.Error("Unexpected contextual animation type: " + type);
                    break;
            }

            return PeepAnim.PeepDefault;
        }
    }
}
