/*
 * Adds multiplier times the unit's grime once grime rises above threshold. The full grime level is
 * scaled, not just the part above the threshold.
 */
using Game.Session.Entities;
using MideTra.Math;

namespace Game.Systems.Values
{
    public class GrimeModifier : ISmartValueModifier, ISatisfactionModifier
    {
        public float multiplier;
        public float threshold;
        public float Apply(float baseValue, Entity e)
        {
            // Only apply if above threshold
            if (e.data.unit.grime <= threshold) {
                // Grime exactly at the threshold has no effect. With threshold 20, grime 40 and
                // multiplier -0.5, the value drops by 20.
                return baseValue;
            }

            // Add delta proportional to grime level
            return baseValue + multiplier * e.data.unit.grime;
        }

        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonGrime;
        }
    }
}
