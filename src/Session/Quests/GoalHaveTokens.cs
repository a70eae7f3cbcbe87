/*
 * Reports how many tokens of the configured type the player holds, both when the goal is added and
 * whenever tokens change.
 */
using Game.Session.Sim;

namespace Game.Session.Quests {
  public class GoalHaveTokens : BaseGoal {
    public TokenType token;

    public GoalHaveTokens() : base() { }

    public override void OnAdded() {
      Game.ctx.sim.player.OnTokenChange.Add(OnTokenChange);
      Recount(true);
    }

    public override void OnRemoved() {
      Game.ctx.sim.player.OnTokenChange.Remove(OnTokenChange);
    }

    private void OnTokenChange(TokenType type, int previous, int current) {
      // Changes to other token types are ignored.
      if (type == token) {
        Recount(false);
      }
    }

    private void Recount(bool startup) {
      int count = Game.ctx.sim.player.GetTokens(token);
      RegisterProgress(count, startup);
    }
  }
}
