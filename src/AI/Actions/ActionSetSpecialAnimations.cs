using System;
using UnityEngine;
using MideTra.AI;
using MideTra.Math;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;
using Game.Services.Settings;

namespace Game.AI.Actions
{
    /// <summary>
    /// Plays the anchor animation the agent has claimed on a target, or the default animation when
    /// there is no claim. It finishes at once unless a subclass turns off instant.
    /// </summary>
    public abstract class ActionSetSpecialAnimationAbstract : GameAction
    {
        protected ActionSetSpecialAnimationAbstract() { }

        protected abstract PeepAnim GetDefaultAnim();
        protected abstract Entity FindTarget();

        protected virtual Boolean instant
        {
            get { return true; }
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            Boolean special = PlaySpecialAnimation();
            if (!special)
            {
                context.agent.components.peep.PlayAnimation(GetDefaultAnim(), false);
            }

            if (instant)
            {
                Stop(true);
            }
        }

        private Boolean PlaySpecialAnimation()
        {
            Entity agent = context.agent;
            PeepData peepdata = agent.data.peep;
            
            Entity target = FindTarget();
            if (target == null || target.components.reservations == null) return false;

            AnchorReservedDef? anchdef = target.components.reservations.FindClaimedAnchorOrNull(agent);
            if (anchdef == null) return false;

            // The anchor holds separate female and male animations, picked by the peep's gender.
            String anim = (peepdata.gender == Gender.F) ? anchdef.Value.animf : anchdef.Value.animm;

            agent.components.sprite.SetAnimation(anim);

            PostProcessAnchor(target, anchdef.Value);

            return true;
        }
        protected virtual void PostProcessAnchor(Entity target, AnchorReservedDef anchor)
        {
            // by default do nothing
        }
    }

    public class ActionSetSpecialHomeAnimation : ActionSetSpecialAnimationAbstract
    {
        public PeepAnim defaultAnim;

        public ActionSetSpecialHomeAnimation() { }
        
        public override GameAction Clone()
        {
            ActionSetSpecialHomeAnimation a = new ActionSetSpecialHomeAnimation();
            a.defaultAnim = this.defaultAnim;
            return a;
        }

        protected override Entity FindTarget()
        {
            return Game.ctx.entityman.Find(context.agent.data.peep.homeid);
        }

        protected override PeepAnim GetDefaultAnim()
        {
            return defaultAnim;
        }

    }
}
