/*
 * Adds multiplier times the current economy state, passed through SnapDown with rounding (10 by
 * default) as the step, to any value.
 */
using Game.Util;
using MideTra.Math;

namespace Game.Systems.Values
{
    public class EconomyModifier : AbstractGameStateModifier, ISatisfactionModifier
    {
        public float multiplier;
        public float rounding = 10f;
        public override float Apply(float baseValue)
        {
            float economy = Game.ctx.sim.economy.economyState;
            float delta = multiplier * economy;
            // The step is applied to the scaled delta, not to the final value, so the base value
            // itself is never snapped.
            delta = MathUtil.SnapDown(delta, rounding);
            return baseValue + delta;
        }

        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonEconomy;
        }
    }
}
