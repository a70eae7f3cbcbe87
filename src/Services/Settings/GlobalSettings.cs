using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using Game.Session;
using Game.Systems;
using Game.Systems.Requirements;
using Game.Systems.Values;
using Game.Util;
using Game.Session.Entities.Config;
using Game.Session.Entities.Components;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Entities.Config;
using Game.Session.Sim;
using Game.Session.Quests;
using Game.Entities;
using Game.Services.Input;
using Game.Services.Platform;
using MideTra.Serializer;

namespace Game.Services.Settings {
    /// <summary>
    /// Root of the global balance data. Each section is required exactly once in the file.
    /// </summary>
    [DataContract, DataCellReadWriteSer(typeof(GlobalSettings), "GetGeneratedCodeForGlobalSettings")]
    public class GlobalSettings {
        /// <summary>
        /// Gameplay shortcut switches that other systems read from this section.
        /// </summary>
        [ExactOneRequired] [DataMember(Order = 0)] public CheatSettings cheats = new CheatSettings();
        [ExactOneRequired] [DataMember(Order = 1)] public AchievementSettings achievements = new AchievementSettings();
        [ExactOneRequired] [DataMember(Order = 2)] public HeatmapSettings heatmaps = new HeatmapSettings();
        [ExactOneRequired] [DataMember(Order = 3)] public NotifSettings notifs = new NotifSettings();
        [ExactOneRequired] [DataMember(Order = 4)] public InfraSettings infra = new InfraSettings();
        [ExactOneRequired] [DataMember(Order = 5)] public EconomySettings economy = new EconomySettings();
        [ExactOneRequired] [DataMember(Order = 6)] public NewGameDefinitions newgame = new NewGameDefinitions();
        [ExactOneRequired] [DataMember(Order = 7)] public TagSettings tags = new TagSettings();
        [ExactOneRequired] [DataMember(Order = 8)] public ResidentsSettings residents = new ResidentsSettings();
        [ExactOneRequired] [DataMember(Order = 9)] public ScheduleSettings schedules = new ScheduleSettings();
        [ExactOneRequired] [DataMember(Order = 10)] public QuestSettings quests = new QuestSettings();
        [ExactOneRequired] [DataMember(Order = 11)] public PrestigeSettings prestige = new PrestigeSettings();
        [ExactOneRequired] [DataMember(Order = 12)] public CurrenciesSettings currencies = new CurrenciesSettings();
        [ExactOneRequired] [DataMember(Order = 13)] public HotelSettings hotels = new HotelSettings();
        [ExactOneRequired] [DataMember(Order = 14)] public AudioSettings audio = new AudioSettings();
        [ExactOneRequired] [DataMember(Order = 15)] public WorldSettings world = new WorldSettings();
        [ExactOneRequired] [DataMember(Order = 16)] public UISettings ui = new UISettings();
        [ExactOneRequired] [DataMember(Order = 17)] public InfoDialogSettings infodialog = new InfoDialogSettings();
        [ExactOneRequired] [DataMember(Order = 18)] public RandomEventSettings randomevents = new RandomEventSettings();

        /// <summary>
        /// Never called for its effect. The local list only makes the generic type known to the
        /// ahead-of-time compiler.
        /// </summary>
        public static void KlugeForMonoAOTIdiocies() {
            // The following aren't directly covered in 'GlobalSettings' as fields,
            // but is in other classes there, and as such need to be made known to
            // the Mono AOT compiler. Otherwise it produces exceptions.
            List<PeepAnim> x = new List<PeepAnim>();
        }
    }

    [DataContract, DataCellReadWriteSer(typeof(CheatSettings), "GetGeneratedCodeForCheatSettings")]
    public class CheatSettings {
        [ExactOneRequired] [DataMember(Order = 0)] public bool allowplacementanywhere;
        [ExactOneRequired] [DataMember(Order = 1)] public bool ignoreallrequirements;
        [ExactOneRequired] [DataMember(Order = 2)] public bool ignoremodifiers;
        [ExactOneRequired] [DataMember(Order = 3)] public bool forceinstantdestroy;
        [ExactOneRequired] [DataMember(Order = 4)] public bool forceinstantbuild;
        [ExactOneRequired] [DataMember(Order = 5)] public bool forcehappy;
        [ExactOneRequired] [DataMember(Order = 6)] public bool debuganims;
        [ExactOneRequired] [DataMember(Order = 7)] public bool alwaysplaysfx;
        [ExactOneRequired] [DataMember(Order = 8)] public UnlimitedModeDef unlimited;
    }



    /// <summary>
    /// Compares the enum by value and hashes it by its number.
    /// </summary>
    public class AchievementTypeEqualityComparer : IEqualityComparer<AchievementType> {
        public bool Equals(AchievementType x, AchievementType y) {
            return x == y;
        }

        public int GetHashCode(AchievementType obj) {
            return (int)obj;
        }
    }


    /// <summary>
    /// One achievement. The optional ids map it onto each platform's own achievement id and may be
    /// absent for some platforms.
    /// </summary>
    [DataContract, DataCellReadWriteSer(typeof(AchievementDefinition), "GetGeneratedCodeForAchievementDefinition")]
    public class AchievementDefinition {
        /// <summary>
        /// New values go at the end. The implicit numbers follow position, and stored data may hold
        /// them.
        /// </summary>
        public enum Sub {
            None = 0,
            DailyRevs,
            DailyProfit,
            DailyCash,
            DailyPop,
            DailyPrestige,
            DailyVisitors,
            DailyOfficePop,
            DailyApartmentPop,
            DailyUtilPower,
            DailyUtilPhone,
            DailyUtilCable,
            DailyUtilWater,
            DailyUtilGas,
            DailyTrashOverflow,
            DailyServiceSuccess,
            DailyUnitsOld,
            DailyUnitsHappy,
            DailyUnitsVeryHappy,
            DailyMoveoutAge,
            DailyProfitableStores,
            DailyProfitableRestaurants,
            BoardStatsFloors,
            BoardStatsTiles,
            BuzzCampaign,
            BuzzTotalCampaigns,
            ConsultantUpgradeAny,
            ConsultantUpgrade,
            LoanRepaid,
            RenovateAny,
            RenovateAll,
            ModDownload,
            ModUse,
            DailyHotelRevenues,
            DailyUtilHVAC,
            HotelReviews
        }

        [ExactOneRequired] [DataMember(Order = 0)] public string id;
        [DataMember(Order = 1)] public string steam;
        [DataMember(Order = 2)] public string galaxy;
        [DataMember(Order = 3)] public string google;
        [DataMember(Order = 4)] public string ios;
        [ExactOneRequired] [DataMember(Order = 5)] public AchievementType type;
        [ExactOneRequired] [DataMember(Order = 6)] public Sub sub;
        [ExactOneRequired] [DataMember(Order = 7)] public string subid;
        /// <summary>
        /// Threshold or target whose meaning depends on 'sub'.
        /// </summary>
        [ExactOneRequired] [DataMember(Order = 8)] public int value;
        [ExactOneRequired] [DataMember(Order = 9)] public List<string> templates;
        [ExactOneRequired] [DataMember(Order = 10)] public TagList tags;

        /// <summary>
        /// Key matcher passed to the achievement cache.
        /// </summary>
        public static bool Matcher(string id, AchievementDefinition def) {
            return id == def.id;
        }
    }

    [DataContract, DataCellReadWriteSer(typeof(AchievementSettings), "GetGeneratedCodeForAchievementSettings")]
    public class AchievementSettings {
        /// <summary>
        /// Null until deserialized. Queries before then log an error and return null.
        /// </summary>
        [ExactOneRequired] [DataMember(Order = 0)] public List<AchievementDefinition> data;
        /// <summary>
        /// Built once from 'data'. Later changes to the list are not reflected in it.
        /// </summary>
        private DictionaryCacheForList<string, AchievementDefinition> _acache;    // Gets built the first time we need to query it.

        public AchievementDefinition FindById(string id) {
            if (data == null) {
                Logger.Error("Prematurely queried achievement settings: " + id);
                return null;
            }
            if (_acache == null)
                _acache = new DictionaryCacheForList<string, AchievementDefinition>(data, AchievementDefinition.Matcher);
            return _acache.Get(id);
        }
    }


    [DataContract, DataCellReadWriteSer(typeof(LoanDefinition), "GetGeneratedCodeForLoanDefinition")]
    public class LoanDefinition {
        [ExactOneRequired] [DataMember(Order = 0)] public string locname;
        [ExactOneRequired] [DataMember(Order = 1)] public string locmouseover;

        /// <summary>
        /// Modifier configs, so amounts and durations can be adjusted by game state.
        /// </summary>
        [ExactOneRequired] [DataMember(Order = 2)] public GameStateModifierConfig loanamt;
        [ExactOneRequired] [DataMember(Order = 3)] public GameStateModifierConfig days;
        [ExactOneRequired] [DataMember(Order = 4)] public GameStateModifierConfig paymentamt;

        [ExactOneRequired] [DataMember(Order = 5)] public GameStateRequirements reqs;
        [ExactOneRequired] [DataMember(Order = 6)] public GameStateRequirements visreqs;

        /// <summary>
        /// Picks the picture shown in the loan application.
        /// </summary>
        [ExactOneRequired] [DataMember(Order = 7)] public int imageindex;      // used for loan application

        /// <summary>
        /// The localization key doubles as the loan id, so two loans must not share a locname.
        /// </summary>
        public string id { get { return locname; } }
        /// <summary>
        /// A loan with no visibility requirements is always visible.
        /// </summary>
        public bool IsVisible() {
            return visreqs == null ? true : visreqs.AllSatisfied();
        }
        /// <summary>
        /// A loan with no requirements is always runnable.
        /// </summary>
        public bool IsRunnable() {
            return reqs == null ? true : reqs.AllSatisfied();
        }
    }

    [DataContract, DataCellReadWriteSer(typeof(EconomySettings), "GetGeneratedCodeForEconomySettings")]
    public class EconomySettings {
        /// <summary>
        /// The hour of day that a new game starts at.
        /// </summary>
        [ExactOneRequired] [DataMember(Order = 0)] public float startingHour;

        [ExactOneRequired] [DataMember(Order = 1)] public GameStateModifierConfig renovateTileCost = new GameStateModifierConfig();
        [ExactOneRequired] [DataMember(Order = 2)] public GameStateModifierConfig broomClosetGrimeDelta = new GameStateModifierConfig();
        [ExactOneRequired] [DataMember(Order = 3)] public GameStateModifierConfig econMaxChangePerDay = new GameStateModifierConfig();   // Delta percentage per day
        [ExactOneRequired] [DataMember(Order = 4)] public GameStateModifierConfig econCheckDelayDays = new GameStateModifierConfig();
        [ExactOneRequired] [DataMember(Order = 5)] public RelocationDefinition relocation = new RelocationDefinition();
        [ExactOneRequired] [DataMember(Order = 6)] public GameStateModifierConfig maxactiveloans = new GameStateModifierConfig();

        [ExactOneRequired] [DataMember(Order = 7)] public List<LoanDefinition> loans = new List<LoanDefinition>();
        [ExactOneRequired] [DataMember(Order = 8)] public List<MoveInsDefinition> moveins = new List<MoveInsDefinition>();       // M.I. wait-times can also be overridden by each table's [PeepMoveInsConfig] component
        [ExactOneRequired] [DataMember(Order = 9)] public List<ServicesDefinition> services = new List<ServicesDefinition>();
        [ExactOneRequired] [DataMember(Order = 10)] public List<ConsultantDefinition> consultants = new List<ConsultantDefinition>();
        [ExactOneRequired] [DataMember(Order = 11)] public List<RatingsDefinition> ratings = new List<RatingsDefinition>();
        [ExactOneRequired] [DataMember(Order = 12)] public List<VendingDefinition> vending = new List<VendingDefinition>();

        /// <summary>
        /// Linear scan. Returns the first rating with the id, or null.
        /// </summary>
        public RatingsDefinition FindRatingOrNull(string id) {
            for (int ii = 0, len = ratings.Count; ii < len; ii++) {
                if (ratings[ii].id == id)
                    return ratings[ii];
            }
            return null;
        }
    }

    [DataContract, DataCellReadWriteSer(typeof(RelocationDefinition), "GetGeneratedCodeForRelocationDefinition")]
    public class RelocationDefinition {
        [ExactOneRequired] [DataMember(Order = 0)] public GameStateRequirements reqs = new GameStateRequirements();
    }

    [DataContract, DataCellReadWriteSer(typeof(MoveInsDefinition), "GetGeneratedCodeForMoveInsDefinition")]
    public class MoveInsDefinition {
        [ExactOneRequired] [DataMember(Order = 0)] public string id;
        [ExactOneRequired] [DataMember(Order = 1)] public EmptySpaceType type;
        [ExactOneRequired] [DataMember(Order = 2)] public GridPos size;
        [ExactOneRequired] [DataMember(Order = 3)] public GameStateModifierConfig waithours;
        [ExactOneRequired] [DataMember(Order = 4)] public GameStateModifierConfig dailyaddprobability;

        [ExactOneRequired] [DataMember(Order = 5)] public InstantSettings instant;
        [ExactOneRequired] [DataMember(Order = 6)] public List<MoveInsEntry> entries;
        [ExactOneRequired] [DataMember(Order = 7)] public GameStateModifierConfig minresults;
        [ExactOneRequired] [DataMember(Order = 8)] public GameStateModifierConfig maxresults;

        /// <summary>
        /// Inner type with its own generated serializer name. Renaming it breaks that lookup.
        /// </summary>
        [DataContract, DataCellReadWriteSer(typeof(InstantSettings), "GetGeneratedCodeForMoveInsDefinitionInstantSettings")]
        public class InstantSettings {
            [ExactOneRequired] [DataMember(Order = 0)] public string id;
            [ExactOneRequired] [DataMember(Order = 1)] public string title;
            [ExactOneRequired] [DataMember(Order = 2)] public TagList tags;
        }
    }

    [DataContract, DataCellReadWriteSer(typeof(MoveInsEntry), "GetGeneratedCodeForMoveInsEntry")]
    public class MoveInsEntry {
        [DataMember(Order = 0)] public string id;
        [DataMember(Order = 1)] public string locname;
        [DataMember(Order = 2)] public TagList tags;
        [DataMember(Order = 3)] public GameStateModifierConfig cost;
        [DataMember(Order = 4)] public GameStateRequirements reqs;
        [DataMember(Order = 5)] public GameStateRequirements visreqs;

        /// <summary>
        /// An entry with no visibility requirements is always visible.
        /// </summary>
        public bool IsEntryVisible() {
            return visreqs == null ? true : visreqs.AllSatisfied();
        }
    }

    [DataContract, DataCellReadWriteSer(typeof(ServicesDefinitionDetail), "GetGeneratedCodeForServicesDefinitionDetail")]
    public class ServicesDefinitionDetail {
        [ExactOneRequired] [DataMember(Order = 0)] public string template;
        [ExactOneRequired] [DataMember(Order = 1)] public string locname;
        [ExactOneRequired] [DataMember(Order = 2)] public GameStateRequirements reqs = new GameStateRequirements();
        [ExactOneRequired] [DataMember(Order = 3)] public GameStateRequirements visreqs = new GameStateRequirements();
    }

    [DataContract, DataCellReadWriteSer(typeof(ServicesDefinition), "GetGeneratedCodeForServicesDefinitions")]
    public class ServicesDefinition {
        [ExactOneRequired] [DataMember(Order = 0)] public ServiceType servicetype;
        [ExactOneRequired] [DataMember(Order = 1)] public string locname;
        [ExactOneRequired] [DataMember(Order = 2)] public List<ServicesDefinitionDetail> entries;
    }

    [DataContract, DataCellReadWriteSer(typeof(VendingDefinition), "GetGeneratedCodeForVendingDefinitions")]
    public class VendingDefinition {
        [ExactOneRequired] [DataMember(Order = 0)] public string template;
        [ExactOneRequired] [DataMember(Order = 1)] public string locname;
        [ExactOneRequired] [DataMember(Order = 2)] public string locmouseover;
        [ExactOneRequired] [DataMember(Order = 3)] public int imageindex;
        [ExactOneRequired] [DataMember(Order = 4)] public GameStateRequirements reqs = new GameStateRequirements();
        [ExactOneRequired] [DataMember(Order = 5)] public GameStateRequirements visreqs = new GameStateRequirements();

        /// <summary>
        /// Missing requirements count as satisfied.
        /// </summary>
        public bool IsVisible() {
            return visreqs == null ? true : visreqs.AllSatisfied();
        }
        public bool IsRunnable() {
            return reqs == null ? true : reqs.AllSatisfied();
        }
    }

    [DataContract, DataCellReadWriteSer(typeof(ConsultantDefinition), "GetGeneratedCodeForConsultantDefinition")]
    public class ConsultantDefinition {
        [ExactOneRequired] [DataMember(Order = 0)] public string id;
        [ExactOneRequired] [DataMember(Order = 1)] public string locname;
        [ExactOneRequired] [DataMember(Order = 2)] public string locdesc;
        [ExactOneRequired] [DataMember(Order = 3)] public string locoffice;

        [ExactOneRequired] [DataMember(Order = 4)] public string template;
        [ExactOneRequired] [DataMember(Order = 5)] public string templatehint;
        [ExactOneRequired] [DataMember(Order = 6)] public int imageindex;

        [ExactOneRequired] [DataMember(Order = 7)] public GameStateRequirements reqs = new GameStateRequirements();
        [ExactOneRequired] [DataMember(Order = 8)] public GameStateRequirements visreqs = new GameStateRequirements();
        [ExactOneRequired] [DataMember(Order = 9)] public List<ConsultantUpgradeDefinition> upgrades = new List<ConsultantUpgradeDefinition>();
        [ExactOneRequired] [DataMember(Order = 10)] public ConsultantSpecialDefinition special = new ConsultantSpecialDefinition();
    }
    
    [DataContract, DataCellReadWriteSer(typeof(ConsultantUpgradeDefinition), "GetGeneratedCodeForConsultantUpgradeDefinition")]
    public class ConsultantUpgradeDefinition {
        [ExactOneRequired] [DataMember(Order = 0)] public string id;
        [ExactOneRequired] [DataMember(Order = 1)] public string locname;
        [ExactOneRequired] [DataMember(Order = 2)] public string locdesc;
        [ExactOneRequired] [DataMember(Order = 3)] public string mouseover;
        [ExactOneRequired] [DataMember(Order = 4)] public string action;

        [ExactOneRequired] [DataMember(Order = 5)] public GameStateRequirements reqs = new GameStateRequirements();
        [ExactOneRequired] [DataMember(Order = 6)] public GameStateModifierConfig cashcost = new GameStateModifierConfig();
    }

    [DataContract, DataCellReadWriteSer(typeof(ConsultantSpecialDefinition), "GetGeneratedCodeForConsultantSpecialDefinition")]
    public class ConsultantSpecialDefinition {
        /// <summary>
        /// Holds the consultant's id.
        /// </summary>
        [ExactOneRequired] [DataMember(Order = 0)] public string id;    // consultantid
        [ExactOneRequired] [DataMember(Order = 1)] public string locname;
        [ExactOneRequired] [DataMember(Order = 2)] public string locdesc;
        [ExactOneRequired] [DataMember(Order = 3)] public string locprompt;
        [ExactOneRequired] [DataMember(Order = 4)] public string locexplain;
        [ExactOneRequired] [DataMember(Order = 5)] public ConsultantManager.SpecialActionType actiontype;

        [ExactOneRequired] [DataMember(Order = 6)] public GameStateRequirements reqs = new GameStateRequirements();
        [ExactOneRequired] [DataMember(Order = 7)] public GameStateModifierConfig payout = new GameStateModifierConfig();
    }

    [DataContract, DataCellReadWriteSer(typeof(RatingsDefinition), "GetGeneratedCodeForRatingsDefinitions")]
    public class RatingsDefinition {
        /// <summary>
        /// Optional, and may be absent in data. Lookups by a null id match entries that have no id.
        /// </summary>
        [DataMember(Order = 0)] public string id;
        [ExactOneRequired] [DataMember(Order = 1)] public string reqkey;
        [ExactOneRequired] [DataMember(Order = 2)] public TagList tags = new TagList();
    }
    
    [DataContract, DataCellReadWriteSer(typeof(HeatmapSettingsEntry), "GetGeneratedCodeForHeatmapSettingsEntries")]
    public class HeatmapSettingsEntry {
        /// <summary>
        /// Defaults to DISABLED, and every other field has a default, so an entry may specify only
        /// its type.
        /// </summary>
        [ExactOneRequired] [DataMember(Order = 0)] public HeatmapType type = HeatmapType.DISABLED;
        [DataMember(Order = 1)] public float addself = 0;
        [DataMember(Order = 2)] public float mulself = 1.0f;
        [DataMember(Order = 3)] public float mulx = 0;
        [DataMember(Order = 4)] public float muly = 0;
        [DataMember(Order = 5)] public float addx = 0;
        [DataMember(Order = 6)] public float addy = 0;
        [DataMember(Order = 7)] public bool positive = true;
        /// <summary>
        /// Extra value applied per floor, shifted by 'floorbonusoffset'.
        /// </summary>
        [DataMember(Order = 8)] public float floorbonus = 0;
        [DataMember(Order = 9)] public float floorbonusoffset = 0;
        [DataMember(Order = 10)] public int placementrefresh = 0;
        [DataMember(Order = 11)] public bool spreads = true;
        [DataMember(Order = 12)] public HeatmapSettingsUpdateType update;
        [DataMember(Order = 13)] public HeatmapType dailycopyto = HeatmapType.DISABLED;
    }

    [DataContract, DataCellReadWriteSer(typeof(HeatmapSettings), "GetGeneratedCodeForHeatmapSettings")]
    public class HeatmapSettings {
        [ExactOneRequired] [DataMember(Order = 0)] public List<HeatmapSettingsEntry> entries = new List<HeatmapSettingsEntry>();

        /// <summary>
        /// Returns the first entry of the type, or null when the type has no settings.
        /// </summary>
        public HeatmapSettingsEntry FindByType(HeatmapType type) {
            for (int ii = 0, len = entries.Count; ii < len; ii++) {
                if (entries[ii].type == type)
                    return entries[ii];
            }
            return null;
        }
    }

    [DataContract, DataCellReadWriteSer(typeof(NotifDefinition), "GetGeneratedCodeForNotifDefinition")]
    public class NotifDefinition {
        [ExactOneRequired] [DataMember(Order = 0)] public NotifType type;
        [ExactOneRequired] [DataMember(Order = 1)] public bool pulse;
        /// <summary>
        /// Used when the data leaves these out: foreground layer, normal speed, size 1.2.
        /// </summary>
        [DataMember(Order = 2)] public AnimationLayer layer = AnimationLayer.Foreground;
        [DataMember(Order = 3)] public float speed = 1.0f;
        [DataMember(Order = 4)] public float size = 1.2f;

        /// <summary>
        /// Matches a definition by notification type, for use as a cache key matcher.
        /// </summary>
        public static bool Matcher(NotifType type, NotifDefinition config) {
            return config.type == type;
        }
    }
}
