using Game.Systems.Events;
using Game.Session.Entities.Config;
using UnityEngine;
using System;
using System.Collections.Generic;
using Game.Services;
using Game.Session.Entities;
using Game.Session.Sim;

namespace Game.Session.Board
{
	public class BoardManager : BaseManager, ISaveLoadObserver, ISaveLoadProvider
	{
		public static readonly GridPos BACKDROP_MARGIN = new GridPos(20, 7);
		public static readonly GridPos VIEWPORT_MARGIN = new GridPos(10, 5);

		public Grid grid;
		public SpaceTracker space;
		public RangeTracker ranges;
		public Heatmaps heatmaps;
		public GridDebugger debug;
		public NavManager nav;
		public PeepTracker peeppos;

		public Entity selected { get; private set; }

		public BoardManager()
		{
		}

        public override void Initialize(SessionContext ctx)
		{
			base.Initialize(ctx);
			// The sub-managers are initialized in this order and released in reverse in Release,
			// so a later one can rely on the earlier ones during its setup and teardown.
			grid		= SubInit(this, new Grid());
			space		= SubInit(this, new SpaceTracker());
			ranges		= SubInit(this, new RangeTracker());
			heatmaps	= SubInit(this, new Heatmaps());
			debug		= SubInit(this, new GridDebugger());
			nav			= SubInit(this, new NavManager());
			peeppos		= SubInit(this, new PeepTracker());
		}

		public override void Release()
		{
			// Each field keeps the released instance that SubRelease returns, rather than being
			// set to null.
			peeppos		= SubRelease(this, peeppos);
			nav			= SubRelease(this, nav);
			debug		= SubRelease(this, debug);
			heatmaps	= SubRelease(this, heatmaps);
			ranges		= SubRelease(this, ranges);
			space		= SubRelease(this, space);
			grid		= SubRelease(this, grid);
			base.Release();
		}

        public override void Update()
        {
            base.Update();
			space.Update();
			nav.Update();
			debug.Update();
        }

        public override List<Type> GetManagerDependencies()
        {
            return new List<Type> { typeof(GameClock) };
        }

		/// <summary>
		/// Selecting first deselects the current entity, so at most one entity holds selection.
		/// Passing null only deselects.
		/// </summary>
		public void DoSelect(Entity e)
		{
			if (selected != null)
				DoDeselect(selected);

			selected = e;

			if (selected != null)
			{
				selected.components.selection.OnSelected(this);
			}
		}

		public void DoDeselect(Entity e)
		{
			// Ignores any entity that is not the current selection.
			if (e == selected && selected != null)
			{
				selected.components.selection.OnDeselected(this);
				selected = null;
			}
		}

		public void DoDeselectAll()
		{
			DoSelect(null);
		}

		public Entity CreateEntity(EntityTemplate template, GridPos gridpos, bool enabled = true, Action<Entity> preprocessor = null)
		{
			return CreateEntity(template, Game.ctx.board.grid.GridPosToWorldPos(gridpos), enabled, preprocessor);
		}

		public Entity CreateEntity(EntityTemplate template, GridPosF gridpos, bool enabled, Action<Entity> preprocessor = null)
		{
			return CreateEntity(template, Game.ctx.board.grid.GridPosFToWorldPos(gridpos), enabled, preprocessor);
		}

		/// <summary>
		/// The preprocessor runs before placement and enabling, so it can adjust the entity before
		/// it appears on the board.
		/// </summary>
		public Entity CreateEntity(EntityTemplate template, WorldPos worldpos, bool enabled = true, Action<Entity> preprocessor = null)
		{
			var entity = Game.ctx.entityman.CreateByTemplate(template);
			preprocessor?.Invoke(entity);
			return InsertEntityIntoGameBoard(entity, worldpos, enabled);
		}

		public Entity CreateEntity(string templatename, GridPos gridpos, bool enabled = true, Action<Entity> preprocessor = null)
		{
			return CreateEntity(templatename, Game.ctx.board.grid.GridPosToWorldPos(gridpos), enabled, preprocessor);
		}

		public Entity CreateEntity(string templatename, WorldPos worldpos, bool enabled, Action<Entity> preprocessor = null)
		{
			var entity = Game.ctx.entityman.CreateByName(templatename);
			preprocessor?.Invoke(entity);
			return InsertEntityIntoGameBoard(entity, worldpos, enabled);
		}

		Entity InsertEntityIntoGameBoard(Entity entity, WorldPos worldpos, bool enabled)
		{
			// The entity is moved into place before being enabled, so it is never enabled at its
			// creation position.
			entity.components.placement.MoveWorld(worldpos);
			entity.enabled = enabled;
			return entity;
		}

		public void DestroyEntity(Entity entity, bool playerInitiated, string debug)
		{
			// A null entity, or one whose config is gone because it was already destroyed, is
			// logged and ignored, which makes repeated destroys harmless.
			if (entity == null || entity.config == null)
			{
				var str = (entity != null) ? "destroyed" : "null";
				Logger.Warning(string.Format("Tried to destroy an entity that is {0}, shutdown = {1}, debug = {2}", str, !playerInitiated, debug));
				return;
			}

			// Any destroy the player did not start is treated as a shutdown: no events are sent,
			// and the shutdown flag is passed to placement removal and the entity manager.
			var shutdown = !playerInitiated;
			// Template, id and position are captured first, because the after-destroy event needs
			// them once the entity is gone.
			var template = entity.config.template;
			var id = entity.id;
			var pos = entity.data.placement.gridpos;

			// NOTE: We have to send this event BEFORE the entity is destroyed
			// so that the client can process the entity event
			if (!shutdown)
				Game.ctx.events.SendImmediate(GameEventType.EntityBeforeDestroyedByPlayer, id, pos);

			// Immediately disable to prevent further simulation on the entity while we set up the destroy
			entity.enabled = false;

			// Placement is removed before the entity manager destroys the entity, so board cells
			// stop referring to it first.
			entity.components.placement.Remove(shutdown);
			Game.ctx.entityman.DestroyEntity(entity, shutdown);

			if (!shutdown)
				Game.ctx.events.Send(GameEventType.EntityAfterDestroyedByPlayer, id, pos, template);
		}

		/// <summary>
		/// Destroys every unit and wall referenced by grid cells. An entity spanning several cells
		/// may be found again after its first destroy, and that later call only logs a warning.
		/// </summary>
		public void ClearGameBoardOnShutdown()
		{
			var eman = Game.ctx.entityman;

			grid.ForEachGridCell(cell => 
			{
				if (cell.hasUnit)
				{
					var entity = eman.Find(cell.unitId);
					DestroyEntity(entity, playerInitiated:false, debug:"shutdown-unit");
				}

				if (cell.hasWall)
				{
					var entity = eman.Find(cell.wallId);
					DestroyEntity(entity, playerInitiated:false, debug:"shutdown-wall");
					// The wall id is cleared here explicitly, separately from placement removal.
					cell.ClearWallId();
				}
			});
		}

		public static Rect GenerateViewportBounds()
		{
			var float_CellSize = Grid.CELLSIZE;
			var grid = Game.ctx.board.grid;
			var margin = VIEWPORT_MARGIN;

			// The rectangle spans the map grown by the margin on every side, in world units. For
			// example, mapleft 0, mapwidth 30 and a margin x of 10 give x = -10 cells and width 50
			// cells, each multiplied by CELLSIZE.x.
			return new Rect((grid.mapleft - margin.x) * float_CellSize.x,
				(grid.mapbottom - margin.y) * float_CellSize.y,
				(grid.mapwidth + margin.x * 2) * float_CellSize.x,
				(grid.mapheight + margin.y * 2) * float_CellSize.y);
		}

		/// <summary>
		/// Same construction as the viewport bounds, but with the wider backdrop margin of 20 by 7
		/// cells.
		/// </summary>
		public static Rect GenerateBackdropBounds()
		{
			var float_CellSize = Grid.CELLSIZE;
			var grid = Game.ctx.board.grid;
			var margin = BACKDROP_MARGIN;

			return new Rect((grid.mapleft - margin.x) * float_CellSize.x,
				(grid.mapbottom - margin.y) * float_CellSize.y,
				(grid.mapwidth + margin.x * 2) * float_CellSize.x,
				(grid.mapheight + margin.y * 2) * float_CellSize.y);
		}

		internal void DrawDebug()
		{
			if (debug != null)
				debug.OnPostRender();
		}

        #region Implementation of ISaveLoadObserver

        public void OnBeforeSave()
        {
            // Forwards save and load notifications to every member of this manager that implements
            // ISaveLoadObserver.
            SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, delegate (System.Reflection.MemberInfo member, ISaveLoadObserver observer)
            {
                observer.OnBeforeSave();
            });
        }

        public void OnAfterLoad()
        {
            SaveLoadUtils.ForEachOfType<ISaveLoadObserver>(this, delegate (System.Reflection.MemberInfo member, ISaveLoadObserver observer)
            {
                observer.OnAfterLoad();
            });
        }

        #endregion

        #region Implementation of ISaveLoadProvider

        public System.Collections.Hashtable Save()
        {
            return SaveLoadUtils.SaveMembersByName(this);
        }

        public void Load(System.Collections.Hashtable data)
        {
            SaveLoadUtils.LoadMembersByName(this, data);
        }
        #endregion
    }
}
