using System;
using System.Collections;
using Game.Services;
using Game.Systems.Events;
using Game.UI.Popups;
using Game.UI.Session.GoldenAge;
using Game.Services.Settings;
using System.Collections.Generic;
using Assets.Code.Music;
using Game.Session.Board;
using Game.Util;
using System.Linq;

namespace Game.Session.Sim
{
	/// <summary>
	/// Saved state for the golden age; a null activeid means no age is running and the time fields
	/// are meaningless.
	/// </summary>
	public class GoldenAgeManagerData
	{
		// amount most recently spent on starting a golden age
		public float lastcost;
		
		// id of currently running age, if any
		public string activeid;
		
		// start time of currently running age, if any
		public float starttime;

		// end time of currently running age, if any
		public float endtime;
		
		// all time total of given ages launched
		public Dictionary<string, int> totals = new Dictionary<string, int>();
	}

	/// <summary>
	/// Runs paid golden ages bought with Buzz tokens. Each purchase raises the price of the next.
	/// </summary>
	public class GoldenAgeManager : SubManager<SimManager>, ISaveLoadProvider
	{
		private SimManager _manager;
		private GoldenAgeSettings _settings;

		private GoldenAgeManagerData _data = new GoldenAgeManagerData();

		public GoldenAgeManager()
		{
		}
		
		public void Initialize(SimManager manager)
		{
			_manager = manager;
			// Subscribed so status and the affordability hint refresh whenever Buzz changes.
			_manager.player.OnTokenChange.Add(OnTokenChange);
			
			_settings = Game.serv.globals.settings.currencies.buzz;
		}

		public void Release()
		{
			_settings = null;
			
			_manager.player.OnTokenChange.Remove(OnTokenChange);
			_manager = null;
		}

		internal void DoMinuteUpdate()
		{
			if (_data.activeid == null)
				return;
			
			float now = Game.ctx.clock.elapsedSimSeconds;
			// Checked once per sim minute, so an age may end up to one minute after endtime.
			if (now >= _data.endtime)
				FinishCurrentAge();
		}

		// get current status, either can start a new one, active, or not affordable
		public GoldenAgeStatus GetStatus()
		{
			if (IsAnyAgeActive())
				return GoldenAgeStatus.Active;
			
			return (CanPayForAny() ?  GoldenAgeStatus.Available : GoldenAgeStatus.None);
		}

		// check if any are active
		public bool IsAnyAgeActive()
		{
			return _data.activeid != null;
		}

		// get currently active one or null
		public string GetActiveAgeIdOrNull()
		{
			return _data.activeid;
		}
		
		// get currently active option or null
		public GoldenAgeOption GetActiveAgeOrNull()
		{
			return (IsAnyAgeActive() 
				? _settings.FindOptionById(_data.activeid)
				: null);
		}

		// get the cheapest option that we have to offer, which determines if we can be active
		public int GetCheapestAgeCost()
		{
			return GetAgeCost(null);
		}

		// get the most expensive option, useful for figuring if you can afford 'em all
		public int GetMostExpensive()
		{
			// Assumes the last option in the first option list has the highest cost multiplier.
			GoldenAgeOption opt = _settings.options[0].list.Last();
			return GetAgeCost(opt);
		}

		// get the calculated cost of given option
		public int GetAgeCost(GoldenAgeOption option)
		{
			// Price compounds from the last paid cost: e.g. first cost 100 and multiplier 1.5 give
			// 100, then 150 times the option multiplier, and so on. A lastcost of zero or less
			// falls back to the first cost.
			float cost0 = (_data.lastcost <= 0 ? _settings.firstcost.Evaluate() : _data.lastcost * _settings.costmultiplier.Evaluate());
			float cost1 = cost0 * (option == null ? 1f : option.costmultiplier.Evaluate());
			return _settings.RoundCost(cost1);
		}

		// length of the next age, in game hours
		public int GetNextAgeDurationInGameHours()
		{
			return (int)(_settings.lengthindays.Evaluate() * 24f);
		}

		// determine if we can afford a cheapest option
		public bool CanPayForAny()
		{
			return CanPay(null);
		}

		// check individually if we can afford option
		public bool CanPay(GoldenAgeOption option)
		{
			int tokens = _manager.player.GetTokens(TokenType.Buzz);
			return tokens >= GetAgeCost(option);
		}

		// is id known
		public bool IsValidAgeId(string id)
		{
			return _settings.FindOptionById(id) != null;
		}
		
		// find seconds left until our age ends
		public float SimSecondsLeftUntilEndOfAge()
		{
			if (_data.activeid == null)
				return 0f;

			float diff = _data.endtime  - Game.ctx.clock.elapsedSimSeconds;
			// Can go negative between endtime and the next minute update.
			return diff;
		}
		
		// find total activation count, e.g. how many times you had golden age "active" for this one
		public int GetTotalActivations(string id)
		{
			return _data.totals.FindOrDefault(id, 0);
		}

		// explain the current status
		public string ExplainCurrentGoldenAgeStatus()
		{
			var status = GetStatus();
			if (status == GoldenAgeStatus.Active)
			{
				var id = GetActiveAgeIdOrNull();
				if (id != null)
				{
					var opt = _settings.FindOptionById(id);
					return Loc.Get("ui.clock.mo.buzz.act", "name", Loc.Get(opt.locname), "desc", Loc.Get(opt.locdesc));
				}
			}
			
			int tokens = Game.ctx.sim.player.GetTokens(TokenType.Buzz);
			int cost = GetCheapestAgeCost();
			
			return Loc.Get(tokens < cost ? "ui.clock.mo.buzz.no" : "ui.clock.mo.buzz.yes", "x", tokens, "y", cost);
		}

		// report our status 
		public void TryShowPopup()
		{
			if (IsAnyAgeActive())
			{
				OkPopup.Show(ExplainCurrentGoldenAgeStatus());
				return;
			}			
						
			Game.serv.dialogs.AddPopup<GoldenAgePopup>();
		}

		// create me a golden age
		public void StartGoldenAge(GoldenAgeOption opt)
		{
			float start = Game.ctx.clock.elapsedSimSeconds;
			// Uses the same settings as _settings, read directly.
			float length = Game.serv.globals.settings.currencies.buzz.lengthindays.Evaluate();
			int   cost   = GetAgeCost(opt);

			_data.activeid = opt.id;
			_data.starttime = start;
			_data.endtime = start + length * GameClock.SIM_SECONDS_PER_CALENDAR_DAY;
			// Stores the rounded, option-scaled cost, so the next price compounds from what was
			// actually paid.
			_data.lastcost = cost;
			
			_data.totals.Increment(opt.id, 1);
			
			Game.ctx.sim.player.IncrementTokens(TokenType.Buzz, -cost);
			
			Game.serv.audio.PlayUISFX(UIEffectType.MediaCampaignStarted);
			
			TryLogAchievements(opt.id);
		}
		
		private void TryLogAchievements(string optid)
		{
			var total = _data.totals.Values.Sum();

			var optlist = _settings.FindOptionListByOptionId(optid);
			var locname = optlist.locname;
			var uniqueCount =
				optlist.list.Select(opt => _data.totals.FindOrDefault(opt.id)).Where(i => i > 0).Count();

			bool allused = (uniqueCount == optlist.list.Count);
			
			Game.serv.achievements.OnAfterGoldenAgeStarted(optid, locname, allused, total);
		}
		
		// golden age complete
		private void FinishCurrentAge()
		{
			_data.activeid = null;
			// No sound or ticker here; listeners learn of the end only through the
			// GoldenAgeChanged event.
			_data.starttime = _data.endtime = 0f;
			
			NotifyAboutStatus();
		}

		// react to changes in token count
		private void OnTokenChange(TokenType type, int previous, int current)
		{
			if (type != TokenType.Buzz)
				return;
			
			// odds good that we need to refresh
			NotifyAboutStatus();
			
			// "can start new age" hint
			int cost = GetCheapestAgeCost();
			// The hint shows only on the upward crossing of the cheapest cost, not on every gain
			// while already affordable.
			bool crossedCostThreshold = (previous < cost && current >= cost);
			if (crossedCostThreshold && !Game.ctx.scenario.unlimited)
				Game.ctx.hud.onetimehints.MaybeShowHintLoc("ui.goldenage.hint");
		}

		private void NotifyAboutStatus()
		{
			Game.ctx.events.Send(GameEventType.GoldenAgeChanged);
		}
		
		#region Serializer<GoldenAgeManager>
		
		public Hashtable Save()
		{
			var total = new Hashtable();
			total.Add("data", Game.serv.serializer.Serialize(_data, false));
			return total;
		}
		
		public void Load(Hashtable data)
		{
			if (data.ContainsKey("data"))
			{
				SaveLoadUtils.DeserializeSingleKey<GoldenAgeManagerData>(data, "data", result => {
					_data = result;
				});
			}
		}
		
		#endregion
	}
}
