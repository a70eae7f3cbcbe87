using System;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Systems.Values;

namespace Game.Session.Entities.Config
{
    public class CollectorConfig : BaseConfig
    {
        /// <summary>
        /// probability defaults to 1, so a production entry always applies unless it is set lower.
        /// </summary>
        public class Production
        {
            public TrashType item;
            public int amount;
			public float probability = 1F;
		}

        public enum UnitType

        {
            Bin,
            Destroyer,
            // A bin that sends what it holds on to a destroyer.
            Compactor = Bin,
        }

        public UnitType type;
        public TrashType item;
        public int capacity;
        public float destroytime;
        /// <summary>
        /// Defaults to 0.1 work hours.
        /// </summary>
        public float npcworkhours = 0.1F;

        public bool isBin { get { return type == UnitType.Bin; } }
        public bool isDestroyer { get { return type == UnitType.Destroyer; } }

        public override Type GetComponentType()
        {
            return typeof(CollectorComponent);
        }
    }

}
