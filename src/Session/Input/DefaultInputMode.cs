/*
 * The idle input mode. Dragging pans the view, a plain click selects the entity under the mouse or
 * deselects everything, and cancel deselects and forwards to the HUD. Start swaps the top of the
 * input stack for a new default mode.
 */
using Game.Session.Board;
using Game.Session.Entities;
using Game.Systems.Events;
using UnityEngine;

namespace Game.Session.Input {
    public class DefaultInputMode : BaseInputMode {
        #region Construction
        public DefaultInputMode() {
        }
        #endregion

        public static bool IsDefaultActive {
            get {
                return Game.serv.input.Peek() is DefaultInputMode;
            }
        }

        /// <summary>
        /// Does nothing when a default mode is already on top, unless force is set, which always
        /// installs a fresh instance.
        /// </summary>
        public static void Start(bool force = false) {
            if (!IsDefaultActive || force) {
                Game.serv.input.Replace(new DefaultInputMode());
            }
        }

        protected override void DoDragMove(Vector2 pos, Vector2 lastpos) {
            Vector2 delta = pos - lastpos;

            OnPan(delta);
        }

        protected override void DoMouseUp(Vector2 pos, bool wasDragging) {
            base.DoMouseUp(pos, wasDragging);

            // A release counts as a click only when there was no drag and no IMGUI control holds
            // hotControl, so panning and GUI clicks never select.
            if (!wasDragging && GUIUtility.hotControl == 0) {
                ProcessClickOnEntity(pos);
            }
        }

        protected void ProcessClickOnEntity(Vector2 pos) {
            // Guards against clicks that arrive when there is no session or no board.
            if (Game.ctx == null || Game.ctx.board == null) {
                return;
            }

            WorldPos worldpos = Game.serv.camera.ScreenToWorldPos(pos);
            Entity entity = Game.ctx.board.grid.PickEntityUnderCursor(worldpos);

            // An entity without a selection component is treated like empty space and clears the
            // selection.
            if (entity != null && entity.components.selection != null) {
                entity.components.selection.ProcessSelectionAction();
            } else {
                Game.ctx.board.DoDeselectAll();
            }
        }

        public override void OnHandlerActivated() {
            base.OnHandlerActivated();

            Game.ctx.events.Send(GameEventType.DefaultModeAfterStarted);
        }

        public override bool OnCancel() {
            Game.ctx.board.DoDeselectAll();
            Game.ctx.hud.OnCancel();

            return true;
        }
    }
}
