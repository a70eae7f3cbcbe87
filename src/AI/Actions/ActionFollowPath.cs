using Game.Session;
using Game.Session.Board;
using Game.Session.Entities.Config;
using System.Collections.Generic;

namespace Game.AI.Actions
{
    public struct PathElement
    {
        public float x;
        public float y;
        public float speed;

        public static explicit operator GridPosF(PathElement pos)
        {
            return new GridPosF(pos.x, pos.y);
        }

        /// <summary>
        /// An all-zero element reads as reset, so a real waypoint at grid origin with zero speed
        /// cannot be told apart from an empty one.
        /// </summary>
        public bool IsReset => x == 0 && y == 0 && speed == 0;
    }

    /// <summary>Action that moves an entity through a predefined path.</summary>
    public class ActionFollowPath : GameAction
    {
        /// <summary>
        /// Heat added to today's traffic heatmap each time a move crosses into a new cell.
        /// </summary>
        public const float TRAFFIC_INCREMENT = 0.01f;

        private float speedwobble;

        private Queue<PathElement> _path;
        private PathModType _type;
        private bool _delivery;

        public ActionFollowPath(Queue<PathElement> path, PathModType type, bool delivery)
        {
            _path = path;
            _type = type;
            _delivery = delivery;
        }

        // Used for resetting behaviour
        public override GameAction Clone()
        {
            Logger.Error($"Unexpectedly cloning action follow path - this action was not intended to be used this way");
            return new ActionFollowPath(null, PathModType.None, false);
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            // Per-agent speed offset from 0.0 to 9.9 so peeps on one path spread out; agent 1234
            // gives 34 / 10 = 3.4.
            speedwobble = ((agent.id % 100) / 10f);

        }

        internal override void OnUpdate()
        {
            base.OnUpdate();
            if (_path != null && _path.Count > 0)
            {
                // Path every single grid step!
                TryFollowPath();
            }
            else
            {
                // An empty but non-null queue counts as success; a null path counts as failure.
                bool success = _path != null;
                Stop(success);
            }
        }

        /// <summary>Path updating routine.</summary>
        private void TryFollowPath()
        {
            if (_path == null)
            {
                return;
            }

            Grid grid = Game.ctx.board.grid;

            float deltaTime = Game.ctx.clock.deltaTimeSim;
            // A paused clock leaves the agent where it is.
            if (deltaTime == 0)
            {
                return;
            }
            WorldPos startpos = agent.data.placement.worldpos;
            var baseSpeed = agent.config.navigation.speed + speedwobble;
            // One frame can use up several waypoints: the leftover time carries into the next
            // segment.
            while(_path.Count > 0)
            {
                var elem = _path.Peek();
                WorldPos endpos = grid.GridPosFToWorldPos((GridPosF)elem);
                float speed = baseSpeed * elem.speed;

                float distance = startpos.DistanceTo(endpos);
                // Despite the name this is seconds needed for the segment; distance 2 at speed 4
                // takes 0.5 s.
                float distancePerSecond = distance / speed;
                if(deltaTime >= distancePerSecond)
                {
                    MarkTraffic(startpos, endpos);
                    // finish this path sequence
                    deltaTime -= distancePerSecond;
                    startpos = endpos;
                    _path.Dequeue();
                    if(_path.Count == 0)
                    {
                        // Snaps placement to the last waypoint and stops before the loop ends.
                        FinishNavigation(endpos);
                    }
                }
                else
                {
                    // final position lit
                    float percent = deltaTime / distancePerSecond;
                    WorldPos finalpos = WorldPos.Lerp(startpos, endpos, percent);
                    MarkTraffic(startpos, finalpos);
                    // lerp and finish
                    UpdatePositionAndAnimation(startpos, finalpos);
                    break;
                }
            }

            if (_path.Count == 0)
            {
                // Clearing the path makes a later TryFollowPath return early, and OnUpdate then
                // stops with failure.
                _path = null;
            }
        }

        private void UpdatePositionAndAnimation(WorldPos startpos, WorldPos finalpos)
        {
            PeepAnim animation = PeepAnim.PeepStandL;
            var right = finalpos.x > startpos.x;
            switch (_type)
            {
                case PathModType.None:
                    // Moving right picks the L variant, the same mapping every path type uses.
                    animation = _delivery ? right ? PeepAnim.PeepDeliverL : PeepAnim.PeepDeliverR : (right ? PeepAnim.PeepWalkL : PeepAnim.PeepWalkR);
                    break;
                case PathModType.Stairs:
                    animation = _delivery ? (right ? PeepAnim.PeepDeliverStairsL : PeepAnim.PeepDeliverStairsR) : right ? PeepAnim.PeepStairsL : PeepAnim.PeepStairsR;
                    break;
                case PathModType.Escalator:
                    animation = right ? PeepAnim.PeepEscalatorL : PeepAnim.PeepEscalatorR;
                    break;
                case PathModType.Elevator:
                case PathModType.Residential:
                case PathModType.ElevatorWide:
                    animation = PeepAnim.PeepDefault;
                    break;
                default:
                    Logger.Warning($"Unknown path type in navigation: {_type}");
                    break;
            }
            agent.components.peep.UpdateWalkingPosition(finalpos, animation);
        }

        private void MarkTraffic(WorldPos start, WorldPos end)
        {
            GridPos gridStart = Game.ctx.board.grid.WorldPosToGridPos(start);
            GridPos gridEnd = Game.ctx.board.grid.WorldPosToGridPos(end);

            // Counts only moves that change grid cell, so the heat goes to the cell entered.
            if (gridStart.x != gridEnd.x || gridStart.y != gridEnd.y)
            {
                var heatmap = Game.ctx.board.heatmaps.GetHeatmap(HeatmapType.trafficTodayHeatmap);
                heatmap.IncrementValue(gridEnd, TRAFFIC_INCREMENT);
            }
        }

        private void FinishNavigation(WorldPos endpos)
        {
            agent.components.placement.MoveWorld(endpos);

            Stop(true);
        }
    }
}
