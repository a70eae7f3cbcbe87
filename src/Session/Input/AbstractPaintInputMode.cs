using Assets.Code.Music;
using Game.Entities.Config;
using Game.Services.Input;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems;
using Game.Systems.Events;
using Game.Systems.Values;
using MideTra.Math;
using UnityEngine;
namespace Game.Session.Input {
	/// Abstract class input loop when painting entities onto the board.
	public abstract class AbstractPaintInputMode : BaseInputMode {

		protected Grid _grid;

		///  The entity that is being painted.
		/// This is not the "cursor" entity! It is always the actual entity being painted.
		protected EntityTemplate _cursortemplate;

		/// The cursor that follows the mouse around while painting.
		protected Entity _cursor;

		/// Last cursor position; invalid pos on first frame.
		protected GridPos _cursorpos;

		/// Last world-position pos; invalid pos on first frame.
		protected WorldPos _mousepos;
		
		/// <summary>
		/// Seeded from the elapsed sim seconds, so a given start time always gives the same
		/// sequence of snap sounds.
		/// </summary>
		protected IRandom _rng;

		/// Is this action successful as of last action?
		/// Useful when trying to split up the action into two parts: painting
		/// and doing extra stuff on success. If this value is false, there
		/// is certainly no entity being painted.
		protected bool _successful;

		/// how many things were painted with this?
		protected int _paintcount;

		/// return the description of the current entity template, for display purposes. Delete is TRUE only if the template actually works when bulldozed
		public abstract void GetInfoText(out string title, out string body, out bool delete);

		/// move the cursor entity, action depends on the type of painting
		protected abstract void DoMoveCursor(GridPos gridpos, WorldPos worldpos);

		/// determine if the palyer can even pay for this thing.
		protected abstract bool CanPay();

		/// determine if we can place this type of entity in this location (always pairs with BuyAndPaint)
		protected abstract bool CanPaint();

		/// subtract money and paint the object (always pairs with CanPaint)
		protected abstract void PayAndPaint();

		public override void OnHandlerActivated() {
			base.OnHandlerActivated();

			// Setup order matters: the rng and grid must exist before CreateCursor, because
			// subclasses use the grid when the cursor moves.
			_rng = new Xorshift(); _rng.Init((uint)Game.ctx.clock.elapsedSimSeconds); // this has to be deterministic
			_grid = Game.ctx.board.grid;

			CreateCursor();

			// deselect everything
			Game.ctx.board.DoDeselectAll();

			Game.ctx.events.Send(GameEventType.PaintModeAfterStarted);
		}

		/// <summary>
		/// Teardown order: OnFinish still sees the cursor and _successful, and the cursor is
		/// destroyed only after that, before the grid reference is dropped.
		/// </summary>
		public override void OnHandlerDeactivated() {
			HideMouseover();
			Game.ctx.events.Send(GameEventType.PaintModeBeforeEnded);
			// Only a successful paint leaves _successful true, so a press that ended in a failure
			// reports false here.
			OnFinish(_successful); // _successful is not set if there wasn't a successful click-release
			DestroyEntityIfNotPlaced();
			_grid = null;

			// return to the original mode
			base.OnHandlerDeactivated();
		}

		protected override void DoDragMove(Vector2 scrpos, Vector2 lastpos) {
			bool moved = UpdateCursorPosition(scrpos);
			// Only templates with placement.paint enabled paint while dragging, and only when the
			// cursor reaches a new cell. The rest paint only on mouse up.
			if (_cursor.config.placement.paint) {
				if (moved) { TryPaint(true); }
			}
		}

		protected override void DoMouseMove(Vector2 scrpos, Vector2 lastpos) {
			UpdateCursorPosition(scrpos);
		}

		protected override void DoMouseUp(Vector2 scrpos, bool wasDragging) {
			UpdateCursorPosition(scrpos);
			TryPaint(false);
		}

		public override bool OnCancel() {
			// return to the default mode
			DefaultInputMode.Start(false);
			return true;
		}

		/// Call to get the currently selected template name
		public string cursorTemplateName {
			get { return _cursortemplate == null ? null : _cursortemplate.template; }
		}

		/// Create a cursor
		protected virtual void CreateCursor() {
			_successful = false;
			// The cursor begins at an invalid position until the first mouse move places it.
			_cursor = Game.ctx.board.CreateEntity(_cursortemplate, PlacementData.INVALID_POS_VECTOR);
			SetCursorDepth();
		}

		/// Set the cursor animation layer for aesthetic reasons
		protected virtual void SetCursorDepth() {
			_cursor.components.sprite.SetLayerOverride(AnimationLayer.FrontCloset);
		}

		/// destroy the cursor if the placement wasn't successful
		protected void DestroyEntityIfNotPlaced() {
			if (_cursor != null) {
				Game.ctx.entityman.DestroyEntity(_cursor);
				_cursor = null;
			}
		}

		/// try to place a thing
		protected void TryPaint(bool dragging) {
			// Every check runs even after one has failed, and CanPaint is run even if the mouse is
			// up or over the GUI.
			_successful = true;

			// only if still mouse-down
			if (!_isDown) { _successful = false; }

			// only if mouse isn't over GUI
			if(GUIUtility.hotControl != 0) { _successful = false; }

			// only if spot not taken, this method modifies the actual placed entity cell
			if (!CanPaint()) { _successful = false; }

			// only if can pay
			if (!CanPay()) { _successful = false; }

			// ok, time to paint
			if (_successful) {
				// update cursor to know if we can really place this here
				UpdateCursor();

				// cursor may say invalid while calls to update say it was validated!
				_successful = true;

				// paint and pay
				PayAndPaint();
				// A count of zero makes the next successful paint count as the start, which
				// changes the sound chosen.
				_paintcount++;
			}
				// some failed, but if this wasn't a drag then we need to notify the player
			else {
				OnFailedPaint(dragging);
			}

			// no mouseover if not dragging
			if (!dragging) {
				// After a click, allow a new hover hint to start.
				_mouseoverStarted = false;
			}
		}

		protected virtual void OnFailedPaint(bool dragging) {
		}


		/// Handle periodic movements of the screen and stuff.
		protected bool UpdateCursorPosition(Vector2 scrpos) {
			// can happen during bulldoze; hm?
			if (_cursor == null) { return false; }

			// Return false on no move so DoDragMove does not paint the same cell twice.
			MaybeHideMouseover();

			// get current mouse world position (take middle of current cell into account with CELLSIZE * _size / 2)
			WorldPos mousepos = Game.serv.camera.ScreenToWorldPos(scrpos, 0);
			// Shift the mouse back by half of the extra cells so the cursor stays centered on the
			// footprint. For size.x = 3 this subtracts one whole CELLSIZE.x.
			mousepos.y -= Grid.CELLSIZE.y * ((float)_cursor.config.placement.size.y - 1) / 2;
			mousepos.x -= Grid.CELLSIZE.x * ((float)_cursor.config.placement.size.x - 1) / 2;
			GridPos gridpos = _grid.WorldPosToGridPos(mousepos);

			// check if gridpos changed
			float dist = _cursorpos.DistanceTo(gridpos);

			// if we've barely moved (less than half the diagonal of one cell) stop
			bool stop = dist < 0.5f;

			// if we're dragging, more elaborate rules apply
			if (stop && _isDragging) {
				// if we started the mouse down more than "5" world inches off from the target, we need to move
				float mouseerror = (float)mousepos.DistanceTo(_mousepos);
				// While dragging, a mouse more than 5 world units from the last used position
				// forces an update even inside the same cell.
				stop &= mouseerror < 5f;
			}

			// early exit?
			if (stop) { return false; }

			// if we're considered stuck to the center (we're dragging), then a difference of more than one cell always moves us
			if (_isDragging) {
				float diffx = mousepos.x - _mousepos.x;
				float isize = Grid.CELLSIZE.x;
				// Clamp the horizontal lead to one cell. If diffx = 2.5 cells, fix = 1.5 cells, so
				// the cursor advances only one cell from the last position.
				float fix = diffx > isize ? diffx - isize : diffx < -isize ? diffx + isize : 0;
				if (fix != 0) {
					mousepos.x = mousepos.x - fix;
					gridpos = _grid.WorldPosToGridPos(mousepos);
				}
			}

			// tell child types to move the cursor based on this movement
			DoMoveCursor(gridpos, mousepos);
			// Saved only after DoMoveCursor, so the distance checks on the next move compare
			// against the position that was actually used.
			_cursorpos = gridpos;
			_mousepos = mousepos;

			// tell child type to update the cursor
			UpdateCursor();

			// tell the world, in case anyone cares
			Game.ctx.events.Send(GameEventType.PaintModeCursorMoved, _cursor.id, gridpos);

			return true;
		}

		protected virtual bool ShouldShowPositiveCursor() {
			return CanPay() && CanPaint();
		}

		/// set specific color of cursor
		protected virtual void UpdateCursor() {
			bool pos = ShouldShowPositiveCursor();
			_cursor.components.sprite.SetColor(GetCursorColor(pos));
		}

		/// get the color of the cursor for the given validity criteria
		protected virtual Color GetCursorColor(bool enabled) {
			return enabled ? Color.white : Color.red;
		}

		// ### Audio

		protected void PlayPaintSound(bool success) {
			// The first successful paint plays no sound. Later successes play a random
			// construction snap, and a failure plays the error sound.
			bool start = success && _paintcount == 0;
			bool end = !success;
			Game.serv.audio.PlayUISFX(GetPaintSound(start, end));
		}

		/// Called on finish, override get sad sound
		protected virtual UIEffectType GetPaintSound(bool start, bool end) {
			return start ? UIEffectType.None : end ? UIEffectType.Error : _rng.PickElement(UIEffects.CONSTRUCTION_SNAP);
		}

		// ### Skeleton

		/// called when done with a paint operation. Only called if a successful operation wasn't performed.
		protected virtual void OnFinish(bool successful) { }
	}
}
