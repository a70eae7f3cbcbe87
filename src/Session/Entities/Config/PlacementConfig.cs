using System;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Systems.Requirements;
using Game.Systems.Values;

namespace Game.Session.Entities.Config
{
    public class PlacementConfig : BaseConfig
    {
        /// <summary>
        /// Footprint in cells, counted from the origin going right and up.
        /// </summary>
        public GridPos                              size                    = new GridPos(1, 1);
        public bool                                 insertinmap             = false;
        public bool                                 insertvfx               = false;
        public bool                                 multiplace              = false;
        public bool                                 paint                   = false;
        public bool                                 usepeepmap              = false;
        public bool                                 buildsite               = false;
        /// <summary>
        /// Zero build hours by default.
        /// </summary>
        public float                                buildhours              = 0.0F;
        public RemoveType                           onremove                = RemoveType.Delete;
        public SmartValueConfig                     breakage                = new SmartValueConfig();
        /// <summary>
        /// Defaults to 1 repair hour.
        /// </summary>
        public float                                repairhours             = 1;
        public BlockRemoveTest                      blockremove             = BlockRemoveTest.Never;
        public string                               blockremoveloc;
        public DecoType                             decotype;
        public bool                                 lobbycandidate          = false;
        public string[]                             lobbyreplacements;
        public PlacementRequirements                reqs;
        public NavigationOverride                   navigationoverride      = null;
        public bool                                 reqfloor                = true;
        public bool                                 reqfinishedfloor        = true;
        public bool                                 reqoriginonground       = false;
        public bool                                 neighborsokay           = true;
        public bool                                 allowswallpaperunder    = false;
        public bool                                 snap                    = true;
        public FloorTypeOverrideDefs                floortypes;
        public FloorTypeOverrideDefs                clearancetypes;
        public bool                                 balconyoverride;

        /// <summary>
        /// A null or empty list means no overrides.
        /// </summary>
        public bool hasFloorTypeOverrides
        {
            get { return floortypes != null && floortypes.Count > 0; }
        }

        public bool hasClearanceTypeOverrides
        {
            get { return clearancetypes != null && clearancetypes.Count > 0; }
        }

        public override Type GetComponentType()
        {
            return typeof(PlacementComponent);
        }

        /// <summary>
        /// Visits every cell of the footprint row by row, bottom to top. With insideGridOnly set,
        /// cells off the grid are skipped rather than visited.
        /// </summary>
        public void ForEachFootprintPosition(Grid grid, GridPos gridpos, Grid.GridPosFn proc, bool insideGridOnly = false)
        {
            // GridPos is reused and passed by value, so proc gets a copy of each position.
            GridPos curpos = gridpos;
            for (int offset_y = gridpos.y, limit_y = gridpos.y + size.y; offset_y < limit_y; ++offset_y) 
            {
                curpos.y = (int)(offset_y);
                for (int offset_x = gridpos.x, limit_x = gridpos.x + size.x; offset_x < limit_x; ++offset_x) 
                {
                    curpos.x = (int)(offset_x);
                    bool valid = !insideGridOnly || grid.IsGridPosValid(curpos);
                    if (valid) 
                    {
                        proc.Invoke(curpos);
                    }
                }
            }
        }

        /// <summary>
        /// Stops at the first cell that fails proc. Skipped cells count as passing, so an entirely
        /// off-grid footprint returns true.
        /// </summary>
        public bool EveryFootprintPosition(Grid grid, GridPos gridpos, Predicate<GridPos> proc, bool insideGridOnly)
        {
            GridPos curpos = gridpos;
            for (int offset_y = gridpos.y, limit_y = gridpos.y + size.y; offset_y < limit_y; ++offset_y)
            {
                curpos.y = (int)(offset_y);
                for (int offset_x = gridpos.x, limit_x = gridpos.x + size.x; offset_x < limit_x; ++offset_x)
                {
                    curpos.x = (int)(offset_x);
                    bool valid = !insideGridOnly || grid.IsGridPosValid(curpos);
                    if (valid)
                    {
                        if (!proc.Invoke(curpos))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A rectangle offset from the entity root where the nav range is taken away and later put
    /// back.
    /// </summary>
    public class NavigationOverride
    {
        public GridPos start;
        public GridPos size;
        /// <summary>
        /// Removes each covered cell from the Nav range.
        /// </summary>
        public void DeleteNav(GridPos root)
        {
            GridPos startpos = root.Add(start);
            for (int y = 0; y < size.y; ++y)
            {
                for (int x = 0; x < size.x; ++x)
                {
                    Game.ctx.board.ranges.RemoveFromARange(RangeType.Nav, startpos.Add(x, y));
                }
            }
        }

        /// <summary>
        /// The reverse of DeleteNav: makes sure each covered cell is in the Nav range again.
        /// </summary>
        public void RestoreNav(GridPos root)
        {
            GridPos startpos = root.Add(start);
            for (int y = 0; y < size.y; ++y)
            {
                for (int x = 0; x < size.x; ++x)
                {
                    Game.ctx.board.ranges.EnsureInARange(RangeType.Nav, startpos.Add(x, y));
                }
            }
        }

    }

}
