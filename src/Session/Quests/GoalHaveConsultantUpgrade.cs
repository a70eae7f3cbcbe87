/*
 * Reports 1 while the configured consultant upgrade is active and 0 otherwise, checked again when
 * the goal is added and whenever upgrades change.
 */
using Game.Session.Sim;

namespace Game.Session.Quests {
  public class GoalHaveConsultantUpgrade : BaseGoal {
    public string upgradeid;

    public GoalHaveConsultantUpgrade() : base() { }

    public override void OnAdded() {
      Game.ctx.sim.consultants.onUpgradesChanged.Add(OnUpgradesChange);
      Recount(true);
    }

    public override void OnRemoved() {
      Game.ctx.sim.consultants.onUpgradesChanged.Remove(OnUpgradesChange);
    }

    private void OnUpgradesChange() {
      Recount(false);
    }

    private void Recount(bool startup) {
      int count = Game.ctx.sim.consultants.IsUpgradeActive(upgradeid) ? 1 : 0;
      RegisterProgress(count, startup);
    }
  }
}
