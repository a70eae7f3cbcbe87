using Assets.Code.Music;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.UI.Session.InfoDialogs;
using Game.Util;
using UnityEngine;

namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Highlights the selected entity, opens the dialog or popup for its selection mode, and plays
    /// a click sound.
    /// </summary>
    public class SelectionComponent : BaseComponent
    {
        public SelectionComponent ()
        {
        }

		public SelectionConfig config { get { return _baseConfig as SelectionConfig; } }

        public void OnSelected (BoardManager board)
        {
			// Tall lobby floors redirect selection to their lobby wall, so highlight and dialog
			// target that entity.
			var seltarget = FindSelectionTargetEntity (_entity);
			seltarget.components.sprite.SetHighlight (0.2f);
			var res = FindSelectionHandler (config.mode, true);
			if (res.dialog != null) {
				res.dialog.Show (seltarget);
			}
			res.showfn?.Invoke (seltarget);
			PlaySounds (seltarget.id, res);
		}

		public void OnDeselected (BoardManager board)
        {
			var seltarget = FindSelectionTargetEntity (_entity);
			seltarget.components.sprite.ClearHighlight ();
			// Passes forselect as true here too; FindSelectionHandler does not read it, so hiding
			// resolves the same handler that showing did.
			var res = FindSelectionHandler (config.mode, true);
			if (res.dialog != null) {
				res.dialog.Hide ();
			}
			res.hidefn?.Invoke (seltarget);
		}

		/// <summary>
		/// Alternates between two click sounds by entity id parity: even ids play sound1 and odd
		/// ids play sound2. Modes with a single sound set both the same.
		/// </summary>
		private void PlaySounds (int index, SelectionResult res)
		{
			// sound2 is not checked; sound1 being None means no sound.
			if (res.sound1 == UIEffectType.None) {
				return;
			}
			var st = MathUtil.IsEven (index) ? res.sound1 : res.sound2;
			Game.serv.audio.PlayUISFX (st);
		}

		private static Entity FindSelectionTargetEntity (Entity entity)
		{
			if (IsTallEntity (entity)) {
				// Assumes FindLobbyBottom returns a cell for a lobby floor; falls back to the
				// entity itself only when the wall entity is not found.
				var bottom = LobbyUtil.FindLobbyBottom (Game.ctx.board.grid.FindGridCell (entity));
				var wall = Game.ctx.entityman.Find (bottom.wallId);
				if (wall != null) {
					return wall;
				}
			}
			return entity;
		}

		/// <summary>
		/// Counts as tall only when the floor's wallpaper config has a lobby type.
		/// </summary>
		private static bool IsTallEntity (Entity entity)
		{
			if (entity.config.floor == null) {
				return false;
			}
			if (entity.data == null || entity.data.floor == null) {
				return false;
			}
			var wallpaperid = entity.data.floor.wallpaperid;
			var conf = FloorUtil.FindWallpaperConfig (wallpaperid);
			return conf.lobbytype != WallpaperConfig.LobbyType.None;
		}

		/// <summary>
		/// Describes how a mode is shown: either an info dialog or a pair of show and hide
		/// callbacks, never both, plus one or two click sounds.
		/// </summary>
		private struct SelectionResult
		{
			public EntityInfoDialog dialog;
			public System.Action<Entity> showfn;
			public System.Action<Entity> hidefn;
			public UIEffectType sound1;
			public UIEffectType sound2;

			public SelectionResult (EntityInfoDialog dialog, UIEffectType sound1, UIEffectType sound2)
			{
				this.dialog = dialog;
				this.showfn = null;
				this.hidefn = null;
				this.sound1 = sound1;
				this.sound2 = sound2;
			}

			public SelectionResult (EntityInfoDialog dialog, UIEffectType sound)
				: this (dialog, sound, sound)
			{
			}

			public SelectionResult (EntityInfoDialog dialog)
				: this (dialog, UIEffectType.None, UIEffectType.None)
			{
			}

			public SelectionResult (System.Action<Entity> show, System.Action<Entity> hide)
				: this (show, hide, UIEffectType.None)
			{
			}

			public SelectionResult (System.Action<Entity> show, System.Action<Entity> hide, UIEffectType sound)
				: this (show, hide, sound, sound)
			{
			}

			public SelectionResult (System.Action<Entity> show, System.Action<Entity> hide, UIEffectType sound1, UIEffectType sound2)
			{
				this.dialog = null;
				this.showfn = show;
				this.hidefn = hide;
				this.sound1 = sound1;
				this.sound2 = sound2;
			}
		}

		private SelectionResult FindSelectionHandler (SelectionMode mode, bool forselect)
        {
			switch (mode) {
			// Floor, and any mode not listed, get a default result with no dialog, callbacks or
			// sound.
			case SelectionMode.Floor: return new SelectionResult ();
				case SelectionMode.Office: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickOffice1, UIEffectType.UnitClickOffice2);
				case SelectionMode.Service: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickService1, UIEffectType.UnitClickService2);
				case SelectionMode.Restaurant: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickRestaurant1, UIEffectType.UnitClickRestaurant2);
				case SelectionMode.Retail: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickRetail1, UIEffectType.UnitClickRetail2);
				case SelectionMode.Residence: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickResidence1, UIEffectType.UnitClickResidence2);
				case SelectionMode.Closet: return new SelectionResult (Game.ctx.sim.infra.ShowClosetDialog, Game.ctx.sim.infra.HideClosetDialog);
				case SelectionMode.Support: {
					// Support units sound by component: a collector takes precedence over a dock,
					// otherwise silent.
					var sound = _entity.components.collector != null ? UIEffectType.UnitClickSupplies : _entity.components.dock != null ? UIEffectType.UnitClickDock : UIEffectType.None;
					return new SelectionResult (Game.ctx.hud.unitinfo, sound);
				}
				case SelectionMode.Infrastructure: {
					var sound = UIEffectType.None;
					if (_entity.config.path != null && _entity.config.path.isElevatorAny) {
						sound = _entity.config.path.isElevatorHotel ? UIEffectType.UnitClickElevatorHotel : UIEffectType.UnitClickElevator;
					}
					return new SelectionResult (Game.ctx.hud.unitinfo, sound);
				}
				case SelectionMode.HotelFrontDesk: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickHotel1);
				case SelectionMode.HotelRoom: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickHotel2);
				case SelectionMode.EventSpace: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickConference, UIEffectType.UnitClickEntertainment);
				case SelectionMode.Casino: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickCasino);
				case SelectionMode.Unit:
				case SelectionMode.Trash:
				case SelectionMode.Civic:
				case SelectionMode.Vending:
				case SelectionMode.Custodian:
					return new SelectionResult (Game.ctx.hud.unitinfo);
				case SelectionMode.Spawner: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickTrainStation);
				case SelectionMode.Deco: return new SelectionResult (Game.ctx.hud.unitinfo, UIEffectType.UnitClickArt);
				case SelectionMode.EmptySpace: return new SelectionResult (Game.ctx.sim.moveins.ShowEmptySpaceDialog, Game.ctx.sim.moveins.HideEmptySpaceDialog);
				case SelectionMode.NPC: return new SelectionResult (Game.ctx.hud.peepinfo);
				case SelectionMode.Consultant: return new SelectionResult (Game.ctx.sim.consultants.ShowPopup, Game.ctx.sim.consultants.HidePopup);
			}
			return new SelectionResult ();
		}

		public void ProcessSelectionAction ()
        {
			if (config.selectable) {
				Game.ctx.board.DoSelect (_entity);
			}
		}

		/// <summary>
		/// Deselects before teardown so the board does not keep a destroyed entity selected.
		/// </summary>
		public override void OnBeforeDestroyed ()
        {
			if (Game.ctx.board.selected == entity) {
				Game.ctx.board.DoDeselect (entity);
			}

			base.OnBeforeDestroyed ();
		}
	}
}
