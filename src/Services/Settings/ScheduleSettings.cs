using Game.Util;
using System.Collections.Generic;
using System.Diagnostics;

namespace Game.Services.Settings
{
	/// <summary>
	/// Schedule tuning with a lazily built lookup per list; each lookup returns null and logs an
	/// error if its list has not been loaded.
	/// </summary>
	public class ScheduleSettings
	{
		public List<string> alltasknames;
		public List<ScheduleDefinition> definitions;
		public List<TaskDefault> taskdefaults;
		public List<ScriptDefinition> scripts;

		private DictionaryCacheForList<string, ScheduleDefinition> _schedules;
		private DictionaryCacheForList<string, TaskDefault> _defaults;
		private DictionaryCacheForList<string, ScriptDefinition> _scripts;

		public ScheduleDefinition FindSchedule(string name)
		{
			if (definitions == null)
			{
				Logger.Error("Prematurely queried schedule definitions: " + name);
				return null;
			}

			// Built once on first query; later changes to definitions are not reflected.
			if (_schedules == null)
				_schedules = new DictionaryCacheForList<string, ScheduleDefinition>(definitions, ScheduleDefinition.Matcher);

			return _schedules.Get(name);
		}

		public TaskDefault FindTaskDefaults(string name)
		{
			if (taskdefaults == null)
			{
				Logger.Error("Prematurely queried task definitions: " + name);
				return null;
			}

			if (_defaults == null)
				_defaults = new DictionaryCacheForList<string, TaskDefault>(taskdefaults, TaskDefault.Matcher);

			return _defaults.Get(name);
		}

		public ScriptDefinition FindScriptDefinition(string name)
		{
			if (scripts == null)
			{
				Logger.Error("Prematurely queried script definitions: " + name);
				return null;
			}

			if (_scripts == null)
				_scripts = new DictionaryCacheForList<string, ScriptDefinition>(scripts, ScriptDefinition.Matcher);

			return _scripts.Get(name);
		}
	}

	/// <summary>
	/// A daily time span and the tasks for it; ToString throws if tasks is null.
	/// </summary>
	[DebuggerDisplay("ScheduleBlock: {ToString()}")]
	public struct ScheduleBlock
	{
		public float from;
		public float to;
		public List<string> tasks;

		public override string ToString()
		{
			return "[from " + from + " to " + to + " => " + string.Join(", ", tasks.ToArray()) + "]";
		}
	}

	[DebuggerDisplay("ScheduleOneshot: {ToString()}")]
	public struct ScheduleOneshot
	{
		public float at;
		public float prob;
		public List<string> tasks;

		public override string ToString()
		{
			return "[@ " + at + " p=" + prob + " => "+string.Join(", ", tasks.ToArray()) + "]";
		}
	}

	public class ScheduleDefinition
	{
		public string name;
		public List<ScheduleBlock> blocks;
		public List<ScheduleOneshot> oneshots;
		public List<ScheduleOneshot> lifetime;
		
		/// <summary>
		/// Returns the first block whose daily interval holds the time, so earlier blocks win where
		/// they overlap. Returns null when none match.
		/// </summary>
		public System.Nullable<ScheduleBlock> FindBlock(float time)
		{
			for (int i = 0, n = blocks.Count; i < n; ++i)
			{
				var block = blocks[i];
				if (MathUtil.InsideDailyInterval(time, block.from, block.to))
				{
					return block;
				}
			}
			return null;
		}

		/// <summary>
		/// Appends to results without clearing it, so the return value also counts entries the
		/// caller added earlier.
		/// </summary>
		public bool FindAllOneshots(float from, float to, List<ScheduleOneshot> results)
		{
			for (int i = 0, n = oneshots.Count; i < n; ++i)
			{
				float time = oneshots[i].at;
				if (MathUtil.InsideDailyInterval(time, from, to))
				{
					results.Add(oneshots[i]);
				}
			}
			return results.Count > 0;
		}

		public static bool Matcher(string key, ScheduleDefinition def)
		{
			return key == def.name;
		}
	}
}
