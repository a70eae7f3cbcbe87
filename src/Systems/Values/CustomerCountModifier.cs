/*
 * Adds value when the service's customer count falls short of required, taking the larger of
 * yesterday's and today's counts.
 */
using Game.Session.Entities;
using MideTra.Math;
using System;

namespace Game.Systems.Values
{
    public class CustomerCountModifier : ISmartValueModifier, ISatisfactionModifier
    {
        public int required;
        public float value;
        public float Apply(float baseValue, Entity e)
        {
            // Taking the maximum keeps a slow start to the day from triggering the change. With
            // required 10, yesterday at 12 and today at 3, the count is 12, so nothing is added.
            int customers = Math.Max(e.data.service.yesterday.customers, e.data.service.today.customers);
            if (customers < required)
            {
                return baseValue + value;
            }
            return baseValue;
        }

        public SatisfactionReason GetReason()
        {
            return SatisfactionReason.ReasonCustomerCount;
        }
    }
}
