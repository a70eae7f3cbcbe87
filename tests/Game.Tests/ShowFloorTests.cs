extern alias PlayerHost;
using System;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Game;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // The show-floor menu of a ShowFloor build, which the test makes by setting the build type.
    [Collection("Game")]
    public class ShowFloorTests
    {
        [Fact]
        public void EachScenarioChoiceOfTheShowFloorMenuStartsItsScenario()
        {
            // The build type is set once the game has made its settings, before the main menu opens.
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", GameRun.NewDataFolder());
            ctx = null;
            global::Game.UI.Session.HUD.BuildButtonState.ClearConfigs();
            PlayerHost::Player.Scene.Build();
            Host.RunFrames(1);
            typeof(GameSettings).GetField("_buildtype", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(settings, GameSettings.BuildType.ShowFloor);
            Host.RunFrames(4);

            foreach (var (button, id) in new[] { ("Easy Scenario", "scenario-1"), ("Hard Scenario", "scenario-18") })
                for (int choice = 1; choice <= 3; choice++)
                {
                    GameRun.Run("click Show Floor Menu/Other Panel/Buttons/" + button,
                                $"click Show Floor Scenario Popup/Panel/Choices/Choice {choice}/Button", "frames 60");
                    Assert.Equal(id, ctx.scenario.scenarioid);
                    GameRun.Run("click Clock/Quit", "click Ok Cancel Popup/Panel/Ok Button", "frames 5");
                }
            Assert.Empty(Engine.errors);
        }
    }
}
