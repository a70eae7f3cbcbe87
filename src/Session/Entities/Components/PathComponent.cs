using System;
using System.Reflection;
using Game;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Assets;
using MideTra.Planner;

namespace Game.Session.Entities.Components {
    public class PathComponent : BaseComponent {
        public PathComponent() {
        }

        public PathConfig config {
            get {
                return _baseConfig as PathConfig;
            }
        }

        // Check states that might have changed and update according to new state.
        public override void OnAfterEntityAdded(bool loaded) {
            base.OnAfterEntityAdded(loaded);
            // Reapplies the stored open state so the closed-sprite layout matches data after
            // adding or loading.
            UpdateOpen(_entity.data.path.open);
        }

        public void Update() {
            var pathdata = _entity.data.path;
            // slow polling: open/close once very 2sec, approx.
            bool poll = ((int)(Game.ctx.clock.elapsedSimSeconds % 2f) == 0);
            if (pathdata.openrequested && !pathdata.open && poll) {
                UpdateOpen(true);   // open the path if requested
            } else if (pathdata.open && !poll) {
                // we want to be closed but someone opened. close.
                UpdateOpen(false);
            }   // else nothing to do
        }

        public bool IsPathOrigin(GridPos pos) {
            return FindPathOrigin().Equals(pos);
        }

        public GridPos FindPathOrigin() {
            // Adds the configured origin offset to the placement position, so multi-tile pieces
            // report the tile their path starts from.
            return _entity.data.placement.gridpos.Add(config.origin);
        }

        // "origin" defines the origin of THIS PATH with respect to some (x,y) coordinates.
        // It may be different than that of the path configuration if this entity is multi-tile
        // and the origin is offset from (0,0).
        public void ForEachPathEndpoint(GridPos origin, Action<GridPos, GridPos> proc) {
            switch (config.type) {
            case PathModType.Blocker:
                break;  // blockers aren't links to anything else
            case PathModType.Elevator:
            case PathModType.ElevatorWide:
                CallIfValidTarget(origin, new GridPos(0, 1), proc);
                CallIfValidTarget(origin, new GridPos(0, -1), proc);
                break;
            case PathModType.Stairs:
            case PathModType.Escalator:
                // Stairs and escalators link three tiles left and one up; the target only has to
                // lie on the grid.
                CallIfValidTarget(origin, new GridPos(-3, 1), proc);
                break;
            case PathModType.Residential:
                CallIfValidTarget(origin, new GridPos(0, 1), proc);  // straight up
                break;
            default:
                Logger.Error("Invalid path type: " + config.type);
                break;
            }
        }

        private void CallIfValidTarget(GridPos origin, GridPos offset, Action<GridPos, GridPos> proc) {
            GridPos candidate = origin.Add(offset);
            // The grid bounds check comes first so IsValidTarget only looks at cells that exist.
            if (Game.ctx.board.grid.IsGridPosValid(candidate) && IsValidTarget(origin, candidate)) {
                proc(origin, candidate);
            }
        }

        private bool IsValidTarget(GridPos source, GridPos target) {
            switch (config.type) {
            case PathModType.Elevator:
            case PathModType.ElevatorWide:
                // Connectable for same type at one tile offset above and below only.
                // No need to test for x offset (0).
                var target_cell = Game.ctx.board.grid.FindGridCellOrNull(target);
                Entity target_e = target_cell == null ? null : Game.ctx.entityman.Find(target_cell.unitId);
                // Elevators link only to a neighbour of the exact same type whose path origin is
                // that very tile, so an elevator and a wide elevator never join.
                return (
                    target_e != null &&
                    target_e.components.path != null &&
                    target_e.config.path.type == config.type &&
                    target_e.components.path.IsPathOrigin(target)
                );
            case PathModType.Stairs:
            case PathModType.Escalator:
            case PathModType.Residential:
                return true;
            default:
                return false;
            }
        }

        // Determines whether a particular peep is permitted to use this path.
        // Elevators are configured with restrictions in repsect to walkers/riders.
        // Escalators can be configured with restrictions to certain residents.
        public bool CanUseThisPath(Entity agent) {
            // Null agents or agents without a peep part are refused and logged, never allowed
            // through.
            if (agent == null) {
                Logger.Error("CanUseThisPath: agent is null");
                return false;
            } else if (agent.components == null || agent.components.peep == null) {
                Logger.Error("CanUseThisPath: agent missing component");
                return false;
            }

            switch (config.pathfilter) {
            case PathConfig.Filter.HomeOnly:
                return CheckIfPeepHome(agent);
            case PathConfig.Filter.WalkersOnly:
                return (agent.components.peep.isUsingCart == false);
            case PathConfig.Filter.ServiceOnly:
                return (agent.config.peep.hasSupportTasks == true);
            default:
                // Unhandled filters allow everyone, after logging a warning.
                Logger.Warning("Missing path test for path " + _entity.GetUniqueName());
                return true;
            }
        }
             
        private bool CheckIfPeepHome(Entity peep) {
            if (peep == null || peep.data.peep == null) {
                return false;
            }
            int homeinstanceid = peep.data.peep.homeid;
            // A peep counts as home only when its home id equals this entity's id.
            return (homeinstanceid == _entity.id);
        }

        // Public routine for request a path opening - can only be honored by PathSystem.
        public void RequestOpen() {
            _entity.data.path.openrequested = true;
        }

        // Make the path open or close.
        // There is a significant speedup to toggle only the closed sprites on/off rather than re-
        // rendering all the open paths every time one closed path opens up.  Hence, closed/open.
        private void UpdateOpen(bool open) {
            var data = _entity.data.path;
            // Clears the request whichever way the state goes, so a pending request is consumed by
            // any update.
            data.openrequested = false;
            data.open = open;
            if (open) {
                _entity.components.sprite.DeactivateLayout(LayoutType.Closed);
            } else {
                _entity.components.sprite.ActivateLayout(LayoutType.Closed);
            }
        }

    }

}
