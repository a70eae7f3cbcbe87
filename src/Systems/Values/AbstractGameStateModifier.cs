/*
 * Base classes for modifiers that depend only on global game state. The entity and location
 * overloads ignore their arguments and call the single-argument Apply, so each subclass implements
 * that method once.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using MideTra.Math;

namespace Game.Systems.Values
{
    public abstract class AbstractGameStateModifier : IGameStateModifier, ISmartValueModifier, ILocationBasedModifier
    {
        public float Apply(float baseValue, Entity e)
        {
            return Apply(baseValue);
        }

        public float Apply(float baseValue, GridPos pos, EntityTemplate template)
        {
            return Apply(baseValue);
        }

        public abstract float Apply(float baseValue);
    }
    public abstract class AbstractMultiplierDeltaModifier : AbstractGameStateModifier
    {
        public float multiplier = 1.0f;
        public float delta;

        protected abstract bool IsActive();
        /// <summary>
        /// Active subclasses multiply first and then add. Base 10 with multiplier 2 and delta -3
        /// gives 17, and the defaults (1 and 0) leave the value unchanged.
        /// </summary>
        public override float Apply(float baseValue)
        {
            bool active = IsActive();
            if (active) {
                return baseValue * multiplier + delta;
            }
            return baseValue;
        }
    }
}
