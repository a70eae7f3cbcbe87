/*
 * A bulldozer mode for the pipes of one utility type. The type's pipe definition is looked up at
 * construction, and only that type's pipes are shown while the mode is active. A pipe under the
 * cursor is removed when the infrastructure allows it. The cost is fixed at zero, so CanPay asks
 * CanSpend for 0. The info text names the utility through a lookup table and is empty for types
 * not in it.
 */
using Assets.Code.Music;
using Game.Services;
using Game.Services.Input;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Util;
using MideTra.Math;
using UnityEngine;

namespace Game.Session.Input {
    public class DeletePipeInputMode : AbstractPaintInputMode {

        #region Construction
        /// <summary>
        /// Supplies the RangeType used by the display override, the removal check and the removal
        /// itself.
        /// </summary>
        private InfraPipeDefinition _def;

        public DeletePipeInputMode(RangeType type) {
            _cursortemplate = Game.ctx.entityman.FindTemplate("pipe-cursor");
            _def = Game.serv.globals.settings.infra.FindPipeDef(type);
        }
        #endregion

        /// <summary>
        /// Deletion is free; this same value is shown in the info text and checked in CanPay.
        /// </summary>
        private static readonly Money defaultcost = 0;

        public override ReplacementType GetReplacement() {
            return ReplacementType.Bulldoze;
        }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            // FindOrNull gives null for a pipe type that has no loc entry, and the else branch
            // leaves the title and body empty.
            string utilname = DictionaryUtil.FindOrNull(InfrastructureManager.UTIL_LOC_STRINGS_PIPES, _def.type);

            if (utilname != null) {
                title = Loc.Get("ui.mode.delete", "name", Loc.Get(utilname));
                body = Loc.Get("ui.mode.cost", "cost", Loc.Money(defaultcost));
            } else {
                title = string.Empty;
                body = string.Empty;
            }

            delete = true;
        }

        public override void OnHandlerActivated() {
            base.OnHandlerActivated();

            // The override is keyed by this instance, so ClearPipeOverride in deactivation removes
            // exactly this entry.
            Game.ctx.sim.infra.display.SetPipeOverride(this, new RangeType[] { _def.type });
        }

        public override void OnHandlerDeactivated() {
            base.OnHandlerDeactivated();

            Game.ctx.sim.infra.display.ClearPipeOverride(this);
        }

        protected override Color GetCursorColor(bool enabled) {
            return enabled ? Color.red : Color.gray;
        }

        protected override void UpdateCursor() {
            base.UpdateCursor();

            _cursor.components.sprite.SetAnimation("delete");
        }

        protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos) {
            _cursor.components.sprite.MoveAnimation(_grid.GridPosToWorldPos(gridpos));
        }

        protected override bool CanPaint() {
            // Every removal rule lives in CanRemovePipe; this mode adds no checks of its own.
            return Game.ctx.sim.infra.CanRemovePipe(_def.type, _cursorpos);
        }

        protected override bool CanPay() {
            return Game.ctx.sim.player.CanSpend(defaultcost);
        }

        protected override void PayAndPaint() {
            Game.ctx.sim.infra.DoRemovePipe(_def.type, _cursorpos);
            PlayPaintSound(true);
        }

        protected override void OnFinish(bool successful) {
            base.OnFinish(successful);

            PlayPaintSound(false);
        }

        /// <summary>
        /// The start gives demolish, the end gives canceled, and each step in between gives a
        /// random snap sound.
        /// </summary>
        protected override UIEffectType GetPaintSound(bool start, bool end) {
            if (start) return UIEffectType.BULLDOZER_DEMOLISH;
            if (end) return UIEffectType.CONSTRUCTION_CANCELED;

            return RandomExtensions.PickElement(_rng, UIEffects.BULLDOZER_SNAP);
        }
    }
}
