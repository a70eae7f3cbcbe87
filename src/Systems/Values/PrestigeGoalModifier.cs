/*
 * Compares current prestige against the goal and reports the prestige reason.
 */
using MideTra.Math;

namespace Game.Systems.Values
{
    public class PrestigeGoalModifier : AbstractCountModifier, ISatisfactionModifier
    {
        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonPrestige;
        }
        protected override float GetCurrentValue()
        {
            return Game.ctx.sim.prestige.GetPrestigeCurrent();
        }
    }
}
