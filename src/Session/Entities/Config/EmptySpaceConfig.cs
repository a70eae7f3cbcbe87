using Game.Services;
using Game.Session.Board;
using Game.Session.Entities.Components;
using System;
using System.Collections.Generic;

namespace Game.Session.Entities.Config
{
    /// <summary>
    /// Enum comparer by integer value, used as a dictionary key comparer without boxing.
    /// </summary>
    public class EmptySpaceComparer : IEqualityComparer<EmptySpaceType>
    {
        public bool Equals(EmptySpaceType lhs, EmptySpaceType rhs)
        {
            return lhs == rhs;
        }

        public int GetHashCode(EmptySpaceType type)
        {
            return ((int)type);
        }
    }

    public class EmptySpaceConfig : BaseConfig
    {
        public EmptySpaceType type;

        public override Type GetComponentType()
        {
            return typeof(EmptySpaceComponent);
        }

        public static string GetSpaceTypeLocalized(EmptySpaceType type)
        {
            // Builds the key from the lowercased enum name, so renaming an enum member changes its
            // localization key.
            string locKey = "ui.emptyspace.type." + Enum.GetName(typeof(EmptySpaceType), type).ToLowerInvariant();
            return Loc.Get(locKey);
        }

        public static string GetAreaLocalized(EntityTemplate tmpl)
        {
            // Area is taken from footprint width only; height is ignored.
            int area = tmpl.placement.size.x;
            return Loc.Area(area);
        }
    }
}
