/*
 * Raises or lowers a value by the service's profitability fraction times multiplier, but only once
 * the unit is at least minagedays old (2 by default). Younger units get the base value back
 * unchanged.
 */
using Game.Session.Entities;
using MideTra.Math;

namespace Game.Systems.Values
{
    public class ProfitPercentModifier : ISmartValueModifier, ISatisfactionModifier
    {
        public float multiplier = 1.0f;
        public float minagedays = 2.0f;
        public float Apply(float baseValue, Entity e)
        {
            // Don't subject units to this modifier until the grace period has passed
            float age = e.data.unit.GetUnitAgeInDays();
            float delta = 0f;
            if (age >= minagedays)
            {
                float profitability = e.components.service.CalculateProfitabilityFraction();
                // For example, a profitability fraction of 0.25 with multiplier 20 adds 5 to the
                // base value.
                delta = profitability * multiplier;
            }

            return baseValue + delta;
        }

        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonProfitPercent;
        }
    }
}
