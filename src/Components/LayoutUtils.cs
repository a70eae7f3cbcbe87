using Game.Services.Settings;
using Game.Session.Entities;

namespace Game.Components {
    public static class LayoutUtils {
        /// <summary>
        /// Returns null, after logging, when the unit or its sprite component is missing; callers
        /// must handle null.
        /// </summary>
        public static LayoutDefinition FindUnitActiveLayout(Entity unit) {
            if(unit == null || unit.components.sprite == null) {
                Logger.Error("Failed to find sprite component on " + (unit != null ? unit.GetUniqueName() : "unknown"));
                return null;
            }
            return unit.components.sprite.FindActiveLayout();
        }
    }
}
