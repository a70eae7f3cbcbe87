using Game.Session.Quests;
using Game.Systems.Requirements;
using Game.Systems.Values;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Game.Services.Settings
{
	/// <summary>
	/// Quest tuning entry; the debugger view shows only the id.
	/// </summary>
	[DebuggerDisplay("QuestDef: {id}")]
	public class QuestDefinition
	{
		public string id;
		public bool starter;
		public string locname;
		public string locdesc;
		public int startcash;
		public int endcash;
		public Systems.Grants.Grants endgrants;
		public GameStateRequirements visreqs = new GameStateRequirements();
		public GameStateRequirements reqs = new GameStateRequirements();
		public List<BaseGoal> goals = new List<BaseGoal>();

		/// <summary>
		/// Matches by exact, case-sensitive id, used to build the lookup cache.
		/// </summary>
		public static bool Matcher(string id, QuestDefinition item)
		{
			return id == item.id; 
		}
	}

	/// <summary>
	/// Quest tuning plus a lazily built id lookup.
	/// </summary>
	public class QuestSettings
	{
		private Util.DictionaryCacheForList<string, QuestDefinition> _itemcache;

		public GameStateModifierConfig maxactive = new GameStateModifierConfig();
		public GameStateModifierConfig questcancelmultiplier = new GameStateModifierConfig();
		public List<QuestDefinition> items;
		public List<string> globalimports;

		/// <summary>
		/// Returns null and logs an error if items has not been loaded yet, so callers must handle
		/// null.
		/// </summary>
		public QuestDefinition FindItem(string id)
		{
			if (items == null)
			{
				Logger.Error("Prematurely quering quests");
				return null;
			}

			// Cache is built once on first query from the items list at that time; replacing or
			// editing items afterwards is not seen by the cache.
			if(_itemcache == null)
				_itemcache = new Util.DictionaryCacheForList<string, QuestDefinition>(items, QuestDefinition.Matcher);

			return _itemcache.Get(id);
		}
	}
}
