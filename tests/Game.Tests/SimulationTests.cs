/*
 * Tests that play short runs of a live game and check its state afterwards. Each test starts a new
 * game, builds through ribbon clicks and mouse presses, and steps the game with GameRun.Run and
 * RunUntil until a condition holds. It then asserts on the shared session objects in ctx and
 * checks that Engine.errors is empty. Place and MoveInTenant put every test tower on the ground
 * floor, with the tenant's space filling cells -5 to -2, so later coordinates are chosen around
 * those cells.
 */
extern alias PlayerHost;
using System;
using System.Linq;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Systems.Values;
using UnityEngine;
using Xunit;
using static Game.Game;
using static Game.Tests.HudJobsTests;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // The simulation over a few fast days in a tower built through the mouse and the ribbon:
    // trash, move-outs, walking, maps, random events and golden ages.
    [Collection("Game")]
    public class SimulationTests
    {
        // Places the template from the ribbon with its left cell at (x, y), opening its sub-ribbon
        // unless it is open.
        static void Place(string subribbon, string button, int x, int y, int width)
        {
            // A button that is missing gives null and a hidden one gives false, and null != true
            // holds too, so in both cases the sub-ribbon is clicked open first.
            if (Host.Find("ui.build." + button)?.activeInHierarchy != true)
                GameRun.Run("click ui.build." + subribbon);
            // The third Mouse argument is half the template's width, for example 2f for a width of
            // 4 and 0.5f for a trash bin of width 1; the press and release then place the
            // template.
            GameRun.Run("click ui.build." + button, Mouse(x, y, width / 2f), "down", "up");
        }

        // Places the empty space from the ribbon at (-5, 0) and any other pieces, lays the power line
        // and those of the given kinds along the ground floor unless unpowered, and moves a tenant in
        // once all is built.
        static Entity MoveInTenant(string subribbon, string button, bool powered = true, Action more = null, params string[] lines)
        {
            // With width 4, the space takes cells -5 to -2, which the other tests rely on for
            // their coordinates.
            Place(subribbon, button, -5, 0, 4);
            // Extra pieces go down before the lines are laid and before the wait for construction,
            // so they are built in the same pass.
            more?.Invoke();
            // Unpowered also skips the extra line kinds, so an unpowered tenant gets no lines at
            // all.
            if (powered)
                Lines(6, lines);
            // Waits until no unit entity still needs building, including any pieces placed by
            // more.
            RunUntil(() => ctx.entityman.GetCachedUnitEntitiesUnsafe().Values.All(e => !e.components.placement.NeedsToBeBuilt()));
            // Clicking the finished space opens its ad dialog, and the first ad and move-in
            // entries are taken.
            GameRun.Run(Mouse(-5, 0), "down", "up", "click Ad Dialog/Scroll View/Contents/Ad Entry",
                        "click Move In Dialog/Scroll View/Contents/Move In Entry");
            // The entity is looked up again after the move-in rather than reusing the space placed
            // earlier.
            return At(-5, 0);
        }

        // Quits to the main menu, as a user would after a long idle run: the session's monster,
        // shown after ten idle minutes, leaves with it.
        static void Quit() => GameRun.Run("click Clock/Quit", "click Ok Cancel Popup/Panel/Ok Button");

        /// <summary>
        /// Gives null when no entity covers the cell, which the rubble tests use to see it cleared.
        /// </summary>
        static Entity At(int x, int y) => ctx.board.grid.FindEntityOrNull(new GridPos(x, y));

        [Fact]
        public void UnpoweredTenantGrowsUnhappyMovesOutWithAPenaltyAndBuildersClearItsRubble()
        {
            StartNewGame();
            var office = MoveInTenant("offices", "emptyoffice", powered: false);
            Assert.NotNull(office.config.office);

            // The missing power reason alone is expected to bring the unit near moving out.
            RunUntil(() => office.components.unit.IsInDangerOfMovingOut());
            Assert.Equal(-1.4f, office.data.unit.satreasons[(int)SatisfactionReason.ReasonUtilsPower], 3);
            // The cell turns to rubble once the tenant leaves; this wait is given a longer limit
            // of 160.
            RunUntil(() => At(-5, 0).config.trash != null, 160);
            Assert.Contains(Loc.Get("ui.unitinfo.rubble.ticker"), Host.Ui("Ticker Panel"));
            // The move-out should have cost prestige through penalties.
            Assert.True(ctx.sim.prestige.data.frompenalties < 0);

            // Builders clear the rubble, leaving the cell empty.
            RunUntil(() => At(-5, 0) == null);
            Quit();
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void CustodiansCarryARestaurantsTrashFromItsBinToTheCompactor()
        {
            StartNewGame();
            var restaurant = MoveInTenant("food", "emptyrestaurant", more: () =>
            {
                // The bin at -1 sits just right of the restaurant's last cell at -2.
                Place("support", "trashbin", -1, 0, 1);
                // The compactor takes cells 0 to 2, and the custodian's piece lies under it on
                // floor -1.
                Place("support", "compactor", 0, 0, 3);
                Place("support", "custodian", 0, -1, 3);
            }, lines: new[] { "water", "gas" });
            Assert.NotNull(restaurant.config.service);
            var (bin, compactor) = (At(-1, 0), At(0, 0));

            // Trash counts as carried when the compactor holds some and the bin is empty again.
            RunUntil(() => compactor.data.collector.stored > 0, 160);
            Assert.Equal(0, bin.data.collector.stored);
            Assert.False(restaurant.components.unit.DidTrashResultFail(TrashType.Trash));
            Quit();
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void OfficeWorkersWalkInFromTheBusStopBeforeTheirShift()
        {
            StartNewGame();
            var office = MoveInTenant("offices", "emptyoffice");
            // 9.25 is 9:15 on day 1, after the 8:30 departure, so the walk has had time.
            RunUntil(() => ctx.clock.currentDayNumber == 1 && ctx.clock.currentHourOfDayF >= 9.25f, 80);

            // They set off at 8:30 from the bus stop, 35 cells away.
            var workers = office.data.workplace.workers.Select(w => ctx.entityman.Find(w.id)).ToList();
            Assert.NotEmpty(workers);
            // Arrived workers stand on the office's floor, within its four cells from -5 to -2.
            Assert.All(workers, w => Assert.Equal(office.data.placement.gridpos.y, w.data.placement.gridpos.y));
            Assert.All(workers, w => Assert.InRange(w.data.placement.gridpos.x, -5, -2));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void NoiseMapShowsTheRestaurantsNoise()
        {
            StartNewGame();
            MoveInTenant("food", "emptyrestaurant");
            // Thirty frames pass before the maps button is clicked and the noise map is chosen.
            GameRun.Run("frames 30", "click Panel Buttons/Maps Button", "click Maps/Noise");

            var noise = ctx.board.heatmaps.GetHeatmap(HeatmapType.noiseHeatmap);
            // The cell inside the restaurant is loud, and the cell at -1, just outside it, still
            // gets some noise, so the noise spreads.
            Assert.True(noise.GetValue(new GridPos(-4, 0)) > 0.3f);
            Assert.True(noise.GetValue(new GridPos(-1, 0)) > 0f);
            Assert.True(Host.Find("Maps/Noise").GetComponent<UnityEngine.UI.Toggle>().isOn);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void BuzzFromHappyCustomersBuysAGoldenAgeThatRaisesTheStoresSatisfaction()
        {
            StartNewGame();
            var store = MoveInTenant("retail", "emptyretail", lines: "phone");
            // Ten buzz tokens are waited for before the golden-age popup is used.
            RunUntil(() => ctx.sim.player.GetTokens(TokenType.Buzz) >= 10, 200);
            var before = store.data.unit.satvalue.goal;

            // Opens the buzz rating popup and takes its first row's button.
            GameRun.Run("click Clock/RatingsTextBuzz", "click Popup/Panel/Rows/Row/Button");
            Assert.Equal("buzz-retail", ctx.sim.goldenage.GetActiveAgeIdOrNull());
            // The goal rises by exactly the 0.3 shown under the golden-age reason.
            Assert.Equal(before + 0.3f, store.data.unit.satvalue.goal, 3);
            Assert.Equal(0.3f, store.data.unit.satreasons[(int)SatisfactionReason.ReasonGoldenAge], 3);
            Quit();
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void HeatwaveLowersSatisfactionWhileItLasts()
        {
            StartNewGame();
            var office = MoveInTenant("offices", "emptyoffice");
            // Every event that can start does.
            serv.globals.settings.randomevents.baseprobability.value = 100;
            RunUntil(() => ctx.sim.randomevents.IsActive("heatwave"), 80);

            float events = 0;
            // Evaluate reports each modifier's delta, and only the random-event ones are summed,
            // giving the heatwave's share.
            office.config.unit.satisfaction.Evaluate(office, (mod, delta) => events += mod is RandomEventsModifier ? delta : 0);
            Assert.Equal(-0.2f, events, 3);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void ASaveWithCustodiansAndTheirCartsLoadsWithItsOfficeWorkers()
        {
            StartNewGame();
            // The custodian is placed at (0, 0), just right of the office.
            var office = MoveInTenant("offices", "emptyoffice", more: () => Place("support", "custodian", 0, 0, 3));
            RunUntil(() => office.data.workplace.workers.Count > 0);
            var workers = office.data.workplace.workers.Select(w => w.id).ToList();
            // Carts must exist before the save, or the load would not exercise them.
            Assert.NotEmpty(ctx.entityman.GetCachedEntitiesByTemplateUnsafe("peep-cart"));

            // Quitting saves the game.
            Quit();
            // Loads the first file in the save list, then gives the load 60 frames.
            GameRun.Run("click Menu Panel/Buttons/Load", "click Load Save Popup/Panel/Body/Saves List/Save File Panel",
                        "click Load Save Popup/Panel/Load Save Button", "frames 60");
            // The ?. makes a worker lost in the load give null, so the check fails instead of
            // throwing.
            Assert.All(workers, id => Assert.Equal("peep-office-worker", ctx.entityman.Find(id)?.config.template));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void FinishingTheFirstOfficesContractUnlocksTheContractsAchievement()
        {
            StartNewGame();
            // Resets the Galaxy stats so an achievement left unlocked by an earlier run cannot
            // pass the test.
            Galaxy.Api.GalaxyInstance.Stats().ResetStatsAndAchievements();
            var office = ctx.entityman.FindTemplate("office-level-one-a");
            // Three offices finish building.
            for (int i = 0; i < 3; i++)
                ctx.events.Send(GameEventType.EntityConstructionFinish, ctx.board.CreateEntity(office, new GridPos(-5 + 4 * i, 0)).id);
            GameRun.Run("frames 30");

            Assert.True(ctx.quest.IsQuestCompleted("quest-first-offices"));
            bool unlocked = false;
            uint time = 0;
            // The unlock flag and its time come back through the ref arguments.
            Galaxy.Api.GalaxyInstance.Stats().GetAchievement("ACH_CONTRACTS_5", ref unlocked, ref time);
            Assert.True(unlocked);
            Assert.Empty(Engine.errors);
        }
    }
}
