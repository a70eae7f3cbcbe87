/*
 * Reports a hotel rating statistic as progress, read from the hotel's ratings for one of four
 * periods and recounted when the goal is added and on every ratings change. Type picks positive
 * ratings, total ratings or the positive percent; scope picks overall, recent, today or yesterday.
 */
using Game.Session.Sim;
using Game.Util;
using System;

namespace Game.Session.Quests {
  public class GoalHaveHotelRating : BaseGoal {
    public enum Scope {
      Overall,
      Recent,
      Today,
      Yesterday,
    }

    public enum Type {
      Percent,
      PositiveCount,
      TotalCount,
    }

    public Scope scope = Scope.Overall;
    public Type type = Type.Percent;

    /// <summary>
    /// Percent is the default branch and its int cast truncates, so 0.756 reports 75, whereas the
    /// room stats goal rounds the same value to 76.
    /// </summary>
    private int GetCount() {
      switch (type) {
        case Type.PositiveCount:
          return GetPositiveCount();
        case Type.TotalCount:
          return GetTotalCount();
        default:
          return (int)(100 * GetPercentRaw());
      }
    }

    /// <summary>
    /// In each of the three lookups, Overall is the fallback for any scope not matched explicitly.
    /// </summary>
    private float GetPercentRaw() {
      switch (scope) {
        case Scope.Today: return Game.ctx.sim.hotel.data.allratings.today.percent;
        case Scope.Yesterday: return Game.ctx.sim.hotel.data.allratings.yesterday.percent;
        case Scope.Recent: return Game.ctx.sim.hotel.data.allratings.recent.percent;
        default: return Game.ctx.sim.hotel.data.allratings.overall.percent;
      }
    }
    private int GetPositiveCount() {
      switch (scope) {
        case Scope.Today: return Game.ctx.sim.hotel.data.allratings.today.positive;
        case Scope.Yesterday: return Game.ctx.sim.hotel.data.allratings.yesterday.positive;
        case Scope.Recent: return Game.ctx.sim.hotel.data.allratings.recent.positive;
        default: return Game.ctx.sim.hotel.data.allratings.overall.positive;
      }
    }
    private int GetTotalCount() {
      switch (scope) {
        case Scope.Today: return Game.ctx.sim.hotel.data.allratings.today.total;
        case Scope.Yesterday: return Game.ctx.sim.hotel.data.allratings.yesterday.total;
        case Scope.Recent: return Game.ctx.sim.hotel.data.allratings.recent.total;
        default: return Game.ctx.sim.hotel.data.allratings.overall.total;
      }
    }

    /// <summary>
    /// Counted at once on add, so ratings earned before tracking began already count toward
    /// progress.
    /// </summary>
    public override void OnAdded() {
      Game.ctx.sim.hotel.OnRatingsChanged.Add(OnHotelRatingsChange);
      Recount(true);
    }

    public override void OnRemoved() {
      Game.ctx.sim.hotel.OnRatingsChanged.Remove(OnHotelRatingsChange);
    }

    private void OnHotelRatingsChange() {
      Recount(false);
    }

    private void Recount(bool startup) {
      int count = GetCount();
      RegisterProgress(count, startup);
    }
  }
}
