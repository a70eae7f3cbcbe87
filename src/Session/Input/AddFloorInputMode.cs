using Game.Entities.Config;
using Game.Services;
using Game.Services.Input;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using UnityEngine;
using Assets.Code.Music;
namespace Game.Session.Input {

	/// set the mode to allow adding a floor into the world
	public class AddFloorInputMode : AbstractPaintInputMode {

		protected EntityTemplate _floortemplate;

		private BuildMode _bm;

		protected bool _thisMovementSucceeded;

		protected GridPos? _lastPlacementPos;

		protected FloorType _ft { get; private set; }

		/// <summary>
		/// For a BuildMode with no case below, both templates stay null.
		/// </summary>
		public AddFloorInputMode(BuildMode bm = BuildMode.Default) {
			_bm = bm;
			switch (bm) {
				case BuildMode.Default:
					_ft = FloorType.Default;
					_cursortemplate = Game.ctx.entityman.FindTemplate("floor-cursor");
					_floortemplate = Game.ctx.entityman.FindTemplate("floor-base");
					break;
				case BuildMode.Extended:
					_ft = FloorType.Default;
					_cursortemplate = Game.ctx.entityman.FindTemplate("extended-cursor");
					_floortemplate = Game.ctx.entityman.FindTemplate("extended-base");
					break;
				case BuildMode.Skybridge:
					_ft = FloorType.Skybridge;
					_cursortemplate = Game.ctx.entityman.FindTemplate("skybridge-cursor");
					_floortemplate = Game.ctx.entityman.FindTemplate("skybridge-base");
					break;
				default:
					break;
			}
		}

		public override void GetInfoText(out string title, out string body, out bool delete) {
			Money cost = GetBuildCostAtCursor();
			title = Loc.Get("ui.mode.addfloor");
			body = Loc.Get("ui.mode.addfloorcost", "cost", Loc.Money(cost));
			delete = false;
		}

		public override void OnHandlerActivated() {
			base.OnHandlerActivated();
			Game.ctx.hud.lots.ShowLotDisplay(true);
		}

		public override void OnHandlerDeactivated() {
			Game.ctx.hud.lots.ShowLotDisplay(false);
			// Frees memory once the floor-building session ends.
			Game.instance.ReclaimMemoryAsync();
			base.OnHandlerDeactivated();
		}

		public override ReplacementType GetReplacement() {
			return ReplacementType.Floor;
		}

		protected override void UpdateCursor() {
			base.UpdateCursor();

			// only change the animation of the cursor if it's a different thing
			bool pos = ShouldShowPositiveCursor();
			if (pos) {
				_cursor.components.sprite.SetAnimation("default", false);
			}
			else {
				_cursor.components.sprite.SetAnimation("error", false);
			}
		}


		protected override void DoMouseDown(Vector2 pos) {
			base.DoMouseDown(pos);

			// required to work around OnFailedPaint for all paintmodes
			_thisMovementSucceeded = false;
		}


		/// move the cursor placing templates
		protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos) {
			_cursor.components.placement.MoveWorld(worldpos);
		}

		protected Money GetBuildCostAtCursor() {
			// Cost depends on the grid position under the cursor, so it is worked out again
			// wherever it is needed.
			var pos = _cursor.data.placement.gridpos;
			var e = _floortemplate.floor.floorbuildcost;
			return (Money)e.Evaluate(pos, _floortemplate);
		}

		protected override bool CanPaint() {
			// Failing on cost here also makes the cursor show the error animation when the player
			// cannot pay.
			if (!CanPay()) { return false; }
			var pos = _cursor.data.placement.gridpos;
			bool err;

			return _grid.CanAddFloor(pos, _floortemplate, out err); // use concrete template prop
		}

		protected override bool CanPay() {
			return Game.ctx.sim.player.CanSpend(GetBuildCostAtCursor());
		}

		protected override void PayAndPaint() {
			var pos = _cursor.data.placement.gridpos;
			// Charged through DoAdd with the build cost and a BuildCost reason before the floor is
			// added.
			Game.ctx.sim.player.DoAdd(GetBuildCostAtCursor(), Reason.BuildCost, (GridPosF)pos);
			PlayPaintSound(true);
			_grid.AddFloor(pos, false, _ft);
			if (_ft == FloorType.Skybridge) {
				// A skybridge also refreshes the wall in the cell two columns to the right, if
				// that cell exists.
				GridCell wallcell = Game.ctx.board.grid.FindGridCellOrNull(pos.Add(2, 0));
				if (wallcell != null)
					Game.ctx.board.grid.UpdateWall(wallcell, false);

			}
			// Remembered so that a failure on the same cell just filled shows no hint.
			_lastPlacementPos = pos;
			_thisMovementSucceeded = true;
		}

		protected override void OnFinish(bool successful) {
			base.OnFinish(successful);
			// Plays the closing sound when the mode ends, whatever the outcome. With success false
			// this is the error effect.
			PlayPaintSound(successful);
		}

		protected override void OnFailedPaint(bool dragging) {
			// Hints appear only for a plain click that produced no floor during this press.
			if(dragging || _thisMovementSucceeded) { return; }	// ignore failure if the current cell was filled, or a different cell was successful
			var pos = _cursor.data.placement.gridpos;
			if (_lastPlacementPos.HasValue && _lastPlacementPos.Value.Equals(pos)) { return; }
			var space = Game.ctx.board.space;
			// Reasons are checked in a set order, and only the first that applies is shown: lot
			// boundary, then floor-space cap, then cost, then a mode-specific placement hint.
			if (!Game.ctx.scenario.board.lot.IsInsideBoundaries(pos)) {
				TryShowMouseover(Loc.Get("ui.mohint.lotboundaries"), -20);
			}
			else if (!space.IsFloorSpaceUnderCap) {
				TryShowMouseover(Loc.Get("ui.mohint.floorspacecap", "area", Loc.Area(space.lotFloorSpaceCapCurrent)), -20);
			}
			else if (!CanPay()) {
				Money dcost = GetBuildCostAtCursor();
				TryShowMouseover(Loc.Get("ui.mohint.cost") + "\n" + Loc.Get("ui.iconcostline", "text", dcost, "icon", Loc.Get("ui.icon.cross")), -20);
			}
			else {
				switch (_bm) {
					case BuildMode.Default:
						TryShowMouseover(Loc.Get("ui.mohint.floor"), -20);
						break;
					case BuildMode.Extended:
						TryShowMouseover(Loc.Get("ui.mohint.floor.extended"), -20);
						break;
					case BuildMode.Skybridge:
						TryShowMouseover(Loc.Get("ui.mohint.skybridgefloor"), -20);
						break;
					default:
						break;
				}
				// The can't-build sound plays only for the plain placement failure, not for the
				// boundary, cap or cost messages.
				Game.serv.audio.PlayUISFX(UIEffectType.CantBuildHere);
			}
		}

	}

}
