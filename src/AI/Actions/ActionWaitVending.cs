using System;
using UnityEngine;
using MideTra.AI;
using MideTra.Math;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Services.Settings;

namespace Game.AI.Actions
{
    /// <summary>
    /// Plays the vending anchor animation for a number of game hours, then puts the peep back at
    /// its starting height and plays the default animation.
    /// </summary>
    public class ActionWaitVending : ActionSetSpecialAnimationAbstract
    {
        public PeepAnim defaultAnim = PeepAnim.PeepShop;
        public float gamehours;

        float _starttime;
        WorldPos _startpos = new WorldPos();

        public ActionWaitVending() { }

        public override GameAction Clone()
        {
            ActionWaitVending a = new ActionWaitVending();
            a.defaultAnim = this.defaultAnim;
            a.gamehours = this.gamehours;
            return a;
        }

        protected override Boolean instant
        {
            get { return false; }
        }

        protected override Entity FindTarget()
        {
            return Game.ctx.entityman.Find(context.targetid);
        }

        protected override PeepAnim GetDefaultAnim()
        {
            return defaultAnim;
        }

        internal override void OnUpdate()
        {
            base.OnUpdate();

            float endsimsecs = _starttime + (gamehours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR);
            if (Game.ctx.clock.elapsedSimSeconds >= endsimsecs)
            {
                // Keeps the current x and restores only the starting y, undoing the vertical part
                // of the anchor offset.
                WorldPos startpos = new WorldPos(this.agent.data.placement.worldpos.x, _startpos.y);
                agent.components.placement.MoveWorld(startpos);
            
                agent.components.peep.PlayAnimation(GetDefaultAnim(), false);
                Stop(true);
            }
        }

        internal override void OnStarted()
        {
            // Set before base.OnStarted because PostProcessAnchor moves the peep, and the original
            // position must be captured first.
            _starttime = Game.ctx.clock.elapsedSimSeconds;
            _startpos = agent.data.placement.worldpos;

            base.OnStarted();
        }

        protected override void PostProcessAnchor(Entity target, AnchorReservedDef anchor)
        {
            WorldPos? wpos = target.components.placement.GetWorldPosition();
            if (wpos == null) return;

            WorldPos adjusted = wpos.Value.Add(new WorldPos(anchor.dx, anchor.dy));
            agent.components.placement.MoveWorld(adjusted);
        }
    }
}
