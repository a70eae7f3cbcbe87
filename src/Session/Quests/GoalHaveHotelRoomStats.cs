/*
 * Reports a hotel reservation statistic as progress, read from the hotel's reservation summaries
 * when the goal is added and whenever reservations change. Scope picks either the summary stored
 * under the "TOTAL" key or the one for the configured room template.
 */
using Game.Session.Sim;
using Game.Util;
using System;

namespace Game.Session.Quests {
  public class GoalHaveHotelRoomStats : BaseGoal {
    public enum Scope {
      Totals,
      ByTemplate,
    }

    public enum Type {
      OccupiedPercent,
      OccupiedCount,
      TotalCount,
    }

    public Scope scope = Scope.Totals;
    public Type type = Type.OccupiedPercent;
    public string roomtemplate;

    public GoalHaveHotelRoomStats() : base() { }

    public override void OnAdded() {
      Game.ctx.sim.hotel.OnReservationsChanged.Add(OnReservationSummariesChanged);
      Recount(true);
    }

    public override void OnRemoved() {
      Game.ctx.sim.hotel.OnReservationsChanged.Remove(OnReservationSummariesChanged);
    }

    private void OnReservationSummariesChanged() {
      Recount(false);
    }

    private void Recount(bool startup) {
      var count = GetCount();
      RegisterProgress(count, startup);
    }

    private int GetCount() {
      var templateid = scope == Scope.Totals ? "TOTAL" : roomtemplate;
      // This only happens with ByTemplate scope and no template set, in which case progress is
      // reported as 0.
      if (templateid == null) {
        Logger.Warning("Missing hotel room template in goal");
        return 0;
      }

      var summaries = Game.ctx.sim.hotel.GetReservationSummariesUnsafe();
      var summary = DictionaryUtil.FindOrDefault(summaries, templateid);

      switch (type) {
        case Type.OccupiedCount:
          return summary.roomsreserved;
        case Type.TotalCount:
          return summary.roomstotal;
        default:
          // OccupiedPercent, the default, scales the rate to a whole percent rounded to nearest,
          // so a rate of 0.756 reports 76.
          return (int)Math.Round(summary.occupancyrate * 100);
      }
    }
  }
}
