/*
 * Connects to GOG Galaxy and drives sign-in, stats loading, achievements and DLC checks.
 * Initialize registers an auth listener and a stats listener, calls GalaxyInstance.Init, and
 * creates a GameObject whose PlatformGalaxyManager calls GalaxyInstance.ProcessData every frame.
 * The callbacks delivered there run OnAuthFinished, which requests stats on success, and then
 * OnStatsFinished, which records the user ID. Achievement calls do nothing until the stats
 * listener reports success, and every SDK call is wrapped so that errors become false or nothing.
 * Release destroys the GameObject, whose OnDestroy calls Dispose to drop the listeners and shut
 * Galaxy down.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Game.Services.Settings;
using Game.UI.Session;
using Game.Util;

using Galaxy.Api;

using UnityEngine;


namespace Game.Services.Platform {
    public class PlatformGalaxy : PlatformConnector {
        private const string ID = "YOUR_GALAXY_CLIENT_ID";
        private const string S = "YOUR_GALAXY_CLIENT_SECRET";

        /// <summary>
        /// Maps each pack to its Galaxy DLC id for IsPackInstalled. The Preorder entry is 0, which
        /// IsPackInstalled answers with false without asking Galaxy.
        /// </summary>
        private readonly Dictionary<PackID, ulong> PACK_APPIDS = new Dictionary<PackID, ulong>(new PackIDEqualityComparer()) {
            { PackID.Preorder, 0 },
            { PackID.EP1,  2116077629 },
            { PackID.CP1,  1840309235 },
            { PackID.CP2,  1950120253 },
            { PackID.CP3,  1925663108 },
            { PackID.CP4,  1128985727 },
        };
 
        /// <summary>
        /// Listener keys compare and hash by the enum's integer value, the same number that
        /// StartMessagePump hands to the listener registrar.
        /// </summary>
        private class ListenerTypeEqualityComparer : IEqualityComparer<ListenerType> {
            public ListenerTypeEqualityComparer() {
            }
            public bool Equals(ListenerType x, ListenerType y) {
                return x == y;
            }

            public int GetHashCode(ListenerType obj) {
                return (int)obj;
            }
        }

        public PlatformGalaxy() {
        }

        public override void Initialize() {
            base.Initialize();

            // A fresh dictionary is built on each Initialize and filled before Init, so
            // StartMessagePump can register every listener in one pass.
            _listeners = new Dictionary<ListenerType, IGalaxyListener>(new ListenerTypeEqualityComparer());

            try {
                _listeners.Add(ListenerType.AUTH, new GalaxyListenerAuth(this));
                _listeners.Add(ListenerType.USER_STATS_AND_ACHIEVEMENTS_RETRIEVE, new GalaxyListenerStats(this));
                // If Init throws, _initialized stays false, isActive reports false, no sign-in is
                // attempted and the failure notice is scheduled.
                GalaxyInstance.Init(ID, S);
                // StartMessagePump catches its own errors and returns false; in that case sign-in
                // is skipped and no failure notice is shown.
                _initialized = StartMessagePump();
                if (_initialized) {
                    TryLogIn();
                }
            } catch (Exception e) {
                Logger.Error("Galaxy exception on init: " + e.Message);
                MaybeNotifyOfGalaxyFailure();
            }
        }

        public override void Release() {
            // When the pump object exists, destroying it lets PlatformGalaxyManager.OnDestroy call
            // Dispose. Unity carries out that destruction after the current frame's update, so
            // shutdown happens after Release returns. Without the object, Dispose runs here
            // directly.
            if (_initialized && _go != null) {
                UnityEngine.Object.Destroy(_go);
                _go = null;
            } else if (_initialized) {
                Dispose();
            }
            base.Release();
        }

        /// <summary>
        /// Clearing _initialized first makes isActive and every achievement call stop using the
        /// SDK, even if the shutdown below throws.
        /// </summary>
        public void Dispose() {
            _initialized = false;
            try {
                // Iterates over a copied key list, because removing entries while enumerating the
                // dictionary's live Keys would throw.
                foreach (var id in _listeners.Keys.ToList()) {
                    _listeners[id].Dispose();
                    _listeners.Remove(id);
                }
                GalaxyInstance.Shutdown();
            } catch (Exception e) {
                Logger.Error("Galaxy exception on shutdown: " + e.Message);
            }
        }

        private bool StartMessagePump() {
            try {
                foreach (var kvp in _listeners) {
                    // Each listener is registered under its ListenerType cast to uint, matching
                    // the keys added in Initialize.
                    GalaxyInstance.ListenerRegistrar().Register((uint)kvp.Key, kvp.Value);
                }

                // Auth and stats callbacks arrive only while this object's Update calls
                // ProcessData, so sign-in and stats loading can't finish without it.
                _go = new GameObject("Galaxy Manager");
                _go.AddComponent<PlatformGalaxyManager>().Manager = this;

                return true;
            } catch (Exception e) {
                Logger.Error("Galaxy initialization error: " + e.Message);
                return false;
            }
        }

        private void TryLogIn() {
            try {
                // SignIn only starts the request; the result comes back later through
                // GalaxyListenerAuth. Exceptions are dropped, which leaves the auth state at
                // Pending and achievements disabled.
                GalaxyInstance.User().SignIn();
            } catch (Exception) {}
        }

        /// <summary>
        /// Try to find the main menu if it's up and notify about no GOG. Sometimes no way
        /// to know when we should show this notification, so set a timer long enough for
        /// it to complete.
        /// </summary>
        private void MaybeNotifyOfGalaxyFailure() {
            // After one second, the notice appears only if the top screen is the main menu and its
            // dialog is present. On any other screen nothing is shown and nothing retries.
            TimerUtil.RunAfterTime(() => {
                if (Game.serv.screens.Peek() is global::Game.Screens.GSMainMenu mainMenu) {
                    if (mainMenu.dialog != null) {
                        mainMenu.dialog.Notification = Loc.Get("gog.achievements.disabled");
                    }
                }
            }, 1f);
        }

        /// <summary>
        /// Every auth callback calls this, including OnAuthLost, so losing auth after a success
        /// also schedules the notice. Only a Success state moves on to requesting stats.
        /// </summary>
        public void OnAuthFinished() {
            if (isInitializedAndAuthenticated) {
                StartLoadingStats();
            } else {
                MaybeNotifyOfGalaxyFailure();
            }
        }

        private void StartLoadingStats() {
            if (!_initialized) return;
            try {
                GalaxyInstance.Stats().RequestUserStatsAndAchievements();
            } catch (Exception e) {
                Logger.Error("Galaxy stats error: " + e.Message);
            }
        }

        public void OnStatsFinished() {
            // Both stats callbacks set userID before calling here, so the ID is recorded even when
            // retrieval failed. Only isStatsSuccess controls whether achievements work.
            _userID = GetStatsListenerOrNull()?.userID;
        }

        public override bool isActive {
            get {
                return _initialized;
            }
        }

        private GalaxyListenerAuth GetAuthListenerOrNull() {
            // Both lookups return null before a successful Initialize and after Dispose, and the
            // readiness properties below turn that null into false.
            return _initialized ? _listeners.FindOrNull(ListenerType.AUTH) as GalaxyListenerAuth : null;
        }

        private GalaxyListenerStats GetStatsListenerOrNull() {
            return _initialized ? _listeners.FindOrNull(ListenerType.USER_STATS_AND_ACHIEVEMENTS_RETRIEVE) as GalaxyListenerStats : null;
        }


        // Is the system ready for use? Auth is true once the OnAuthSuccess callback has returned
        private bool isInitializedAndAuthenticated {
            get {
                var auth = GetAuthListenerOrNull();
                return auth != null ? auth.isAuthSuccess : false;
            }
        }

        // Is the system ready for use? Done after loading Stats and Achievements
        private bool isInitializedAndStatsReady {
            get {
                var stats = GetStatsListenerOrNull();
                return stats != null ? stats.isStatsSuccess : false;
            }
        }

        public override object GetUserPlatformID() {
            return _userID;
        }

        public override bool IsPackInstalled(PackID id) {
            // ulong.MaxValue is passed as the fallback for a pack with no entry. Both it and the
            // Preorder entry's 0 return false before Galaxy is asked. For example, CP2 finds its
            // id and returns whatever IsDlcInstalled reports, or false if that call throws.
            var appid = PACK_APPIDS.FindOrDefault(id, ulong.MaxValue);
            if (appid == 0) return false;
            if (appid == ulong.MaxValue) return false;
            try {
                return GalaxyInstance.Apps().IsDlcInstalled(appid);
            } catch (Exception) {
                return false;
            }
        }

        public override bool GetAchievement(AchievementDefinition def) {
            // Until stats have loaded, every achievement reads as locked.
            if (!isInitializedAndStatsReady) return false;
            bool unlocked = false;
            uint time = 0; // It's a timestamp in seconds since Unix epoch which gets converted to C# DateTime. But we don't need it, just whether it's unlocked.
            try {
                GalaxyInstance.Stats().GetAchievement(def.galaxy, ref unlocked, ref time);
                return unlocked;
            } catch (Exception) {
                return false;
            }
        }

        public override void SetAchievement(AchievementDefinition def) {
            if (!isInitializedAndStatsReady) return;
            // Skipping an achievement that is already unlocked stops the store call and the HUD
            // ticker from repeating each time the game reports it again.
            if (GetAchievement(def)) return; // Already has it
            try {
                GalaxyInstance.Stats().SetAchievement(def.galaxy);
                // SetAchievement changes the value locally, and StoreStatsAndAchievements sends it
                // to Galaxy.
                GalaxyInstance.Stats().StoreStatsAndAchievements();

                // Display achievement unlocked text
                string nameLoc = GalaxyInstance.Stats().GetAchievementDisplayName(def.galaxy);
                string descLoc = GalaxyInstance.Stats().GetAchievementDescription(def.galaxy);
                // The ticker shows Galaxy's own display name and description. If any call above
                // throws, the exception is dropped and no ticker appears, whether or not the
                // unlock was stored.
                Game.ctx.hud.tickers.Add(new UI.Session.HUD.TickerEntryText(Loc.Get("gog.achievements.ticker", "name", nameLoc, "desc", descLoc), 10));
            } catch (Exception) {
            }
        }

        public override void DebugClearAllAchievements() {
            if (!isInitializedAndStatsReady) return;
            try {
                // Resets and then stores, so the cleared state is written back instead of only
                // changed locally.
                GalaxyInstance.Stats().ResetStatsAndAchievements();
                GalaxyInstance.Stats().StoreStatsAndAchievements();
            } catch (Exception) {
            }
        }

        #region Listeners

        private class GalaxyListenerAuth : IAuthListener {
            public enum State {
                Pending,
                Success,
                Failure,
            }

            private PlatformGalaxy _manager;

            public GalaxyListenerAuth(PlatformGalaxy manager) {
                _manager = manager;
            }

            public override void OnAuthFailure(FailureReason failureReason) {
                state = State.Failure;
                _manager.OnAuthFinished();
            }

            public override void OnAuthLost() {
                state = State.Failure;
                _manager.OnAuthFinished();
            }

            public override void OnAuthSuccess() {
                state = State.Success;
                _manager.OnAuthFinished();
            }

            /// <summary>
            /// Starts at Pending, the enum's default, and changes only through the callbacks above.
            /// A later OnAuthLost moves it from Success to Failure.
            /// </summary>
            public State state { get; private set; }

            public bool isAuthSuccess {
                get {
                    return state == State.Success;
                }
            }
        }

        private class GalaxyListenerStats : IUserStatsAndAchievementsRetrieveListener {
            public enum State {
                Pending,
                Success,
                Failure,
            }

            private PlatformGalaxy _manager;

            public GalaxyListenerStats(PlatformGalaxy manager) {
                _manager = manager;
            }

            public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason) {
                this.userID = userID;
                state = State.Failure;
                _manager.OnStatsFinished();
            }

            public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID) {
                this.userID = userID;
                state = State.Success;
                _manager.OnStatsFinished();
            }

            /// <summary>
            /// Both callbacks set this, so it holds the user even after a failed retrieval.
            /// </summary>
            public GalaxyID userID { get; private set; }

            public State state { get; private set; }

            public bool isStatsSuccess {
                get {
                    return state == State.Success;
                }
            }
        }

        #endregion

        private bool _initialized; // Is galaxy ready to use at all
        /// <summary>
        /// Non-null while the pump runs. Release uses it to choose between destroying the object
        /// and calling Dispose directly.
        /// </summary>
        private GameObject _go; // helper for stuffs

        /// <summary>
        /// Stays null until the first stats callback arrives, so GetUserPlatformID returns null
        /// before then.
        /// </summary>
        private GalaxyID _userID; // our user id
        private Dictionary<ListenerType, IGalaxyListener> _listeners;

        static Action rm;
    }

    public class PlatformGalaxyManager : MonoBehaviour {

        public PlatformGalaxy Manager;

        /// <summary>
        /// Runs every frame while the object lives, and it is here that the SDK delivers listener
        /// callbacks. Errors are dropped so that a failing pump doesn't break the frame.
        /// </summary>
        void Update() {
            try {
                GalaxyInstance.ProcessData();
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Disposes once and then drops the reference, so the destroyed object can't shut Galaxy
        /// down a second time.
        /// </summary>
        void OnDestroy() {
            if (Manager != null) {
                Manager.Dispose();
                Manager = null;
            }
        }
    }

    /// <summary>
    /// Equality and hash both use the enum's integer value; PACK_APPIDS is built with this
    /// comparer.
    /// </summary>
    public class PackIDEqualityComparer : IEqualityComparer<PackID> {
        public PackIDEqualityComparer() {
        }
        public bool Equals(PackID x, PackID y) {
            return x == y;
        }

        public int GetHashCode(PackID obj) {
            return (int)obj;
        }
    }
}
