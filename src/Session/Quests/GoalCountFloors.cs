/*
 * Reports the building's height from the board's space stats, recomputed when the goal is added
 * and whenever building stats change.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Systems;
using Game.Systems.Events;
using System.Collections.Generic;

namespace Game.Session.Quests {
  public class GoalCountFloors : BaseGoal {
    public bool aboveground = true;

    public GoalCountFloors() : base() { }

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
      // Below ground, minFloor is negated, so a minFloor of -3 reports 3 floors.
      var floors = aboveground ? stats.maxFloor : -stats.minFloor;

      RegisterProgress(floors, startup);
    }
  }
}
