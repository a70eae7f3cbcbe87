/*
 * Static helpers for Prolog queries. They list all units, list the GameObjects of entities that
 * have a peep component, and test a GameObject for happiness or for a power need.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Session.Board;
using Game.Session.Entities.Components;
using MideTra.Utils;

using UnityEngine;

namespace Game {
    public static class PrologUtils {

        // Takes no arguments, returns a list of all units.
        public static IList MakeListOfUnits() {
            var units = Game.ctx.entityman.MakeListOfAllUnits();

            return units;
        }

        public static IEnumerable<GameObject> GetAllNPCs() {
            // Evaluated lazily, so the entity list is read when the result is enumerated, not when
            // this is called.
            return Game.ctx.entityman.GetAllEntities().Where(
                    e => e.components.peep != null
                    ).Select(
                    e => e.go
                    );
        }

        public static bool IsHappy(GameObject o) {
            PeepComponent comp = o.GetComponent<PeepComponent>();
            // A happiness of exactly 0 counts as happy. An object without a PeepComponent gives
            // false.
            return comp != null && comp.entity.data.peep.happiness.current >= 0.0f;
        }

        public static bool DoesNeedPower(GameObject o) {
            UnitComponent comp = o.GetComponent<UnitComponent>();
            // True only for a power need above 0; an object without a UnitComponent gives false.
            return comp != null && comp.GetUtilityNeeded(RangeType.UtilPower) > 0.0f;
        }
    }
}
