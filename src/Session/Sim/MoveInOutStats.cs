using Game.Session.Board;
using System.Collections.Generic;

namespace Game.Session.Sim {
    public class MoveOutUnitRecord {
        public float time; // Game time
        public GridPos pos;
        public MoveOutType type;
        public string name;
        public string template;
        public float satvalue;

        /// <summary>
        /// Ids of rubble entities left by this tenant; an empty list lets the record expire at
        /// once.
        /// </summary>
        public List<int> rubbleIds = new List<int>();

        //Records the most relevant unmet need when unit delays move-out
        public List<string> reasons = new List<string>();

        /// <summary>
        /// A record expires when no rubble is left or seven calendar days of sim time have passed
        /// since move-out.
        /// </summary>
        public bool IsReadyForExpiration() {
            return rubbleIds.Count == 0 || Game.ctx.clock.elapsedSimSeconds > time + EXPIRATION_DELAY_SIMSECONDS;
        }

        public static readonly float EXPIRATION_DELAY_SIMSECONDS = 7 * GameClock.SIM_SECONDS_PER_CALENDAR_DAY;

        public static MoveOutUnitRecord Make(Session.Entities.Entity e, float now, MoveOutType type) {
            var rec = new MoveOutUnitRecord();
            rec.time = now;
            rec.type = type;
            rec.template = e.config.template;
            rec.pos = e.components.placement.GetGridPosition();

            if (e.data.unit != null) {
                rec.name = e.data.unit.instance == null ? e.config.unit.GetLocalizedNameOrCategory() : e.data.unit.instance.name;
                rec.satvalue = e.data.unit.satvalue.current;
                // Reasons are filled only for entities with unit data, and otherwise stay as an
                // empty list.
                rec.reasons = global::Game.UI.Session.FeedbackUtil.PopulateSatisfactionReasons(e, false, null);
            }

            return rec;
        }
    }

    public class MoveInOutStats {
        public float lastMoveOutTime;
        public List<MoveOutUnitRecord> records = new List<MoveOutUnitRecord>();

        public float GetDaysSinceLastMoveOut() {
            // The result is fractional: for example, 1.5 calendar days of elapsed sim seconds
            // returns 1.5.
            return (Game.ctx.clock.elapsedSimSeconds - lastMoveOutTime) / GameClock.SIM_SECONDS_PER_CALENDAR_DAY;
        }

        /// <summary>
        /// A linear scan that returns the first record holding the id, or null if none does.
        /// </summary>
        public MoveOutUnitRecord FindByRubbleId(int rubbleId) {
            int N = records.Count;
            for (int i = 0; i < N; i++) {
                MoveOutUnitRecord record = records[i];
                if (record.rubbleIds.Contains(rubbleId)) {
                    return record;
                }
            }
            return null;
        }
    }
}
