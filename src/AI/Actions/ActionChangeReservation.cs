using System;
using UnityEngine;
using MideTra.AI;
using MideTra.Math;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Services.Settings;

namespace Game.AI.Actions
{
    /// <summary>
    /// Claims or releases an anchor on a target for the agent. Any action other than Set releases
    /// it.
    /// </summary>
    public abstract class ActionChangeReservation : GameAction
    {
        public enum Action { Set, Clear }
        public Action action;

        protected ActionChangeReservation() {}

        protected abstract Entity FindTarget();
        protected abstract Boolean getSleep { get; }
        protected abstract float getHours { get; }

        internal override void OnStarted()
        {
            // base.OnStarted is not called here, unlike the other actions.
            Entity target = FindTarget();
            if (target != null && target.components.reservations != null)
            {
                switch (action)
                {
                    case Action.Set:
                        target.components.reservations.TryClaimAnchor(this.context.agent, getHours, getSleep);
                        break;
                    default:
                        target.components.reservations.UnclaimAnchor(this.context.agent);
                        break;
                }
            }

            Stop(true);
        }
    }

    public class ActionChangeApartmentReservation : ActionChangeReservation
    {
        public Boolean sleep;
        public float gamehours;

        public ActionChangeApartmentReservation() { }
        
        protected override Boolean getSleep 
        {
            get { return sleep; }
        }
        protected override float getHours 
        {
            get { return gamehours; }
        }

        public override GameAction Clone()
        {
            ActionChangeApartmentReservation cloned = new ActionChangeApartmentReservation();
            cloned.action = this.action;
            cloned.sleep = this.sleep;
            cloned.gamehours = this.gamehours;
            return cloned;
        }

        protected override Entity FindTarget()
        {
            return Game.ctx.entityman.Find(context.agent.data.peep.homeid);
        }
    }

    public class ActionChangePatronReservation : ActionChangeReservation
    {
        public ActionChangePatronReservation() { }

        protected override Boolean getSleep
        {
            get { return false; }
        }

        /// <summary>
        /// Service targets reserve for their service hours. Event spaces and vending reserve for
        /// half an hour. Anything else, or a missing target, reserves for 0 hours.
        /// </summary>
        protected override float getHours
        {
            get 
            {
                Entity chosen = FindTarget();

                if(chosen != null)
                {
                    if(chosen.config.service != null)
                    {
                        return chosen.config.service.servicehours;
                    }

                    if(chosen.config.eventspace != null)
                    {
                        const float eventspacereservationhours = 0.5f;

                        return eventspacereservationhours;
                    }

                    if(chosen.config.vending != null)
                    {
                        const float vendingreservationhours = 0.5f;

                        return vendingreservationhours;
                    }
                }

                return 0f; 
            }
        }

        public override GameAction Clone()
        {
            ActionChangePatronReservation cloned = new ActionChangePatronReservation();
            cloned.action = this.action;
            return cloned;
        }

        protected override Entity FindTarget()
        {
            return Game.ctx.entityman.Find(context.targetid);
        }
    }
}
