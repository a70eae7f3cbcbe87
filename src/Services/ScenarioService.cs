using Game.Entities;
using Game.Services;
using Game.Services.Input;
using Game.Services.Platform;
using Game.Services.Settings;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Quests;
using Game.Session.Sim;
using Game.Systems;
using Game.Systems.Requirements;
using Game.UI.MouseOvers;
using Game.Util;
using MideTra.Serializer;
using MideTra.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;


namespace Game.Services {
    /// <summary>
    /// Root of the scenario definitions file. Its fields are filled by the serializer, so field
    /// names and DataMember orders must match the data.
    /// </summary>
    [DataContract, DataCellReadWriteSer(typeof(ScenarioSettings), "GetGeneratedCodeForScenarioSettings")]
    public class ScenarioSettings {
        /// <summary>
        /// Holds every definition. Lookups scan it in order, so on a duplicate id the first entry
        /// wins.
        /// </summary>
        [DataMember(Order = 0)] public List<ScenarioDefinition> scenarios;
        /// <summary>
        /// Ids listed here set the menu order. An id may be listed that has no entry in
        /// 'scenarios'.
        /// </summary>
        [DataMember(Order = 1)] public List<string> displayorder = new List<string>();

        /// <summary>
        /// Linear scan by exact id. Returns null when nothing matches. Throws if 'scenarios' was
        /// never deserialized.
        /// </summary>
        public ScenarioDefinition Find(string id) {
            for (int ii = 0, len = scenarios.Count; ii < len; ii++) {
                if (scenarios[ii].id == id)
                    return scenarios[ii];
            }
            return null;
        }
    }

    [DataContract, DataCellReadWriteSer(typeof(ScenarioDefinition), "GetGeneratedCodeForScenarioDefinition")]
    public class ScenarioDefinition {
        /// <summary>
        /// Values are stored by number in data and saves, so existing numbers must not be
        /// renumbered.
        /// </summary>
        public enum BackdropStyle {
            Default = 0,
            EP1 = 1,
            CP2 = 3,
            CP3 = 4,
        }

        /// <summary>
        /// Compares the enum by value and hashes it by its number.
        /// </summary>
        public class BackdropStyleEqualityComparer : IEqualityComparer<BackdropStyle> {
            public bool Equals(BackdropStyle x, BackdropStyle y) {
                return x == y;
            }

            /// <summary>
            /// The hash is the enum's number, so equal values always hash alike.
            /// </summary>
            public int GetHashCode(BackdropStyle obj) {
                return (int)obj;
            }
        }

        /// <summary>
        /// Key for Find, the display order, the medal lookups and the scenario id stored in saves.
        /// </summary>
        [ExactOneRequired, DataMember(Order = 0)] public string id;
        [ExactOneRequired, DataMember(Order = 1)] public string locname;
        [ExactOneRequired, DataMember(Order = 2)] public string locdesc;
        [ExactOneRequired, DataMember(Order = 3)] public string buildingname;
        /// <summary>
        /// Cast to uint when a new game starts, so a negative seed wraps rather than failing.
        /// </summary>
        [ExactOneRequired, DataMember(Order = 4)] public int rngseed;
        /// <summary>
        /// Path under streaming assets that StartScenarioFromFile loads.
        /// </summary>
        [ExactOneRequired, DataMember(Order = 5)] public string filename;
        [DataMember(Order = 6)] public BackdropStyle backdrop;
        /// <summary>
        /// Cloned before use, so a started game never changes the shared definition.
        /// </summary>
        [ExactOneRequired, DataMember(Order = 7)] public BoardSettings board;
        [ExactOneRequired, DataMember(Order = 8)] public StartupSettings starting;
        [ExactOneRequired, DataMember(Order = 9)] public QuestSettings quests;
        [ExactOneRequired, DataMember(Order = 10)] public GameStateRequirements reqs;
        [ExactOneRequired, DataMember(Order = 11)] public GameStateRequirements visreqs;
        /// <summary>
        /// May be null, and callers treat null as "this scenario has no medals".
        /// </summary>
        [DataMember(Order = 12)] public List<MedalDefinition> medals;
        /// <summary>
        /// Never null unless the data sets it null. DoesCurrentScenarioMatchTags also checks for
        /// null.
        /// </summary>
        [DataMember(Order = 13)] public TagList tags = new TagList();
    }

    [DataContract, DataCellReadWriteSer(typeof(MedalDefinition), "GetGeneratedCodeForMedalDefinition")]
    public class MedalDefinition {
        /// <summary>
        /// Values that 'level' is compared against in GetMedalDefinition(scenario, level).
        /// </summary>
        public const int LEVEL_BRONZE = 0;
        public const int LEVEL_SILVER = 1;
        public const int LEVEL_GOLD = 2;

        /// <summary>
        /// Key in the player's global medal progress dictionary, so it should be unique across all
        /// scenarios.
        /// </summary>
        [DataMember(Order = 0)] public string id;
        [DataMember(Order = 1)] public int level;
        [DataMember(Order = 2)] public string locname;
        [DataMember(Order = 3)] public string locdesc;
        /// <summary>
        /// Order 4 is absent. Existing orders stay fixed so stored data keeps its field mapping.
        /// </summary>
        [DataMember(Order = 5)] public List<BaseGoal> goals = new List<BaseGoal>();
    }

    /// <summary>
    /// Loads scenario definitions asynchronously. It signals its receivers once they are parsed, so
    /// the service barrier can finish start-up.
    /// </summary>
    public class ScenarioService : AbstractSender, IAsyncService {
        private ScenarioSettings _settings;
        /// <summary>
        /// Records how the current session began. Unknown means no scenario is running, which is
        /// also why the current id reads as null.
        /// </summary>
        private Type _type;

        /// <summary>
        /// Unknown must stay the default. Every "no scenario" test compares against it.
        /// </summary>
        public enum Type {
            Unknown,
            StartedFromScratch,
            StartedFromFile,
            ContinuedFromFile
        }

        /// <summary>
        /// Fires after context managers finish initializing, and only when the session is a
        /// scenario with a known definition.
        /// </summary>
        public Listeners<Type, ScenarioDefinition> OnScenarioGameStartedOrLoaded;
        
        public ScenarioSettings settings => _settings;
        public Type sessionType => _type;

        /// <summary>
        /// Listeners and the session hook are set up before the load starts, so a fast load
        /// callback finds them ready.
        /// </summary>
        public void Initialize() {
            _type = Type.Unknown;
            OnScenarioGameStartedOrLoaded = new Listeners<Type, ScenarioDefinition>();
            Game.serv.screens.OnSessionEvent.Add(OnSessionChanged);
            // Completion arrives later through OnLoadedDefinitions. Until then '_settings' is null
            // and most queries throw.
            SteamingAssetsUtil.LoadAndParseSION("Scenarios/ScenarioDefinitions", OnLoadedDefinitions);
        }

        /// <summary>
        /// Unhooks first so no session event can reach a half-released service.
        /// </summary>
        public void Release() {
            Game.serv.screens.OnSessionEvent.Remove(OnSessionChanged);
            OnScenarioGameStartedOrLoaded.Clear();
            _settings = null;
            _type = Type.Unknown;
        }

        /// <summary>
        /// Sending here lets the AsyncBarrier drop this service from its pending inputs.
        /// </summary>
        private void OnLoadedDefinitions(Hashtable data) {
            _settings = Game.serv.serializer.Deserialize<ScenarioSettings>(data);
            Done();
        }

        private void Done() {
            Send();
        }

        /// <summary>
        /// Lazily maps each id in display order to its definition. The result holds null for an
        /// unknown id and re-reads '_settings' on each enumeration.
        /// </summary>
        public IEnumerable<ScenarioDefinition> MakeSortedScenarioList() {
            return _settings.displayorder.Select((id) => _settings.Find(id));
        }

        /// <summary>
        /// Returns null whenever no scenario session is active, even if the context still holds an
        /// id.
        /// </summary>
        public string GetCurrentScenarioIdOrNull() {
            if (_type == Type.Unknown)
                return null;

            return Game.ctx.scenario.scenarioid;
        }

        /// <summary>
        /// Null when no scenario is active or the id is not in the loaded definitions.
        /// </summary>
        public ScenarioDefinition GetCurrentScenarioDefinition() {
            return GetScenarioDefinition(GetCurrentScenarioIdOrNull());
        }

        public QuestSettings GetCurrentScenarioQuestSettings() {
            var cur = GetCurrentScenarioDefinition();
            if (cur == null)
                return null;
            return cur.quests;
        }

        public List<MedalDefinition> GetCurrentScenarioMedalDefinitions() {
            return GetMedalDefinitions(GetCurrentScenarioIdOrNull());
        }

        /// <summary>
        /// True also for a present but empty medal list.
        /// </summary>
        public bool CurrentScenarioHasMedals() {
            return GetCurrentScenarioMedalDefinitions() != null;
        }

        /// <summary>
        /// False if either side is null. Otherwise true when they share at least one tag.
        /// </summary>
        public bool DoesCurrentScenarioMatchTags(TagList tags) {
            var def = GetCurrentScenarioDefinition();
            return (def != null && def.tags != null && tags != null && def.tags.ContainsAtLeastOneOf(tags));
        }

        /// <summary>
        /// A null id short-circuits so Find never compares against null.
        /// </summary>
        public ScenarioDefinition GetScenarioDefinition(string scenarioid) {
            if (scenarioid == null)
                return null;
            return _settings.Find(scenarioid);
        }

        public List<MedalDefinition> GetMedalDefinitions(string scenarioid) {
            var sc = GetScenarioDefinition(scenarioid);
            if (sc == null)
                return null;
            return sc.medals;
        }

        /// <summary>
        /// An unknown id only logs a warning and leaves '_type' unchanged.
        /// </summary>
        public void StartScenarioFromScratch(string id) {
            var scenario = _settings.Find(id);
            if (scenario == null) {
                Logger.Warning("Invalid scenario id: " + id);
                return;
            }

            // The building name is localized now, so the new game stores the text for the current
            // language.
            var gameParams = new ScenarioConfig.NewGameParameters {
                bldgname = Loc.Get(scenario.buildingname),
                rngseed = (uint)scenario.rngseed,
                scenarioid = scenario.id,
                unlimited = false,
                backdrop = scenario.backdrop,
            };

            // Cloned so session changes cannot leak back into the loaded definition and affect the
            // next start.
            StartupSettings starting = Game.serv.serializer.Clone(scenario.starting);
            BoardSettings board = Game.serv.serializer.Clone(scenario.board);
            ScenarioConfig config = ScenarioConfig.MakeForNewGame(starting, board, gameParams);

            // Set before pushing the screen, so the session events raised during start-up see a
            // scenario session.
            _type = Type.StartedFromScratch;
            Game.serv.screens.Push(new global::Game.Screens.GSStartSession(config));
        }

        /// <summary>
        /// Looks up the definition, then loads its save file. See LoadScenario for the
        /// running-session guard.
        /// </summary>
        public void StartScenarioFromFile(string id) {
            var scenario = _settings.Find(id);
            if (scenario == null) {
                Logger.Warning("Invalid scenario id: " + id);
                return;
            }

            LoadScenario(scenario);
        }

        private void LoadScenario(ScenarioDefinition def) {
            // Refuses while a scenario session is active. '_type' is reset only when context
            // managers are released.
            if (_type != Type.Unknown) {
                Logger.Warning("Tried to start an already running scenario");
                return;
            }

            // Asynchronous. '_type' changes only once the file parses and passes the id check.
            SteamingAssetsUtil.LoadAndParseSION(def.filename, this.OnFileLoaded);
        }

        /// <summary>
        /// Skips both the id lookup and the running-session guard that StartScenarioFromFile
        /// applies.
        /// </summary>
        public void LoadDemoScenario(string subpath) {
            SteamingAssetsUtil.LoadAndParseSION(subpath, this.OnFileLoaded);
        }

        /// <summary>
        /// A file without a string 'scenario.scenarioid' is rejected before any state changes. A
        /// missing 'scenario' key yields null here and is rejected the same way.
        /// </summary>
        private void OnFileLoaded(Hashtable data) {
            var scobj = data["scenario"] as Hashtable;
            if (scobj == null || !scobj.ContainsKey("scenarioid") || !(scobj["scenarioid"] is string)) {
                Logger.Warning("You don't have a scenario id in this save file.");
                return;
            }

            // The file holds its own scenario id, so the definition used later comes from that id,
            // not from the one the caller asked for.
            _type = Type.StartedFromFile;
            Game.serv.screens.Push(new global::Game.Screens.GSLoadGame(data));
        }

        private void OnSessionChanged(Screens.GameScreenService.SessionEvent evt) {
            switch(evt) {
                // A normal saved game loads with '_type' still Unknown. If its context carries a
                // scenario id, it is classed as a continued scenario here.
                case Screens.GameScreenService.SessionEvent.ContextManagersInitStarting:
                    if (_type == Type.Unknown && Game.ctx.scenario != null && Game.ctx.scenario.scenarioid != null) {
                        _type = Type.ContinuedFromFile;
                    }
                    break;
                // Listeners fire only after managers are ready, so handlers can read session
                // state.
                case Screens.GameScreenService.SessionEvent.ContextManagersInitCompleted:
                    if (_type != Type.Unknown) {
                        ScenarioGameStartedOrLoaded(_type);
                    }
                    break;
                // Returning to Unknown re-allows LoadScenario and makes the current id read null.
                case Screens.GameScreenService.SessionEvent.ContextManagersReleaseCompleted:
                    _type = Type.Unknown;
                    break;
            }
        }

        /// <summary>
        /// A scenario id with no loaded definition is logged as an error and raises no event.
        /// </summary>
        private void ScenarioGameStartedOrLoaded(Type type) {
            var def = GetCurrentScenarioDefinition();
            if (def == null) {
                Logger.Error("Failed to load scenario definition for " + GetCurrentScenarioIdOrNull());
                return;
            }

            OnScenarioGameStartedOrLoaded.Invoke(type, def);
        }

        /// <summary>
        /// Marks the medal for the player across sessions and writes progress immediately.
        /// </summary>
        public void SetGlobalMedalAchieved(MedalDefinition medaldef) {
            Game.serv.saveload.player.progress.medals[medaldef.id] = true;
            Game.serv.saveload.player.SaveProgress();
        }
        public bool GetGlobalMedalAchieved(MedalDefinition medaldef) {
            return GetGlobalMedalAchieved(medaldef.id);
        }
        /// <summary>
        /// Any key present counts as achieved, whatever its stored bool.
        /// </summary>
        public bool GetGlobalMedalAchieved(string medalid) {
            return Game.serv.saveload.player.progress.medals.ContainsKey(medalid);
        }
        /// <summary>
        /// Returns the live progress dictionary. Changes made through it are not saved until
        /// something calls SaveProgress.
        /// </summary>
        public Dictionary<string, bool> GetAllGlobalMedalAchievedUnsafe() {
            return Game.serv.saveload.player.progress.medals;
        }
        /// <summary>
        /// Clears every scenario's medals and saves the cleared state.
        /// </summary>
        public void ClearAllGlobalMedalAchieved() {
            Game.serv.saveload.player.progress.medals.Clear();
            Game.serv.saveload.player.SaveProgress();
        }
        /// <summary>
        /// Returns the first medal with the given level, or null when none matches or the scenario
        /// has no medals.
        /// </summary>
        public MedalDefinition GetMedalDefinition(string scenario, int level) {
            var medals = GetMedalDefinitions(scenario);
            if (medals == null)
                return null;
            return medals.FirstOrDefault((cond) => cond.level == level);
        }
        /// <summary>
        /// Returns the first medal with the given id, or null when none matches or the scenario has
        /// no medals.
        /// </summary>
        public MedalDefinition GetMedalDefinition(string scenario, string medalid) {
            var medals = GetMedalDefinitions(scenario);
            if (medals == null)
                return null;
            return medals.FirstOrDefault((cond) => cond.id == medalid);
        }



    }
}
