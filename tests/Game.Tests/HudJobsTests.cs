/*
 * Holds helpers the other test classes import: starting a seeded new game, turning a cell into a
 * mouse command, running at speed until a condition holds, telling whether a template has a built
 * entity, and laying utility closets and lines. Its own tests drag a floor and place stairs and an
 * office a tenant moves into. They open the services report, the consultants popup and the rent
 * dialog, checking the texts and values shown.
 */
extern alias PlayerHost;
using System;
using System.Linq;
using Game.Session.Board;
using UnityEngine;
using Xunit;
using static Game.Game;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // Building, moving tenants in and the HUD's reports, through the mouse and the ribbon.
    [Collection("Game")]
    public class HudJobsTests
    {
        internal static void StartNewGame()
        {
            GameRun.Start();
            // The advanced panel's seed field gets 7, so the game's random draws start the same
            // each run; 60 frames let the session start.
            GameRun.Run("click Menu Panel/Buttons/Start", "click New Game Popup/Panel/Advanced Toggle",
                        "type New Game Popup/Panel/Advanced/RNG Seed/RNG Panel/Name Text 7", "click New Game Popup/Panel/Panel/Ok Button", "frames 60");
        }

        // Moves the mouse over the cell, offset by (dx, dy) cells, as a user would.
        internal static string Mouse(int x, int y, float dx = .5f, float dy = .5f)
        {
            // The cell plus the offset, times CELLSIZE, is a world point the camera turns into
            // screen pixels; e.g. Mouse(-4, 0, 2f) aims two cells right of -4.
            var p = serv.camera.WorldToScreenPos(new WorldPos((x + dx) * Grid.CELLSIZE.x, (y + dy) * Grid.CELLSIZE.y));
            // Invariant formatting keeps a decimal point in the coordinates whatever the machine's
            // culture.
            return FormattableString.Invariant($"mouse {p.x} {p.y}");
        }

        // Runs at fast speed until the condition holds, closing the daily budget popup on the way;
        // 40 steps are about a game day.
        internal static void RunUntil(Func<bool> done, int steps = 40)
        {
            // At fast speed each round runs 100 frames before checking again, so the default 40
            // rounds give at most 4000 frames.
            GameRun.Run("click Clock/SpeedButton3");
            for (int i = 0; i < steps && !done(); i++)
            {
                Host.RunFrames(100);
                // A showing budget dialog is closed and fast speed clicked again before the next
                // round.
                if (Host.Find("Budget Dialog/Panel/Close Button")?.activeInHierarchy == true)
                    GameRun.Run("click Budget Dialog/Panel/Close Button", "click Clock/SpeedButton3");
            }
            // Normal speed comes back before the assert, so a failed wait still leaves the game at
            // speed 1.
            GameRun.Run("click Clock/SpeedButton1");
            Assert.True(done());
        }

        [Fact]
        public void FloorPaintedByDragThenStairsThenAnOfficeThatATenantMovesInto()
        {
            StartNewGame();
            var grid = ctx.board.grid;
            int cash = (int)ctx.sim.player.cash;
            // The floor paints each cell the drag enters; stairs may go onto it before it is built.
            GameRun.Run("click ui.build.floors", "click ui.build.floor", Mouse(-6, 1), "down");
            for (int x = -5; x <= 5; x++)
                GameRun.Run(Mouse(x, 1));
            GameRun.Run("up", "click ui.build.transport", "click ui.build.stairs", Mouse(2, 0, 2f, 1f), "down", "up");
            Assert.All(Enumerable.Range(-5, 11), x => Assert.True(grid.FindGridCellOrNull(new GridPos(x, 1)).hasFloor));
            // Cash drops at placement, before anything is built: 11 floor cells at 500 and stairs
            // at 2000, 7500 in all.
            Assert.Equal(cash - 11 * 500 - 2000, (int)ctx.sim.player.cash);
            RunUntil(() => Enumerable.Range(-5, 11).All(x => GridCell.FloorBuilt(grid.FindGridCellOrNull(new GridPos(x, 1)).wallId)));

            // The office shell's left edge goes at -5 on the new floor, the cell the tenant check
            // looks up.
            GameRun.Run("click ui.build.offices", "click ui.build.emptyoffice", Mouse(-5, 1, 2f), "down", "up");
            RunUntil(() => Built("emptyspace-office"));
            GameRun.Run(Mouse(-3, 1), "down", "up", "click Ad Dialog/Scroll View/Contents/Ad Entry",
                        "click Move In Dialog/Scroll View/Contents/Move In Entry");
            Assert.NotNull(grid.FindEntityOrNull(new GridPos(-5, 1)).config.office);
            Assert.Contains("Offices: 1 of 3", Host.Ui("Ticker Panel"));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void ReportsShowTheServicesReportWithARowForEachService()
        {
            StartNewGame();
            GameRun.Run("click ui.build.ada");
            // The reports list's sixth child holds the services report button, found by index
            // since the rows have no fixed names.
            var services = Host.Find("Report Dialog/Panel/Selections/Reports").transform.GetChild(5).Find("Button").gameObject;
            UnityEngine.EventSystems.EventSystem.Click(services);
            var report = Host.Ui("Report Dialog/Panel/Printout");
            Assert.Contains("Title \"Services\"", report);
            Assert.Contains("Courier", report);
            Assert.Contains("Janitor", report);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void FavorsOpenTheConsultantsWithAColumnEach()
        {
            StartNewGame();
            GameRun.Run("click Clock/RatingsTextFavors");
            var popup = Host.Ui("Consultant Popup/Panel/Columns");
            Assert.Contains("City planner", popup);
            Assert.Contains("Operations manager", popup);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void RentPopupSetsTheOfficeRentAndLocksItAfterAsking()
        {
            StartNewGame();
            // The office rent slider is moved to 200%; closing asks for confirmation, and Ok locks
            // the rents.
            GameRun.Run("click Clock/MoneyText", "click Cashflow Today/Panel/More Button", "slide Rent Dialog/Panel/Sliders/Offices/Slider 1");
            Assert.Contains("Text Right \"200%\"", Host.Ui("Rent Dialog/Panel/Sliders/Offices"));
            GameRun.Run("click Rent Dialog/Panel/Close Button", "click Ok Cancel Popup/Panel/Ok Button");
            var rents = ctx.sim.economy.GetRentMultipliersUnsafe();
            // Offices end at 2, retail stays at 1 and Locked is true after the confirmation.
            Assert.Equal((2f, 1f, true), (rents.Get(Session.Sim.RentMultipliers.Type.Offices), rents.Get(Session.Sim.RentMultipliers.Type.Retail), rents.Locked));
            Assert.Empty(Engine.errors);
        }

        /// <summary>
        /// True when at least one entity of the template no longer needs building; none at all
        /// gives false.
        /// </summary>
        internal static bool Built(string template) =>
            ctx.entityman.GetCachedEntitiesByTemplateUnsafe(template).Any(e => !e.components.placement.NeedsToBeBuilt());

        // Places a closet of each kind from x leftward, one a cell (water's is the plumbing closet),
        // then lays each kind's line from its closet, and power's from the electrical closet at 7,
        // along the ground floor to -5.
        internal static void Lines(int x, params string[] kinds)
        {
            // Only water maps to another closet name, plumbing; other kinds keep their own.
            var closets = kinds.Select(k => k == "water" ? "plumbing" : k).ToArray();
            GameRun.Run("click ui.build.utilities");
            for (int i = 0; i < kinds.Length; i++)
                GameRun.Run("click utilities-" + kinds[i], "click ui.build.closet." + closets[i], Mouse(x - i, 0), "down", "up");
            RunUntil(() => closets.All(c => Built("closet-" + c)));
            // Each kind's line starts at its closet, and a power line is added from 7; e.g.
            // Lines(6, "phone") lays phone from 6 and power from 7, both down to -5.
            foreach (var (pipe, from) in kinds.Select((k, i) => (k, x - i)).Append(("power", 7)))
            {
                GameRun.Run("click utilities-" + pipe, "click ui.build.pipe." + pipe, Mouse(from, 0), "down");
                // With the button held, the mouse moves left one cell at a time, painting each
                // cell down to -5.
                for (int cell = from - 1; cell >= -5; cell--)
                    GameRun.Run(Mouse(cell, 0));
                // Cancel ends the pipe tool before the next kind is chosen.
                GameRun.Run("up", "click Info Placement/Cancel Button");
            }
        }
    }
}
