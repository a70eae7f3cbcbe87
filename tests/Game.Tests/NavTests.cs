using System.Collections.Generic;
using Game.Session.Board;
using Game.Systems.Events;
using Xunit;
using static Game.Game;

namespace Game.Tests
{
    // Path searches over the nav ranges that floors make and the links that stairs and elevators
    // add.
    [Collection("Game")]
    public class NavTests
    {
        // The status of a search, and for each link of the path the id of the entity it goes
        // through (0 for a walk).
        static NavResult.Status Search(GridPos from, GridPos to, List<int> links)
        {
            var status = NavResult.Status.NOTSTARTED;
            ctx.board.nav.AddSearch(from, to, 0, result => {
                status = result.status;
                links.Clear();
                result.path.ForEach(link => links.Add(link.conn == null ? 0 : link.conn.eid));
            });
            ctx.board.nav.RunNextPendingJobs(int.MaxValue);
            return status;
        }

        [Fact]
        public void PathJoinsFloorsThroughStairsOrAnElevatorAndNoneWhenTheyAreNotJoined()
        {
            EntityTests.StartNewGame();
            var links = new List<int>();
            var stairs = ctx.board.grid.FindEntityOrNull(new GridPos(-9, -1));
            Assert.Equal(NavResult.Status.SUCCESS, Search(new GridPos(-3, -1), new GridPos(5, 0), links));
            Assert.Equal(new[] { 0, stairs.id, 0 }, links);

            for (int x = 0; x < 4; x++)
                ctx.board.grid.AddFloor(new GridPos(x, 1), true);
            Assert.Equal(NavResult.Status.FAILURE, Search(new GridPos(3, 0), new GridPos(3, 1), links));

            // An elevator shaft of one piece on each floor; each piece joins the one below it.
            var shaft = new List<int>();
            foreach (var pos in new[] { new GridPos(0, 0), new GridPos(0, 1) })
            {
                var piece = ctx.board.CreateEntity("path-elevator", pos, true);
                ctx.events.SendImmediate(GameEventType.EntityAfterCreatedByPlayer, piece.id, pos);
                shaft.Add(piece.id);
            }
            Assert.Equal(NavResult.Status.SUCCESS, Search(new GridPos(3, 0), new GridPos(3, 1), links));
            Assert.Equal(new[] { 0, shaft[1], 0 }, links);
        }
    }
}
