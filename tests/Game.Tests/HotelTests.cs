/*
 * Plays new games with the hotel content on the owned list. Each test builds hotel rooms or a
 * suite, front desks, services, compressors, an event space and event prep, and lets the
 * simulation run at speed. It checks bookings, check-in, payment, reviews and housekeeping,
 * tourist bookings that survive a save and load, and a booked performer's event going from active
 * to dirty to ready. Local helpers place hotel units by ribbon button and left edge, lay a floor
 * cell with a compressor on it, and click a list child by index; game start, mouse, waiting and
 * lines come from HudJobsTests.
 */
extern alias PlayerHost;
using System;
using System.Linq;
using Galaxy.Api;
using Game.Session.Board;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Game.Game;
using static Game.Tests.HudJobsTests;
using State = Game.Session.Entities.Components.EventSpaceComponent.State;
using Host = PlayerHost::Player.Host;

namespace Game.Tests
{
    // Hotels, performers and event spaces, with the pack owned: the platform stand-in is told so here.
    [Collection("Game")]
    public class HotelTests : IDisposable
    {
        /// <summary>
        /// App id put on GalaxyInstance's owned list for the life of each test.
        /// </summary>
        const ulong PackId = 2116077629;

        /// <summary>
        /// xUnit makes a new instance for each test, so the constructor adds the id before every
        /// test and Dispose removes it after, keeping it out of other classes in the Game
        /// collection.
        /// </summary>
        public HotelTests() => GalaxyInstance.Apps().owned.Add(PackId);

        public void Dispose() => GalaxyInstance.Apps().owned.Remove(PackId);

        // Places the template of each hotel ribbon button on the ground floor, its left edge at x.
        static void Build(params (string button, int x, float width)[] units)
        {
            GameRun.Run("click ui.build.hotels");
            // The mouse sits half the unit's width right of x and half a cell up, centering the
            // unit on the cursor so its left edge lands on x; e.g. a width of 4 at -5 aims at -3.
            foreach (var (button, x, width) in units)
                GameRun.Run("click " + button, Mouse(x, 0, width / 2), "down", "up");
        }

        // Lays a floor cell at x on the ground floor's right end, for a compressor from the HVAC tab.
        static void Compressor(int x)
        {
            // One floor cell is laid and the tool cancelled; the compressor is placed only after
            // that cell's floor is built.
            GameRun.Run("click ui.build.floors", "click ui.build.floor", Mouse(x, 0), "down", "up", "click Info Placement/Cancel Button");
            RunUntil(() => GridCell.FloorBuilt(ctx.board.grid.FindGridCellOrNull(new GridPos(x, 0)).wallId));
            GameRun.Run("click ui.build.utilities", "click utilities-hvac", "click ui.build.closet.compressor", Mouse(x, 0), "down", "up");
        }

        /// <summary>
        /// Clicks a list entry by its index under the path's transform, for rows that have no fixed
        /// names.
        /// </summary>
        static void Click(string path, int child) => EventSystem.Click(Host.Find(path).transform.GetChild(child).gameObject);

        [Fact]
        public void AGuestBooksChecksInPaysReviewsAndHousekeepingCleansTheRoom()
        {
            StartNewGame();
            // The compressor goes at 8, right of the phone closet at 6 and the power line's start
            // at 7.
            Compressor(8);
            Build(("ui.build.emptyhotelroom", -1, 3), ("ui.build.frontdesk", -5, 4));
            GameRun.Run("click ui.build.services", "click ui.build.services.hotel");
            // The services dialog's first entry is the hotel housekeeping service, placed next
            // with its center at (2, 0).
            Click("Services Dialog/Panel/Scroll View/Contents", 0);
            GameRun.Run(Mouse(2, 0, 1.5f), "down", "up");
            // Phone and power lines run along the ground floor from 6 and 7 down to -5.
            Lines(6, "phone");
            RunUntil(() => Built("hotel-front-desk") && Built("emptyspace-hotelroom") && Built("service-hotel-housekeeping") && Built("closet-compressor"));
            // Clicking the finished room shell opens the residential move-in dialog; its first
            // entry makes the single standard hotel room fetched below.
            GameRun.Run(Mouse(0, 0), "down", "up", "click Move In Dialog Residential/Scroll View/Contents/Move In Entry Residential");
            var room = ctx.entityman.GetCachedEntitiesByTemplateUnsafe("hotel-room-standard").Single();
            // The compressor's HVAC runs along the floor to the room.
            Assert.True(room.components.unit.IsConnectedToUtilities(RangeType.UtilHVAC));
            var hotel = ctx.sim.hotel;

            // Waits up to 60 steps, about a day and a half, for a booking, then for a peep whose
            // home is the room, the checked-in guest.
            RunUntil(() => hotel.GetRoomReservationUnsafe(room).hasReservation, 60);
            RunUntil(() => ctx.entityman.GetCachedPeepEntitiesUnsafe().Any(p => p.data.peep.homeid == room.id));
            // At checkout the guest pays and leaves the room dirty; housekeeping cleans it.
            RunUntil(() => hotel.IsRoomDirty(room), 60);
            // A review total above zero with the room no longer dirty shows housekeeping ran after
            // checkout.
            RunUntil(() => hotel.data.allratings.recent.total > 0 && !hotel.IsRoomDirty(room));
            Assert.True(hotel.data.dailyrevs.today.Values.Sum() > 0);
            GameRun.Run("click Clock/Texts/TextRooms");
            // The ratings popup lists a review as a line of a [+] marker, a word, a colon and
            // text.
            Assert.Matches(@"Text ""\[\+\] \w+: .+\\n""", Host.Ui("Hotel Ratings Popup/Panel/Scroll View/Contents"));

            // Without its compressor the floor's HVAC goes dark.
            GameRun.Run("key Escape", "click ui.build.bulldoze", Mouse(8, 0), "down", "up", "frames 5");
            Assert.False(room.components.unit.IsConnectedToUtilities(RangeType.UtilHVAC));
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void ASuiteIsBookedByTouristsWithoutAnEvent()
        {
            StartNewGame();
            Compressor(8);
            // The six-cell suite's left edge is at -5 and the desk's at 1; no event space is
            // built.
            Build(("ui.build.emptyhotelsuite", -5, 6), ("ui.build.frontdesk", 1, 4));
            Lines(6, "phone");
            RunUntil(() => Built("hotel-front-desk") && Built("emptyspace-hotelsuite") && Built("closet-compressor"));
            GameRun.Run(Mouse(-3, 0), "down", "up", "click Move In Dialog Residential/Scroll View/Contents/Move In Entry Residential");
            var suite = ctx.entityman.GetCachedEntitiesByTemplateUnsafe("hotel-room-suite").Single();
            var entry = ctx.sim.hotel.GetRoomReservationUnsafe(suite);
            RunUntil(() => entry.hasReservation, 60);
            // With no event space, the suite's booking comes from the tourists guest definition.
            Assert.Equal("tourists", entry.guestdefid);
            RunUntil(() => ctx.sim.hotel.data.dailyrevs.today.Values.Sum() > 0, 60);

            // Quitting saves; the loaded hotel counts its booked room at once.
            GameRun.Run("click Clock/Quit", "click Ok Cancel Popup/Panel/Ok Button", "frames 5", "click Menu Panel/Buttons/Load",
                        "click Load Save Popup/Panel/Body/Saves List/Save File Panel", "click Load Save Popup/Panel/Load Save Button", "frames 60");
            // One reserved room in the ID_TOTALS summary shows the suite's booking came back with
            // the save.
            Assert.Equal(1, ctx.sim.hotel.GetReservationSummariesUnsafe()[Session.Sim.HotelManager.HotelReservationSummary.ID_TOTALS].roomsreserved);
            Assert.Empty(Engine.errors);
        }

        [Fact]
        public void APerformerBookedIntoTheBallroomPerformsAndTicketsAreSold()
        {
            StartNewGame();
            // Floor is dragged from 7 to 13 on the ground floor; the wait checks the six cells 8
            // through 13.
            GameRun.Run("click ui.build.floors", "click ui.build.floor", Mouse(7, 0), "down", Mouse(8, 0), Mouse(9, 0), Mouse(10, 0), Mouse(11, 0),
                        Mouse(12, 0), Mouse(13, 0), "up", "click Info Placement/Cancel Button");
            RunUntil(() => Enumerable.Range(8, 6).All(x => GridCell.FloorBuilt(ctx.board.grid.FindGridCellOrNull(new GridPos(x, 0)).wallId)));
            // The desk goes on the new floor at 8 and the room's left edge at -5.
            Build(("ui.build.frontdesk", 8, 4), ("ui.build.emptyhotelroom", -5, 3));
            // The event space goes a floor below with the mouse three cells right of -2 and one
            // up; event prep is centered 1.5 cells right of 4.
            GameRun.Run("click hotels-events", "click ui.build.eventspace", Mouse(-2, -1, 3f, 1f), "down", "up",
                        "click ui.build.eventprep", Mouse(4, 0, 1.5f), "down", "up");
            // The phone closet goes at 12 with phone and power lines down to -5; the compressor
            // then takes 13.
            Lines(12, "phone");
            GameRun.Run("click utilities-hvac", "click ui.build.closet.compressor", Mouse(13, 0), "down", "up");
            RunUntil(() => Built("hotel-front-desk") && Built("emptyspace-hotelroom") && Built("service-hotel-eventprep") && Built("closet-compressor"));
            GameRun.Run(Mouse(-4, 0), "down", "up", "click Move In Dialog Residential/Scroll View/Contents/Move In Entry Residential");
            var events = ctx.sim.eventspaces;
            // Waits until the event spaces have at least one performer on offer.
            RunUntil(() => events.data.performers.Count > 0, 60);

            // The speaker is the one performer a ballroom and a standard room can take.
            GameRun.Run("click ui.build.hotels", "click hotels-events", "click ui.build.performers");
            // The first performer and then the first room offered for it are chosen; the performer
            // list popup is gone once the booking is made.
            Click("Performer List Popup/Panel/Scroll View/Contents", 0);
            GameRun.Run("click Performer Details Popup/Panel/Buttons/Ok Button");
            Click("Performer Room Popup/Panel/Scroll View/Contents", 0);
            GameRun.Run("click Performer Room Popup/Panel/Ok Button");
            Assert.Null(Host.Find("Performer List Popup"));
            // Single requires exactly one booked record; its event room id leads to the ballroom's
            // event-space component.
            var rec = events.data.performers.Single(r => r.isBooked);
            var ballroom = ctx.entityman.Find(rec.eventroom).components.eventspace;
            // Waits up to 120 steps, about three days, for the event to be active with a paying
            // attendee, then for it to turn dirty and back to ready.
            RunUntil(() => ballroom.GetCurrentState() == State.Active && rec.attendeespaid > 0, 120);
            RunUntil(() => ballroom.GetCurrentState() == State.Dirty);
            RunUntil(() => ballroom.GetCurrentState() == State.Ready);
            Assert.Empty(Engine.errors);
        }
    }
}
