using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.UI.Session.HUD;

namespace Game.UI.Session {
    /// <summary>
    /// Each overload does nothing when there is no context or HUD, so it can be called safely
    /// before the session UI exists.
    /// </summary>
    public static class OneTimeHintUtil {
        public static void ShowHint(string lockey) {
            if (Game.ctx != null && Game.ctx.hud != null) {
                Game.ctx.hud.onetimehints.MaybeShowHintLoc(lockey);
            }
        }


        public static void ShowHint(string lockey, Entity e) {
            if (Game.ctx != null && Game.ctx.hud != null && e != null) {
                Game.ctx.hud.onetimehints.MaybeShowHintLoc(lockey, e.id);
            }
        }


        public static void ShowHint(string lockey, System.Action callback) {
            if (Game.ctx != null && Game.ctx.hud != null && callback != null) {
                // Passes zero for the entity id and null for the position to mean neither applies.
                Game.ctx.hud.onetimehints.MaybeShowHintLoc(lockey, 0, null, callback);
            }
        }


        public static void ShowHint(string lockey, GridPosF pos) {
            if (Game.ctx != null && Game.ctx.hud != null) {
                Game.ctx.hud.onetimehints.MaybeShowHintLoc(lockey, 0, pos);
            }
        }
    }
}
