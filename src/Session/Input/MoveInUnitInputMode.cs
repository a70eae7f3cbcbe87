/*
 * A buy-mode variant that moves an existing unit's instance data back onto the grid. The cursor is
 * built from the unit's template and then filled from its data. After placement the unit saves its
 * move-in stats. The info text uses the instance or category name instead of the template name.
 */
using System;

using Game.Services;
using Game.Session.Entities.Data;
using Game.Session.Sim;

namespace Game.Session.Input {
    public class MoveInUnitInputMode : BuyEntityInputMode {

        protected UnitInstanceData unitdata;

        public MoveInUnitInputMode(UnitInstanceData unit, Action<bool> finishCallback = null) : base(unit.template, finishCallback) {
            this.unitdata = unit;
        }

        protected override void CreateCursor() {
            base.CreateCursor();

            // Runs after the base mode has created and reset the cursor, so the recipe data is
            // applied on top of that.
            _cursor.components.unit.PopulateFromRecipe(unitdata);
        }

        protected override void PlaceCursorEntity() {
            base.PlaceCursorEntity();

            // Placement has already happened here; a cursor without a unit component only logs a
            // warning and skips the stats.
            if (_cursor.components.unit != null) {
                _cursor.components.unit.SaveStatsOnMoveIn();
            } else {
                Logger.Warning("Can't move in entity without unit definition: " + _cursor.GetUniqueName());
            }
        }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            string name = _cursor.components.unit.GetInstanceOrCategoryName();
            Money cost = _cursor.components.unit.GetBuildCost();

            title = Loc.Get("ui.mode.movein", "name", name);
            body = Loc.Get("ui.mode.cost", "cost", Loc.Money(cost));

            delete = false;
        }
    }
}
