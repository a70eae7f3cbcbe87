/*
 * Base of the quest, medal and hotel goals. A goal counts something in the session and compares
 * the count with its target under its comparison. OnAdded starts listening and counts once,
 * OnRemoved stops listening, and every count goes through RegisterProgress. The goal completes the
 * first time the comparison holds and then stays completed, even if the count falls back. Every
 * count except the one made when the goal is added sends a GoalProgress event carrying the goal
 * id.
 */
using Game.Systems.Events;

namespace Game.Session.Quests {
  public abstract class BaseGoal {
    public string id;
    public GoalComparison comparison = GoalComparison.AtLeast;
    public int goal;
    /// <summary>
    /// Localization key of the goal's description line; it can show "goal" and "current".
    /// </summary>
    public string locdesc;
    public GoalState state;

    protected BaseGoal() { }

    public abstract void OnAdded();
    public abstract void OnRemoved();

    /// <summary>
    /// Startup is true for the count made while the goal is being added, which sends no event.
    /// </summary>
    protected void RegisterProgress(int value, bool startup) {
      state.current = value;
      if (!state.completed) {
        state.completed = IsMetBy(value);
      }
      if (!startup) {
        Game.ctx.events.Send(GameEventType.GoalProgress, ctx: id);
      }
    }

    private bool IsMetBy(int value) {
      switch (comparison) {
        case GoalComparison.AtMost: return value <= goal;
        case GoalComparison.LessThan: return value < goal;
        case GoalComparison.MoreThan: return value > goal;
        default: return value >= goal;
      }
    }

    /// <summary>
    /// A copy of this definition with fresh progress; settings such as tag lists are shared.
    /// </summary>
    internal BaseGoal Clone() {
      var copy = (BaseGoal)MemberwiseClone();
      copy.state = new GoalState();
      return copy;
    }
  }
}
