namespace Game.Services.Platform {
    // Internal steam references
    public static class PlatformSteamUtils {
        // From the game's Steam page
        public static readonly uint STEAM_APPID = 423580;

        // Steam Pack IDs
        public static readonly uint STEAM_PREORDER_PACK = 504890;
        public static readonly uint STEAM_EP1_PACK = 582540;
        public static readonly uint STEAM_CP1_PACK = 636500;
        public static readonly uint STEAM_CP2_PACK = 636501;
        public static readonly uint STEAM_CP3_PACK = 636502;
        public static readonly uint STEAM_CP4_PACK = 842020;

        public static string MakeOverlayLinkForGameWorkshopPage() {
            return "steam://url/SteamWorkshopPage/" + STEAM_APPID;
        }

        public static string MakeOverlayLinkForWorkshopItem(string workshopid) {
            return "steam://url/CommunityFilePage/" + workshopid;
        }

        public static string MakeOverlayLinkForStore(uint appid) {
            return "steam://url/StoreAppPage/" + appid;
        }

        public static bool IsSteamClientStarted() {
            // Always reports the client as not started.
            return false;
        }
    }
}
