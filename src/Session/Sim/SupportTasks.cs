using System.Collections.Generic;
using System.Linq;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Board;
using Game.Systems.Events;
using Game.Services;
using Game.Util;
using MideTra.Math;
using MideTra.Utils;

namespace Game.Session.Sim {
public class SupportTask : IObjectPoolElement {
  /// <summary>
  /// Task type values fall into bands. 1 to 19 are building tasks and 20 to 69 are service tasks,
  /// split into biz (20 to 39), res (40 to 59) and hotel (60 to 69). A new SupportTaskType value
  /// must land in the correct band or the category checks below will misclassify it.
  /// </summary>
  public const int MIN_SUPPORT_CATEGORY = 1,
    MAX_SUPPORT_CATEGORY = 19,
    MIN_SERVICE_CATEGORY = 20,
    MIN_SERVICE_BIZ = 20,
    MAX_SERVICE_BIZ = 39,
    MIN_SERVICE_RES = 40,
    MAX_SERVICE_RES = 59,
    MIN_SERVICE_HOTEL = 60,
    MAX_SERVICE_HOTEL = 69,
    MAX_SERVICE_CATEGORY = MAX_SERVICE_HOTEL;
  public SupportTaskType type;
  public int targetid;
  public int workerid;
  public float durationsec;
  public SupportTask() {
  }
  public void Reset() {
    type = SupportTaskType.None;
    targetid = default(int);
    workerid = default(int);
    durationsec = 0f;
  }
  public static bool IsTaskTypeBuilding(SupportTaskType type) {
    return (int)type >= MIN_SUPPORT_CATEGORY && (int)type <= MAX_SUPPORT_CATEGORY;
  }
  public static bool IsTaskTypeService(SupportTaskType type) {
    return (int)type >= MIN_SERVICE_CATEGORY && (int)type <= MAX_SERVICE_CATEGORY;
  }
  public bool isCategoryBuilding { get { return IsTaskTypeBuilding(type); } }
  public bool isCategoryService { get { return IsTaskTypeService(type); } }
}

public class SupportTaskTypeEqualityComparer : IEqualityComparer<SupportTaskType> {
  public SupportTaskTypeEqualityComparer() {
  }
  public bool Equals(SupportTaskType x, SupportTaskType y) {
    return x == y;
  }
  public int GetHashCode(SupportTaskType obj) {
    // The enum's integer value already identifies each type, so it serves as the hash.
    return (int)obj;
  }
}

/// <summary>
/// Each list is indexed by the integer value of a task type and holds that type's count. The lists
/// are grown on demand, so type 65 makes a list at least 66 long.
/// </summary>
public class SupportTaskHistory {
  public List<int> added = new List<int>();
  public List<int> completed = new List<int>();
  public List<int> timedout = new List<int>();
  public List<int> expired = new List<int>();
  public enum TaskStatus { Added, Completed, TimedOut, Expired };
  public SupportTaskHistory() {
  }
  List<int> GetHistory(TaskStatus status) {
    switch(status) {
      case TaskStatus.Added: return added;
      case TaskStatus.Completed: return completed;
      case TaskStatus.TimedOut: return timedout;
      case TaskStatus.Expired: return expired;
      // An unknown status is logged and falls back to the Added list, so its counts merge into
      // Added rather than throwing.
      default:
        Logger.Warning("Unknown task status "+status);
        return added;
    }
  }
  public void IncrementCount(TaskStatus status, SupportTaskType type) {
    ListUtil.AddWithAutofill(GetHistory(status), (int) type, 1);
  }
  public int GetCount(TaskStatus status, SupportTaskType type) {
    return ListUtil.GetWithAutofill(GetHistory(status), (int)type);
  }
  public void ClearCount(TaskStatus status, SupportTaskType type) {
    ListUtil.SetWithAutofill(GetHistory(status), (int)type, 0);
  }
  public int GetCountForAllTaskTypes(TaskStatus status) {
    List<int> counts = GetHistory(status);
    return ListUtil.Sum(counts);
  }
}

public class SupportTaskPersistedData {
  public bool autorenovate;
  public SupportTaskHistory today = new SupportTaskHistory(),
    yesterday = new SupportTaskHistory();
  public SupportTaskPersistedData() {
  }
  /// <summary>
  /// The two history objects are swapped rather than newly allocated. The old yesterday is reused
  /// as today after its four lists are cleared, so yesterday keeps the counts just finished.
  /// </summary>
  public void SwapAndReset() {
    // swap to keep things maintained
    var tmp = yesterday;
    yesterday = today;
    today = tmp;
    today.added.Clear();
    today.completed.Clear();
    today.timedout.Clear();
    today.expired.Clear();
  }
}

}
