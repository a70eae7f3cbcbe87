/*
 * Moves an existing entity to a new grid position. The entity's own config serves as the cursor
 * template, so the footprint rules match its current shape. When the relocation config sets
 * singletondisable, the entity is disabled while the mode is active. It is enabled again on
 * deactivation or after a successful move. Costs in favor tokens and cash come from the relocation
 * config. A paint clears grime, relocates the entity and always returns to the default mode.
 */
using System;
using System.Text;
using Assets.Code.Music;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using MideTra.Utils;
using UnityEngine;

namespace Game.Session.Input {
    public class RelocateEntityInputMode : AbstractPaintInputMode {

        /// <summary>
        /// Stores the id rather than a reference and looks the entity up each time. A missing
        /// entity leaves the info text empty and makes PayAndPaint skip the move.
        /// </summary>
        protected int _eid;
        protected Action<bool> _finishCallback;

        #region Construction
        public RelocateEntityInputMode(Entity entity, Action<bool> finishCallback = null) {
            _eid = entity.id;
            _cursortemplate = entity.config;
            _finishCallback = finishCallback;
        }

        public override void OnHandlerActivated() {
            base.OnHandlerActivated();

            // Disables the entity while its new spot is chosen, so the cursor stands in for it.
            if (_cursortemplate.unit.relocation.singletondisable) {
                Entity entity = Game.ctx.entityman.Find(_eid);
                entity.enabled = false;
            }

        }

        public override void OnHandlerDeactivated() {
            // Enables the entity again before the base deactivation runs, whether or not a move
            // happened.
            if (_cursortemplate.unit.relocation.singletondisable) {
                Entity entity = Game.ctx.entityman.Find(_eid);
                entity.enabled = true;
            }

            base.OnHandlerDeactivated();


        }
        #endregion

        protected override void OnFinish(bool successful) {
            base.OnFinish(successful);

            if (_finishCallback != null) {
                _finishCallback(successful);
            }
        }

        protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos) {
            _cursor.components.sprite.MoveAnimation(_grid.GridPosToWorldPos(gridpos));
        }

        protected override bool CanPaint() {
            if (Game.serv.globals.settings.cheats.allowplacementanywhere) {
                return true;
            } else {
                return _grid.CanInsertIntoFootprint(_cursorpos, _cursor.config, _cursor.config.placement.reqs) == GridCell.GridAddResult.Success;
            }
        }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            Entity entity = Game.ctx.entityman.Find(_eid);
            delete = false;

            if (entity == null) {
                title = body = string.Empty;
                return;
            } else {
                int favors = GetFavorsCost();
                // A favor cost of 0 selects the cash-only text. Any other count, for example 2,
                // selects the text that shows both cash and num=2.
                string costloc = favors == 0 ? "ui.mode.reloc.cash" : "ui.mode.reloc.both";

                title = Loc.Get("ui.mode.reloc", "name", entity.components.unit.GetInstanceOrCategoryName());
                body = Loc.Get(costloc, "cost", Loc.Money(GetCashCost()), "num", favors);
            }
        }

        private Money GetCashCost() {
            // Both costs are worked out from the cursor entity, which carries the same config as
            // the moved entity.
            return _cursor.config.unit.relocation.GetCashCost(_cursor);
        }

        private int GetFavorsCost() {
            return _cursor.config.unit.relocation.GetFavorsCost(_cursor);
        }

        protected override bool CanPay() {
            // Affordability for cash and favors together is decided by RelocationConfig.CanBuy.
            return RelocationConfig.CanBuy(_cursor);
        }

        protected override void PayAndPaint() {
            Entity entity = Game.ctx.entityman.Find(_eid);

            if (entity != null) {
                Game.ctx.sim.player.IncrementTokens(TokenType.Favors, GetFavorsCost());
                // The cash is tagged as OtherOneTimeExpense rather than BuildCost, with the cursor
                // as the source.
                Game.ctx.sim.player.DoAdd(GetCashCost(), Reason.OtherOneTimeExpense, _cursor);

                if (_cursortemplate.unit.relocation.singletondisable) {
                    entity.enabled = true;
                }

                // Grime is reset to 0 before Relocate moves the entity to the cursor position.
                entity.components.unit.SetGrime(0.0f);
                entity.components.placement.Relocate(_cursorpos);
                
                PlayPaintSound(true);
                VfxUtil.MaybeSpawnBuildFx(_cursor.config, _cursorpos);
            }

            // Reached whether or not the entity was found, so each activation allows only one
            // relocation attempt.
            DefaultInputMode.Start();
        }

        protected override UIEffectType GetPaintSound(bool start, bool end) {
            // Ending gives the construct sound; otherwise a cash cost of 0 gives hover-off, and
            // any other cost gives the wall sound.
            return end ? UIEffectType.BUILD_CONSTRUCT : GetCashCost() == 0 ? UIEffectType.UI_HOVER_OFF : UIEffectType.WALL_ESTABLISH;
        }

        protected override void OnFailedPaint(bool dragging) {
            StringBuilder builder = StringBuilderPool.Instance.Allocate();

            PlayPaintSound(false);

            // The failure hint reuses the same cash-only or both-costs text as the info panel,
            // wrapped in an icon line.
            if (!CanPay()) {
                int favors = GetFavorsCost();
                string costloc = favors == 0 ? "ui.mode.reloc.cash" : "ui.mode.reloc.both";
                string costString = Loc.Get(costloc, "cost", Loc.Money(GetCashCost()), "num", favors);
                builder.AppendLine(Loc.Get("ui.mohint.cost"));
                builder.AppendLine(Loc.Get("ui.iconline", "text", costString, "icon", Loc.Get("ui.icon.cross")));
            }

            GridCell.GridAddResult addResult = _grid.CanInsertIntoFootprint(_cursorpos, _cursor.config, _cursor.config.placement.reqs);
            GridUtil.HandleFailureModes(addResult, builder, _cursor, _cursorpos);

            string result = StringBuilderPool.Instance.ProduceValueAndFree(builder);

            if (result.Length > 0) {
                TryShowMouseover(result, yoffset: -20.0f);
            }
        }
    }
}
