/*
 * Applies a fixed penalty to a unit's value when HasNeededUtility reports false for the configured
 * utility type. It maps that type to a matching satisfaction reason, and it always reports itself
 * as not positive for move-in explanations.
 */
using Game.Session.Board;
using Game.Session.Entities;
using MideTra.Math;
using System;

namespace Game.Systems.Values
{
    public class UtilitiesModifier : ISmartValueModifier, ISatisfactionModifier, IMoveInExplanationProvider
    {
        public RangeType type;
        public float value;
        public float Apply(float baseValue, Entity e)
        {
            // If not placed yet, show as if utils were satisfied.
            bool buildmode = e.components.placement.NeedsToBeBuilt();
            if (buildmode)
            {
                return baseValue;
            }

            // Apply fixed value penalty for missing utils
            bool needed = e.components.unit.HasNeededUtility(type);
            // Without the utility, any positive base is first cut to 0 before value is added,
            // while a negative base keeps its sign. With value -20, a base of 30 becomes 0 - 20 =
            // -20 and a base of -5 becomes -25.
            return needed ? baseValue : Math.Min(baseValue, 0f) + value;
        }

        public SatisfactionReason GetReason()
        {
            switch (type)
            {
                case RangeType.UtilWater: return SatisfactionReason.ReasonUtilsWater;
                case RangeType.UtilGas: return SatisfactionReason.ReasonUtilsGas;
                case RangeType.UtilPower: return SatisfactionReason.ReasonUtilsPower;
                case RangeType.UtilPhone: return SatisfactionReason.ReasonUtilsPhone;
                case RangeType.UtilCable: return SatisfactionReason.ReasonUtilsCable;
                case RangeType.UtilHVAC: return SatisfactionReason.ReasonUtilsHVAC;
            }
            // Range types other than the six utilities fall through here, log a warning and report
            // no reason.
            Logger.Warning("Unexpected modifier type: " + type);
            return SatisfactionReason.ReasonNone;
        }

        public bool IsPositive()
        {
            // All property utility situations are bad
            return false;
        }
    }
}
