/*
 * Defines what every storefront backend must provide and tracks whether Initialize has run.
 * Overrides must call the base Initialize and Release, or isInitialized won't change.
 */
using Game.Services.Settings;

namespace Game.Services.Platform {
    public abstract class PlatformConnector {

        public abstract bool isActive { get; }

        public abstract object GetUserPlatformID();
        public abstract bool IsPackInstalled(PackID id);
        public abstract bool GetAchievement(AchievementDefinition def);
        public abstract void SetAchievement(AchievementDefinition def);
        public abstract void DebugClearAllAchievements();

        /// <summary>
        /// Separate from isActive: it records only Initialize and Release, not whether a backend
        /// actually connected.
        /// </summary>
        public bool isInitialized { get; private set; }

        public virtual void Initialize() {
            isInitialized = true;
        }

        public virtual void Release() {
            isInitialized = false;
        }
    }
}
