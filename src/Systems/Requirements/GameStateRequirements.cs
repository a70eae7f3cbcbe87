using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Services;
using Game.Util;
using UnityEngine;

namespace Game.Systems.Requirements {
	public class GameStateRequirements : System.Collections.Generic.List<IGameStateRequirement> {

		public GameStateRequirements() { }

		/// <summary>
		/// Either cheat flag bypasses every check. The loop stops at the first failing requirement,
		/// so later ones are not evaluated. An empty list is satisfied.
		/// </summary>
		public bool AllSatisfied(Entity caller=null) {
			var cheats = Game.serv.globals.settings.cheats;
			if (cheats.allowplacementanywhere || cheats.ignoreallrequirements) {
				return true;
			}
			for (int i = 0, count = Count; i < count; i++) {
				var req = this[i];
				if (!req.IsSatisfied(caller)) {
					return false;
				}
			}
			return true;
		}

	}
}
