/*
 * Owns the active PlatformConnector and the screenshot sharing object. Initialize creates and
 * initializes the connector before the screenshot object, and Release drops the screenshot object
 * before releasing the connector.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MideTra.Services;

namespace Game.Services.Platform {
    public class PlatformService : IService {
        public PlatformService() {
        }
        public ScreenshotSharing screenshot { get; private set; }

        public PlatformConnector handler { get; private set; }

        public void Initialize() {
            handler = MakeHandler();
            handler.Initialize();
            screenshot = new ScreenshotSharing();
        }

        public void Release() {
            screenshot = null;
            handler.Release();
            handler = null;
        }

        private PlatformConnector MakeHandler() {
            PlatformConnector platform = new NoOpPlatform();
            platform = new PlatformGalaxy();
            return platform;
        }

        public IEnumerable<PackID> FindAllInstalledPacks() {
            var packs = (PackID[])Enum.GetValues(typeof(PackID));
            // The query is lazy: handler is read and each pack is checked only when the result is
            // enumerated, so enumerate it while the service is initialized. PackID.None is always
            // excluded.
            return packs.Where((id) => id != PackID.None && handler.IsPackInstalled(id));
        }
    }
}
