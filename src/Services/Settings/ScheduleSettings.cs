using Game.Util;
using System.Collections.Generic;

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
}
