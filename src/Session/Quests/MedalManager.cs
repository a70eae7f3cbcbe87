/*
 * Tracks scenario medals by cloning each medal's goal definitions into the goal tracker, so
 * progress is watched from the moment tracking starts and is not shared with other goals. On
 * session start, unless the game was continued from a save, every medal of the current scenario is
 * restarted. GoalProgress events and loading queue medal ids into a check list, and Update drains
 * that list once per frame. Any medal whose cloned goals are all complete moves from the active to
 * the completed dictionary and notifies listeners, the scenario service and the popup. Both
 * dictionaries are saved and loaded together as one MedalData.
 */
using Game.Services;
using Game.Systems;
using Game.Systems.Events;
using Game.UI.Session.Scenarios;
using Game.Util;
using MideTra.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Session.Quests {
  // Reason for cloning goals for medals:
  //  - Can't rely on loose coupling to be been kicked off by player behavior,
  //    because data may get out of sync.
  //  - Need to be able to reset over the course of a game and watch progress
  //    from the start.
  //  - Need to be able to show clean progress in UI, where it is not shared
  //    with global or unrelated goals.
  public class MedalActiveRecord {
    /// <summary>
    /// Medal id, which is also the key this record is stored under in MedalData.active.
    /// </summary>
    public string vcid;
    /// <summary>
    /// Ids of the cloned goals registered for this medal, used both to test completion and to
    /// unregister the clones later.
    /// </summary>
    public List<string> goalids = new List<string>();

    public MedalActiveRecord() { }
    public MedalActiveRecord(string id) { vcid = id; }
  }

  public class MedalCompletedRecord {
    public string vcid;
    /// <summary>
    /// Elapsed sim seconds on the session clock at the moment the medal completed.
    /// </summary>
    public float finished;

    public MedalCompletedRecord() { }
    public MedalCompletedRecord(MedalActiveRecord source, float finished) {
      vcid = source.vcid;
      this.finished = finished;
    }
  }

  /// <summary>
  /// Whole persisted medal state; both dictionaries are keyed by medal id.
  /// </summary>
  public class MedalData {
    public Dictionary<string, MedalActiveRecord> active = new Dictionary<string, MedalActiveRecord>();
    public Dictionary<string, MedalCompletedRecord> completed = new Dictionary<string, MedalCompletedRecord>();
  }

  public class MedalManager : BaseManager, ISaveLoadObserver, ISaveLoadProvider {
    /// <summary>
    /// Medal ids queued for a completion test on the next Update, which clears the list after each
    /// pass.
    /// </summary>
    private List<string> _tocheck = new List<string>();
    private MedalData _data = new MedalData();

    /// <summary>
    /// Set once in Initialize; when false no event listeners are added, so session events never
    /// start any medal.
    /// </summary>
    public bool IsTracking { get; private set; }
    public Listeners<MedalDefinition> onMedalAchievedInSession;

    public MedalManager() : base() { }

    // ------------------------------------------------------------------------

    public override List<Type> GetManagerDependencies() {
      List<Type> requirements = new List<Type>();
      requirements.Add(typeof(Sim.SimManager));
      requirements.Add(typeof(GoalTracker));
      return requirements;
    }

    public override void Initialize(SessionContext ctx) {
      base.Initialize(ctx);

      // Medal tracking and its listeners exist only for scenarios that define medals.
      IsTracking = Game.serv.scenarios.CurrentScenarioHasMedals();
      onMedalAchievedInSession = new Listeners<MedalDefinition>();

      if (IsTracking) {
        Game.ctx.events.AddListener(GameEventType.GoalProgress, OnGoalProgress);
        // Both start paths go to OnSessionStart, which decides for itself whether to restart
        // medals.
        Game.ctx.events.AddListener(GameEventType.GameStartedWithoutLoading, OnSessionStart);
        Game.ctx.events.AddListener(GameEventType.GameStartedFinishedLoading, OnSessionStart);
      }
    }

    public override void Release() {
      if (IsTracking) {
        // Cloned goals are unregistered before the listeners are removed, so no clone is left
        // registered after release.
        foreach (var kvp in _data.active) {
          UnregisterGoals(kvp.Value);
        }

        Game.ctx.events.RemoveListener(GameEventType.GameStartedFinishedLoading, OnSessionStart);
        Game.ctx.events.RemoveListener(GameEventType.GameStartedWithoutLoading, OnSessionStart);
        Game.ctx.events.RemoveListener(GameEventType.GoalProgress, OnGoalProgress);
      }

      onMedalAchievedInSession = null;
      IsTracking = false;
      base.Release();
    }

    // ------------------------------------------------------------------------

    public MedalDefinition GetCurrentScenarioMedalDefinition(string medalid) {
      var svc = Game.serv.scenarios;
      return svc.GetMedalDefinition(svc.GetCurrentScenarioIdOrNull(), medalid);
    }

    public MedalDefinition GetCurrentScenarioMedalDefinition(int level) {
      var svc = Game.serv.scenarios;
      return svc.GetMedalDefinition(svc.GetCurrentScenarioIdOrNull(), level);
    }

    public bool IsMedalActiveInScenario(string medalid) {
      return _data.active.ContainsKey(medalid);
    }

    public bool IsMedalCompletedInScenario(string medalid) {
      return _data.completed.ContainsKey(medalid);
    }

    /// <summary>
    /// Returns null when the medal is not active.
    /// </summary>
    public MedalActiveRecord FindActiveUnsafe(string medalid) {
      return DictionaryUtil.FindOrNull(_data.active, medalid);
    }

    /// <summary>
    /// Clones the medal's goals into a fresh active record and queues the medal for a check. With
    /// forceRestart, any active or completed record for the medal is dropped first; without it the
    /// medal must not already be active, since Dictionary.Add throws on a duplicate key.
    /// </summary>
    public void StartTracking(MedalDefinition medal, bool forceRestart) {
      var medalid = medal.id;

      if (forceRestart) {
        TryUnregister(medalid);
      }

      var medalrec = new MedalActiveRecord(medalid);
      RegisterGoals(medal, medalrec);
      _data.active.Add(medalid, medalrec);

      // Queued so that a medal whose goals are already met at registration completes on the next
      // Update, even if no GoalProgress event follows.
      if (!_tocheck.Contains(medalid)) {
        _tocheck.Add(medalid);
      }
    }

    /// <summary>
    /// Moves an active medal to completed, stamps it with elapsed sim seconds, then notifies.
    /// Unknown or inactive ids are logged and ignored, so a medal that is already completed is not
    /// completed a second time.
    /// </summary>
    public void RegisterMedalComplete(string medalid) {
      var scenariodef = GetCurrentScenarioMedalDefinition(medalid);
      if (scenariodef == null) {
        Logger.Error("Unknown medal: " + medalid);
        return;
      }

      var actrec = DictionaryUtil.FindOrNull(_data.active, medalid);
      if (actrec == null) {
        Logger.Warning("Completing medal that wasn't active: " + medalid);
        return;
      }

      // Move record to completed state
      _data.active.Remove(medalid);
      // Once the medal is completed its cloned goals are no longer needed, so they are
      // unregistered.
      UnregisterGoals(actrec);
      var comprec = new MedalCompletedRecord(actrec, Game.ctx.clock.elapsedSimSeconds);
      _data.completed.Add(medalid, comprec);

      // Send out notifications
      onMedalAchievedInSession.Invoke(scenariodef);
      Game.serv.scenarios.SetGlobalMedalAchieved(scenariodef);
      ShowMedalsPopup(scenariodef.level);
    }

    public void ShowMedalsPopup(int highlightedLevel = -1) {
      Game.serv.dialogs.AddPopup(new MedalsPopup(highlightedLevel));
      // Every time the popup opens, the current count of globally achieved gold medals is reported
      // to the achievements service.
      Game.serv.achievements.OnAfterGoldMedalAchieved(GetGlobalAchievedGoldMedalCount());
    }

    private void OnFirstSessionStart(GameEvent gev) {
    }

    private void OnSessionStart(GameEvent gev) {
      // A game continued from a save keeps its loaded medal records; any other start restarts
      // every medal of the scenario from scratch.
      if (Game.serv.scenarios.sessionType != ScenarioService.Type.ContinuedFromFile) {
        var medaldefs = Game.serv.scenarios.GetCurrentScenarioMedalDefinitions();
        foreach (var medaldef in medaldefs) {
          StartTracking(medaldef, true);
        }
      }

      // The popup is scheduled on every start path, including continued games.
      Game.serv.sequencer.StartCoroutine(ShowMedalUICoroutine());
    }

    /// <summary>
    /// Counts ids in the global achieved set whose definition, looked up across all scenarios, has
    /// level 2; ids with no definition are skipped.
    /// </summary>
    private int GetGlobalAchievedGoldMedalCount() {
      return Game.serv.scenarios.GetAllGlobalMedalAchievedUnsafe().Keys
        .Select(id => FindMedalByIdInAllScenarios(id))
        .Where(def => def != null && def.level == 2)
        .Count();
    }

    /// <summary>
    /// Waits half a second, then opens the medals popup unless a MedalsPopup is already on top.
    /// </summary>
    private IEnumerator ShowMedalUICoroutine() {
      // Delay to allow any other sessin start things to pop up first
      yield return new WaitForSeconds(0.5f);

      // Don't interrupt a popped-open medal visualization (reset happened, but player didn't reload)

      if (Game.serv.dialogs.TopPopupUnsafe is MedalsPopup) {
        // Our medal window is already showing, do not close and reopen
      }
      else {
        ShowMedalsPopup();
      }
    }

    // ------------------------------------------------------------------------

    public override void Update() {
      base.Update();

      // Each queued id is tested at most once per pass; ids that are no longer active, such as
      // medals already completed, are skipped.
      for (int i = 0, count = _tocheck.Count; i < count; i++) {
        var medalid = _tocheck[i];
        var actrec = FindActiveUnsafe(medalid);

        if (actrec == null) {
          continue;
        }

        if (AreAllGoalsCompleted(actrec)) {
          RegisterMedalComplete(medalid);
        }
      }

      // Cleared after the pass, so only ids that progress events queue again are retested.
      _tocheck.Clear();
    }

    /// <summary>
    /// True only when every cloned goal still exists in the tracker and is complete; a missing goal
    /// counts as incomplete, and a record with no goals counts as complete.
    /// </summary>
    public bool AreAllGoalsCompleted(MedalActiveRecord rec) {
      foreach (var goalid in rec.goalids) {
        var goal = ctx.goal.FindGoalOrNull(goalid);
        if (goal == null || !goal.state.completed) {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Searches the current scenario's medal definitions for one holding a goal with this id,
    /// returning null when none matches.
    /// </summary>
    public MedalDefinition FindMedalForGoalId(string goalid) {
      var svc = Game.serv.scenarios;
      var scenario = svc.GetCurrentScenarioDefinition();

      var found = scenario.medals.FirstOrDefault(
        medal => medal.goals.Any(goal => goal.id == goalid));
      return found;
    }

    /// <summary>
    /// Scans every scenario in settings order and returns the first medal with this id, or null.
    /// </summary>
    public MedalDefinition FindMedalByIdInAllScenarios(string medalid) {
      var scenarios = Game.serv.scenarios.settings.scenarios;

      for (int i = 0, count = scenarios.Count; i < count; i++) {
        var scenario = scenarios[i];

        var found = scenario.medals.FirstOrDefault(medal => medal.id == medalid);
        if (found != null) {
          return found;
        }
      }

      return null;
    }

    /// <summary>
    /// Each definition goal is cloned and registered with the tracker, and the clone's id is
    /// recorded so the record owns exactly those clones.
    /// </summary>
    private void RegisterGoals(MedalDefinition def, MedalActiveRecord medalrec) {
      var tracker = Game.ctx.goal;

      foreach (var goaldef in def.goals) {
        var clone = tracker.CloneAndRegisterGoal(goaldef);
        medalrec.goalids.Add(clone.id);
      }
    }

    private void UnregisterGoals(MedalActiveRecord medalrec) {
      foreach (var goalid in medalrec.goalids) {
        Game.ctx.goal.UnregisterClonedGoal(goalid);
      }
    }

    /// <summary>
    /// Clears both the active and the completed state for the medal; ids found in neither
    /// dictionary are ignored.
    /// </summary>
    private void TryUnregister(string medalid) {
      if (_data.active.ContainsKey(medalid)) {
        UnregisterGoals(_data.active[medalid]);
        _data.active.Remove(medalid);
      }

      if (_data.completed.ContainsKey(medalid)) {
        _data.completed.Remove(medalid);
      }
    }

    /// <summary>
    /// The event context carries the goal id. Progress on a goal outside the current scenario's
    /// medals is ignored; otherwise its medal is queued for Update.
    /// </summary>
    public void OnGoalProgress(GameEvent gev) {
      var medal = FindMedalForGoalId(gev.context);
      if (medal == null) {
        return;
      }

      if (!_tocheck.Contains(medal.id)) {
        _tocheck.Add(medal.id);
      }
    }

    /// <summary>
    /// Stores the serialized MedalData under the single key "data", the same key Load reads.
    /// </summary>
    public Hashtable Save() {
      var data = new Hashtable();
      data.Add("data", Game.serv.serializer.Serialize(_data, false));
      return data;
    }

    public void Load(Hashtable data) {
      SaveLoadUtils.DeserializeSingleKey<MedalData>(
        data, "data", d => _data = d);
    }

    public void OnBeforeSave() { }

    /// <summary>
    /// Every loaded active medal is queued, so goals already met in the save complete on the next
    /// Update.
    /// </summary>
    public void OnAfterLoad() {
      foreach (var kvp in _data.active) {
        _tocheck.Add(kvp.Key);
      }
    }
  }
}
