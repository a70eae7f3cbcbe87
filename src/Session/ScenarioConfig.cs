/*
 * The settings of one play session: starting preset, board, seed, building name, backdrop and
 * mode flags. It is saved with the session under "scenario" and read back from there on load.
 * MakeForNewGame copies the startup and board settings, so lot upgrades made during the session
 * change only this session's copy and never the shared settings they came from.
 */
using Game.Services;
using Game.Services.Settings;

namespace Game.Session
{
	public class ScenarioConfig
	{
		/// <summary>
		/// What the new game popup or a scenario start chooses; scenarioid is null for a free game.
		/// </summary>
		public class NewGameParameters
		{
			public string bldgname;
			public uint rngseed;
			public string scenarioid;
			public bool unlimited;
			public bool randomevents;
			public ScenarioDefinition.BackdropStyle backdrop;
		}

		public string scenarioid;
		public string bldgname;
		public uint rngseed;
		public bool unlimited;
		public bool randomevents;
		/// <summary>
		/// Only tutorial start files set this; a new game never does.
		/// </summary>
		public bool tutorial;
		public ScenarioDefinition.BackdropStyle backdrop;
		public StartupSettings startup;
		public BoardSettings board;

		public static ScenarioConfig MakeForNewGame(StartupSettings startup, BoardSettings board, NewGameParameters parameters)
		{
			return new ScenarioConfig
			{
				scenarioid = parameters.scenarioid,
				bldgname = parameters.bldgname,
				rngseed = parameters.rngseed,
				unlimited = parameters.unlimited,
				randomevents = parameters.randomevents,
				backdrop = parameters.backdrop,
				startup = Game.serv.serializer.Clone(startup),
				board = Game.serv.serializer.Clone(board),
			};
		}
	}
}
