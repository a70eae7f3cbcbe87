/*
 * A bulldozer mode that deletes what lies under the cursor. On each paint it tries the unit first,
 * then the lobby if it is empty, then bare floor. _lastDeleted remembers the first kind removed
 * during a press, so one drag keeps to one kind: after a floor only floors, after a lobby only
 * lobbies, and after a unit nothing more. The record resets on mouse up and whenever the cursor
 * moves with the button up. Deletion is free, and failed paints show hints for an invalid
 * position, an occupied lobby or an empty cell.
 */
using System.Text;
using Assets.Code.Music;
using Game.Services;
using Game.Services.Input;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Systems.Events;
using Game.Util;
using MideTra.Math;
using MideTra.Utils;
using UnityEngine;

namespace Game.Session.Input {
    public class DeleteEntityMode : AbstractPaintInputMode {
        private enum LastDeleted {
            None,
            Units,
            Floor,
            Lobby,
        }

        /// <summary>
        /// Holds the kind removed first in the current press. None means nothing has been removed
        /// yet, so every kind is allowed.
        /// </summary>
        private LastDeleted _lastDeleted = LastDeleted.None;

        #region Construction
        public DeleteEntityMode() {
            _cursortemplate = Game.ctx.entityman.FindTemplate("floor-cursor");
        }
        #endregion

        #region Conditions
        /// <summary>
        /// A drag that started on floor keeps deleting floor. A unit is deleted only as the first
        /// removal of a press, so after one unit none of these three flags allows anything.
        /// </summary>
        private bool canDeleteFloor { get { return _lastDeleted == LastDeleted.None || _lastDeleted == LastDeleted.Floor; } }
        private bool canDeleteUnits { get { return _lastDeleted == LastDeleted.None; } }
        private bool canDeleteLobbies { get { return _lastDeleted == LastDeleted.None || _lastDeleted == LastDeleted.Lobby; } }
        #endregion

        public override ReplacementType GetReplacement() {
            return ReplacementType.Bulldoze;
        }

        public override void GetInfoText(out string title, out string body, out bool delete) {
            title = Loc.Get("ui.mode.delete");
            body = string.Empty;
            delete = true;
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

            // _isDown is checked so that a drag in progress keeps its recorded kind.
            if (!_isDown) {
                _lastDeleted = LastDeleted.None;
            }
        }

        protected override void DoMouseUp(Vector2 scrpos, bool wasDragging) {
            base.DoMouseUp(scrpos, wasDragging);

            _lastDeleted = LastDeleted.None;
        }

        protected override bool CanPaint() {
            if (!_grid.IsGridPosValid(_cursorpos)) {
                return false;
            }

            GridCell node = _grid.FindGridCell(_cursorpos);

            // A cell that has lobby but no unit can be deleted only when the whole lobby, found
            // from its bottom cell, is empty.
            if (node.hasLobby && !node.hasUnit) {
                return LobbyUtil.LobbyEmpty(LobbyUtil.FindLobbyBottom(node));
            }

            return node.hasFloor || node.hasUnit;
        }

        protected override bool CanPay() {
            return true;
        }

        protected override void PayAndPaint() {
            GridCell cell = _grid.FindGridCell(_cursorpos);

            if (!cell.hasFloor && !cell.hasUnit) {
                return;
            }

            // Unit removal comes first. It sets _lastDeleted to Units, which also turns off the
            // lobby and floor branches below during this same call.
            if (cell.hasUnit && canDeleteUnits) {
                ProcessRemoveUnit(cell);
            }

            if (cell.hasLobby && canDeleteLobbies) {
                ProcessUnwriteLobby(LobbyUtil.FindLobbyBottom(cell));
            }

            // This condition is evaluated after the unit and lobby steps above have run.
            if (!cell.hasUnit && cell.hasFloor && !cell.hasLobby && canDeleteFloor) {
                ProcessRemoveFloor(cell);
            }
        }

        protected override void OnFinish(bool successful) {
            base.OnFinish(successful);

            PlayPaintSound(false);
        }

        protected override UIEffectType GetPaintSound(bool start, bool end) {
            if (start) return UIEffectType.BULLDOZER_DEMOLISH;
            if (end) return UIEffectType.CONSTRUCTION_CANCELED;

            // Between the start and end sounds, each step picks a random snap sound using _rng.
            return RandomExtensions.PickElement(_rng, UIEffects.BULLDOZER_SNAP);
        }

        /// <summary>
        /// Clears the wallpaper on the wall entity found by wallId and marks it unbuilt. Then it
        /// clears the grid floor, removes the pipes that can be removed, and sends the destroyed
        /// event with id 0 and the cell position.
        /// </summary>
        protected void ProcessRemoveFloor(GridCell cell) {
            Entity entity = Game.ctx.entityman.Find(cell.wallId);

            entity.components.floor.ClearWallpaper();
            entity.data.placement.isbuilt = false;

            Game.ctx.board.grid.ClearFloor(cell, false);
            Game.ctx.sim.infra.DoRemoveAllPipesWeCan(cell.pos);
            Game.ctx.events.Send(GameEventType.EntityAfterDestroyedByPlayer, 0, cell.pos);

            _lastDeleted = LastDeleted.Floor;

            PlayPaintSound(true);
        }

        private void ProcessUnwriteLobby(GridCell cell) {
            // Only an empty lobby is unwritten; an occupied one just shows a hint.
            if (LobbyUtil.LobbyEmpty(cell)) {
                LobbyUtil.UnwriteLobby(cell);
                _lastDeleted = LastDeleted.Lobby;
                PlayPaintSound(true);
            } else {
                TryShowMouseover(Loc.Get("ui.mohint.deleteinlobby"), yoffset: -20.0f);
            }
        }

        protected void ProcessRemoveUnit(GridCell cell) {
            int unitId = cell.unitId;
            Entity entity = Game.ctx.entityman.Find(unitId);

            // A grid cell that points to a missing entity, or to one without placement, is logged
            // and skipped.
            if (entity == null || entity.components.placement == null) {
                Logger.Warning("Missing entity in grid position " + cell.pos);
                return;
            }

            // Set before DeleteEntity runs, so it applies even if the delete returns false.
            _lastDeleted = LastDeleted.Units;
            // Read before the delete, so the check does not depend on the entity afterwards.
            bool needsLobbyUpdate = entity.config.unit.lobbytype == LobbyType.InLobby;

            if (entity.components.placement.DeleteEntity(false)) {
                // Neighbours on both sides are updated only when DeleteEntity reports success and
                // the unit sat in a lobby.
                if (needsLobbyUpdate) {
                    LobbyUtil.MaybeUpdateNeighbors(cell, -1, true, FloorType.Default);
                    LobbyUtil.MaybeUpdateNeighbors(cell, 1, true, FloorType.Default);
                }
                PlayPaintSound(true);
            }
        }

        protected override void OnFailedPaint(bool dragging) {
            StringBuilder builder = StringBuilderPool.Instance.Allocate();

            if (!_grid.IsGridPosValid(_cursorpos)) {
                builder.AppendLine(Loc.Get("ui.mohint.deleteinvalidpos"));
            }

            GridCell node = _grid.FindGridCell(_cursorpos);

            if (node.hasLobby) {
                builder.AppendLine(Loc.Get("ui.mohint.deleteinlobby"));
            }

            if (!node.hasFloor && !node.hasUnit) {
                builder.AppendLine(Loc.Get("ui.mohint.deletenothing"));
            }

            string result = StringBuilderPool.Instance.ProduceValueAndFree(builder);

            if (result.Length > 0) {
                TryShowMouseover(result, yoffset: -20.0f);
            }
        }
    }
}
