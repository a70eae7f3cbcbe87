/*
 * Lets the player buy a unit from a template and place it on the grid. A cursor entity follows the
 * mouse. A paint is allowed when the footprint accepts the entity, or when the placement-anywhere
 * cheat is on, and when the player can spend the build cost. A successful paint records the cost,
 * inserts the cursor entity and starts building it. It merges lobby cells for lobby candidates,
 * then either makes a fresh cursor for multi-placement or returns to the default mode. A failed
 * paint gathers cost and footprint hints into a pooled builder and shows them as a mouseover.
 */
using System;
using System.Text;
using Assets.Code.Music;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Systems.Events;
using Game.Util;
using MideTra.Utils;
using UnityEngine;

namespace Game.Session.Input {
    public class BuyEntityInputMode : AbstractPaintInputMode {

        /// <summary>
        /// Optional, so it may be null; OnFinish passes it the success flag.
        /// </summary>
        protected Action<bool> _finishCallback;

        #region Construction
        public BuyEntityInputMode(string templateName, Action<bool> finishCallback = null) {
            EntityTemplate template = Game.ctx.entityman.FindTemplate(templateName);
            Init(template, finishCallback);
        }

        public BuyEntityInputMode(EntityTemplate template, Action<bool> finishCallback = null) {
            Init(template, finishCallback);
        }

        private void Init(EntityTemplate template, Action<bool> finishCallback) {
            _cursortemplate = template;
            _finishCallback = finishCallback;
        }
        #endregion

        protected override void CreateCursor() {
            base.CreateCursor();

            if (_cursor.components.layoutswitcher != null) {
                _cursor.components.layoutswitcher.SelectLayout(null);
            }
        }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            string name = Loc.Get(_cursortemplate.unit.locname);
            // The cost comes from the cursor entity's unit component rather than the template, so
            // a cursor must already exist when the info text is asked for.
            Money cost = _cursor.components.unit.GetBuildCost();

            title = Loc.Get("ui.mode.place", "name", name);
            body = Loc.Get("ui.mode.cost", "cost", Loc.Money(cost));
            delete = false;
        }

        public override void OnHandlerActivated() {
            base.OnHandlerActivated();
        }

        public override void OnHandlerDeactivated() {
            base.OnHandlerDeactivated();
        }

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
                // Only a Success result allows the paint; every other GridAddResult is turned into
                // a hint by OnFailedPaint.
                return _grid.CanInsertIntoFootprint(_cursorpos, _cursor.config, _cursor.config.placement.reqs) == GridCell.GridAddResult.Success;
            }
        }

        protected Money GetBuyCost() {
            return _cursor.components.unit.GetBuildCost();
        }

        protected override bool CanPay() {
            return Game.ctx.sim.player.CanSpend(GetBuyCost());
        }

        protected override void PayAndPaint() {
            // Read before the cursor field is cleared further down, since the next step depends on
            // it.
            bool multiplace = _cursor.config.placement.multiplace;

            // The cost goes through DoAdd tagged as Reason.BuildCost, with the cursor entity as
            // the source.
            Game.ctx.sim.player.DoAdd(GetBuyCost(), Reason.BuildCost, _cursor);

            PlayPaintSound(true);

            VfxUtil.MaybeSpawnBuildFx(_cursor.config, _cursorpos);

            GridCell cell = Game.ctx.board.grid.FindGridCell(_cursorpos);

            // Lobby data under the footprint's bottom row is unwritten before the insert, so the
            // unit is not placed over live lobby cells.
            if (_cursor.config.placement.lobbycandidate) {
                ClearLobby(cell);
            }

            PlaceCursorEntity();

            // HandleLobby runs only for lobby candidates because of short-circuiting. When it
            // merges the unit into a lobby, the usual created-by-player event is not sent.
            bool handledLobby = _cursor.config.placement.lobbycandidate && HandleLobby(cell);

            if (!handledLobby) {
                Game.ctx.events.Send(GameEventType.EntityAfterCreatedByPlayer, _cursor.id, _cursorpos);
            }

            // The placed entity is now on the board, so the mode drops its reference to it. A new
            // cursor is created only for multiplace.
            _cursor = null;

            if (multiplace) {
                CreateCursor();
            } else {
                DefaultInputMode.Start();
            }
        }

        protected override UIEffectType GetPaintSound(bool start, bool end) {
            // Ending always gives the construct sound. Otherwise a cost of 0 gives the hover-off
            // sound, and any other cost gives the cash sound.
            return end ? UIEffectType.BUILD_CONSTRUCT : (int)GetBuyCost() == 0 ? UIEffectType.UI_HOVER_OFF : UIEffectType.MONEY_CHA_CHING;
        }

        /// <summary>
        /// Steps run in this order: insert at the cursor, enable the entity, drop the cursor's
        /// layer override, then start building, instantly if NeedsBuiltInstantly says so.
        /// </summary>
        protected virtual void PlaceCursorEntity() {
            PlacementComponent comp = _cursor.components.placement;

            comp.Insert(_cursorpos);
            _cursor.enabled = true;
            _cursor.components.sprite.ClearLayerOverride();

            comp.StartBuilding(comp.NeedsBuiltInstantly());
        }

        private void ClearLobby(GridCell cell) {
            // Walks horizontal offsets 0 to size.x-1 on the cell's row. For example, size.x 3 at
            // x=10 checks x=10, 11 and 12.
            for (int i = 0; i < _cursor.config.placement.size.x; i++) {
                GridCell current = Game.ctx.board.grid.FindGridCell(cell.pos.Add(i, 0));
                if (current.hasLobby) {
                    LobbyUtil.UnwriteLobby(current);
                }
            }
        }

        private bool HandleLobby(GridCell cell) {
            // Finds both ends of the run around the cell and looks one cell beyond each end. A
            // merge happens only when both outer neighbours exist and hold lobby; the floor type
            // is then chosen from those two.
            GridCell leftEnd = LobbyUtil.FindEnd(cell, -1);
            GridCell rightEnd = LobbyUtil.FindEnd(cell, 1);
            GridCell left = leftEnd.GetLeftNeighbor();
            GridCell right = rightEnd.GetRightNeighbor();

            if (left != null && right != null && left.hasLobby && right.hasLobby) {
                FloorType floortype = LobbyUtil.ChooseFloortype(left.floorType, right.floorType);
                LobbyUtil.OverwriteEntity(cell, floortype);
                LobbyUtil.MaybeUpdateNeighbors(cell, 1, false, floortype);
                LobbyUtil.MaybeUpdateNeighbors(cell, -1, false, floortype);
                return true;
            }

            return false;
        }

        protected override void OnFailedPaint(bool dragging) {
            // The pooled builder is always returned through ProduceValueAndFree below.
            StringBuilder builder = StringBuilderPool.Instance.Allocate();

            PlayPaintSound(false);

            if (!CanPay()) {
                Money cost = _cursor.components.unit.GetBuildCost();

                builder.AppendLine(Loc.Get("ui.mohint.cost"));
                builder.AppendLine(Loc.Get("ui.iconcostline", "text", cost, "icon", Loc.Get("ui.icon.cross")));
            }

            // The footprint is checked even when the cost already failed, so cost and placement
            // hints can appear together.
            GridCell.GridAddResult addResult = _grid.CanInsertIntoFootprint(_cursorpos, _cursor.config, _cursor.config.placement.reqs);
            GridUtil.HandleFailureModes(addResult, builder, _cursor, _cursorpos);

            string result = StringBuilderPool.Instance.ProduceValueAndFree(builder);

            // An empty string means no hint applied, so no mouseover is shown.
            if (result.Length > 0) {
                TryShowMouseover(result, yoffset: -20.0f);
            }
        }
    }
}
