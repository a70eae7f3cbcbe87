/*
 * Drives the running game with GameRun text commands (clicks on object paths or ids, mouse moves,
 * button presses and frame waits) and checks the board, the HUD, the screen stack, a preferences
 * file and the text the Player host reads off the UI. Each test starts the game afresh, and
 * StartNewGame and Drag build on that started state. Drag turns grid cells into mouse commands
 * through Mouse from HudJobsTests. Every test ends by requiring Engine.errors to be empty.
 */
extern alias PlayerHost;
using System;
using System.IO;
using System.Linq;
using Game.Screens;
using Game.Session.Board;
using Game.UI.MouseOvers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Game;
using static Game.Tests.HudJobsTests;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // The mouse over the tower and the HUD: drags, flyouts, tooltips, layer toggles, UI sounds.
    [Collection("Game")]
    public class InputUiTests
    {
        /// <summary>
        /// Clicks Start and then Ok in the New Game popup, and waits 60 frames so the board and HUD
        /// exist before the test acts. The log from Run is returned so that a caller can add later
        /// output to it and search it all.
        /// </summary>
        static string StartNewGame()
        {
            GameRun.Start();
            return GameRun.Run("click Menu Panel/Buttons/Start", "click New Game Popup/Panel/Panel/Ok Button", "frames 60");
        }

        // Presses at the first cell and drags along the row to the last, then releases.
        static void Drag(int y, int from, int to)
        {
            // The mouse is moved onto the first cell before the press so the press lands there,
            // and each later move steps one column while the button is held. For example, Drag(1,
            // -4, 3) presses at -4 and then moves through -3 to 3, eight cells in all.
            GameRun.Run(Mouse(from, y), "down");
            for (int x = from + 1; x <= to; x++)
                GameRun.Run(Mouse(x, y));
            GameRun.Run("up");
        }

        /// <summary>
        /// The null-conditional makes a position with no grid cell count as having no floor instead
        /// of throwing.
        /// </summary>
        static bool Floor(int x, int y) => ctx.board.grid.FindGridCellOrNull(new GridPos(x, y))?.hasFloor == true;

        [Fact]
        public void Tutorial1IsFinishedByOneDragAlongItsRowAndAClickForItsOffice()
        {
            // A fresh data folder keeps the preferences file that the finished tutorial writes
            // apart from other tests' files, so it can be read back below.
            var data = GameRun.NewDataFolder();
            GameRun.Start(data);
            // The 90 frames let the chosen tutorial come up before its info button is clicked and
            // the floor tool is opened.
            GameRun.Run("click Other Panel/Buttons/Tutorial", "click Tutorials Popup/Panel/Choices/Tutorial 1/Button", "frames 90",
                        "click Middle Center Info/Button", "click ui.build.floors", "click ui.build.floor");
            // The row runs across the middle of the screen, clear of the HUD and the quest tickers.
            Drag(1, -10, 7);
            // The office is placed with a single press and release at (-8, 1), on the row the drag
            // has just floored. The last info click and 30 frames must lead back to the main menu,
            // which the next assert checks.
            GameRun.Run("frames 5", "click ui.build.offices", "click ui.build.emptyoffice", Mouse(-8, 1), "down", "up", "frames 5",
                        "click Middle Center Info/Button", "frames 30");
            Assert.IsType<GSMainMenu>(serv.screens.Peek());
            // The finished tutorial is recorded as the line "tutorial-basics: 1" in
            // prefs/gameplay.txt.
            Assert.Contains("tutorial-basics: 1", File.ReadAllText(Path.Combine(data, "prefs", "gameplay.txt")));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void ADragJustAfterAMoneyFlyoutPaintsEveryCellItCrosses()
        {
            StartNewGame();
            GameRun.Run("click ui.build.floors", "click ui.build.floor");
            // Each painted cell flies out its cost under the mouse, where the button is let go.
            Drag(1, -4, 3);
            // The second drag starts straight after the first, with no frames waited between them,
            // while the first drag's flyouts are still up.
            Drag(2, -4, 3);
            // Range(-3, 7) yields x from -3 to 3, and each of those cells must have a floor on
            // both rows.
            Assert.All(Enumerable.Range(-3, 7), x => Assert.True(Floor(x, 1) && Floor(x, 2)));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void HoveringEachRibbonButtonShowsItsOwnTooltipAndAPressThereOpensIt()
        {
            StartNewGame();
            foreach (var name in new[] { "ui.build.bulldoze", "ui.build.deco" })
            {
                var button = Host.Find(name).GetComponent<RectTransform>();
                // Invariant formatting always writes the coordinates with '.' as the decimal point
                // whatever the culture is. The mouse is put on the button's world position, and 20
                // frames give the tooltip time to show.
                GameRun.Run(FormattableString.Invariant($"mouse {button.position.x} {button.position.y}"), "frames 20");
                Assert.Equal(MouseOverType.BuildRibbonButton, serv.mouseovers.showingType);
                // The tooltip text is the localized string for the button's id with ".mo"
                // appended.
                Assert.Contains(Services.Loc.Get(name + ".mo"), Host.Ui("Ribbon Mouseover"));
            }
            // The press lands on the button hovered last, deco, so the category opened must be
            // "deco".
            GameRun.Run("down", "up");
            Assert.Equal("deco", ctx.hud.newbuild.ctrl.category?.id);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void MapTogglesAreExclusiveAndAPipeToggleHidesItsPipeAtTheFirstClick()
        {
            // The log gathers the output from the start and from every later click, so that the
            // clip check at the end covers each UI sound played.
            var log = StartNewGame();
            // After "Maps Off" a map is picked again with one click.
            log += GameRun.Run("click Layers/Panel Buttons/Maps Button", "click Maps/Happiness", "click Maps/Maps Off",
                               "click Layers/Panel Buttons/Maps Button", "click Maps/Happiness");
            // The Happiness button selects the satisfaction heatmap.
            Assert.Equal(HeatmapType.satisfactionHeatmap, ctx.board.debug.heatmaps.currentHeatmap);
            // Picking a map has to switch the Maps Off toggle off again.
            Assert.False(Host.Find("Maps/Maps Off").GetComponent<Toggle>().isOn);

            log += GameRun.Run("click Layers/Panel Buttons/Pipes Button", "click Pipes/Power");
            // One click on Power hides the power pipe while water stays shown, so each toggle
            // affects only its own pipe.
            Assert.False(ctx.sim.infra.display.ShowingPipe(RangeType.UtilPower, ctx.hud.hudmap));
            Assert.True(ctx.sim.infra.display.ShowingPipe(RangeType.UtilWater, ctx.hud.hudmap));
            // Every UI effect has its clip.
            Assert.DoesNotContain("No AudioClip", log);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void APathPartPicksOneOfSameNamedObjectsByItsPosition()
        {
            StartNewGame();
            GameRun.Run("click Clock/LoanButton");
            var cards = "Loans Dialog/Panel/Scroll View/Contents/";
            // "[1]" and "[2]" pick among sibling objects all named "Loan Card" by their position,
            // and only the second card holds the medium loan's name.
            Assert.Contains(Services.Loc.Get("loans.medium.name"), Host.Ui(cards + "Loan Card[2]"));
            Assert.DoesNotContain(Services.Loc.Get("loans.medium.name"), Host.Ui(cards + "Loan Card[1]"));
            Assert.Empty(Engine.errors);
        }
    }
}
