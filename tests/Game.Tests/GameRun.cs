// Starts the game as the Player does (its scene, Game.Start and the frame loop) over a data folder
// of its own, which Application.persistentDataPath reads from GAME_DATA_PATH.
extern alias PlayerHost;
using System;
using System.IO;
using Xunit;

// The engine and the game are static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    static class GameRun
    {
        public static string NewDataFolder() => Directory.CreateTempSubdirectory("game-").FullName;

        // Builds the scene and runs the frames the start takes; returns the log.
        public static string Start(string data = null)
        {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", data ?? NewDataFolder());
            // A fresh program has no session; tests that build one by hand, or start a game and don't
            // quit it, leave theirs behind, with the build ribbon's button states.
            global::Game.Game.ctx = null;
            global::Game.UI.Session.HUD.BuildButtonState.ClearConfigs();
            PlayerHost::Player.Scene.Build();
            return PlayerHost::Player.Host.RunFrames(5);
        }

        // Carries out each command, then the frame a deferred click takes; returns the log.
        public static string Run(params string[] lines)
        {
            var log = "";
            foreach (var line in lines)
                log += PlayerHost::Player.Host.Execute(line) + PlayerHost::Player.Host.RunFrames(1);
            return log;
        }
    }
}
