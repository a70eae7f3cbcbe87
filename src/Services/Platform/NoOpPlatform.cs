/*
 * Gives a backend with no storefront behind it: it reports itself active, owns no packs, has no
 * user ID and ignores achievements. The demo subclass changes only pack ownership, so every pack
 * counts as installed.
 */
using Game.Services.Settings;

using UnityEngine;

namespace Game.Services.Platform {
    public class NoOpPlatform : PlatformConnector {

        public NoOpPlatform() {
        }

        /// <summary>
        /// Reports true even though nothing is connected, so callers that check isActive still
        /// route through this class.
        /// </summary>
        public override bool isActive {
            get {
                return true;
            }
        }

        public override bool IsPackInstalled(PackID id) {
            return false;
        }

        public override object GetUserPlatformID() {
            return null;
        }

        public override void DebugClearAllAchievements() { }
        public override void SetAchievement(AchievementDefinition def) { }
        public override bool GetAchievement(AchievementDefinition def) { return false; }
    }

    public class PlatformStandaloneDemo : NoOpPlatform {
        public PlatformStandaloneDemo() {
        }

        /// <summary>
        /// In the demo, we pretend like all the packs are here.
        /// </summary>
        public override bool IsPackInstalled(PackID id) {
            return true;
        }

    }
}
