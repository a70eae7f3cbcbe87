using System;
using MideTra.AI;
using MideTra.Math;
using Game.Session;
using Game.Session.Entities;
using Game.Session.Entities.Config;

using Game.Session.Sim;

namespace Game.AI.Actions
{
    /// <summary>
    /// Stores a named flag that expires hours of game time from now, e.g. 2 hours expires at now +
    /// 2 * SIM_SECONDS_PER_CALENDAR_HOUR.
    /// </summary>
    public class ActionSetMemory : GameAction
    {
        public String name;
        public Boolean value;
        public float hours;

        public ActionSetMemory() {}

        public override GameAction Clone()
        {
            ActionSetMemory cloned = new ActionSetMemory();
            cloned.name = this.name;
            cloned.value = this.value;
            cloned.hours = this.hours;
            return cloned;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            float hoursecs = hours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;

            float now = Game.ctx.clock.elapsedSimSeconds;
            float expires = now + hoursecs;

            this.context.agent.data.peep.memory.AddMemory(expires, name, value);

            Stop(true);
        }
    }
}
