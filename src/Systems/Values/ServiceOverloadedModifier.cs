/*
 * Adds value when the entity's service counts as overloaded, and leaves the value unchanged
 * otherwise.
 */
using Game.Session.Entities;
using Game.Session.Sim;
using MideTra.Math;

namespace Game.Systems.Values
{
    public class ServiceOverloadedModifier : ISmartValueModifier, ISatisfactionModifier
    {
        public float value;
        public float Apply(float baseValue, Entity e)
        {
            SupportTaskType support = Game.ctx.sim.support.FindSingleSupportTaskProvidedByService(e.config);
            // The support task type comes from the entity's config and is passed to the shared
            // overload check together with the entity.
            bool isOverloaded = Session.Entities.Components.ServiceComponent.IsServiceOverloaded(e, support);
            if (isOverloaded) {
                return baseValue + value;
            }
            return baseValue;
        }

        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonServiceOverloaded;
        }
    }
}
