using System.Collections.Generic;
using Game.Session;
using Game.Session.Board;
using Game.Systems.Events;
using Xunit;

namespace Game.Tests
{
    // Path searches over the nav ranges that floors make and the links that stairs add.
    [Collection("Game")]
    public class NavTests
    {
        static NavResult.Status Search(SessionContext ctx, GridPos from, GridPos to, List<int> links)
        {
            var status = NavResult.Status.NOTSTARTED;
            ctx.board.nav.AddSearch(from, to, 0, result => {
                status = result.status;
                links.Clear();
                result.path.ForEach(link => links.Add(link.conn == null ? 0 : link.conn.eid));
            });
            ctx.board.nav.RunNextPendingJobs(1);
            return status;
        }

        [Fact]
        public void PathJoinsTwoFloorsThroughStairsAndNoneWithoutThem()
        {
            var ctx = EntityTests.StartBoard(new List<string>());
            for (int x = 0; x < 10; x++)
            {
                ctx.board.grid.AddFloor(new GridPos(x, 0), true);
                ctx.board.grid.AddFloor(new GridPos(x, 1), true);
            }
            var links = new List<int>();
            Assert.Equal(NavResult.Status.FAILURE, Search(ctx, new GridPos(1, 0), new GridPos(2, 1), links));
            Assert.Equal(NavResult.Status.SUCCESS, Search(ctx, new GridPos(1, 1), new GridPos(8, 1), links));
            Assert.Equal(new[] { 0 }, links);

            // The stairs at x 5..8 join their lower right cell (8, 0) to (5, 1).
            var stairs = ctx.board.CreateEntity("path-stairs", new GridPos(5, 0), true);
            ctx.events.SendImmediate(GameEventType.EntityAfterCreatedByPlayer, stairs.id, new GridPos(5, 0));
            Assert.Equal(NavResult.Status.SUCCESS, Search(ctx, new GridPos(1, 0), new GridPos(2, 1), links));
            Assert.Equal(new[] { 0, stairs.id, 0 }, links);

            ctx.board.DestroyEntity(stairs, true, "test");
            Assert.Equal(NavResult.Status.FAILURE, Search(ctx, new GridPos(1, 0), new GridPos(2, 1), links));
        }
    }
}
