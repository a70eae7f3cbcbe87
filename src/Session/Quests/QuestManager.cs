/*
 * Runs the session's quests. Signing a quest pays its start cash, clones its goals into the goal
 * tracker and shows its ticker. GoalProgress events queue the quests that own the goal, and Update
 * reports their progress and completes any whose goals are all done: the end cash and grants are
 * paid, the achievements are told, and the quest moves to the completed records. Abandoning costs
 * the start cash times the global cancel multiplier and puts the quest back among the unsigned
 * ones. Starter quests are signed at the start of a new game. A scenario uses its own quest list,
 * plus the global quests its globalimports name; other games use the global list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.UI.Session.HUD;
using Game.UI.Session.Quests;
using Game.Util;
using MideTra.Util;

namespace Game.Session.Quests {
  public class QuestManager : BaseManager, ISaveLoadProvider, ISaveLoadObserver {
    private QuestData _data = new QuestData();

    /// <summary>
    /// Ids of active quests whose goals moved, checked and cleared by the next Update.
    /// </summary>
    private List<string> _tocheck = new List<string>();

    public QuestSettings settings { get; private set; }
    public Listeners<QuestCompletedRecord> onQuestComplete;
    public Listeners<QuestActiveRecord> onQuestProgress;
    public Listeners<QuestActiveRecord> onQuestCancel;

    public QuestManager() : base() { }

    public override List<Type> GetManagerDependencies() {
      return new List<Type> { typeof(SimManager), typeof(GoalTracker) };
    }

    public override void Initialize(SessionContext ctx) {
      base.Initialize(ctx);
      settings = FindSettings();
      onQuestComplete = new Listeners<QuestCompletedRecord>();
      onQuestProgress = new Listeners<QuestActiveRecord>();
      onQuestCancel = new Listeners<QuestActiveRecord>();
      ctx.events.AddListener(GameEventType.GoalProgress, OnGoalProgress);
      ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnNewGame);
    }

    public override void Release() {
      ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnNewGame);
      ctx.events.RemoveListener(GameEventType.GoalProgress, OnGoalProgress);
      foreach (var rec in _data.active.Values) {
        UnregisterGoals(rec);
      }
      onQuestCancel.Clear();
      onQuestProgress.Clear();
      onQuestComplete.Clear();
      _tocheck.Clear();
      settings = null;
      base.Release();
    }

    private static QuestSettings FindSettings() {
      var global = Game.serv.globals.settings.quests;
      var scenario = Game.serv.scenarios.GetCurrentScenarioQuestSettings();
      if (scenario == null) {
        return global;
      }

      var merged = new QuestSettings {
        maxactive = scenario.maxactive,
        questcancelmultiplier = scenario.questcancelmultiplier,
        items = new List<QuestDefinition>(scenario.items ?? new List<QuestDefinition>()),
      };
      if (scenario.globalimports != null) {
        foreach (var id in scenario.globalimports) {
          var def = global.FindItem(id);
          if (def != null) {
            merged.items.Add(def);
          }
        }
      }
      return merged;
    }

    // ------------------------------------------------------------------------

    public int activeQuestsMax { get { return (int)settings.maxactive.Evaluate(); } }

    public bool isAtActiveQuestCap { get { return _data.active.Count >= activeQuestsMax; } }

    public bool IsQuestActive(string id) {
      return _data.active.ContainsKey(id);
    }

    public bool IsQuestCompleted(string id) {
      return _data.completed.ContainsKey(id);
    }

    public QuestActiveRecord FindActiveQuestUnsafe(string id) {
      return _data.active.FindOrNull(id);
    }

    public bool IsQuestEntryVisible(QuestDefinition def) {
      return def.visreqs == null || def.visreqs.AllSatisfied();
    }

    public bool IsQuestEntryAvailable(QuestDefinition def) {
      return def.reqs == null || def.reqs.AllSatisfied();
    }

    /// <summary>
    /// The same amount the cancel mouseover shows.
    /// </summary>
    private static Money GetCancelCost(QuestDefinition def) {
      return (Money)(Game.serv.globals.settings.quests.questcancelmultiplier.value * def.startcash);
    }

    public bool CanAbondonQuest(string id) {
      var def = settings.FindItem(id);
      return def != null && IsQuestActive(id) && ctx.sim.player.CanSpend(-GetCancelCost(def));
    }

    /// <summary>
    /// Without force, a quest that is active, completed, locked or over the cap is not started.
    /// </summary>
    public void StartQuest(string id, bool force) {
      var def = settings.FindItem(id);
      if (def == null) {
        Logger.Warning("Unknown quest: " + id);
        return;
      }
      if (!force && (IsQuestActive(id) || IsQuestCompleted(id) || isAtActiveQuestCap || !IsQuestEntryAvailable(def))) {
        return;
      }

      var rec = new QuestActiveRecord(id, ctx.clock.elapsedSimSeconds);
      foreach (var goaldef in def.goals) {
        rec.goalids.Add(ctx.goal.CloneAndRegisterGoal(goaldef).id);
      }
      _data.active[id] = rec;

      if (def.startcash != 0) {
        ctx.sim.player.DoAdd(def.startcash, Reason.OtherOneTimeRevenue);
      }
      ctx.hud.tickers.Add(new TickerEntryQuest(def));

      // Goals already met when signed send no progress event, so the quest is checked anyway.
      QueueCheck(id);
    }

    public void AbandonQuest(string id, QuestDialog dialog) {
      if (!CanAbondonQuest(id)) {
        return;
      }

      var rec = _data.active[id];
      _data.active.Remove(id);
      UnregisterGoals(rec);

      var cost = GetCancelCost(settings.FindItem(id));
      if (cost != 0) {
        ctx.sim.player.DoAdd(-cost, Reason.OtherOneTimeExpense);
      }
      onQuestCancel.Invoke(rec);
      dialog.RefreshContents();
    }

    /// <summary>
    /// The mean progress of the quest's goals, from 0 to 1. A completed goal counts as 1; an open
    /// goal counting up toward its target counts its share of the target, any other open goal 0.
    /// </summary>
    public float ProduceActiveQuestProgress(string id) {
      var rec = FindActiveQuestUnsafe(id);
      if (rec == null || rec.goalids.Count == 0) {
        return 0f;
      }

      float sum = 0f;
      foreach (var goalid in rec.goalids) {
        var goal = ctx.goal.FindGoalOrNull(goalid);
        if (goal == null) {
          continue;
        }
        if (goal.state.completed) {
          sum += 1f;
        } else if (goal.goal > 0 && (goal.comparison == GoalComparison.AtLeast || goal.comparison == GoalComparison.MoreThan)) {
          sum += MathUtil.Clamp((float)goal.state.current / goal.goal, 0f, 1f);
        }
      }
      return sum / rec.goalids.Count;
    }

    // ------------------------------------------------------------------------

    public override void Update() {
      base.Update();

      for (int i = 0; i < _tocheck.Count; i++) {
        var rec = FindActiveQuestUnsafe(_tocheck[i]);
        if (rec == null) {
          continue;
        }
        onQuestProgress.Invoke(rec);
        if (AreAllGoalsCompleted(rec)) {
          CompleteQuest(rec);
        }
      }
      _tocheck.Clear();
    }

    private bool AreAllGoalsCompleted(QuestActiveRecord rec) {
      foreach (var goalid in rec.goalids) {
        var goal = ctx.goal.FindGoalOrNull(goalid);
        if (goal == null || !goal.state.completed) {
          return false;
        }
      }
      return true;
    }

    private void CompleteQuest(QuestActiveRecord rec) {
      _data.active.Remove(rec.id);
      UnregisterGoals(rec);
      var done = new QuestCompletedRecord(rec, ctx.clock.elapsedSimSeconds, true);
      _data.completed[rec.id] = done;

      var def = settings.FindItem(rec.id);
      if (def != null) {
        if (def.endcash != 0) {
          ctx.sim.player.DoAdd(def.endcash, Reason.OtherOneTimeRevenue);
        }
        if (def.endgrants != null) {
          def.endgrants.Perform();
        }
      }
      Game.serv.achievements.OnAfterContractCompleted(rec.id);
      onQuestComplete.Invoke(done);
    }

    private void UnregisterGoals(QuestActiveRecord rec) {
      foreach (var goalid in rec.goalids) {
        ctx.goal.UnregisterClonedGoal(goalid);
      }
    }

    private void QueueCheck(string id) {
      if (!_tocheck.Contains(id)) {
        _tocheck.Add(id);
      }
    }

    private void OnGoalProgress(GameEvent gev) {
      foreach (var rec in _data.active.Values) {
        if (rec.goalids.Contains(gev.context)) {
          QueueCheck(rec.id);
        }
      }
    }

    private void OnNewGame(GameEvent gev) {
      foreach (var def in settings.items) {
        if (def.starter) {
          StartQuest(def.id, true);
        }
      }
    }

    // ------------------------------------------------------------------------

    public Hashtable Save() {
      var data = new Hashtable();
      data.Add("data", Game.serv.serializer.Serialize(_data, false));
      return data;
    }

    public void Load(Hashtable data) {
      data.DeserializeSingleKey<QuestData>("data", d => _data = d);
    }

    public void OnBeforeSave() { }

    /// <summary>
    /// The goals themselves come back through the goal tracker; here each active quest gets its
    /// ticker again and is checked once.
    /// </summary>
    public void OnAfterLoad() {
      foreach (var rec in _data.active.Values) {
        var def = settings.FindItem(rec.id);
        if (def != null) {
          ctx.hud.tickers.Add(new TickerEntryQuest(def));
        }
        QueueCheck(rec.id);
      }
    }
  }
}
