using System;
using System.Collections.Generic;
using Game.Session.Entities.Components;
using Game.Systems;
using Game.Session.Sim;
using Game.Systems.Requirements;
using Game.Session.Entities.Data;
using Game.Session.Board;
using MideTra.Math;
using Game.Util;
using Game.Systems.Values;
using Game.Services;

namespace Game.Session.Entities.Config
{
	public struct VisitorRequestConfig {
		public string template;
		public float probability;
		public DailyInterval time;
		public GameStateModifierConfig hourlycountmod;
		public int hourlycount;

		public int GetHourlyCount() {
			// A modifier, when present, replaces the fixed count and is rounded to the nearest
			// integer, e.g. 2.5 rounds to 2 under banker's rounding.
			return hourlycountmod==null?hourlycount:(int)Math.Round(hourlycountmod.Evaluate());
		}
	}

	public class RelocationConfig {
		public bool singletondisable = false;
        /// <summary>
        /// An amount which will be multiplied by the unit's static build cost to yield the total cost of a landed structure
        /// </summary>
        public SmartValueConfig buildcostmultiplier = new SmartValueConfig();
        /// <summary>
        /// How many favors this costs
        /// </summary>
        public SmartValueConfig favorscost = new SmartValueConfig();
        public GameStateRequirements reqs = new GameStateRequirements();

		public Money GetCashCost(Entity e) {
			// Uses the current grid position, so the cost depends on where the unit stands now.
			Money templatecost = UnitConfig.GetBuildCost(e.data.placement.gridpos, e.config);
            float multiplier = e.config.unit.relocation.buildcostmultiplier.EvaluateGameStateOnly();
            // The multiplier is applied to the integer template cost and truncated back, so 150
            // times 1.5 gives 225.
            Money finalcost = (Money) ( ( (int)templatecost ) * multiplier);
            return finalcost;
		}

		public int GetFavorsCost(Entity e) {
            return (int) e.config.unit.relocation.favorscost.EvaluateGameStateOnly();
		}

		/// <summary>
		/// Eh, this is kinda ugly but its very easy and basically fine for my purposes
		/// </summary>
		public static bool CanBuy(Entity e) {
            // Any missing link in the chain means the move cannot be bought rather than throwing.
            if (e == null)
                return false;
            if (e.config.unit == null)
                return false;
            if (e.config.unit.relocation == null)
                return false;
            RelocationConfig config = e.config.unit.relocation;
            Money cost = config.GetCashCost(e);
			int favorscost = config.GetFavorsCost(e);
			// Needs cash, favors and this unit's requirements all to pass; the global relocation
			// requirements are checked only in CanBuyAndReqsPass.
			return Game.ctx.sim.player.CanSpend(cost) && Game.ctx.sim.player.CanSpendTokens(TokenType.Favors, favorscost) && config.reqs.AllSatisfied(e);
		}

		public static bool CanBuyAndReqsPass(Entity e) {
			return CanBuy(e) && Game.serv.globals.settings.economy.relocation.reqs.AllSatisfied(null);
		}
	}

    public class UnitConfig : BaseConfig
    {
		public static readonly float GRIME_REPAIR_THRESHOLD = 0.3f;
		//A private static rng when generating data. We don't use the one in ctx since that might not exist when we're loading templates. We store this on the class mostly so its thread-safe.
		static TinyMT s_rng = new TinyMT();
		public LobbyType lobbytype;
		/// <summary>
		/// Sometimes we don't have a locname, like with the random names for houses.
		/// </summary>
		public string locpattern;
		public string locname = null;
		public string loccat = null;
		public string locdesc;
		public TagList tags;
		public bool resetnameonadd = false;
		public MoveOutConfig moveout;
		public EvictionConfig evict;
		public RelocationConfig relocation = null;

		public TagList favrestaurants = null;

		public List<ServiceRequestConfig> needservices = null;
		public List<UtilityValuePair> needutilities = null;
		public List<VisitorRequestConfig> visitors = null;

		public SmartValueLocationBasedConfig buildcost = new SmartValueLocationBasedConfig();
		public SmartValueLocationBasedConfig pays = new SmartValueLocationBasedConfig();
		public SmartValueConfig opx = new SmartValueConfig();
		public SmartValueConfig satisfaction = new SmartValueConfig();
		public float trashhour = 0;
		public List<CollectorConfig.Production> trashproduced = null;
		public bool grimeenabled = false;
		//constant wear per day
		public float dailyagewear = 0f;
		public float dailytrafficwear = 0f;        

		public override Type GetComponentType()
		{
			return typeof(UnitComponent);
		}


		/// <summary>
		/// Abstract unit types have no name and will not be spawned. They are only
		/// templates for other unit types. This needs to be true for Unit and UnitWithCategory.
		/// </summary>
		public bool IsAbstract {get {
			// A null locname marks the unit abstract, even if a loccat is set.
			return locname == null;
		}}

		public bool IsRelocationPossible {get {
			return relocation != null;
		}}

        public static Money GetRentMarketRate(GridPos pos, UnitInstanceData unitdata)
        {                                    
            EntityTemplate template = unitdata.FindTemplate();
            return GetRentMarketRate(pos,template,unitdata.name);
        }


        public static Money GetRentMarketRate(GridPos pos, EntityTemplate template, string unitname = null) {
            float baserate = template.unit.pays.Evaluate(pos, template);           
            // Only a non-residence with a base rate of at least 50 gets the wobble; everything
            // else is the plain base rate.
            bool isResideciaStore = baserate >= 50 && template.residence == null;
            // Having a tiny bit of wobble, based on the unit id makes the unit look alive and a bit less robotesque

            return isResideciaStore ? WobbleRentRate(baserate, unitname) : (Money) baserate;
        }

        static Money WobbleRentRate(float baserate, string unitname) {
            // A null name seeds with zero. string.GetHashCode is not guaranteed to match across
            // runtimes, so the wobble may differ between them.
            s_rng.Init( unitname==null?0:(uint)unitname.GetHashCode());
            float wb = s_rng.Generate(-1f, 1f);
            float wba = Math.Abs(wb);
            // Maps a draw in -1..1 to a step of -2..2: above 0.9 in magnitude gives 2, above 0.5
            // gives 1, otherwise 0.
            int wbi = wba > 0.9f ? 2 : wba > 0.5f ? 1 : 0;
            if (wb < 0)
                wbi = -wbi;
            // Each step is 10 when the base rate is above 200, else 5, so a base of 300 with a
            // draw of 0.95 gives 320.
            float wc = baserate + wbi * (baserate > 200 ? 10 : 5);
            Money rate = (Money)wc;
            return rate;
        }   

		public static Money GetBuildCost(GridPos pos, EntityTemplate template) {
			return (Money)template.unit.buildcost.Evaluate(pos, template);
		}

		/// <summary>
		/// Unit type name, can be empty
		/// </summary>
		public string GetLocalizedNameOrCategory() {
			if (locname != null) {
				return Loc.Get(locname);
			}
			if (loccat != null) {
				return Loc.Get(loccat);
			}
			Logger.Warning("Unit has neither loccat nor locname, it needs at least one: "+locdesc);
			return "???";
		}

		/// <summary>
		/// The name shown in the UI. Can be empty.
		/// </summary>
		public string GetLocalizedCategoryOrName() {
			if (loccat != null) {
				return Loc.Get(loccat);
			}
			if (locname != null) {
				return Loc.Get(locname);
			}
			Logger.Warning("Unit has neither loccat nor locname, it needs at least one: "+locdesc);
			return "???";
		}

		/// <summary>
		/// Return either the loc variable, or a randomized name if we're spawning with a pattern.
		/// </summary>
		public string GetRandomizedOrStandardLocName(IRandom rng) {
			// Both set only warns; the pattern takes priority.
			if (locpattern != null && locname != null) {
				Logger.Warning("Unit config should not have both a locname and a locpattern: "+locname);
			}
			if (locpattern != null) {
				return Game.serv.loc.GetPattern(locpattern, rng);
			}
			// Reached only without a pattern, so locname is passed as is even when null.
			return Loc.Get(locname);
		}
    }
}
