/*
 * Shares screenshots through the platform's sharing service. No sharing service can be reached
 * from here, so sharing is reported as not available and a request to share only logs that.
 */
namespace Game.Services.Platform {
    public class ScreenshotSharing {
        public ScreenshotSharing() {
        }

        public bool CanShareScreenshot() {
            return false;
        }

        public void TakeAndShareScreenshot(bool hideui) {
            Logger.Warning("Screenshot sharing is not available");
        }
    }
}
