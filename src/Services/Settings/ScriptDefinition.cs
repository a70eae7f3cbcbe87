using Game.AI;
using System.Collections.Generic;

namespace Game.Services.Settings
{
	/// <summary>
	/// A named sequence of actions, matched by exact name.
	/// </summary>
	public class ScriptDefinition
	{
		public string name;
		public List<GameAction> actions;

		public static bool Matcher(string key, ScriptDefinition def)
		{
			return key == def.name;
		}
	}
}
