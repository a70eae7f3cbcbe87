/*
 * Starts scenarios and tutorials from the main menu through the Player and checks where each one
 * ends. The first test starts the first scenario definition twice: once from its file and once
 * from scratch through the popup's toggle. Both tutorial tests run on a fresh session; one draws a
 * power pipe with the mouse until the tutorial ends and is recorded in the preferences, and the
 * other quits with Escape. Mouse comes from HudJobsTests and moves the pointer to a grid cell.
 */
extern alias PlayerHost;
using System.IO;
using Game.Screens;
using Game.Services;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Game;
using static Game.Tests.HudJobsTests;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // Scenarios and tutorials started from the main menu, through the Player.
    [Collection("Game")]
    public class ScenarioTests
    {
        /// <summary>
        /// The list entry named here starts the first scenario definition, as the first test checks
        /// against scenarios[0].
        /// </summary>
        const string Entry = "Scenario Popup/Panel/Body/Saves List/Scenario Entry";

        [Fact]
        public void AScenarioStartsFromItsFileOrFromScratch()
        {
            GameRun.Start();
            // Picking another entry first and coming back reads the first one's description.
            GameRun.Run("click Menu Panel/Buttons/Scenarios", "click " + Entry);
            // The second entry is clicked by its place in the list, through the event system,
            // rather than by path.
            UnityEngine.EventSystems.EventSystem.Click(Host.Find("Scenario Popup/Panel/Body/Saves List").transform.GetChild(1).gameObject);
            GameRun.Run("click " + Entry, "click Scenario Popup/Panel/Load Button", "frames 60");
            var def = serv.scenarios.settings.scenarios[0];
            // A scenario started from its file gets its id on the session and starts with 100000
            // cash.
            Assert.Equal((def.id, 100000), (ctx.scenario.scenarioid, (int)ctx.sim.player.cash));
            Assert.NotNull(Host.Find("Medals Popup"));

            // From scratch (an editor-only toggle) the session is built from the definition's board.
            GameRun.Run("click Medals Popup/Panel/Close Button", "click Clock/Quit", "click Ok Cancel Popup/Panel/Ok Button", "frames 5",
                        "click Menu Panel/Buttons/Scenarios", "click " + Entry);
            // The toggle is set on its component directly rather than clicked.
            Host.Find("Scenario Popup/Panel/Toggle").GetComponent<Toggle>().isOn = true;
            GameRun.Run("click Scenario Popup/Panel/Load Button", "frames 60");
            Assert.Equal(def.id, ctx.scenario.scenarioid);
            // Built from scratch, the session's lot takes its right edge from the definition's
            // board.
            Assert.Equal(def.board.lot.right, ctx.scenario.board.lot.right);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void ATutorialRunsToItsEndAndIsCountedDone()
        {
            // A new data folder keeps the preferences file read at the end free of earlier runs,
            // so the count of 1 comes from this run.
            var data = GameRun.NewDataFolder();
            GameRun.Start(data);
            GameRun.Run("click Other Panel/Buttons/Tutorial", "click Tutorials Popup/Panel/Choices/Tutorial 2/Button", "frames 90");
            Assert.True(serv.tutorial.IsAnyRunning);
            // Presses at x 7 on row 0 and drags one cell at a time down to x -10 before releasing,
            // laying the power pipe the tutorial asks for.
            GameRun.Run("click Middle Center Info/Button", "click ui.build.utilities", "click ui.build.pipe.power", Mouse(7, 0), "down");
            for (int x = 6; x >= -10; x--)
                GameRun.Run(Mouse(x, 0));
            GameRun.Run("up", "frames 5", "click Layers/Panel Buttons/Maps Button", "frames 5", "click Middle Center Info/Button", "frames 30");

            Assert.IsType<GSMainMenu>(serv.screens.Peek());
            Assert.False(serv.tutorial.IsAnyRunning);
            // A finished tutorial is counted in the gameplay preferences file under the data
            // folder.
            Assert.Contains("tutorial-utilities: 1", File.ReadAllText(Path.Combine(data, "prefs", "gameplay.txt")));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void EscapeInATutorialAsksToLeaveIt()
        {
            GameRun.Start();
            GameRun.Run("click Other Panel/Buttons/Tutorial", "click Tutorials Popup/Panel/Choices/Tutorial 1/Button", "frames 90",
                        "click Middle Center Info/Button", "key Escape");
            // Escape during a tutorial shows the tutorial-quit question, and Ok returns to the
            // main menu.
            Assert.Equal(Loc.Get("hud.tutorialquit"), UIUtil.GetTextMesh(Host.Find("Ok Cancel Popup"), "Panel/Body").text);
            GameRun.Run("click Ok Cancel Popup/Panel/Ok Button", "frames 10");
            Assert.IsType<GSMainMenu>(serv.screens.Peek());
            Assert.False(serv.tutorial.IsAnyRunning);
            Assert.Empty(Engine.errors);
        }
    }
}
