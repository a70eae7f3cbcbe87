using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Session.Assets
{
	/// <summary>
	/// Moves named sound emitters onto matching entities near the camera and mutes any emitter that
	/// found no target.
	/// </summary>
	public class SfxManager : BaseManager
	{
		/// <summary>
		/// Measured in camera local-position units. Emitters are re-placed only after the camera
		/// has moved more than 10 units since the last placement.
		/// </summary>
		const float MOVEMENT_THRESHOLD = 10f;

		class EmitterData {
			public GameObject go;
			public bool visited;
		}

		Dictionary<string, EmitterData> _emitters;
		Vector3 _lastCameraPos;

		public SfxManager()
		{
		}

		public override List<Type> GetManagerDependencies()
		{
			return new List<Type> {
				typeof(BoardManager),
			};
		}

		public override void Initialize(SessionContext ctx)
		{
			base.Initialize(ctx);

			_lastCameraPos = new Vector3(0, 0, 0);
			_emitters = new Dictionary<string, EmitterData>();

			// Emitters are the direct children of "Audio/Effects", keyed by GameObject name. A
			// duplicate child name makes Add throw.
			foreach (Transform child in GameObject.Find("Audio/Effects").transform)
			{
				var key = child.name;
				_emitters.Add(key, new EmitterData { go = child.gameObject, });
			}
		}

		public override void Release()
		{
			// Stop tenant randomizers before we dispose the storage
			UpdateSFX(dovisit: false);
			// Clearing must come after UpdateSFX(false), because muting walks this dictionary.
			_emitters.Clear();

			base.Release();
		}

		public override void Update()
		{
			base.Update();

			// On the first update the camera is compared with the origin, so a camera within 10
			// units of it leaves the emitters unplaced until it moves.
			var cam = Game.serv.camera.main;
			var pos = cam.transform.localPosition;

			// Only update emitter positions if the camera moved.
			var dist = Vector3.Distance(pos, _lastCameraPos);
			if (dist > MOVEMENT_THRESHOLD)
			{
				_lastCameraPos = pos;
				UpdateSFX(dovisit: true);
			}
		}

		void UpdateSFX(bool dovisit)
		{
			// Mark all emitters as not visited.
			foreach (var emitter in _emitters.Values)
			{
				emitter.visited = false;
			}

			if (dovisit)
			{
				// Update any sfx emitter entity's position if there's one of that type near the camera.
				var camerapos = new WorldPos(_lastCameraPos.x, _lastCameraPos.y);
				// Samples seven points: the camera cell, one and four cells left and right, and
				// one cell up and down. Earlier samples claim an emitter first.
				UpdateUnderCamera(camerapos);
				UpdateUnderCamera(camerapos.Add(Grid.CELLSIZE.x * 1, 0));
				UpdateUnderCamera(camerapos.Add(Grid.CELLSIZE.x * -1, 0));
				UpdateUnderCamera(camerapos.Add(Grid.CELLSIZE.x * 4, 0));
				UpdateUnderCamera(camerapos.Add(Grid.CELLSIZE.x * -4, 0));
				UpdateUnderCamera(camerapos.Add(0, Grid.CELLSIZE.y * 1));
				UpdateUnderCamera(camerapos.Add(0, Grid.CELLSIZE.y * -1));
			}

			// Mute emitters that aren't visited.
			foreach (var emitter in _emitters.Values)
			{
				// With dovisit false nothing is marked visited, so every emitter is muted.
				emitter.go.GetComponent<TenantRandomizer>().muted = ! emitter.visited;
			}
		}

		void UpdateUnderCamera(WorldPos worldpos)
		{
			var gridpos = Game.ctx.board.grid.WorldPosToGridPos(worldpos);
			var cell = Game.ctx.board.grid.FindGridCellOrNull(gridpos);

			// Only the unit in the cell is considered. Walls and empty cells never place an
			// emitter.
			if (cell != null && cell.hasUnit)
			{
				var entity = Game.ctx.entityman.Find(cell.unitId);

				if (entity != null
				&&	entity.components.sfx != null
				&&	entity.components.sfx.ShouldPlaySfx())
				{
					MoveEmitterToTarget(entity.config.sfx.emitter, entity);
					return;
				}
			}
		}

		private void MoveEmitterToTarget(string name, Entity target)
		{
			var emitter = _emitters.FindOrNull(name);

			if (emitter == null)
			{
				Logger.Error("Unknown sfx emitter name: " + name);
				return;
			}

			if (emitter.visited)
				// Only one target per emitter name.
				return;

			// The emitter goes to the footprint centre, with z forced to 0.
			target.components.placement.GetFootprintCenter(out var gridpos, false);
			var worldpos = Game.ctx.board.grid.GridPosFToWorldPos(gridpos);
			var position = new Vector3(worldpos.x, worldpos.y, 0);
			emitter.go.transform.localPosition = position;
			emitter.visited = true;
		}
	}
}
