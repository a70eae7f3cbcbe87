using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Systems;
using System.Collections.Generic;
using MideTra.Math;
using UnityEngine;
using Game.Systems.Values;
using Game.Util;

namespace Game.Services.Settings
{
	public class ResidentsSettings
	{
		public Dictionary<string, ArchetypeDefinition> archetypes = new Dictionary<string, ArchetypeDefinition>();
		public List<WaitListDefinition> waitlists = new List<WaitListDefinition>();

		private DictionaryCacheForList<string, WaitListDefinition> _waitlistcache;

		/// <summary>
		/// Returns null and logs an error if waitlists is null; the cache is built once from the
		/// list at first call.
		/// </summary>
		public WaitListDefinition FindWaitlistByName(string waitlistname)
		{
			if (waitlists == null)
			{
				Logger.Error("Prematurely queried resident settings: " + waitlistname);
				return null;
			}

			if (_waitlistcache == null)
				_waitlistcache = new DictionaryCacheForList<string, WaitListDefinition>(waitlists, WaitListDefinition.Matcher);

			return _waitlistcache.Get(waitlistname);
		}

		/// <summary>
		/// Returns the first waitlist, in list order, that shares at least one tag with the
		/// entity's unit; list order therefore sets priority. Returns null with a warning if the
		/// unit has no tags.
		/// </summary>
		public WaitListDefinition FindWaitlistByTags(Entity entity)
		{
			if (entity.config.unit == null || entity.config.unit.tags == null)
			{
				Logger.Warning("Invalid entity passed to resident settings: " + entity.GetUniqueName());
				return null;
			}

			TagList looking = entity.config.unit.tags;
			for (int i=0, n=waitlists.Count; i<n; ++i)
			{
				WaitListDefinition def = waitlists[i];
				if (def.tags.ContainsAtLeastOneOf(looking))
					return def;
			}

			return null;
		}
	}

	public class PeopleDefinition
	{
		public CachedTemplateGroups templategroups;
		public Gender gender = Gender.U;
		public bool adult = true;
		public RandomRange count;
	}

	/// <summary>
	/// A household template made of groups of people.
	/// </summary>
	public class ArchetypeDefinition
	{
		public List<PeopleDefinition> people;

		/// <summary>
		/// True if any group is marked non-adult; false when people is null or empty.
		/// </summary>
		public bool HasChildren()
		{
			if (people != null)
			{
				for (int i=0, n=people.Count; i<n; ++i)
					if (!people[i].adult)
						return true;
			}

			return false;
		}
	}

	public class WaitListDefinition
	{
		public string name;
		public string locdesc;
		public TagList tags;
		public GameStateModifierConfig hourlyprob;
		public GameStateModifierConfig maxwaiting;
		public List<string> archetypes;

		public static bool Matcher(string defname, WaitListDefinition def)
		{
			return def.name == defname;
		}
	}
}
