/*
 * Adds value to a meter closet when the building's needed amount of that meter's utility, as a
 * fraction of the available amount, reaches atutilization. It does nothing when the scenario has
 * random events off or when the entity is not a meter closet.
 */
using Game.Session.Board;
using Game.Session.Entities;

namespace Game.Systems.Values
{
    public class ClosetBreakageModifier : ISmartValueModifier
    {
        public float atutilization;
        public float value;
        public float Apply(float baseValue, Entity e)
        {
            if (!Game.ctx.scenario.randomevents)
            {
                return baseValue;
            }
            if (e.config.closet == null || !e.config.closet.IsMeter())
            {
                return baseValue;
            }

            RangeType type = e.config.closet.GetMeterUtility().type;

            float utilization = Game.ctx.sim.infra.stats.GetAvailable(type);
            float used = Game.ctx.sim.infra.stats.GetNeeded(type);

            // Zero available capacity gives a fraction of 0 instead of dividing by zero. For
            // example, 80 needed against 100 available gives 0.8, which triggers at an
            // atutilization of 0.75.
            float percent = utilization != 0 ? used / (float)utilization : 0;
            if(percent >= atutilization)
            {
                return baseValue + value;
            }

            return baseValue;
        }
    }
}
