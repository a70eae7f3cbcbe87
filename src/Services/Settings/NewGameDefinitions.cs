using MideTra.Math;
using System.Collections.Generic;

namespace Game.Services.Settings
{
	/// <summary>
	/// Top-level new-game tuning: the board layouts and startup presets a player picks from when
	/// starting a game.
	/// </summary>
	public class NewGameDefinitions
	{
		public List<BoardDefinition> boards;
		public List<StartupSettings> startup;
	}
}
