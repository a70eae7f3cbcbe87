using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Util;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Session.Entities.Components
{
	/// <summary>
	/// Attaches particle emitters to an entity and steps them with the simulation clock, so effects
	/// follow the game speed rather than real time.
	/// </summary>
	public class VfxComponent : BaseComponent
	{
		private List<ParticleSystem> _emitters = new List<ParticleSystem>();

		public VfxConfig config { get { return _baseConfig as VfxConfig; } }

		/// <summary>
		/// Destroys any live emitters before the entity goes, so no orphaned particle objects
		/// outlive it.
		/// </summary>
		public override void OnBeforeEntityRemoved(bool shutdown)
		{
			if (_emitters.Count > 0)
			{
				HideAll();
			}
			base.OnBeforeEntityRemoved(shutdown);
		}

		/// <summary>
		/// Emitters are advanced by hand with the sim delta, so pausing or speeding up the clock
		/// pauses or speeds up the particles too.
		/// </summary>
		public void Update()
		{
			if (_emitters.Count > 0)
			{
				foreach (var emitter in _emitters)
				{
					// restart:false keeps each particle system's state and adds this frame's delta
					// on top of it.
					emitter.Simulate(Game.ctx.clock.deltaTimeSim, withChildren:true, restart:false);
				}
			}
		}

		public bool IsShowing
		{
			get
			{
				return _emitters.Count > 0;
			}
		}

		/// <summary>
		/// Each call adds another emitter, so calling it twice with the same type shows two
		/// overlapping effects.
		/// </summary>
		public void Show(VfxType type)
		{
			var emitterPrefab = VfxUtil.MakeVfxEmitter(type);
			// worldPositionStays false keeps the local position set below relative to the entity.
			emitterPrefab.transform.SetParent(gameObject.transform, false);
			emitterPrefab.transform.localPosition = new Vector3(config.dx, config.dy, 0);
			_emitters.Add(emitterPrefab.GetComponent<ParticleSystem>());
		}

		/// <summary>
		/// Emission is switched off before the object is destroyed.
		/// </summary>
		public void HideAll()
		{
			while (_emitters.Count > 0)
			{
				var lastEmitter = _emitters.RemoveLast();
				VfxUtil.DisableEmitter(lastEmitter);
				Object.Destroy(lastEmitter.gameObject);
			}
		}
	}

	public static class VfxUtil
	{
		/// <summary>
		/// Maps a type to the Resources prefab name; unknown types log a warning and give null.
		/// </summary>
		public static string GetPrefabName(VfxType type)
		{
			switch (type)
			{
				case VfxType.BrokenSmoke:
					return "Broken FX";
				case VfxType.Sparks:
					return "Sparks FX";
				case VfxType.BuildFx:
					return "Build FX";
				default:
					Logger.Warning("Unknown vfx type: "+type);
					return null;
			}
		}

		/// <summary>
		/// Loads the prefab by name and names the instance after it. An unknown type leads to a
		/// null name and a failed load.
		/// </summary>
		public static GameObject MakeVfxEmitter(VfxType type)
		{
			var prefabName = VfxUtil.GetPrefabName(type);
			var prefab = Resources.Load(prefabName);
			var emitter = Object.Instantiate(prefab) as GameObject;
			emitter.name = prefabName;
			return emitter;
		}

		public static void DisableEmitter(ParticleSystem emitter)
		{
			var emissionModule = emitter.emission;
			emissionModule.enabled = false;
		}

		/// <summary>
		/// One-shot effect at a fractional grid position, destroyed after two seconds.
		/// </summary>
		private static void SpawnBuildFx(GridPosF pos)
		{
			WorldPos wPos = Game.ctx.board.grid.GridPosFToWorldPos(pos);

			var buildParticle = MakeVfxEmitter(VfxType.BuildFx);
			buildParticle.transform.localPosition = new Vector3(wPos.x, wPos.y, 0);
			var part = buildParticle.GetComponent<ParticleSystem>();
			part.Play();
			Object.Destroy(buildParticle, 2f);
		}

		/// <summary>
		/// Spawns build effects along the bottom edge only when the template opts in with
		/// insertvfx.
		/// </summary>
		public static void MaybeSpawnBuildFx(EntityTemplate template, GridPos pos)
		{
			var pls = template.placement;
			if (!pls.insertvfx)
			{
				return;
			}
			var size = pls.size;
			
			// Emitters sit every two cells. Width 4 gives x = 1 and 3; width 3 gives 0.5 and 2.5.
			var xStart = MathUtil.IsEven(size.x) ? 1.0f : 0.5f;
			var xTot = size.x;
			for (float x = xStart; x < xTot; x+=2.0f)
			{
				// Raised slightly above the footprint origin row.
				SpawnBuildFx(((GridPosF)pos).Add(x, 0.05f));
			}
		}

	}
}
