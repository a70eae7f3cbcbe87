using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game.Util;
using Game.Session.Board;
using Range = Game.Session.Board.Range;
using Game.Services.Settings;
using Game.Session.Entities;
using Game.Entities.Config;
using MideTra.Utils;

namespace Game.Session.Sim
{
	/// <summary>
	/// This class manages the display of infrastructure in the room.
	/// </summary>
	public class InfraDisplay
	{
		Dictionary<string, ObjectPoolResettable<GameObject>> _pipepools; // infra type prefab names to pipe pool, for use by pipelayer

		Dictionary<RangeType, List<GameObject>> _pipetypes; // all pipes per infra type

		/// <summary>
		/// Holds one list per utility type, keyed by the caller objects that asked for it. Because
		/// List.Add allows duplicates, a caller that enables a type twice has to disable it twice.
		/// </summary>
		Dictionary<RangeType, List<System.Object>> _pipeshowers; // all pipes per infra type, and all the classes that say we should be showing that type

		GameObject _pipelayer;
		GameObject _bg;

		RangeTracker _ranges;
		Grid _grid;

		List<PipeOverride> _overrides; // overrides tell us to show pipes at certain times

		List<System.Object> _showers; // all things that say we should be showing the overlay

		const float PENSIZE = 5f;

		System.Action _setoverridecallback = delegate { };
		System.Action _clearoverridecallback = delegate { };

		Color[] tmp_colors = new Color[4];



		public bool ShowingPipe(RangeType pipeType, System.Object shower)
		{
			return _pipeshowers[pipeType].Contains(shower);
		}

		private bool _hasoverride
		{
			get
			{
				return _overrides.Count > 0;
			}
		}

		public RangeType overridetype
		{
			get
			{
				// Returns the last type of the newest override, or RangeType.TOTAL when there is
				// no override. If the newest override was set with no types, Last() throws.
				return _overrides.Count > 0 ? _overrides.Last()._pipeoverrides.Last() : RangeType.TOTAL;
			}
		}

		public bool ShowingOverlay(System.Object shower)
		{
			return _showers.Contains(shower);
		}

		public bool showing
		{
            get
            {
				return _showers.Count > 0 || _hasoverride;
            }
        }
		
		public bool ShowingAllPipes(System.Object shower)
		{
			return ShowingPipe(RangeType.UtilPower, shower) &&
				ShowingPipe(RangeType.UtilPhone, shower) &&
				ShowingPipe(RangeType.UtilCable, shower) &&
				ShowingPipe(RangeType.UtilWater, shower) &&
				ShowingPipe(RangeType.UtilGas, shower) &&
				ShowingPipe(RangeType.UtilHVAC, shower);
		}

		/// <summary>
		/// While any override exists, only the newest override decides visibility and per-caller
		/// requests are ignored. For example, with an override of [UtilWater] on the stack, power
		/// stays hidden even if a caller enabled it.
		/// </summary>
		public bool PipeHasShowersOrIsOverride(RangeType pipetype)
		{
			bool hasshowers = (!this._hasoverride && this._pipeshowers[pipetype].Count > 0) ||
				(this._hasoverride && this._overrides.Last()._pipeoverrides.Contains(pipetype));
			return hasshowers;
		}

		public InfraDisplay()
		{

		}

		ObjectPoolResettable<GameObject> MakePipePool(string prefabname)
		{
			var pool = new ObjectPoolResettable<GameObject>();
			pool.Initialize(
				delegate { return UnityEngine.Object.Instantiate(Resources.Load(prefabname)) as GameObject; },
				delegate(GameObject obj) { obj.SetActive(false); }
			);
			return pool;
		}


		public void Initialize()
		{
			_pipepools = new Dictionary<string, ObjectPoolResettable<GameObject>>();

			var pipedefs = Game.serv.globals.settings.infra.pipes;
			for (int i = 0; i < pipedefs.Count; i++)
			{
				var def = pipedefs[i];
				_pipepools[def.prefabname] = MakePipePool(def.prefabname);
			}

			_ranges = Game.ctx.board.ranges;
			_grid = Game.ctx.board.grid;

			_showers = new List<System.Object>(); // where to list the dependents
			// Only these six types have entries, so ShowingPipe, EnablePipe and DisablePipe throw
			// KeyNotFoundException for any other RangeType.
			_pipeshowers = new Dictionary<RangeType, List<object>>(new RangeTypeComparer()) // which dependents are asking for each type
			{
				{ RangeType.UtilCable, new List<System.Object>() },
				{ RangeType.UtilGas, new List<System.Object>() },
				{ RangeType.UtilPhone, new List<System.Object>() },
				{ RangeType.UtilPower, new List<System.Object>() },
				{ RangeType.UtilWater, new List<System.Object>() },
				{ RangeType.UtilHVAC, new List<System.Object>() },
			};
			_overrides = new List<PipeOverride>();
			
			_pipetypes = new Dictionary<RangeType, List<GameObject>>(new RangeTypeComparer()) // what actual pipe gameobjects are in play per type
			{
				{ RangeType.UtilCable, new List<GameObject>() },
				{ RangeType.UtilGas, new List<GameObject>() },
				{ RangeType.UtilPhone, new List<GameObject>() },
				{ RangeType.UtilPower, new List<GameObject>() },
				{ RangeType.UtilWater, new List<GameObject>() },
				{ RangeType.UtilHVAC, new List<GameObject>() },
			};

			_pipelayer = new GameObject("Pipe Layer");
			// GenerateAllPipes creates _bg, and SetOverlayDisplay dereferences it, so these two
			// calls must stay in this order.
			GenerateAllPipes();
			SetOverlayDisplay(false);
		}
		/// <summary>
		/// After Release every collection is null, so Initialize has to run again before the
		/// display can be used. The background is destroyed inside RemoveAllPipes, so that call
		/// must come before the layer is destroyed.
		/// </summary>
		public void Release()
		{
			// remove pipes from pipelayer
			RemoveAllPipes();

			UnityEngine.Object.Destroy(_pipelayer);
			_pipelayer = null;
			_pipetypes = null;
			_grid = null;
			_ranges = null;

			// release all the pipe object pools
			foreach (var pool in _pipepools.Values)
			{
				pool.Release();
			}

			_pipepools = null;
			_showers = null;
			_pipeshowers = null;
			_setoverridecallback = null;
			_clearoverridecallback = null;
		}

		public void ShowOverlay(System.Object shower)
		{
			_showers.Add(shower);
			SetOverlayDisplay(true);
		}

		public void ShowOverlayAndAllPipes(System.Object shower)
		{
			// Calling this twice adds the caller twice, and HideOverlayAndAllPipes removes only
			// one copy, so the overlay stays up.
			_showers.Add(shower);
			SetOverlayDisplay(true);
			EnableAllPipes(shower);
		}

		public void HideOverlay(System.Object shower)
		{
			_showers.Remove(shower);
			if (!showing)
			{
				SetOverlayDisplay(false);
			}
		}

		public void HideOverlayAndAllPipes(System.Object shower)
		{
			// Pipes are dropped before the caller is removed. If no caller is left,
			// SetOverlayDisplay(false) then hides every pipe regardless.
			DisableAllPipes(shower);
			_showers.Remove(shower);
			if (!showing)
			{
				SetOverlayDisplay(false);
			}
		}

		public void ToggleOverlay(System.Object shower)
		{
			if (_showers.Contains(shower))
			{
				HideOverlay(shower);
			}
			else
			{
				ShowOverlay(shower);
			}
		}
		
		public void ToggleOverlayAndAllPipes(System.Object shower)
		{
			if (_showers.Contains(shower))
			{
				HideOverlayAndAllPipes(shower);
			}
			else
			{
				ShowOverlayAndAllPipes(shower);
			}
		}

		public void EnablePipe(RangeType pipetype, System.Object shower)
		{
			List<System.Object> showers = _pipeshowers[pipetype];
			showers.Add(shower);
			// While an override is active that excludes this type, the request is recorded but
			// nothing is shown. It takes effect once the override is cleared.
			if (PipeHasShowersOrIsOverride(pipetype))
			{
				SetPipeDisplay(true, pipetype);	
			}
		}

		public void EnableAllPipes(System.Object shower)
		{
			// force it on, regardless of current state regardless of override
			foreach (RangeType pipetype in _pipeshowers.Keys.ToArray())
			{
				if (!ShowingPipe(pipetype, shower))
				{
					EnablePipe(pipetype, shower);
				}
			}
		}

		public void DisablePipe(RangeType pipetype, System.Object shower)
		{
			List<System.Object> showers = this._pipeshowers[pipetype];
			showers.Remove(shower);
			// Hiding happens only when no other caller still wants this type and no override names
			// it.
			if (!this.PipeHasShowersOrIsOverride(pipetype))
			{
				this.SetPipeDisplay(false, pipetype);	
			}
		}

		public void DisableAllPipes(System.Object shower)
		{
			// force it off, regardless of current state
			foreach (RangeType pipetype in _pipeshowers.Keys.ToArray())
			{
				if (ShowingPipe(pipetype, shower))
				{
					DisablePipe(pipetype, shower);
				}
			}
		}

		public void TogglePipe(RangeType pipeType, System.Object shower)
		{
			if (ShowingPipe(pipeType, shower))
			{
				DisablePipe(pipeType, shower);
			}
			else
			{
				EnablePipe(pipeType, shower);
			}
		}

		public void ToggleAllPipes(System.Object shower)
		{
			if (ShowingAllPipes(shower))
			{
				DisableAllPipes(shower);
			}
			else
			{
				EnableAllPipes(shower);
			}
		}

		/// <summary>
		/// Overrides form a stack, and only the last one added counts. Passing no types leaves the
		/// override with an empty array, and overridetype then throws.
		/// </summary>
		public void SetPipeOverride(System.Object overrider, params RangeType[] pipetypes)
		{
			_overrides.Add(new PipeOverride
			{
				_overrider     = overrider,
				_pipeoverrides = pipetypes
			});
			SetOverlayDisplay(true);

			_setoverridecallback();
		}

		public void ClearPipeOverride(System.Object overrider)
		{
			// Removes every override this overrider added. The display is then recomputed from the
			// remaining showers and overrides.
			_overrides.RemoveAll(pipeoverride => { return pipeoverride._overrider == overrider; });
			// Reference equality is used, so the overrider must be the same instance that was
			// passed to SetPipeOverride.
			this.SetOverlayDisplay(showing);

			if (!_hasoverride)
			{
				_clearoverridecallback();
			}
		}

		public void RegisterSetOverrideCallback(System.Action callback)
		{
			_setoverridecallback += callback;
		}
		public void DeregisterSetOverrideCallback(System.Action callback)
		{
			_setoverridecallback -= callback;
		}
		public void RegisterClearOverrideCallback(System.Action callback)
		{
			_clearoverridecallback += callback;
		}
		public void DeregisterClearOverrideCallback(System.Action callback)
		{
			_clearoverridecallback -= callback;
		}

		private void SetOverlayDisplay(bool showpipes)
		{
			if (!showpipes)
			{
				SetAllPipesDisplay(false);
			}
			else 
			{
				// Even while showing, each type is decided on its own. A type with no showers and
				// no override is hidden here.
				foreach (RangeType pipetype in _pipetypes.Keys.ToArray()) 
				{
					SetPipeDisplay(PipeHasShowersOrIsOverride(pipetype), pipetype);
				}
			}

			_bg.SetActive(showpipes);
		}


		private void SetPipeDisplay(bool showpipes, RangeType pipeType)
		{
			List<GameObject> pipes = _pipetypes[pipeType];
			for (int i = 0, count = pipes.Count; i < count; ++i)
			{
				pipes[i].SetActive(showpipes);
			}
			// Closets that provide several utilities stay in front if any of their provided types
			// is still visible. This applies even when the type being changed has just been
			// hidden.
			IEnumerable<Entity> entities = Game.ctx.entityman.GetAllEntities().Where( entity => entity.components.closet != null).Where( entity => entity.components.closet.ProvidesUtilityOfType(pipeType) );
			foreach (Entity entity in entities)
			{
				bool pushtofront = showpipes;
				foreach(var provision in entity.components.closet.config.provides)
				{
					if (PipeHasShowersOrIsOverride(provision.type))
					{
						// one of the needed pipes means we have pipe is active
						pushtofront = true;
					}
				}

				entity.components.closet.PushToFront(pushtofront);
			}
		}

		private void SetAllPipesDisplay(bool showpipes)
		{
			foreach(var pipetype in InfrastructureManager.ALL_PIPE_TYPES)
			{
				SetPipeDisplay(showpipes, pipetype);
			}
		}

		internal void RegeneratePipes(RangeType type)
		{
			RemovePipes(type);
			GeneratePipes(type);
		}
		internal void RegenerateAllPipes()
		{
			var pipedefs = Game.serv.globals.settings.infra.pipes;
			for (int i = 0; i < pipedefs.Count; i++)
			{
				var def = pipedefs[i];
				RemovePipes(def.type);
			}
			GenerateAllPipes();
		}

		private void GenerateAllPipes()
		{
			InfraSettings infrasettings = Game.serv.globals.settings.infra;
			if (_bg == null)
			{
				_bg = GenerateBackground(infrasettings.overlayprefab);
				_bg.transform.SetParent(_pipelayer.transform);
			}
			var pipedefs = Game.serv.globals.settings.infra.pipes;
			for (int i = 0; i < pipedefs.Count; i++)
			{
				var def = pipedefs[i];
				GeneratePipes(def.type);
			}
		}

		private void GeneratePipes(RangeType type)
		{
			bool hassupply = false;
			// Without a sim infra instance, every pipe is tinted as unsupplied.
			if (Game.ctx.sim.infra != null) {
				hassupply = Game.ctx.sim.infra.stats.alldata[type].available > 0;
			}
			bool show = PipeHasShowersOrIsOverride(type);

			InfraPipeDefinition pipedef = Game.serv.globals.settings.infra.FindPipeDef(type);

			List<Floor> floors = _ranges.GetAllFloorsUnsafe();
			for (int j = 0, countj = floors.Count; j < countj; ++j)
			{
				List<Range> ranges = floors[j].GetRangesUnsafe(type);
				for (int k = 0, countk = ranges.Count; k < countk; ++k)
				{
					GeneratePipeForRange(pipedef, ranges[k], hassupply, show);
					// for each node in this range, if it has connectors up, generate that line
					List<RangeNode> nodes = ranges[k].nodes;
					for (int l = 0, countl = nodes.Count; l < countl; ++l)
					{
						List<RangeConnector> connectordowns = nodes[l].connectors;
						for (int m = 0, countm = connectordowns.Count; m < countm; ++m)
						{
							// this goes down from top layer to bottom layer in same node, and generates a pipe between the two layers
							GeneratePipeForConnector(pipedef, connectordowns[m], hassupply, show);
						}
					}
				}
			}
		}
		private void GeneratePipeForRange(InfraPipeDefinition def, Range range, bool hassupply, bool show)
		{
			WorldPos left = _grid.GridPosToWorldPos(new GridPos(range.left, range.y));
			WorldPos right = _grid.GridPosToWorldPos(new GridPos(range.right, range.y));
			// The horizontal line is widened by PENSIZE on each side so that it overlaps the
			// vertical connectors at its ends. For example, left.x=100 and right.x=200 give
			// x=95+dx and width 110.
			Rect size = new Rect(left.x + def.dx - PENSIZE, left.y + def.dy, right.x - left.x + PENSIZE * 2, PENSIZE);
			GeneratePipe(def, size, range.infraactive, hassupply, show);
		}
		private void GeneratePipeForConnector(InfraPipeDefinition def, RangeConnector conn, bool hassupply, bool show)
		{
			WorldPos up = _grid.GridPosToWorldPos(conn.upper.pos);
			WorldPos down = _grid.GridPosToWorldPos(conn.lower.pos);
			// A connector takes its connected state from the range that is at or above PIPE_FLOOR.
			Range floor = conn.lower.pos.y < InfrastructureManager.PIPE_FLOOR ? conn.upper.range : conn.lower.range;
			Rect size = new Rect(down.x + def.dx, down.y + def.dy, PENSIZE, up.y - down.y);
			this.GeneratePipe(def, size, floor.infraactive, hassupply, show);
		}

		private Color[] SetTmpColors(Color c)
		{
			for (int i = 0, length = tmp_colors.Length; i < length; ++i)
			{
				tmp_colors[i] = c;
			}
			return tmp_colors;
		}

		private GameObject GenerateBackground(string prefabname)
		{
			UnityEngine.Object prefab = Resources.Load(prefabname);
			var go = UnityEngine.Object.Instantiate(prefab) as GameObject;
			BackdropManager.ResizeGameObjectToMatchRect(go, BoardManager.GenerateBackdropBounds());
			go.SetActive(false);
			return go;
		}

		private void GeneratePipe(InfraPipeDefinition def, Rect size, bool connected, bool hasSupply, bool show)
		{
			ObjectPoolResettable<GameObject> pool = this._pipepools.FindOrNull(def.prefabname);
			var go = pool.Allocate();
			// set up position, scale, and rotation of line
			Vector3 pos;
			Vector3 scale;
			// Lines are classed by height. Horizontal lines are always PENSIZE (5) tall, while
			// connectors span the floor gap. This test assumes that gap is more than 15 units.
			var vertical = size.height > 15;
			if (vertical)
			{
				// special handling because the pipe is vertical
				float holeradius = (def.thickness - 1) * (PENSIZE / 2);
				pos = new Vector3(size.center.x - holeradius, size.center.y - holeradius, AnimationEntry.FindDepth(AnimationLayer.Pipes));
				scale = new Vector3(size.width * def.thickness, size.height, 1);
			}
			else
			{
				pos = new Vector3(size.center.x, size.center.y, AnimationEntry.FindDepth(AnimationLayer.Pipes));
				scale = new Vector3(size.width, size.height * def.thickness, 1);
			}
			go.transform.position = pos;
			go.transform.localScale = scale;
			go.transform.SetParent(_pipelayer.transform);
			// determine coloring of pipe
			var tintcolor = new Color(hasSupply && connected ? 1 : 0, !vertical ? 0 : 1, 1);
			var infrapipe = go.GetComponent<PipeContext>();
			infrapipe.infraconnected = connected;
			// The same buffer is reused for every pipe, which assumes the meshes have four
			// vertices.
			go.GetComponent<MeshFilter>().mesh.colors = SetTmpColors(tintcolor);
			go.SetActive(show);
			// This Add is an extension on the dictionary of lists that appends the object to the
			// list for the type.
			this._pipetypes.Add(def.type, go);
		}

		private void RemoveAllPipes()
		{
			var keysref = new List<RangeType>(_pipetypes.Keys);
			foreach (var type in keysref)
			{
				RemovePipes(type);
			}
			_bg.transform.SetParent(null);
			UnityEngine.Object.Destroy(_bg);
			_bg = null;
		}

		private void RemovePipes(RangeType type)
		{
			InfraPipeDefinition def = Game.serv.globals.settings.infra.FindPipeDef(type);
			ObjectPoolResettable<GameObject> pipepool = this._pipepools.FindOrNull(def.prefabname); // every pipe object is part of a pipe pool. This is a reference to the one this object belongs to.
			List<GameObject> lineset = this._pipetypes.FindOrNull(type);
			// Freeing a pipe returns it to its prefab's pool. The pool's reset callback
			// deactivates it.
			for (int i = 0, count = lineset.Count; i < count; ++i)
			{
				GameObject line = lineset[i];
				// return line to pool to be reused later
				pipepool.Free(line);
			}
			lineset.Clear();
		}

		private class PipeOverride
		{
			public System.Object _overrider;
			public RangeType[] _pipeoverrides = new RangeType[]{ };

			public PipeOverride()
			{
			}
		}
	}

	public class InfraStats
	{
		public class Data
		{
			public RangeType type;
			public float available;
			public float needed;
			public float claimed;

			public Data(RangeType type)
			{
				this.type = type;
				this.Reset();
			}

			public void Reset()
			{
				available = needed = claimed = 0f;
			}
		}
		private static List<Entity> tmp_entities = new List<Entity>(1024);

		public Dictionary<RangeType, Data> alldata;

		public void Initialize()
		{
			alldata = new Dictionary<RangeType, Data>(new RangeTypeComparer());
			foreach (var type in InfrastructureManager.ALL_PIPE_TYPES)
			{
				alldata.Add(type, new Data(type));
			}
		}

		public void Release()
		{
			alldata.Clear();
			alldata = null;
		}

		public float GetAvailable(RangeType type)
		{
			return alldata[type].available;
		}

		public float GetNeeded(RangeType type)
		{
			return alldata[type].needed;
		}

		public float GetClaimed(RangeType type)
		{
			return alldata[type].claimed;
		}

		public void RecomputeAvailable()
		{
			// clear
			foreach (var data in alldata.Values)
			{
				data.available = 0;
			}

			// Traverse all units, asking each one what utilities it provides. 
			IDictionary<int,Entity> all = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe();
			foreach( var kvp in all )
			{
				Entity entity = kvp.Value;
				// Unbuilt closets supply nothing.
				if ( entity.config.closet != null && entity.config.closet.provides != null && (!entity.components.placement.NeedsToBeBuilt()) )
				{
					var provides = entity.config.closet.provides;
					foreach ( var pair in provides )
					{
						float val = pair.ComputeProvides(entity);
						var data = alldata[pair.type];

						data.available += val;
					}
				}
			}
			// Claims depend on what is available, so they are recomputed each time the supply
			// changes.
			this.RecomputeNeededAndClaimed();
		}

		public void RecomputeNeededAndClaimed()
		{
			// get all Units, and sort them based on how close they are to the surface
			tmp_entities = this.FindUnitsSortedByDistanceFromGround(tmp_entities);

			this.RecomputeNeededAndClaimed(tmp_entities);
			// The static buffer is cleared so it does not keep entities alive between passes.
			tmp_entities.Clear();
		}

		private void RecomputeNeededAndClaimed(List<Entity> list)
		{
			foreach (var data in alldata.Values)
			{
				data.needed = 0;
				data.claimed = 0;
			}

			// go through the sorted list in order; testing against available and claimed utilities, and update the classes appropriately
			foreach (var entity in list)
			{
				// Let the units reset their claimed utilities
				entity.components.unit.ResetClaimedUtilities();

				// loop through the units
				this.TryClaimUnclaimedUtilities(entity);
			}
		}

		public void TryClaimUnclaimedUtilities(Entity entity)
		{
			foreach (var need in entity.config.unit.needutilities)
			{
				var claimedvalue = entity.components.unit.GetUtilityClaimed(need.type);
				// Only needs with nothing claimed are retried. A successful claim is all or
				// nothing, so a nonzero value means the need is already met.
				if (claimedvalue == 0)
				{
					var claimed = TryClaimUtility(entity, need);
					entity.components.unit.SetUtilityClaimed(need.type, claimed);
				}
			}
		}
		private float TryClaimUtility(Entity entity, UtilityValuePair entry)
		{
			// check utilities
			var data = alldata[entry.type];
			var amount = entry.value;

			// Needed is increased by all units that need the service, whether they get it or not
			data.needed += amount;

			if (entity.components.placement.NeedsToBeBuilt())
			{
				// need to have been built before we can consider it an alternative.
				return 0;
			}

			if (!entity.components.unit.IsConnectedToUtilities(entry.type))
			{
				// Building isn't connected to the utilities of this kind
				return 0;
			}

			// find available amount of loop's type
			var availableleft = data.available - data.claimed;
			if (availableleft >= amount)
			{
				// enough is available to stock the whole appliance
				data.claimed += amount;
				return amount;
			}
			else
			{
				// Otherwise, don't take what's left, because we don't want to claim said utilities from other units
				return 0;
			}
		}

		private List<Entity> FindUnitsSortedByDistanceFromGround(List<Entity> list)
		{
			list.Clear();

			// find all entities
			IDictionary<int, Entity> entities = Game.ctx.entityman.GetCachedUnitEntitiesUnsafe();
			foreach (var kvp in entities)
			{
				var entity = kvp.Value;
				// move entities that Needs utilities into list
				if (entity.config.unit.needutilities != null)
				{
					list.Add(entity);
				}
			}

			// create comparison to sort by whether they are on the ground floor, or higher up
			list.Sort(DistanceFromGroundComparison);

			// Return the sorted list
			return list;
		}

		/// <summary>
		/// Units sort by their distance from y=0, nearest first, whether above or below ground.
		/// Units at the same distance above and below ground compare as equal.
		/// </summary>
		private int DistanceFromGroundComparison(Entity a, Entity b)
		{
			var aheight = Math.Abs(a.data.placement.gridpos.y);
			var bheight = Math.Abs(b.data.placement.gridpos.y);
			var val = aheight - bheight;
			return val;
		}
	}
}
