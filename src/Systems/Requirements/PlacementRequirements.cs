using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Services;
using Game.Util;

namespace Game.Systems.Requirements {
	public class PlacementRequirements : System.Collections.Generic.List<IPlacementRequirement> {
		
		public PlacementRequirements() { }

		/// <summary>
		/// Same short-circuit and cheat bypass as GameStateRequirements.AllSatisfied; an empty list
		/// allows placement.
		/// </summary>
		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root) {
			var cheats = Game.serv.globals.settings.cheats;
			if (cheats.allowplacementanywhere || cheats.ignoreallrequirements) {
				return true;
			}
			for (int i = 0, count = Count; i < count; i++) {
				var req = this[i];
				if (!req.CanPlace(template, cell, root)) {
					return false;
				}
			}
			return true;
		}

	}
}
