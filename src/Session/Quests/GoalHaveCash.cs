/*
 * Reports the player's cash, cast to int, as progress when the goal is added and on every cash
 * change, using the new value passed with the change.
 */
using Game.Session.Sim;

namespace Game.Session.Quests {
  public class GoalHaveCash : BaseGoal {
    public GoalHaveCash() : base() { }

    public override void OnAdded() {
      Game.ctx.sim.player.OnCashChange.Add(OnCashChange);
      RegisterProgress((int)Game.ctx.sim.player.cash, true);
    }

    public override void OnRemoved() {
      Game.ctx.sim.player.OnCashChange.Remove(OnCashChange);
    }

    private void OnCashChange(Money previous, Money current) {
      RegisterProgress((int)current, false);
    }
  }
}
