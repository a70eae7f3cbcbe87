using Game.Session;
using Game.Session.Entities.Data;
using Game.Session.Quests;
using Game.Session.Sim;
using Game.Systems.Values;
using Game.Systems.Requirements;
using Game.Util;
using MideTra.Math;
using System.Collections.Generic;
using System.Diagnostics;
using TagList = Game.Systems.TagList;

namespace Game.Services.Settings
{
	/// <summary>
	/// Tuning for one hotel guest pool.
	/// </summary>
	[DebuggerDisplay("HotelGuestDef: {id}")]
	public class HotelGuestDef
	{
		public string id;
		public GameStateModifierConfig maxspend = new GameStateModifierConfig();
		public Dictionary<string, float> roomscores = new Dictionary<string, float>();
		public bool performer;
		public List<string> npctemplates = new List<string>();
		public GameStateModifierConfig refillmin = new GameStateModifierConfig();
		public GameStateModifierConfig refillmax = new GameStateModifierConfig();
		public List<int> guestcount;
		public RandomRangeF checkinhour;
		public List<int> staydays;
		public List<HeatmapThoughtCheck> heatmapthoughts;

		/// <summary>
		/// Picks one entry from guestcount, so repeating a value in the list makes it more likely.
		/// </summary>
		public int GetRandomGuestCount(IRandom rng)
		{
			return rng.PickElement(guestcount);
		}

		public int GetRandomStayDays(IRandom rng)
		{
			return rng.PickElement(staydays);
		}

		public static bool Matcher(string template, HotelGuestDef def)
		{
			return template == def.id;
		}
	}

	[DebuggerDisplay("HotelRoomDef: {id}")]
	public class HotelRoomDef
	{
		/// <summary>
		/// A room's id is its room template name; Matcher relies on the same field.
		/// </summary>
		public string id { get { return roomtemplate; } }

		public string roomtemplate;
		public int maxguestcount;
		public GameStateModifierConfig dailyrate;
		public List<Session.Entities.Config.ServiceRequestConfig> needservices;

		/// <summary>
		/// Looks up the template's localized name, falling back to "???" when the template or its
		/// unit is missing.
		/// </summary>
		public string GetRoomName()
		{
			var template =	Game.ctx.entityman.FindTemplate(roomtemplate);
			return (template != null && template.unit != null) ? Loc.Get(template.unit.locname)	: "???";
							
		}

		public static bool Matcher(string template, HotelRoomDef def)
		{
			return template == def.roomtemplate;
		}
	}

	/// <summary>
	/// A bookable performer: booking lead time, event hours, costs and audience sizing.
	/// </summary>
	public class PerformerDef
	{
		public class TokenCost
		{
			public TokenType token = TokenType.Buzz;
			public GameStateModifierConfig cost = new GameStateModifierConfig();

			/// <summary>
			/// Evaluates the cost and rounds it to the nearest integer using Math.Round's default
			/// mode, so 2.5 becomes 2.
			/// </summary>
			public int GetCostRounded()
			{
				return (int) System.Math.Round(cost.Evaluate());
			}
		}

		public class PerformerType
		{
			public string performerpool;
			public string locpattern;
			public string loccat;
			public Gender gender;
		}

		public string id;
		public int daysinadvance;
		public List<string> guestpools;
		public float eventstarthour;
		public float eventlengthhours;
		/// <summary>
		/// Defaults to a range from 1 to 2 unless tuning data sets it.
		/// </summary>
		public RandomRangeF daysonlist = new RandomRangeF(1, 2);
		public GameStateModifierConfig dailyrefill = new GameStateModifierConfig();
		public TagList tags = new TagList();
		public List<PerformerType> performers = new List<PerformerType>();
		public GameStateRequirements reqs = new GameStateRequirements();

		public GameStateModifierConfig cashcost = new GameStateModifierConfig();
		public GameStateModifierConfig cashcostplusminus = new GameStateModifierConfig();
		public List<TokenCost> tokencosts = new List<TokenCost>();
		public List<string>	roomtemplates = new List<string>();
		public List<string> visitors = new List<string>();
		public GameStateModifierConfig minpeeps = new GameStateModifierConfig();
		public GameStateModifierConfig maxpeeps = new GameStateModifierConfig();
		public GameStateModifierConfig ticketprice = new GameStateModifierConfig();
		public FloatMapper pricetopeepconversion = new FloatMapper();
		public List<string> eventspaces = new List<string>();

		/// <summary>
		/// True only when tags holds the exact tag "entertainment".
		/// </summary>
		public bool IsEntertainer()
		{
			return tags != null && tags.Contains("entertainment");
		}

		public static bool Matcher(string id, PerformerDef def)
		{
			return id == def.id;
		}
	}

	public class HotelGoalDef
	{
		public BaseGoal goal;
		public int prestige;
		public string ticker;

		/// <summary>
		/// Keys by the goal's id; a definition with a null goal throws when the cache is built.
		/// </summary>
		public static bool Matcher(string id, HotelGoalDef def)
		{
			return id == def.goal.id;
		}
	}

	public class HotelSettings
	{
		public List<HotelRoomDef> roomtypes;
		public List<HotelGuestDef> guestpools;
		public List<ThoughtScoreDef> thoughtscores;
		public List<PerformerDef> eventperformers;
		public List<HotelGoalDef> goaldefs;

		private DictionaryCacheForList<string, HotelRoomDef> _roomcache;
		private DictionaryCacheForList<string, HotelGuestDef> _guestcache;
		private Dictionary<PeepThought, float> _scorecache;

		private DictionaryCacheForList<string, PerformerDef> _eventperformers;
		private DictionaryCacheForList<string, HotelGoalDef> _goalscache;

		public class ThoughtScoreDef
		{
			public PeepThought thought;
			public float points;
		}

		/// <summary>
		/// These lookups do no null check on their source list, unlike the other settings classes.
		/// </summary>
		public HotelRoomDef FindRoomDefByTemplate(string template)
		{
			if(_roomcache == null)
				_roomcache = new DictionaryCacheForList<string, HotelRoomDef>(roomtypes, HotelRoomDef.Matcher);
			return _roomcache.Get(template);
		}

		public HotelGuestDef FindGuestDefById(string id)
		{
			if (_guestcache == null)
				_guestcache = new DictionaryCacheForList<string, HotelGuestDef>(guestpools, HotelGuestDef.Matcher);
			return _guestcache.Get(id);
		}

		/// <summary>
		/// Returns 0 with a warning before loading. A thought missing from the table also scores
		/// the default, 0.
		/// </summary>
		public float FindThoughtScore(PeepThought thought)
		{
			if (thoughtscores == null)
			{
				Logger.Warning("Prematurely queried peep thought scores");
				return 0;
			}

			// Built with a custom comparer; for duplicate thoughts the later entry overwrites the
			// earlier one.
			if (_scorecache == null)
			{
				_scorecache = new Dictionary<PeepThought, float>(new PeepThoughtEqualityComparer());
				foreach (var def in thoughtscores)
				{
					_scorecache[def.thought] = def.points;
				}
			}

			return _scorecache.FindOrDefault(thought);
		}

		public PerformerDef FindPerformerDefById(string id)
		{
			if (_eventperformers == null)
				_eventperformers = new DictionaryCacheForList<string, PerformerDef>(eventperformers, PerformerDef.Matcher);
			return _eventperformers.Get(id);
		}

		public HotelGoalDef FindHotelGoalDef(string id)
		{
			if (_goalscache == null)
				_goalscache = new DictionaryCacheForList<string, HotelGoalDef>(goaldefs, HotelGoalDef.Matcher);
			return _goalscache.Get(id);
		}
	}
}
