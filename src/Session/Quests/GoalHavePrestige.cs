/*
 * Reports current prestige, truncated to int, as progress. Prestige is read again when the goal is
 * added, on each prestige update and on each day change.
 */
using Game.Session.Sim;

namespace Game.Session.Quests {
  public class GoalHavePrestige : BaseGoal {
    public GoalHavePrestige() : base() { }

    public override void OnAdded() {
      Game.ctx.sim.prestige.OnPrestigeUpdated.Add(OnPrestigeChange);
      Game.ctx.clock.onDayChange.Add(OnDayChange);
      Recount(true);
    }

    public override void OnRemoved() {
      Game.ctx.clock.onDayChange.Remove(OnDayChange);
      Game.ctx.sim.prestige.OnPrestigeUpdated.Remove(OnPrestigeChange);
    }

    private void OnDayChange() {
      Recount(false);
    }

    private void OnPrestigeChange() {
      Recount(false);
    }

    private void Recount(bool startup) {
      int count = (int)Game.ctx.sim.prestige.GetPrestigeCurrent();
      RegisterProgress(count, startup);
    }
  }
}
