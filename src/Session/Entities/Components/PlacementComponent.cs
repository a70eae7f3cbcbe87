using System;
using Game.Components;
using Game.Services;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Systems;
using Game.Systems.Events;
using Game.UI.Popups;
using Game.UI.Session;

namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Placement.
    /// </summary>
    public class PlacementComponent : BaseComponent
    {
        private const float TUTORIAL_CONSTR_HOURS = 0.1f;

        /// <summary>
        /// Repair task retries are throttled to once every four calendar hours of sim time while
        /// broken.
        /// </summary>
        private readonly float REPAIR_CHECK_FREQ_SECONDS = 4 * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
        private const string CONSTRUCTION_ANIMATION = "construction";
        private const string BROKEN_ANIMATION = "broken";

        private float _breakageHour = 0;
        private float _nextUpdateTs;

        public PlacementConfig config { get { return _baseConfig as PlacementConfig; } }
        public PlacementData data { get { return _entity.data.placement; } }

        public override void OnAfterEntityAdded(bool loaded)
        {
            base.OnAfterEntityAdded(loaded);
            // Spread breakdown checks across the day: each entity gets a fixed hour in [0, 24)
            // derived from its id, so the same entity always rolls at the same hour, e.g. a hash
            // float of 0.5 rolls at hour 12.
            _breakageHour = entity.components.ident.ConvertIdToHashFloat(123u) * 24f;

            if (loaded)
            {
                _entity.components.sprite.MoveAnimation(_entity.data.placement.worldpos);
                if (NeedsToBeBuilt())
                {
                    RefreshBuiltVisuals();
                }
            }
            UpdateBrokenVisuals();
        }
        public void Update()
        {
            if (Game.ctx.clock.DidLastFrameCrossHourOfDay(_breakageHour))
            {
                TryBreakStuff();
            }

            // A task is re-requested only if none is assigned or waiting, so a dropped or failed
            // repair gets queued again on the next check.
            if (IsBroken && Game.ctx.clock.elapsedSimSeconds > _nextUpdateTs)
            {
                _nextUpdateTs = Game.ctx.clock.elapsedSimSeconds + REPAIR_CHECK_FREQ_SECONDS;
                TryAddRepairTask();
            }
        }

        public void MoveGrid(GridPos gridpos)
        {
            WorldPos worldpos = Game.ctx.board.grid.GridPosToWorldPos(gridpos);
            MoveHelper(gridpos, worldpos);
        }

        public void MoveWorld(WorldPos worldpos)
        {
            GridPos gridpos = Game.ctx.board.grid.WorldPosToGridPos(worldpos);
            MoveHelper(gridpos, worldpos);
        }

        private void MoveHelper(GridPos gridpos, WorldPos worldpos)
        {
            PlacementData data = _entity.data.placement;
            bool changedGridpos = (gridpos.x != data.gridpos.x || gridpos.y != data.gridpos.y);
            bool changedWorldpos = (worldpos.x != data.worldpos.x || worldpos.y != data.worldpos.y);
            bool changed = changedGridpos || changedWorldpos;
            if (!changed)
            {
                // Position is not actually updating, don't bother processing the reset.
                return;
            }

            // Removal and insertion run together so grid, clearance and peep map all move in one
            // step.
            RemoveAndInsert(true, true, gridpos, worldpos, false);
            // Reads back the stored world position, which may have been snapped rather than the
            // requested one.
            _entity.components.sprite.MoveAnimation(data.worldpos);
        }

        public bool GetWorldPosition(out WorldPos pos)
        {
            if (entity.data.placement.inserted)
            {
                pos = entity.data.placement.worldpos;
                return true;
            }
            else
            {
                // Not in the grid: fall back to where the sprite is drawn and report false so
                // callers know it is not authoritative.
                pos = (WorldPos)entity.components.sprite.GetAnimationPosition();
                return false;
            }
        }

        public WorldPos? GetWorldPosition()
        {
            WorldPos pos;
            if (GetWorldPosition(out pos))
            {
                return pos;
            }
            return null;
        }

        /// <summary>
        /// Never null, because the fallback to the animation position is always on.
        /// </summary>
        public GridPos GetGridPosition() { return GetGridPosition(true).Value; }

        public GridPos? GetGridPosition(bool fallbackOnAnimationPosition)
        {
            if (entity.data.placement.inserted)
            {
                return entity.data.placement.gridpos;
            }

            if (fallbackOnAnimationPosition)
            {
                return Game.ctx.board.grid.WorldPosToGridPos((WorldPos)entity.components.sprite.GetAnimationPosition());
            }

            return null;
        }

        public bool GetFootprintCenter(out GridPosF pos, bool snaptofloor = true)
        {
            GridPos footprint = entity.config.placement.size;
            // Horizontal centre of the footprint; vertically 0 snaps to the floor line, e.g. a 4x2
            // footprint gives (2, 0) or (2, 1) unsnapped.
            GridPosF footprintCenter = new GridPosF((float)footprint.x * 0.5f, (float)footprint.y * (snaptofloor ? 0f : 0.5f));

            if (entity.data.placement.inserted)
            {
                pos = footprintCenter.Add(entity.data.placement.gridpos);
                return true;
            }
            GridPosF fpos = Game.ctx.board.grid.WorldPosToGridPosFSnapping( (WorldPos)entity.components.sprite.GetAnimationPosition());
            pos = footprintCenter.Add(fpos);
            return false;
        }

        public void ForEachFootprintPosition(Grid.GridPosFn proc, bool validateInsideGrid = false)
        {
            // Uses no animation fallback; a non-inserted entity has no footprint and is skipped
            // with a warning.
            GridPos? pos = GetGridPosition(false);
            if (!pos.HasValue)
            {
                Logger.Warning("Failed to iterate over footprint of " + entity.GetUniqueName());
                return;
            }
            config.ForEachFootprintPosition(Game.ctx.board.grid, pos.Value, proc, validateInsideGrid);
        }

        /// <summary>
        /// Returns true if our footprint is inside the grid at a given position
        /// </summary>
        public bool IsEntireFootprintInsideGrid(GridPos gridpos)
        {
            Grid grid = Game.ctx.board.grid;
            bool valid = true;
            _entity.config.placement.ForEachFootprintPosition(grid, gridpos, (pos) => {
                valid = valid && grid.IsGridPosValid(pos);
            });
            return valid;
        }

        public void Insert(GridPos gridpos)
        {
            RemoveAndInsert(false, true, gridpos, Game.ctx.board.grid.GridPosToWorldPos(gridpos), false);
        }

        /// <summary>
        /// Removes from the grid.  Should only be called during teardown.
        /// </summary>
        public void Remove(bool shutdown)
        {
            RemoveAndInsert(true, false, PlacementData.INVALID_GRID_POS, PlacementData.INVALID_POS_VECTOR, shutdown);
        }

        private void RemoveAndInsert(bool remove, bool insert, GridPos gridpos, WorldPos worldpos, bool shutdown)
        {
            Grid grid = Game.ctx.board.grid;
            // olddata is the live placement data, not a copy; every assignment below writes
            // straight into the entity's state.
            PlacementData olddata = _entity.data.placement;
            WorldPos oldworldpos = olddata.worldpos;
            // Captured before any insert so the peep map removal below uses the position the
            // entity actually occupied.
            bool oldInvalid = olddata.invalidpos;

            // Entities flagged invalidpos were never written into the grid footprint, so they must
            // not be removed from it either.
            if (remove && config.insertinmap && !_entity.data.placement.invalidpos)
            {
                // Clearance reservations are left alone during shutdown, the same as on insert.
                if (config.hasClearanceTypeOverrides && !shutdown)
                {
                    grid.MarkClearanceReservation(olddata.gridpos, _entity, false);
                }
                // Cleared before the footprint removal, so inserted is false whenever the entity
                // is not in the grid.
                olddata.inserted = false;
                grid.DoRemoveFromFootprint(olddata.gridpos, _entity, shutdown);
            }

            if (insert)
            {
                olddata.gridpos = gridpos;
                // Snapping entities always sit exactly on the grid cell, ignoring the world
                // position passed in.
                olddata.worldpos = config.snap ? grid.GridPosToWorldPos(gridpos) : worldpos;
                if (config.insertinmap && !_entity.data.placement.invalidpos)
                {
                    grid.DoInsertIntoFootprint(olddata.gridpos, _entity);
                    olddata.inserted = true;
                    if (config.hasClearanceTypeOverrides && !shutdown)
                    {
                        grid.MarkClearanceReservation(olddata.gridpos, _entity, true);
                    }
                }
            }

            if (config.usepeepmap)
            {
                GridPosF? oldgp = null;
                GridPosF? newgp = null;

                // The peep map gets null for a side that was invalid or not requested, so MovePeep
                // can express add-only, remove-only or a move.
                if (remove && !oldInvalid)
                {
                    oldgp =  grid.WorldPosToGridPosFSnapping(oldworldpos);
                }

                if (insert && !olddata.invalidpos)
                {
                    newgp = grid.WorldPosToGridPosFSnapping(olddata.worldpos);
                }

                Game.ctx.board.peeppos.MovePeep(entity, oldgp, newgp);
            }
        }

        public void StartBuilding(bool instant)
        {
            if (_entity.components.layoutswitcher != null)
            {
                _entity.components.layoutswitcher.SelectLayout(_entity.data.placement.gridpos);
            }

            // The instant path finishes at once and sends the construction finish event; otherwise
            // the event comes later from FinishBuilding.
            if (instant || Game.serv.globals.settings.cheats.forceinstantbuild)
            {
                _entity.data.placement.isbuilt = true;
                Game.ctx.events.Send(GameEventType.EntityConstructionFinish, _entity.id);
            }
            else
            {
                // Floors get a wallpaper build task, everything else a normal build task.
                SupportTaskType taskType = _entity.components.floor != null ? SupportTaskType.TaskBuildWall : SupportTaskType.TaskBuild;
                float hours = _entity.config.placement.buildhours;
                if (Game.serv.tutorial.IsAnyRunning)
                {
                    // During a tutorial build time is capped so construction does not stall the
                    // lesson.
                    hours = Math.Min(hours, TUTORIAL_CONSTR_HOURS);
                }
                Game.ctx.sim.support.AddNewTask(taskType, entity.id, hours);
            }

            MaybeClearWallpaper();
            MaybeHandleNav(config, _entity.data.placement.gridpos, true);
            // Runs after isbuilt is set so the construction layout matches the chosen path.
            RefreshBuiltVisuals();
        }

        private void MaybeHandleNav(PlacementConfig config, GridPos pos, bool building)
        {
            if (config.navigationoverride != null)
            {
                if (building)
                {
                    config.navigationoverride.DeleteNav(pos);
                }
                else
                {
                    config.navigationoverride.RestoreNav(pos);
                }
            }
        }

        public void ForceUnbuilt()
        {
            if (config.buildsite)
            {
                _entity.data.placement.isbuilt = false;
            }
        }

        public bool NeedsToBeBuilt()
        {
            return config.buildsite && !_entity.data.placement.isbuilt;
        }

        public bool NeedsBuiltInstantly()
        {
            return !NeedsToBeBuilt();
        }

        public void FinishBuilding()
        {
            // Floors can legitimately be finished again, so they are excluded from the warning.
            if (_entity.data.placement.isbuilt && _entity.config.floor == null)
            {
                Logger.Warning("Finishing already finished unit! LOC: " + _entity.data.placement.gridpos + " ENTITY " + _entity.GetUniqueName());
            }
            _entity.data.placement.isbuilt = true;
            RefreshBuiltVisuals();
            Game.ctx.events.Send(GameEventType.EntityConstructionFinish, _entity.id);
        }

        /// <summary>
        /// Only root floors update default wallpaper underneath the entity.
        /// </summary>
        private void MaybeClearWallpaper()
        {
            if (_entity.components.floor != null)
            {
                return;
            }

            if (_entity.config.placement.allowswallpaperunder)
            {
                return;
            }

            WallpaperConfig wallpaper = FloorUtil.FindWallpaperConfig(WallpaperConfig.NO_WALLPAPER_ID);
            ForEachFootprintPosition((pos) => {
                Game.ctx.board.grid.SetWallpaper(pos, wallpaper);
            });
        }

        private void RefreshBuiltVisuals()
        {
            if (_entity.components.floor != null)
            {
                GridCell cell = Game.ctx.board.grid.FindGridCellOrNull(_entity);
                Game.ctx.board.grid.UpdateWall(cell, true);
            }
            else
            {
                bool construction = !_entity.data.placement.isbuilt;
                _entity.components.sprite.ToggleLayout(LayoutType.Construction, construction);
            }
        }

        public bool DeleteEntity(bool performedByWorker)
        {
            PlacementConfig config = _entity.config.placement;
            // Captured before removal, because an instant remove destroys the entity and its
            // placement data.
            GridPos gridpos = _entity.data.placement.gridpos;
            bool success = false;

            if (performedByWorker || Game.serv.globals.settings.cheats.forceinstantdestroy)
            {
                InstantRemove();
                success = true;
            }
            else
            {
                success = ManualRemove();
            }

            if (success)
            {
                // Navigation is restored only when removal was actually accepted.
                MaybeHandleNav(config, gridpos, false);
            }
            return success;
        }

        private void InstantRemove()
        {
            Game.ctx.board.DestroyEntity(this.entity, true, "instant-remove");
        }

        /// <summary>
        /// Use this to pop up removal notifications without acting on them. May be used for
        /// the removal itself, or used for bulldozing with bulk refunds.
        /// </summary>
        /// <returns>True if removal is allowed (will delegate to the staff for some special cases)</returns>
        public bool ValidateRemoval()
        {
            BlockRemoveTest tester = config.blockremove;
            switch (tester) {
                case BlockRemoveTest.Always:
                    OkPopup.Show(Loc.Get(this.config.blockremoveloc));
                    return false;

                case BlockRemoveTest.Elevator:
                    // An elevator shaft segment may not be removed from the middle, leaving
                    // disconnected parts above and below.
                    GridPos above = GetGridPosition().Add(0, 1);
                    GridPos below = GetGridPosition().Add(0, -1);
                    bool elevatorAbove = !EmptyOrNotElevator(above);
                    bool elevatorBelow = !EmptyOrNotElevator(below);

                    bool blockRemove = elevatorAbove && elevatorBelow;
                    // On the ground floor any adjacent elevator blocks removal, so the bottom of a
                    // shaft stays in place.
                    bool blockGroundFloorRemovals = GetGridPosition().y == 0 && (elevatorAbove || elevatorBelow);

                    if (blockRemove || blockGroundFloorRemovals)
                    {
                        OkPopup.Show(Loc.Get(this.config.blockremoveloc));
                        return false;
                    }
                    break;

                case BlockRemoveTest.Never:
                    break;

                default:
                    Logger.Warning("Unknown block remove value: " + config.blockremove);
                    break;
            }
            return true;
        }

        private bool ManualRemove()
        {
            // Shows the block popup itself, so callers of ManualRemove need no extra message.
            bool allowed = ValidateRemoval();
            if (!allowed)
            {
                return false;
            }

            switch (this.config.onremove)
            {
                case RemoveType.Delete:
                    Game.ctx.sim.moveins.MoveOutAndReplaceWithTrash(this.entity, MoveOutType.DeletedNoTrash);
                    break;

                case RemoveType.Rubble:
                    Game.ctx.sim.moveins.MoveOutAndReplaceWithTrash(this.entity, MoveOutType.DeletedWithTrash);
                    break;

                case RemoveType.Evict:
                    if (this.entity.components.unit != null)
                    {
                        this.entity.components.unit.StartEviction();
                    }
                    break;

                case RemoveType.SpecialEvents:
                    // These special cases defer the actual removal to the owning component, which
                    // runs the callback once it accepts.
                    this.entity.components.eventspace.InterceptRemove(delegate {
                        Game.ctx.sim.moveins.MoveOutAndReplaceWithTrash(this.entity, MoveOutType.DeletedWithTrash);
                    });
                    break;

                case RemoveType.SpecialHotelRooms:
                    this.entity.components.hotelroom.InterceptRemove(delegate {
                        Game.ctx.sim.moveins.MoveOutAndReplaceWithTrash(this.entity, MoveOutType.DeletedWithTrash);
                    });
                    break;

                case RemoveType.SpecialFrontDesk:
                    Game.ctx.sim.hotel.InterceptRemoveFrontDesk(delegate {
                        Game.ctx.sim.moveins.MoveOutAndReplaceWithTrash(this.entity, MoveOutType.DeletedNoTrash);
                    });
                    break;

                default:
                    Logger.Error("Unknown removal type: " + this.config.onremove);
                    return false;
            }

            return true;
        }

        private bool EmptyOrNotElevator(GridPos pos)
        {
            Entity e = Game.ctx.board.grid.FindEntityOrNull(pos);
            return e == null || e.config.path == null || !e.config.path.isElevatorAny;
        }

        public void Relocate(GridPos pos)
        {
            GridPos old = entity.components.placement.GetGridPosition();
            MoveGrid(pos);
            // Trash goes on the old footprint, read before the move.
            MaybeAddTrash(old);

            // Build sites start construction again at the new spot, and existing workers and
            // residents are removed.
            if (config.buildsite)
            {
                ForceUnbuilt();
                StartBuilding(false);
                if (entity.components.workplace != null)
                {
                    entity.components.workplace.FireAllWorkers(false);
                }
                if (entity.components.residence != null)
                {
                    entity.components.residence.KillAllResidents(false);
                }
            }
        }

        private void MaybeAddTrash(GridPos gridpos)
        {
            if (config.onremove == RemoveType.Delete)
            {
                // No trash for delete
                return;
            }
            
            // Position validation is on, so footprint cells outside the grid get no trash.
            config.ForEachFootprintPosition(Game.ctx.board.grid, gridpos, (pos) => {
                Entity trash = Game.ctx.board.CreateEntity("trash-relocate", pos);
                Game.ctx.events.Send(GameEventType.TrashAdded, trash.id, pos); 
            }, true);
        }

        /// <summary>
        /// Randomly breaks an object based on breakage odds for that object type.
        /// </summary>
        private void TryBreakStuff()
        {
            if (Game.serv.tutorial.IsAnyRunning)
            {
                return;
            }

            // Unfinished build sites never break.
            if (_entity.components.placement.NeedsToBeBuilt())
            {
                return;
            }

            if (data.broken)
            {
                return;
            }

            float value = this._entity.data.ident.rng.GenerateFloat();
            float odds = config.breakage.Evaluate(_entity);
            // Odds are evaluated per entity; a roll of 0.3 against odds 0.25 leaves it intact.
            bool broken = value < odds;

            BreakOrFix(broken);
        }

        private void BreakOrFix(bool broken)
        {
            // Unchanged state returns early, so events and hints fire only on a real transition.
            if (data.broken == broken)
            {
                return;
            }
            data.broken = broken;

            UpdateBrokenVisuals();
            Game.ctx.events.Send(broken ? GameEventType.EntityBroken : GameEventType.EntityUnbroken, _entity.id);

            if (broken)
            {
                if (_entity.config.path != null)
                {
                    switch (_entity.config.path.type)
                    {
                        case PathModType.Elevator:
                        case PathModType.ElevatorWide:
                            OneTimeHintUtil.ShowHint("hints.broken.elevator", _entity);
                            break;
                        case PathModType.Escalator:
                            OneTimeHintUtil.ShowHint("hints.broken.escalator", _entity);
                            break;
                        default:
                            break;
                    }
                }
                else if (_entity.config.closet != null)
                {
                    Action centerOn = () => {
                        GridPosF gpos = (GridPosF)_entity.components.placement.GetGridPosition();
                        UnityEngine.Vector2 wpos = (UnityEngine.Vector2)gpos.ToWorldPos();
                        Game.serv.camera.SetPosition(wpos, true, 1f);
                    };
                    OneTimeHintUtil.ShowHint("hints.broken.meters", _entity);
                    Game.ctx.hud.tickers.Add(new UI.Session.HUD.TickerEntryText(UI.Session.HUD.TickerEntryText.ICON_INFO, 
                        Loc.Get("hints.broken.meters.ticker"), centerOn, 30f));
                }
            }
        }

        private void UpdateBrokenVisuals()
        {
            _entity.components.sprite.ToggleLayout(LayoutType.Broken, this.data.broken);

            VfxComponent vfx = _entity.components.vfx;
            if (vfx != null)
            {
                bool canSmoke = true;
                bool canSpark = _entity.components.closet != null;

                // Effects start only if none are showing, so repeated refreshes do not stack them.
                if (IsBroken && !vfx.IsShowing)
                {
                    if (canSmoke)
                    {
                        vfx.Show(VfxType.BrokenSmoke);
                    }
                    if (canSpark)
                    {
                        vfx.Show(VfxType.Sparks);
                    }
                }

                if (!IsBroken && vfx.IsShowing)
                {
                    vfx.HideAll();
                }
            }
        }

        public bool IsBroken { get { return _entity.data.placement.broken; } }

        public void Unbreak()
        {
            BreakOrFix(false);
        }

        public void DebugBreak()
        {
            BreakOrFix(true);
        }

        private void TryAddRepairTask()
        {
            bool hasTask = Game.ctx.sim.support.IsTargetTaskAssignedOrWaiting(SupportTaskType.TaskRepair, _entity.id);
            if (!hasTask)
            {
                Game.ctx.sim.support.AddNewTask(SupportTaskType.TaskRepair, _entity.id, config.repairhours);
            }
        }

        /// <summary>
        /// The sim command for creating a breakage event. Currently duplicative of natural breakage,
        /// except for ignoring RNG.
        /// </summary>
        /// <returns>False if we're already broken or non-viable</returns>
        internal bool DoEventBreakage()
        {
            bool needsbuilt = _entity.components.placement.NeedsToBeBuilt();

            if (needsbuilt || data.broken)
            {
                return false;
            }

            // Unlike natural breakage, this queues a repair task right away instead of waiting for
            // the next check.
            BreakOrFix(true);
            TryAddRepairTask();
            return true;
        }
    }
}
