/*
 * Counts how many times the golden age with the configured id has started or finished and reports
 * that number as progress, recounting on every golden age change event.
 */
using Game.Systems;
using Game.Systems.Events;

namespace Game.Session.Quests {
  public class GoalHaveGoldenAge : BaseGoal {
    public TestType action = TestType.Started;
    public string goldenageid;

    public GoalHaveGoldenAge() : base() { }

    public override void OnAdded() {
      Game.ctx.events.AddListener(GameEventType.GoldenAgeChanged, OnGoldenAgeChanged);
      Recount(true);
    }

    public override void OnRemoved() {
      Game.ctx.events.RemoveListener(GameEventType.GoldenAgeChanged, OnGoldenAgeChanged);
    }

    private void OnGoldenAgeChanged(GameEvent gev) {
      Recount(false);
    }

    private void Recount(bool startup) {
      int count = GetCount();
      RegisterProgress(count, startup);
    }

    private int GetCount() {
      var ga = Game.ctx.sim.goldenage;
      var total = ga.GetTotalActivations(goldenageid);
      var active = ga.GetActiveAgeIdOrNull() == goldenageid;

      switch (action) {
        case TestType.Started: return total;
        // A running age has started but not yet finished, so it is taken off; with 3 activations
        // and this age still active, Finished reports 2.
        case TestType.Finished: return active ? total - 1 : total;
      }

      Logger.Warning("Unknown action type: " + action);
      return 0;
    }

    public enum TestType {
      Started,
      Finished
    }
  }
}
