/*
 * Drives seeded new games through the Player host's command lines (ribbon clicks, mouse moves,
 * presses) to check what the build data offers. The cases are a phone closet and line reaching a
 * shop, a consultant office unlocking a favor upgrade, an apartment taking a tenant, an elevator
 * piece refused for removal and a loan refused past its cap. Each test uses the StartNewGame,
 * Mouse, RunUntil and Built helpers imported from HudJobsTests, waits for placements to finish
 * building and ends by asserting the engine logged no errors.
 */
extern alias PlayerHost;
using System.Linq;
using Game.Session.Board;
using Game.Util;
using UnityEngine;
using Xunit;
using static Game.Game;
using static Game.Tests.HudJobsTests;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // What the building and tenant data offer: utilities, consultant offices, apartments, elevators, loans.
    [Collection("Game")]
    public class BuildDataTests
    {
        [Fact]
        public void APhoneClosetAndLineSupplyAShopThatShowedNoPhone()
        {
            StartNewGame();
            // As in the hotel tests' Build helper, an offset of half the unit's width centers the
            // mouse on it, so the retail shell's left edge lands at -4, the cell the shop is later
            // looked up by.
            GameRun.Run("click ui.build.retail", "click ui.build.emptyretail", Mouse(-4, 0, 2f), "down", "up");
            RunUntil(() => Built("emptyspace-retail"));
            // Clicking the finished shell opens the ad dialog; the first ad and first tenant move
            // one in, and clicking the shop again opens its info dialog, which reports no phone
            // yet.
            GameRun.Run(Mouse(-3, 0), "down", "up", "click Ad Dialog/Scroll View/Contents/Ad Entry",
                        "click Move In Dialog/Scroll View/Contents/Move In Entry", Mouse(-3, 0), "down", "up");
            RunUntil(() => Host.Ui("UnitInfoDialog").Contains("No phone"));

            // Escape closes the info dialog before the phone closet is placed at (0, 0).
            GameRun.Run("key Escape", "click ui.build.utilities", "click utilities-phone", "click ui.build.closet.phone", Mouse(0, 0), "down", "up");
            RunUntil(() => Built("closet-phone"));
            // The line is pressed at the closet and dragged left one cell a move through -4,
            // covering every cell between the closet and the shop's left edge.
            GameRun.Run("click ui.build.pipe.phone", Mouse(0, 0), "down");
            for (int x = -1; x >= -4; x--)
                GameRun.Run(Mouse(x, 0));
            // The pipes' cost flyouts fade before the shop is clicked again.
            GameRun.Run("up", "key Escape", "frames 90", Mouse(-3, 0), "down", "up");
            // The shop is found through the grid cell its left edge occupies.
            var shop = ctx.board.grid.FindEntityOrNull(new GridPos(-4, 0)).components.unit;
            // Waits until the shop both has the phone it needs and its info dialog no longer
            // mentions a phone at all.
            RunUntil(() => shop.HasNeededUtility(RangeType.UtilPhone) && !Host.Ui("UnitInfoDialog").Contains("phone"));
            Assert.True(shop.IsConnectedToUtilities(RangeType.UtilPhone));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void AConsultantOfficeFromTheRibbonUnlocksItsPermitAndASecondIsRefused()
        {
            StartNewGame();
            GameRun.Run("click ui.build.support", "click ui.build.consultant.planner", Mouse(-4, 0, 1.5f), "down", "up");
            RunUntil(() => Built("consultant-office"));
            GameRun.Run("click ui.build.support");
            // With one planner office standing, its ribbon button is disabled, so a second can't
            // be placed.
            Assert.False(Host.Find("ui.build.consultant.planner").GetComponent<UnityEngine.UI.Button>().enabled);

            // Five favors are granted so the first basic upgrade can be bought from the favors
            // popup; the balance of 0 afterward shows the purchase spent all there was.
            ctx.sim.player.IncrementTokens(Session.Sim.TokenType.Favors, 5);
            GameRun.Run("click Clock/RatingsTextFavors", "click Consultant Popup/Panel/Columns/Consultant Column/Basic Column/Buttons/Button 0");
            Assert.True(ctx.sim.consultants.IsUpgradeActive("cons-b-2"));
            Assert.Equal(0, ctx.sim.player.GetTokens(Session.Sim.TokenType.Favors));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void AnApartmentTakesATenantFromTheInstantList()
        {
            StartNewGame();
            GameRun.Run("click ui.build.residences", "click ui.build.emptyresidence", Mouse(-4, 0, 2f), "down", "up");
            RunUntil(() => Built("emptyspace-residence"));
            GameRun.Run(Mouse(-3, 0), "down", "up");
            // Unlike the office and shop, the apartment's move-in dialog opens straight from the
            // click, with no ad step.
            Assert.Contains("Pick who moves into this Apartment", Host.Ui("Move In Dialog Residential"));
            GameRun.Run("click Move In Dialog Residential/Scroll View/Contents/Move In Entry Residential");
            // The entity's config gains a residence once the tenant moves in.
            Assert.NotNull(ctx.board.grid.FindEntityOrNull(new GridPos(-4, 0)).config.residence);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void RemovingAShaftPieceWithElevatorBesideItIsRefusedWithItsText()
        {
            StartNewGame();
            // The first elevator piece goes a floor below ground; the placement's hover hint must
            // then show the elevator text.
            GameRun.Run("click ui.build.transport", "click ui.build.elevator", Mouse(0, -1, 1f), "down", "up");
            Assert.Equal(Services.Loc.Get("ui.mohint.elevator"), UIUtil.GetTextMesh(ctx.hud.placementmo.go, "Text").text);
            // Pieces follow at ground level and again at -1; RunUntil waits until exactly two
            // elevator pieces are built.
            GameRun.Run("click ui.build.elevator", Mouse(0, 0, 1f), "down", "up",
                        "click ui.build.elevator", Mouse(0, -1, 1f), "down", "up");
            RunUntil(() => ctx.entityman.GetCachedEntitiesByTemplateUnsafe("path-elevator").Count(e => !e.components.placement.NeedsToBeBuilt()) == 2);
            // Bulldozing the ground piece, with the other piece beside it, is refused and an Ok
            // popup shows the elevator-removal text.
            GameRun.Run("click ui.build.bulldoze", Mouse(0, 0, 1f), "down", "up");
            Assert.Equal(Services.Loc.Get("ui.info.elevatorremove"), UIUtil.GetTextMesh(Host.Find("Ok Popup"), "Panel/Body").text);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void ALoanPastTheCapIsRefused()
        {
            StartNewGame();
            ctx.sim.prestige.ApplyPrestigeGrant(10);
            GameRun.Run("click Clock/LoanButton");
            var cards = Host.Find("Loans Dialog/Panel/Scroll View/Contents").transform;
            // Accepting the first three offered cards after a prestige grant of 10 leaves two
            // active loans; the third is refused and the list shows a card as not available.
            for (int i = 0; i < 3; i++)
                UnityEngine.EventSystems.EventSystem.Click(cards.GetChild(i).Find("Accept Button").gameObject);
            Assert.Equal(2, ctx.sim.economy.GetActiveLoansUnsafe().Count);
            Assert.Contains("Not available", Host.Ui("Loans Dialog/Panel/Scroll View/Contents"));
            Assert.Empty(Engine.errors);
        }
    }
}
