/*
 * Base for modifiers that compare a current game number against goal and, when the comparison
 * holds, multiply by multiplier and add delta. Subclasses supply only GetCurrentValue. All three
 * Apply overloads ignore the entity and the location.
 */
using Game.Session.Board;
using Game.Session.Entities.Config;
using MideTra.Math;

namespace Game.Systems.Values
{
    public abstract class AbstractCountModifier : ISmartValueModifier, IGameStateModifier, ILocationBasedModifier
    {
        public enum Type
        {
            Exactly,
            LessThan,
            MoreThan,
            AtLeast,
            AtMost
        };
        public Type type;
        public float goal;
        public float multiplier = 1.0f;
        public float delta;

        protected abstract float GetCurrentValue();

        public float Apply(float baseValue, GridPos pos, EntityTemplate template)
        {
            return Apply(baseValue);
        }

        public float Apply(float baseValue, Session.Entities.Entity e)
        {
            return Apply(baseValue);
        }

        public float Apply(float baseValue)
        {
            bool active = IsSatisfied();
            if (active)
            {
                // For example, with type AtLeast and goal 50, a current value of 50 is satisfied,
                // so base 10 with multiplier 1 and delta 5 gives 15.
                return baseValue * multiplier + delta;
            }
            return baseValue;
        }

        protected bool IsSatisfied()
        {
            float value = GetCurrentValue();
            switch (type)
            {
                case Type.Exactly:
                    // Exactly uses direct float equality, so the current value has to land exactly
                    // on goal.
                    return value == goal;
                case Type.LessThan:
                    return value < goal;
                case Type.MoreThan:
                    return value > goal;
                case Type.AtLeast:
                    return value >= goal;
                case Type.AtMost:
                    return value <= goal;
                default:
                    // An out-of-range enum value logs an error and counts as not satisfied, which
                    // leaves the value unchanged.
                    Logger.Error("Unknown comparison type: " + type);
                    return false;
            }
        }
    }
}
