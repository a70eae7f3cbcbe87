using System.Collections.Generic;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems.Events;
using UnityEngine;

namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Tracks the tenant household of a residence: moves it in and out, spawns its members one at a
    /// time, and picks a sprite layout that matches whether the household has children.
    /// </summary>
    public class ResidenceComponent : ThrottledComponent
    {
        public ResidenceComponent() {}

		public ResidenceConfig config { get { return _baseConfig as ResidenceConfig; } }
		public ResidenceData data { get { return _entity.data.residence; } }

		private ArchetypeDefinition _arch;

		/// <summary>
		/// Cached on first call; reads data.residents.archetype, so call it only while residents
		/// are present.
		/// </summary>
		public ArchetypeDefinition GetArchetype ()
		{
			if (_arch == null) {
				_arch = Game.ctx.sim.apts.FindArchetype (data.residents.archetype);
			}
			return _arch;
		}

		public bool HasResidents {
			get { return data.residents != null; }
		}

		public bool HasResidentsWithChildren {
			get { return data.residents != null && data.residents.HasChildren (); }
		}

		public int ResidentCount {
			get { return data.residents == null ? 0 : data.residents.peeps.Count; }
		}

		/// <summary>
		/// A residence still awaiting construction cannot take tenants even when empty.
		/// </summary>
		public bool CanMoveInNow ()
		{
			return !HasResidents && !entity.components.placement.NeedsToBeBuilt ();
		}

		public override void OnAfterEntityAdded (bool loaded)
        {
			base.OnAfterEntityAdded (loaded);

            // Residence checks run at most about once a second.
            _minUpdateDeltaSeconds = 1f;

			// A loaded save restores residents but not the chosen sprite layout, so the layout is
			// picked again here.
			if (loaded) {
				UpdateLayout ();
			}
		}

		public override void OnBeforeEntityRemoved (bool shutdown)
        {
			// Residents are removed before the base teardown while data and the entity are still
			// reachable.
			DoMoveOut (shutdown);
			base.OnBeforeEntityRemoved (shutdown);
		}

		protected override void UpdateThrottled (float dt)
        {
			if (!entity.enabled) {
				return;
			}
			if (entity.components.placement.NeedsToBeBuilt ()) {
				return;
			}

			// An empty unit keeps re-adding the move-in notice every tick until DoMoveIn removes
			// it; the forcehappy cheat suppresses it.
			if (!HasResidents && !Game.serv.globals.settings.cheats.forcehappy) {
				_entity.components.notif.Add (NotifType.MoveInPending);
			}

			if (HasResidents && data.residents.ShouldSpawnResidentPeep) {
				MaybeSpawnNextPeep ();
			}
		}

		/// <summary>
		/// Spawns at most one resident per throttled update and decrements tospawn only when a
		/// resident was found, storing the spawned entity id back in its data.
		/// </summary>
		private void MaybeSpawnNextPeep ()
		{
			var ridx = data.residents.FindIndexOfNextResidentToSpawn ();
			if (ridx >= 0) {
				data.residents.tospawn--;
				ResidentData ddata = data.residents.peeps[ridx];
				Entity peep = Game.ctx.sim.peeps.SpawnResident (entity, ddata, ridx);
				ddata.id = peep.id;
			}
		}

		public bool DoMoveIn ()
		{
			if (HasResidents) {
				Logger.Warning ("Can't move in twice! " + _entity.GetUniqueName ());
				return false;
			}
			data.residents = Game.ctx.sim.apts.MakeResidentSet (entity);
			_entity.components.notif.Remove (NotifType.MoveInPending);
			_entity.components.unit.SaveStatsOnMoveIn ();

			// Runs after residents are set so FindLayout sees whether the new household has
			// children.
			UpdateLayout ();

			Game.ctx.events.Send (GameEventType.ApartmentMoveIn, _entity.id);

			return true;
		}

		public void DoMoveOut (bool shutdown)
        {
			// Always sends the move-out event, even if the unit was already empty.
			KillAllResidents (shutdown);
			Game.ctx.events.Send (GameEventType.ApartmentMoveOut, _entity.id);
		}

		public void KillAllResidents (bool shutdown)
		{
			if (data.residents != null) {
				foreach (var rd in data.residents.peeps) {
					// Passes !shutdown, so the flag differs between normal removal and session
					// shutdown.
					Game.ctx.sim.peeps.RemoveResident (rd, !shutdown);
				}
			}
			// Cleared after the loop so the unit reads as empty even when there were no residents.
			data.residents = null;
			_arch = null;
		}

		private void UpdateLayout ()
		{
			// Residences without kid layouts keep their configured sprite layout.
			if (config.kidlayouts == null || config.kidlayouts.Count == 0) {
				return;
			}
			var ln = FindLayout ();
			_entity.components.sprite.ForceLayoutName (ln);
			_entity.components.sprite.ReplaceLayoutType (LayoutType.Open);
		}

		/// <summary>
		/// Shared scratch list to avoid allocation; it is cleared before and after each use, so
		/// FindLayout must not be re-entered.
		/// </summary>
		private static List<string> tmp_layouts = new List<string> (16);

		/// <summary>
		/// Households with children pick only kid layouts, others only non-kid layouts. The entity
		/// id makes the choice stable: id 7 with 3 candidates picks index 1. Returns null when
		/// nothing matches.
		/// </summary>
		private string FindLayout ()
		{
			bool hakid = HasResidentsWithChildren;
			var layouts = _entity.config.sprite.layouts;
			if (layouts == null) {
				Logger.Warning ("Missing layouts in residence " + _entity.GetUniqueName ());
				return null;
			}
			tmp_layouts.Clear ();
			for (int i = 0, ie = layouts.Count; i < ie; i++) {
				string ln = layouts[i];
				bool islayoutkid = config.kidlayouts.Contains(ln);
				if ((hakid && islayoutkid == true) || (!hakid && !islayoutkid)) {
					tmp_layouts.Add (ln);
				}
			}
			string ret = null;
			if (tmp_layouts.Count > 0) {
				var lidx = _entity.id % tmp_layouts.Count;
				ret = tmp_layouts[lidx];
			}
			tmp_layouts.Clear ();
			return ret;
		}
    }
}
