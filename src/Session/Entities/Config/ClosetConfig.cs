using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Systems.Values;
using System;
using System.Collections.Generic;

namespace Game.Session.Entities.Config
{
    public class UtilityProvidedPair
    {
        public RangeType type;
        public GameStateModifierConfig provides = new GameStateModifierConfig();

        /// <summary>
        /// A broken entity provides nothing, whatever the modifier says.
        /// </summary>
        public float ComputeProvides(Entity e)
        {
            if (e.components.placement.IsBroken)
            {
                return 0;
            }
            else
            {
                return provides.Evaluate();
            }
        }
    }

    public class ClosetConfig : BaseConfig
    {
        public enum SpecialAction
        {
            None,
            Compressor,
        }

        public List<UtilityProvidedPair> provides;
        public ClosetType type;
        public SpecialAction special;
        public SmartValueConfig opx = new SmartValueConfig();

        public override Type GetComponentType()
        {
            return typeof(ClosetComponent);
        }

        public bool IsMeter()
        {
            return type == ClosetType.Meter;
        }

        /// <summary>
        /// Assumes a meter lists its utility first and that provides has at least one entry.
        /// </summary>
        public UtilityProvidedPair GetMeterUtility()
        {
            return provides[0];
        }
    }
}
