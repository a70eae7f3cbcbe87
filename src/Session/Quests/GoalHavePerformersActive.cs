/*
 * Sums the performer counts for all listed performer ids and reports the total as progress,
 * recomputed when the goal is added and whenever any performance starts or stops.
 */
using Game.Session.Sim;
using System.Collections.Generic;

namespace Game.Session.Quests {
  public class GoalHavePerformersActive : BaseGoal {
    public List<string> performerids = new List<string>();

    public GoalHavePerformersActive() : base() { }

    public override void OnAdded() {
      Game.ctx.sim.eventspaces.OnPerformanceChange.Add(OnPerformanceChange);
      Recount(true);
    }

    public override void OnRemoved() {
      Game.ctx.sim.eventspaces.OnPerformanceChange.Remove(OnPerformanceChange);
    }

    /// <summary>
    /// Both arguments are ignored and every change triggers a full recount; an empty id list always
    /// reports 0.
    /// </summary>
    void OnPerformanceChange(PerformerRecord record, bool started) {
      Recount(false);
    }

    private void Recount(bool startup) {
      var count = GetCount();
      RegisterProgress(count, startup);
    }

    private int GetCount() {
      int count = 0;
      var mgr = Game.ctx.sim.eventspaces;

      foreach (var perfid in performerids) {
        count += mgr.data.FindPerformerCount(perfid);
      }

      return count;
    }
  }
}
