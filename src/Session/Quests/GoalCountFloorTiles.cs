/*
 * Reports the floor tile count from the board's space stats as progress. It recounts when the goal
 * is added and on every building stats change, so the value follows removals as well as additions.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Systems;
using Game.Systems.Events;
using System.Collections.Generic;

namespace Game.Session.Quests {
  public class GoalCountFloorTiles : BaseGoal {
    public GoalCountFloorTiles() : base() { }

    public override void OnAdded() {
      Game.ctx.board.space.onBuildingStatsChanged.Add(OnBuildingChanged);
      RecountUnits(true);
    }

    public override void OnRemoved() {
      Game.ctx.board.space.onBuildingStatsChanged.Remove(OnBuildingChanged);
    }

    private void OnBuildingChanged() {
      RecountUnits(false);
    }

    private void RecountUnits(bool startup) {
      var stats = Game.ctx.board.space.stats;
      var floors = stats.floorTiles;

      RegisterProgress(floors, startup);
    }
  }
}
