using System;
using System.Collections.Generic;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config
{
    public class SelectionModeEqualityComparer : IEqualityComparer<SelectionMode>
    {
        public bool Equals(SelectionMode x, SelectionMode y)
        {
            return x == y;
        }

        public int GetHashCode(SelectionMode obj)
        {
            return ((int)obj);
        }
    }

    public class SelectionConfig : BaseConfig
    {
        public SelectionMode mode;
        public bool selectable = true;

        public override Type GetComponentType()
        {
            return typeof(SelectionComponent);
        }

        /// <summary>
        /// A depth per selection mode. NPC comes first at 1, then placement at 10, then floor at
        /// 100.
        /// </summary>
        public float FindSelectionDepth()
        {
            switch (mode)
            {
                case SelectionMode.NPC:
                    return 1.0f;
                case SelectionMode.None:
                    Logger.Warning("Unexpected selection mode: none");
                    // None is not expected; it warns and goes to the back at 1000.
                    return 1000.0f;
                case SelectionMode.Floor:
                    return 100.0f;
                // Modes not listed fall back to the placement depth.
                default:
                case SelectionMode.Placement:
                    return 10.0f;
            }
        }
    }
}
