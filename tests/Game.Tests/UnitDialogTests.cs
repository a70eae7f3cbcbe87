/*
 * Tests that open the unit and peep info dialogs by clicking, then use the dialogs' buttons,
 * sliders and text fields. MoveIn puts a tenanted space on the ground floor, and Inspect clicks a
 * cell and returns the dialog's UI text, which the tests search for labels and buttons. Cash,
 * tokens, prestige penalties and grid contents in ctx are then compared with what the dialogs did.
 * Two tests save by quitting and load the first save to check what survives.
 */
extern alias PlayerHost;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.AI;
using Game.AI.Actions;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Sim;
using UnityEngine;
using Xunit;
using static Game.Game;
using static Game.Tests.HudJobsTests;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // Clicking a unit or a peep opens its info dialog; the dialog's actions on the unit.
    [Collection("Game")]
    public class UnitDialogTests
    {
        /// <summary>
        /// Prefix of the paths of the unit info dialog's children.
        /// </summary>
        const string Dialog = "UnitInfoDialog/";

        // Builds an empty space of the kind on the ground floor and moves a tenant in through its ad
        // (an apartment's from its instant list).
        static Entity MoveIn(string kind, int x)
        {
            ctx.board.CreateEntity("emptyspace-" + kind, new GridPos(x, 0), true);
            // Clicking at x + 1 lands inside the new space and opens its dialog.
            GameRun.Run(Mouse(x + 1, 0), "down", "up");
            // A residence opens its residential move-in list at once, while other kinds go through
            // an ad first.
            if (kind == "residence")
                GameRun.Run("click Move In Dialog Residential/Scroll View/Contents/Move In Entry Residential");
            else
                GameRun.Run("click Ad Dialog/Scroll View/Contents/Ad Entry", "click Move In Dialog/Scroll View/Contents/Move In Entry");
            return ctx.board.grid.FindEntityOrNull(new GridPos(x, 0));
        }

        static string Inspect(int x)
        {
            // Escape first closes any open dialog, so the click opens the one for the unit at x.
            GameRun.Run("key Escape", Mouse(x, 0), "down", "up");
            return Host.Ui("UnitInfoDialog");
        }

        [Fact]
        public void OfficeAndApartmentDialogsOpenWholeAndTheRentSliderSetsTheRentPaidAtMidnight()
        {
            StartNewGame();
            // The office needs power and phone, or it moves out before midnight.
            Lines(6, "phone");
            var office = MoveIn("office", -5);
            MoveIn("residence", -1);
            // Cell 0 lies in the apartment placed at -1, and cell -4 in the office at -5.
            Assert.Contains("Residents: 0", Inspect(0));
            Assert.Contains("Evict Button", Inspect(-4));

            // The rent is read before the slider moves, at its contractual level.
            var rent = (int)office.components.unit.GetRentContractualActuallyPaid();
            // The slider area may be folded away; the rent button opens it.
            if (!Host.Find(Dialog + "WorkplaceInfo/Rent Slider Area").activeInHierarchy)
                GameRun.Run("click " + Dialog + "WorkplaceInfo/Panel/Rent Button");
            // A slider position of 0.25 is expected to show 50%, so the midnight payment should be
            // half of rent, with integer division, for example 300 giving 150.
            GameRun.Run("slide " + Dialog + "WorkplaceInfo/Rent Slider Area/Rent Slider/Slider 0.25");
            Assert.Contains("Text Right \"50%\"", Host.Ui(Dialog + "WorkplaceInfo"));
            // Waits for the office's rent income entry in today's history, which appears at
            // midnight.
            RunUntil(() => ctx.sim.player.history.today.entries.Any(e => e.id == office.id && e.r == Reason.RentIncome));
            Assert.Equal(rent / 2, ctx.sim.player.history.today.entries.First(e => e.id == office.id && e.r == Reason.RentIncome).amt);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void APeepClickedOpensItsDialogWhereItIsRenamedAndClosesWithoutError()
        {
            StartNewGame();
            var peep = ctx.entityman.GetCachedPeepEntitiesUnsafe().First(p => p.go.activeSelf);
            // The peep's sprite position is turned into screen coordinates for the mouse command.
            var at = serv.camera.main.WorldToScreenPoint(peep.components.sprite.transform.position);
            // Invariant formatting keeps a '.' as the decimal separator in the coordinates under
            // any culture.
            var log = GameRun.Run(FormattableString.Invariant($"mouse {at.x} {at.y}"), "down", "up", "type PeepInfo/Name/Text Bob");
            // The peep's voice has its clip.
            Assert.DoesNotContain("Invalid character fx", log);
            Assert.Contains("[input \"Bob\"]", Host.Ui("PeepInfo"));
            Assert.Equal("Bob", peep.data.peep.name);

            // Two frames pass after the close so the dialog object is gone before Find runs.
            GameRun.Run("click PeepInfo/Close Button", "frames 2");
            Assert.Null(Host.Find("PeepInfo"));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void RelocatingChargesCashAndAFavorMovesTheUnitAndLeavesRubbleAndIsGreyedWithoutFavors()
        {
            StartNewGame();
            var office = MoveIn("office", -5);
            // With no favors, the relocate button is shown disabled.
            Assert.Contains("Relocate Button [button, disabled]", Inspect(-4));

            ctx.sim.player.SetTokens(TokenType.Favors, 1);
            int cash = (int)ctx.sim.player.cash;
            // The dialog is opened again so that it reflects the new favor.
            Inspect(-4);
            // Relocate is clicked, then the unit is placed with its left cell at (3, 0).
            GameRun.Run("click " + Dialog + "Epilogue/Panel/Relocate Button", Mouse(3, 0, 2f), "down", "up");
            Assert.Equal(new GridPos(3, 0), office.data.placement.gridpos);
            Assert.Equal("trash-relocate", ctx.board.grid.FindEntityOrNull(new GridPos(-5, 0)).config.template);
            // Cash moves by half of GetBuildCost, truncated after the int cast, and the one favor
            // is spent.
            Assert.Equal((cash + (int)office.components.unit.GetBuildCost() / 2, 0),
                         ((int)ctx.sim.player.cash, ctx.sim.player.GetTokens(TokenType.Favors)));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void MaintenanceDialogOffersToRenovateEachKindOfUnit()
        {
            StartNewGame();
            // Clicking cell 4 lands inside the maintenance unit placed at 3.
            ctx.board.CreateEntity("support-maintenance", new GridPos(3, 0), true);
            var dialog = Inspect(4);
            Assert.Contains("Label \"Renovate\"", dialog);
            Assert.Contains("Everything", dialog);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void EvictingAsksThenChargesTheFeeAndThePenaltyAndASaveMadeAfterLoadsWithTheRubble()
        {
            StartNewGame();
            var office = MoveIn("office", -5);
            MoveIn("restaurant", -1);
            Inspect(-4);
            // Cancel keeps the tenant; OK charges the evict fee and the eviction penalty.
            GameRun.Run("frames 2", "click " + Dialog + "Epilogue/Panel/Evict Button", "click Ok Cancel Popup/Panel/Cancel Button");
            Assert.Same(office, ctx.board.grid.FindEntityOrNull(new GridPos(-5, 0)));
            int cash = (int)ctx.sim.player.cash, fee = (int)office.components.unit.GetEvictionCost();
            GameRun.Run("click " + Dialog + "Epilogue/Panel/Evict Button", "click Ok Cancel Popup/Panel/Ok Button");
            Assert.Equal((cash + fee, -1f), ((int)ctx.sim.player.cash, ctx.sim.prestige.data.frompenalties));
            // The fee is added to cash, so it is a negative amount, more than 1000 in size.
            Assert.True(fee < -1000);
            // Five frames after quitting let the save finish before the menu is used.
            GameRun.Run("click Clock/Quit", "click Ok Cancel Popup/Panel/Ok Button", "frames 5");

            GameRun.Run("click Menu Panel/Buttons/Load", "click Load Save Popup/Panel/Body/Saves List/Save File Panel",
                        "click Load Save Popup/Panel/Load Save Button", "frames 60");
            Assert.True(ctx.Initialized);
            // The eviction rubble survives the load, and so does the restaurant at -1.
            Assert.Equal("trash-moveout", ctx.board.grid.FindEntityOrNull(new GridPos(-5, 0)).config.template);
            Assert.NotNull(ctx.board.grid.FindEntityOrNull(new GridPos(-1, 0)).config.service);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void APeepOnEvictionRubbleReactsToItsGrimeWithoutError()
        {
            StartNewGame();
            MoveIn("office", -5);
            Inspect(-4);
            GameRun.Run("frames 2", "click " + Dialog + "Epilogue/Panel/Evict Button", "click Ok Cancel Popup/Panel/Ok Button");
            var peep = ctx.entityman.GetCachedPeepEntitiesUnsafe().First(p => p.go.activeSelf);
            // The peep's current script is aborted so only the grime reaction runs.
            peep.components.script.Abort(false);
            // Cell -4 is covered by the rubble left by the eviction at -5.
            peep.components.placement.MoveWorld(ctx.board.grid.GridPosToWorldPos(new GridPos(-4, 0)));
            peep.components.script.AddScript(new GameScript(new List<MideTra.AI.Action> { new ActionReactToGrime { grimethreshold = 0.5f } }));
            Host.RunFrames(2);
            // The peep is still standing on the move-out rubble after reacting.
            Assert.Equal("trash-moveout", ctx.board.grid.FindEntityOrNull(peep.data.placement.gridpos).config.template);
            Assert.Empty(Engine.errors);
        }
    }
}
