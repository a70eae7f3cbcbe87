/*
 * Moves a value by how much the count of tenants who favorited this service changed between the
 * day before and today, scaled by multiplier.
 */
using Game.Session.Entities;
using MideTra.Math;

namespace Game.Systems.Values
{
    public class RegularsVelocityModifier : ISmartValueModifier, ISatisfactionModifier
    {
        public float multiplier = 1.0f;
        public float Apply(float baseValue, Entity e)
        {
            float regularsDelta = 0f;
            // Entities with no service config take no delta, so the base value passes through.
            if (e.config.service != null)
            {
                int today = e.data.service.today.favoritedby;
                int daybefore = e.data.service.daybefore.favoritedby;
                // For example, 8 favorites today against 5 the day before with multiplier 2 gives
                // +3 × 2 = +6.
                regularsDelta = today - daybefore;
            }
            return baseValue + (regularsDelta * multiplier);
        }

        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonRegularsVel;
        }
    }
}
