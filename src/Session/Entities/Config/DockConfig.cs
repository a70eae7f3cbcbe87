using Game.Session.Entities.Components;
using System;
using System.Collections.Generic;

namespace Game.Session.Entities.Config
{
    /// <summary>
    /// Hashes by enum value, which avoids boxing when this enum is used as a dictionary key.
    /// </summary>
    public class DockTypeEqualityComparer : IEqualityComparer<DockConfig.Type>
    {
        public bool Equals(DockConfig.Type x, DockConfig.Type y)
        {
            return x == y;
        }

        public int GetHashCode(DockConfig.Type obj)
        {
            return ((int)obj);
        }
    }

    public class DockConfig : BaseConfig
    {
        public enum Type
        {
            Storage,
            Custodian,
            Antennae,
            Satellites,
            Parking,
        }

        public enum Action
        {
            Provides,
            Consumes,
        }

        public Type type;
        public Action action;
        public int amount;
        public List<string> imageroots;

        public override System.Type GetComponentType()
        {
            return typeof(DockComponent);
        }

        /// <summary>
        /// These helpers read e.config.dock directly, so the entity must have a dock section.
        /// </summary>
        public static int GetAmount(Entity e)
        {
            return e.config.dock.amount;
        }
        /// <summary>
        /// Provides and Consumes are the only two actions, so an entity is exactly one of these.
        /// </summary>
        public static bool IsProvider(Entity e)
        {
            return (e.config.dock.action == DockConfig.Action.Provides);
        }
        public static bool IsConsumer(Entity e)
        {
            return (e.config.dock.action == DockConfig.Action.Consumes);
        }
    }

}
