using Game.Services;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using System;
using System.Collections.Generic;
using Game.Session.Sim;
using Game.Util;

namespace Game.Systems.Requirements
{
	// Matches the cell's floor against parterre/aboveground/belowground.
	public class FloorRequirement : IPlacementRequirement
	{
		public bool parterre = true;
		public bool aboveground = true;
		public bool belowground = true;

		public FloorRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// A cell passes if any enabled band matches its row: y == 0 is the parterre, above is
			// positive, below is negative. With all three flags false nothing can be placed.
			return (parterre && cell.pos.y == 0)
				|| (aboveground && cell.pos.y > 0)
				|| (belowground && cell.pos.y < 0);
		}

		public RequirementExplanation Explain()
		{
			// The shared static list is filled and cleared inside one call, so every call starts
			// empty; the text order is above, below, parterre regardless of field order.
			if (aboveground) s_reqs.Add(Loc.Get("reqs.floor.above"));
			if (belowground) s_reqs.Add(Loc.Get("reqs.floor.below"));
			if (parterre) s_reqs.Add(Loc.Get("reqs.floor.parterre"));
			var ret = String.Join(", ", s_reqs.ToArray());
			s_reqs.Clear();
			return Loc.Get("reqs.floor", "details", ret);
		}

		static List<string> s_reqs = new List<string>();
	}

	// The cell's floor must lie within the given range.
	public class FloorNumberRequirement : IPlacementRequirement
	{
		public IntRange range = new IntRange();

		public FloorNumberRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Both ends are inclusive: with from 2 and to 4, floors 2, 3 and 4 pass. If from is
			// greater than to, no floor passes.
			return !(cell.pos.y < range.from || cell.pos.y > range.to);
		}

		public RequirementExplanation Explain()
		{
			// When both ends are equal, the single-floor message is shown instead of a range.
			if (range.from == range.to)
				return Loc.Get("reqs.floornumber.single", "num", range.from);
			return Loc.Get("reqs.floornumber.range", "from", range.from, "to", range.to);
		}
	}

	// Base floor requirements: floors must rest on suitable units or floors below, extend from neighboring floors,
	// and respect skybridges and neighbors that forbid adjacent placement.
	public class FloorBaseRequirement : IPlacementRequirement
	{
		public FloorBaseRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos pos)
		{
			// Only floor templates reach the switch; anything else is logged and refused.
			if (template == null || template.floor == null)
			{
				Logger.Warning("Base floor requirement applied to unexpected template");
				return false;
			}
			switch (template.floor.floortype)
			{
				case FloorType.Default: return ValidateDefaultFloorPlacement(template, cell, pos);
				case FloorType.Skybridge: return ValidateSkybridgePlacement(cell, pos);
				case FloorType.TallLobbyBottom:
				case FloorType.TallLobbyMiddle:
				case FloorType.TallLobbyTop: return false; // These floors can never be mechanically placed.
				default: Logger.Warning("You invented a new floortype?"); return false;
			}
		}

		private bool ValidateDefaultFloorPlacement(EntityTemplate template, GridCell cell, GridPos pos)
		{
			// Reserved cells refuse any default floor, before the rooftop check.
			if (cell.isReserved)
				return false;

			// On top of a rooftop unit, only units that allow a balcony override can be built over.
			if (HasFloorType(cell, FloorType.RooftopUnit, 0, -1))
			{
				GridCell below = cell.GetDownNeighbor();
				// A rooftop floor with no unit under it refuses the new floor.
				if (!below.hasUnit)
				{
					return false;
				}
				Entity unit = Game.ctx.entityman.Find(below.unitId);
				return unit != null && unit.config.placement != null && unit.config.placement.balconyoverride;
			}
			else if (pos.y == 0 || pos.y == -1)
			{
				// Floors 0 and -1 need no support, but can't sit directly under a skybridge.
				return !HasFloorType(cell, FloorType.Skybridge, 0, 1);
			}
			else if (pos.y > 0)
			{
				// Upper floors can't be next to skybridges.
				bool notNextToSkybridge = !HasFloorType(cell, FloorType.Skybridge, 0, -1) && !HasFloorType(cell, FloorType.Skybridge, 0, 1);
				bool expandsBelow = false;
				// Normal vertical extension onto the floor below.
				if (HasFloor(cell, 0, -1))
				{
					expandsBelow = true;
				}
				else
				{
					// Horizontal-only extension into balcony area.
					if (template.floor.extension != 0)
					{
						// With extension 2, a floor is accepted beside a side neighbor if some
						// normal floor lies in row y-1 between x-2 and x+2.
						expandsBelow = (HasFloor(cell, -1, 0) || HasFloor(cell, 1, 0)) && FloorBelowWithinRange(cell, template.floor.extension);
					}
				}
				bool neighborsOkay = NeighborsOkay(cell, -1) && NeighborsOkay(cell, 1);
				// Fails if there is no support or a skybridge is directly above or below;
				// otherwise the left and right neighbor units decide.
				return (!expandsBelow || !notNextToSkybridge) ? false : neighborsOkay;
			}
			// Lower floors can't be extended besides directly below,
			else if (pos.y < -1)
			{
				// Floors below -1 may only grow downward from the floor directly above.
				return HasFloor(cell, 0, 1);
			}
			return false;
		}
		private bool ValidateSkybridgePlacement(GridCell cell, GridPos pos)
		{
			// A skybridge must be above ground, have no floor directly above or below, hang off a
			// side neighbor, have neighbor units that allow it, and not be reserved.
			if (pos.y > 0 && !HasFloor(cell, 0, -1) && !HasFloor(cell, 0, 1) && (HasFloor(cell, -1, 0) || HasFloor(cell, 1, 0))
				&& NeighborsOkay(cell, -1) && NeighborsOkay(cell, 1) && !(cell != null && cell.isReserved))
			{
				return true;
			}
			return false;
		}

		// Returns true if the grid position is within our boundaries and already has a floor at the given relative location.
		public bool HasFloor(GridCell cell, int dx, int dy)
		{
			GridPos pos = cell.pos.Add(dx, dy);
			if (Game.ctx.board.grid.IsGridPosValid(pos))
			{
				GridCell other = Game.ctx.board.grid.FindGridCell(pos);
				return other != null && other.supporting;
			}
			return false;
		}

		// Returns true if there is a normal floor below within the given horizontal range.
		private bool FloorBelowWithinRange(GridCell cell, int range)
		{
			// The loop covers 2 * range + 1 cells in the row below; with range 0 only the cell
			// directly below is checked.
			for (int i = -range; i <= range; i++)
			{
				GridCell other = Game.ctx.board.grid.FindGridCellOrNull(cell.pos.Add(i, -1));
				if (other != null && other.hasFloorNormal)
				{
					return true;
				}
			}
			return false;
		}

		private bool HasFloorType(GridCell cell, FloorType ft, int dx, int dy)
		{
			GridPos pos = cell.pos.Add(dx, dy);
			if (Game.ctx.board.grid.IsGridPosValid(pos))
			{
				GridCell other = Game.ctx.board.grid.FindGridCell(pos);
				return other != null && other.hasFloor && other.floorType == ft;
			}
			return false;
		}

		private bool NeighborsOkay(GridCell cell, int dx)
		{
			GridPos pos = cell.pos.Add(dx, 0);
			if (Game.ctx.board.grid.IsGridPosValid(pos))
			{
				GridCell other = Game.ctx.board.grid.FindGridCell(pos);
				// A neighbor with a unit settles the answer from that unit's config; an empty or
				// off-grid neighbor counts as acceptable.
				if (other != null && other.hasUnit)
				{
					Entity ret = Game.ctx.entityman.Find(other.unitId);
					return ret == null || ret.config.placement == null || ret.config.placement.neighborsokay;
				}
			}
			return true;
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("ui.mohint.floor");
		}
	}

	// Cells must have a wall whose wallpaper is solid, and must not be on a skybridge.
	public class SolidWallRequirement : IPlacementRequirement
	{
		public SolidWallRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			if (!cell.hasWall)
			{
				return false;
			}
			Entity other = Game.ctx.entityman.Find(cell.wallId);
			// A wall entity with no floor data refuses placement.
			if (other.data.floor == null)
			{
				return false;
			}
			string wallpaper = other.data.floor.wallpaperid;
			var wpconfig = FloorUtil.FindWallpaperConfig(wallpaper);
			// The wallpaper must be known and solid, and skybridge cells are refused even if the
			// wall qualifies.
			return wpconfig != null && wpconfig.solid && cell.floorType != FloorType.Skybridge;
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("reqs.emptywalls");
		}
	}

	// Cells must be empty outside space; the root cell must be on the parterre.
	public class EmptyOutsideSpaceRequirement : IPlacementRequirement
	{
		public EmptyOutsideSpaceRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Only the root cell is tied to the parterre; the other footprint cells only need to
			// be empty.
			if (root.Equals(cell.pos) && cell.pos.y != 0)
			{
				return false;
			}
			return !cell.hasFloor && !cell.hasUnit;
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("reqs.emptyspace");
		}
	}

	// Like the above, but the bottom row must rest on a floor, i.e. on a rooftop.
	public class EmptyRooftopSpaceRequirement : IPlacementRequirement
	{
		public EmptyRooftopSpaceRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Every cell in the root's row needs a floor under it, so the whole bottom edge rests
			// on a roof.
			if (root.y == cell.pos.y)
			{
				var below = cell.GetDownNeighbor();
				if (below == null || !below.hasFloor)
				{
					return false;
				}
			}
			return !cell.hasFloor && !cell.hasUnit;
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("reqs.emptyrooftop");
		}
	}

	// MinFloorRequirement implements a minimum floor.
	public class MinFloorRequirement : IPlacementRequirement
	{
		public int minfloor = 1;
		protected bool abovemin = false;

		public MinFloorRequirement()
		{
		}

		public virtual bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Stored in the field so subclasses can read the outcome after CanPlace runs.
			abovemin = root.y >= minfloor;
			return abovemin;
		}

		public virtual RequirementExplanation Explain()
		{
			return Loc.Get("reqs.floor.min", "num", minfloor);
		}
	}

	// TopFloorRequirement implements a check to make sure a unit is built on the top floor.
	public class TopFloorRequirement : IPlacementRequirement
	{
		public TopFloorRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Looks one row above a footprint that starts at the root row; the floor is the top if
			// that cell is off the grid or holds an endcap.
			GridPos resolved = new GridPos(cell.pos.x, root.y + template.placement.size.y);
			var other = Game.ctx.board.grid.FindGridCellOrNull(resolved);
			return other == null || other.hasEndcapAny;
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("reqs.topfloor");
		}
	}

	// ParkingRampRequirement implements a check to make sure a ramp can only be built next to a parking unit exit/entrance.
	public class ParkingRampRequirement : IPlacementRequirement
	{
		public TagList tags;

		public ParkingRampRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Bad data.
			if (tags == null || tags.Count == 0)
			{
				return false;
			}
			// Only the root cell checks for a matching unit above or below.
			if (cell.pos == root)
			{
				bool matchedRamp = MatchesRamp(root, cell.GetUpNeighbor()) || MatchesRamp(root, cell.GetDownNeighbor());
				if (!matchedRamp)
				{
					return false;
				}
			}
			return cell.hasFloor && !cell.hasUnit;
		}

		private bool MatchesRamp(GridPos root, GridCell neighborCell)
		{
			if (neighborCell == null || !neighborCell.hasUnit)
			{
				return false;
			}
			Entity unit = Game.ctx.entityman.Find(neighborCell.unitId);
			if (unit == null || unit.config.unit == null)
			{
				return false;
			}
			var gridPos = unit.components.placement.GetGridPosition();
			// The neighboring unit must share the ramp's column, so the ramp lines up with its
			// exit or entrance.
			if (gridPos.x != root.x)
			{
				return false;
			}
			var unitTags = unit.config.unit.tags;
			return unitTags != null && tags.ContainsAtLeastOneOf(unitTags);
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("reqs.parkingramp");
		}
	}

	// The given number of floors above the unit's footprint must be clear.
	public class RoofOrEmptyAboveRequirement : IPlacementRequirement
	{
		public int floors;

		public RoofOrEmptyAboveRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			int size = template.placement.size.x;
			var grid = Game.ctx.board.grid;
			// Scans rows root.y+1 through root.y+floors across the footprint width; with floors 0
			// the loop body never runs and placement is allowed.
			for (int i = root.y + 1, i2 = root.y + 1 + floors; i < i2; i++)
			{
				for (int j = root.x, j2 = root.x + size; j < j2; j++)
				{
					var cell2 = grid.FindGridCellOrNull(new GridPos(j, i));
					// Cells off the grid count as clear.
					if (cell2 != null)
					{
						// Any special floor type blocks the check, even without a floor or unit
						// set.
						if (cell2.floorType != FloorType.Default)
						{
							return false;
						}
						else if (cell2.hasFloor || cell2.hasUnit)
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("reqs.topfloor.clearance", "floors", floors);
		}
	}

	// Our unit must be within our boundaries.
	public class LotBoundariesRequirement : IPlacementRequirement
	{
		public LotBoundariesRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// A one-wide unit checks only its root; wider units check every footprint position.
			if (template.placement.size.x == 1)
			{
				return Game.ctx.scenario.board.lot.IsInsideBoundaries(root);
			}
			return template.placement.EveryFootprintPosition(Game.ctx.board.grid, root, Game.ctx.scenario.board.lot.IsInsideBoundaries, true);
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("reqs.lotboundaries");
		}
	}

	// If we don't have room for more floor space, the player shouldn't be able to build there.
	public class FloorSpaceCapRequirement : IPlacementRequirement
	{
		public FloorSpaceCapRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Depends only on the lot's floor-space total, not on the cell or template.
			return Game.ctx.board.space.IsFloorSpaceUnderCap;
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("ui.floorspacecap", "area", Loc.Area(Game.ctx.board.space.lotFloorSpaceCapCurrent));
		}
	}

	// This requires a number of entities of a specific template on the same floor before you can build the unit this is the requirement for.
	public class EntitySameFloorCountRequirement : IPlacementWithSathitRequirement
	{
		public string template;
		public int count;
		public bool onlyenabled;
		public float sathit;

		public EntitySameFloorCountRequirement()
		{
		}

		protected int CountCurrent(int floor)
		{
			// The static scratch list is cleared before and after use so counts don't carry over
			// between calls.
			tmp_list.Clear();
			Game.ctx.board.grid.CollectFloorEntities(floor, Filter, tmp_list);
			int count = tmp_list.Count;
			tmp_list.Clear();
			return count;
		}

		private bool Filter(Entity e)
		{
			if (e.config.template != template)
			{
				return false;
			}
			if (onlyenabled && !e.enabled)
			{
				return false;
			}
			return true;
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Counts on the root floor only, so multi-floor units are judged by their bottom row.
			int floor = root.y;
			return CountCurrent(floor) >= count;
		}

		public RequirementExplanation Explain()
		{
			var template = Game.ctx.entityman.FindTemplate(this.template);
			if (template == null)
			{
				Logger.Warning("Missing template in placement requirement: " + this.template);
				// An unknown template is logged and gives an empty explanation.
				return string.Empty;
			}
			var name = template.unit.GetLocalizedCategoryOrName();
			return Loc.GetPluralized("reqs.countonfloor.atleast", count, "name", name, "num", count);
		}

		/// <summary>
		/// Runs the placement check again at the unit's current root, so a change on its floor can
		/// turn a placed unit invalid.
		/// </summary>
		public bool IsPlacementStillValid(Entity caller)
		{
			if (caller == null || caller.components.placement == null)
			{
				return false;
			}
			var root = caller.components.placement.GetGridPosition();
			return CanPlace(caller.config, Game.ctx.board.grid.FindGridCell(root), root);
		}

		public float SatisfactionOffsetOnFailure()
		{
			return sathit;
		}

		private static List<Entity> tmp_list = new List<Entity>(64);
	}

	// If the cell is in a lobby, that lobby must be empty.
	public class LobbyMustBeEmptyRequirement : IPlacementRequirement
	{
		public LobbyMustBeEmptyRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Cells outside a lobby pass; cells inside one need the whole lobby empty.
			return !cell.hasLobby || LobbyUtil.LobbyEmpty(cell);
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("reqs.inlobby");
		}
	}

	// A unit can only be placed in a lobby cell that holds no other unit.
	public class InLobbyOnlyRequirement : IPlacementRequirement
	{
		public InLobbyOnlyRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			return cell.hasLobby && !cell.hasUnit;
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("reqs.inlobby");
		}
	}

	// A unit can only be built if the cell left of its footprint or the cell right of it has no floor and no unit.
	public class NoNeighborRequirement : IPlacementRequirement
	{
		public NoNeighborRequirement()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// Passes if either side is free: the left check is the cell before the root, and the
			// right check is the cell just past a footprint size.x wide.
			GridCell leftNeighbor = Game.ctx.board.grid.FindGridCell(root).GetLeftNeighbor();
			if (leftNeighbor == null || (!leftNeighbor.hasFloor && !leftNeighbor.hasUnit))
			{
				return true;
			}
			GridCell rightNeighbor = Game.ctx.board.grid.FindGridCellOrNull(root.Add(template.placement.size.x, 0));
			if (rightNeighbor == null || (!rightNeighbor.hasFloor && !rightNeighbor.hasUnit))
			{
				return true;
			}
			return false;
		}

		public RequirementExplanation Explain()
		{
			return Loc.Get("reqs.noneighbors");
		}
	}

	// Cells inside the anchor area relative to the root must have a floor, all others must not.
	public class AnchoredSide : IPlacementRequirement
	{
		public GridPos size;
		public GridPos start;

		public AnchoredSide()
		{
		}

		public bool CanPlace(EntityTemplate template, GridCell cell, GridPos root)
		{
			// The anchor box spans root+start up to but excluding root+start+size.
			if (this.IsInside(root, cell.pos))
			{
				return cell.hasFloor;
			}
			return !cell.hasFloor;
		}

		private bool IsInside(GridPos unitroot, GridPos pos)
		{
			GridPos gridPos = unitroot.Add(this.start);
			GridPos gridPos2 = gridPos.Add(this.size);
			return pos.x >= gridPos.x && pos.y >= gridPos.y && pos.x < gridPos2.x && pos.y < gridPos2.y;
		}

		public RequirementExplanation Explain()
		{
			// A nonzero start.x gets the left-side text; zero gets the right-side text.
			return Loc.Get((start.x != 0) ? "reqs.anchoredsideleft" : "reqs.anchoredsideright");
		}
	}
}
