/*
 * Keeps the goals that are live in the session, keyed by goal id. A registered goal is a copy of
 * its definition, so its progress is its own; registering starts it listening, unregistering
 * stops it. A second registration under the same id replaces the first. The goals are saved with
 * their progress, and after a load each is started again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Game.Services;
using Game.Util;

namespace Game.Session.Quests {
  public class GoalTracker : BaseManager, ISaveLoadProvider, ISaveLoadObserver {
    private GoalData _data = new GoalData();

    public GoalTracker() : base() { }

    public override List<Type> GetManagerDependencies() {
      return new List<Type>();
    }

    public override void Initialize(SessionContext ctx) {
      base.Initialize(ctx);
      _data = new GoalData();
    }

    public override void Release() {
      foreach (var goal in _data.goals.Values) {
        goal.OnRemoved();
      }
      _data.goals.Clear();
      base.Release();
    }

    public BaseGoal CloneAndRegisterGoal(BaseGoal definition) {
      if (HasRegisteredGoal(definition.id)) {
        UnregisterClonedGoal(definition.id);
      }
      var goal = definition.Clone();
      _data.goals[goal.id] = goal;
      goal.OnAdded();
      return goal;
    }

    public void UnregisterClonedGoal(string id) {
      var goal = FindGoalOrNull(id);
      if (goal != null) {
        _data.goals.Remove(id);
        goal.OnRemoved();
      }
    }

    public bool HasRegisteredGoal(string id) {
      return _data.goals.ContainsKey(id);
    }

    public BaseGoal FindGoalOrNull(string id) {
      return _data.goals.FindOrNull(id);
    }

    /// <summary>
    /// Appends one line: a check or cross for completion, then the goal's description with its
    /// target and current count. An unknown id appends nothing.
    /// </summary>
    public void ProduceGoalDescription(string id, StringBuilder sb) {
      var goal = FindGoalOrNull(id);
      if (goal == null) {
        return;
      }
      sb.Append(Loc.Get(goal.state.completed ? "ui.icon.check" : "ui.icon.cross"));
      sb.Append(" ");
      sb.AppendLine(Loc.Get(goal.locdesc, "goal", goal.goal, "current", goal.state.current));
    }

    public Hashtable Save() {
      return _data.Save();
    }

    public void Load(Hashtable data) {
      _data.Populate(data);
    }

    public void OnBeforeSave() { }

    public void OnAfterLoad() {
      foreach (var goal in _data.goals.Values) {
        goal.OnAdded();
      }
    }
  }
}
