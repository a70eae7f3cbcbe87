using System.Collections.Generic;
using Game.Entities.Config;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Util;
using SpritePicker = Game.Entities.Config.SpriteConfig.SpritePicker;
using Scenario = Game.Services.ScenarioDefinition;

namespace Game.Session.Entities.Components {

	/// <summary>
	/// Wallpapers are always looked up on the "floor-base" template, whatever floor asks.
	/// </summary>
	public static class FloorUtil {
		public static WallpaperConfig FindWallpaperConfig(string name) {
			var tempenty = Game.ctx.entityman.FindTemplate("floor-base");
			return tempenty.floor.FindWallpaper(name);
		}
	}
	// This is a lot of complexity just to ensure that the floor titles tile the floor correctly (not even scenario titles)
	public class FloorComponent : BaseComponent {
		public FloorComponent() {
			_defaultSpritePicker = SpritePicker;
		}

		private SpritePicker _defaultSpritePicker;

		public FloorConfig config { get { return _baseConfig as FloorConfig; } }

		public void ClearWallpaper() {
			_entity.data.floor.wallpaperid = null;
		}
		
		/// <summary>
		/// Uses the "default" piece when no rule picks one. It then maps to the scenario backdrop
		/// variant, and the cell color is updated only when the animation actually changed.
		/// </summary>
		public void UpdateWallpaper(GridCell cell) {
			string piece = GetPieceForFloorOrNull(cell) ?? "default";
			piece = GetAnimForStyle(_entity, piece, Game.ctx.scenario.backdrop);
			if (_entity.components.sprite.SetAnimation(piece, false, _defaultSpritePicker)) {
				Game.ctx.backdrop.UpdateFloorSpriteColor(cell);
			}
		}
		
		// Why this function _here_? Why is it a sprite picker at all? It needs to be somewhere that is unit-test accessible.
		private AnimationEntry SpritePicker(List<AnimationEntry> list) {
			GridPos gridpos = _entity.components.placement.GetGridPosition();
			int ia = gridpos.y >= 0 ? gridpos.x + gridpos.y : gridpos.x; // diagonal band starting from middle of floor
			return list[MathUtil.Modulus(ia, list.Count)];
		}
		
		/// <summary>
		/// Priority order is endcaps, then player wallpaper, then floor-type pieces.
		/// </summary>
		private string GetPieceForFloorOrNull(GridCell cell) {
			if (cell.hasEndcapAny) {
				// pylons have priority and I don't know why, I am just porting logic
				return GetEndcapPiece(cell, _entity.data.floor.wallpaperid);
			}else if (_entity.data.floor.wallpaperid != null) {
				// user defined wallpaper has priority next
				return GetWallpaperPiece(_entity.data.floor.wallpaperid, cell);
			}
			else {
				return PickPieceForType(cell.floorType, cell.pos, _entity.data.placement.isbuilt);
			}
		}
		
		/// <summary>
		/// Pieces are picked from world position, so adjoining sections match. Unknown floor types
		/// log and return null, which the caller turns into "default".
		/// </summary>
		private string PickPieceForType(FloorType ft, GridPos pos, bool built){
			List<string> list;
			//Randomly pick from user consturcted or not based on the world position so it matches on connecting sections
			switch(ft){
				case FloorType.Default:
					if (built) {
						list = pos.y < 0 ? config.piecesbelow : config.piecesabove;
					}
					else {
						list = pos.y < 0 ? config.ucbelow : config.ucabove;
					}
					return PickForPosition(list, pos);
				case FloorType.Skybridge:
					list = built ? config.skybridge : config.ucskybridge ;
					return PickPieceForSkybridge(pos, built);
				case FloorType.RooftopUnit:
					return PickPieceForRooftopUnit(pos);
				default:
					Logger.Warning("you invented a new type?");
					return null;
			}
		}
		
		/// <summary>
		/// Indexes list[(x+y) mod (Count-trim) + offset]. Negative sums still land in range thanks
		/// to Modulus.
		/// </summary>
		private string PickForPosition(List<string> list, GridPos pos, int offset=0, int trim=0){
			return list[MathUtil.Modulus(pos.x + pos.y, list.Count - trim) + offset];
		}

		/// <summary>
		/// The list is ordered as left end, special left end, middles, right end. Side neighbors
		/// that are normal floor or empty choose an end. Off-grid neighbors count as no end.
		/// </summary>
		private string PickPieceForSkybridge(GridPos pos, bool built){
			Grid grid = Game.ctx.board.grid;
			GridCell neighborCell, neighborCellLeft;
			//list is ordered [left-end, middle-0,middle-1,middle-2,right-end]
			
			// Check neighbors with stand aloe skybridges are left and right
			neighborCell = grid.FindGridCellOrNull(pos.Add(1, 0));
			neighborCellLeft = grid.FindGridCellOrNull(pos.Add(-1, 0));
			bool rtend = neighborCell != null ? neighborCell.hasFloorNormal || !neighborCell.hasFloor : false;
			bool ledge = neighborCellLeft != null ? neighborCellLeft.hasFloorNormal || !neighborCellLeft.hasFloor : false;
			bool specialLeftEnd = neighborCellLeft != null ? neighborCellLeft.skybridgeLeftEnd : false;

			List<string> list = built ? config.skybridge : config.ucskybridge ;
			int i;
			//if standalone or at a ledge, set end or special end pieces, else we need dynamic middles
			if (rtend || ledge || specialLeftEnd){
				// The left ledge wins over a special left end, which wins over the right end at
				// Count-1.
				i = ledge ? 0 : (specialLeftEnd ? 1 : list.Count - 1);
				return list[i];
			}else{
				//trim off the ends and scoot over by 2
				return PickForPosition(list, pos, 2, 3);
			}
		}

		/// <summary>
		/// The names are crossed: neighborCellLeft is x+1, the right side, and neighborCellRight is
		/// x-1. rt/rrt refer to x+1 and lt/lrt to x-1.
		/// </summary>
		private string PickPieceForRooftopUnit(GridPos pos){
			Grid grid = Game.ctx.board.grid;
			GridCell neighborCellLeft = grid.FindGridCellOrNull(pos.Add(1, 0));
			GridCell neighborCellRight = grid.FindGridCellOrNull(pos.Add(-1, 0));
			bool rt = neighborCellLeft != null ? neighborCellLeft.hasFloor : false;
			bool lt = neighborCellRight != null ? neighborCellRight.hasFloor : false;
			bool rrt = neighborCellLeft != null ? neighborCellLeft.floorType == FloorType.RooftopUnit : false;
			bool lrt = neighborCellRight != null ? neighborCellRight.floorType == FloorType.RooftopUnit : false;
			if (lrt && rrt) {
				return "roofunit-middle";
			}else if (lrt && rt) {
				return "roofunit-right-tall";
			}else if (rrt && lt){
				return "roofunit-left-tall";
			}else{
				if (lrt) {
					return "roofunit-right-short";
				}else if (rrt){
					return "roofunit-left-short";
				}else{
					return "roofunit-middle";
				}
			}
		}

		/// <summary>
		/// Side endcaps pick a row variant: y 0 parterre, y -1 basement, other negatives below,
		/// else above. Cells without side endcaps use roof pieces, then pylon, then roof-middle.
		/// </summary>
		private string GetEndcapPiece(GridCell cell, string wallpaper) {
			bool hasLeft = cell.hasEndcapLeft;
			bool hasRight = cell.hasEndcapRight;

			GridPos pos = cell.pos;
			if (hasLeft || hasRight) {
				bool hasBoth = hasLeft && hasRight;
				if (pos.y == 0) {
					return hasBoth ? "endcap-both-parterre" : (hasLeft ? "endcap-left-parterre" : "endcap-right-parterre");
				}
				else if (pos.y == -1) {
					return hasBoth ? "endcap-both-basement" : (hasLeft ? "endcap-left-basement" : "endcap-right-basement");
				}
				else if (pos.y < 0) {
					return hasBoth ? "endcap-both-below" : (hasLeft ? "endcap-left-below" : "endcap-right-below");
				}
				else {
					return hasBoth ? "endcap-both-above" : (hasLeft ? "endcap-left-above" : "endcap-right-above");
				}
			}
			else {
				switch (cell.getEndcapType) {
				case Endcap.TopLeft: return "roof-left";
				case Endcap.TopMiddle: return "roof-middle";
				case Endcap.TopRight: return "roof-right";
				case Endcap.TopBoth: return "roof-both";
				case Endcap.LTopLeft: return "roof-el-left";
				case Endcap.LTopRight: return "roof-el-right";
				case Endcap.LTopBoth: return "roof-el-both";
				}
				switch (cell.getEndcapType) {
				case Endcap.Both: return "endcap-both-above"; // I don't know what this is used for
				case Endcap.BasementPylon: return "pylon";
				default: return "roof-middle"; // mostly residential tops?
				}
			}
		}
		
		/// <summary>
		/// Front is used when this cell holds a unit, or when the left neighbor is empty, in-lobby
		/// or wallpapered. Side is used when the left neighbor is off-grid, capped, or a
		/// bare-walled unit.
		/// </summary>
		private string GetWallpaperPiece(string wallpaperid, GridCell cell) {
			WallpaperConfig wallpaper = FloorUtil.FindWallpaperConfig(wallpaperid);
			if (cell == null) {
				Logger.Error("Null floor cell?");
				return wallpaper.animfront;
			}
			// if the cell is occupied, use the front
			if (cell.hasUnit) {
				return wallpaper.animfront;
			}
			GridCell othercell = Game.ctx.board.grid.FindGridCellOrNull(new GridPos(cell.pos.x - 1, cell.pos.y));
			if (othercell == null || othercell.hasEndcapLeftRight)
				return wallpaper.animside;

			if (othercell.hasUnit) {
				var otherunit = Game.ctx.entityman.Find(othercell.unitId);
				var otherwall = Game.ctx.entityman.Find(othercell.wallId);
				string otherwallpaper = (otherwall == null || otherwall.data.floor == null) ? null : otherwall.data.floor.wallpaperid;
				// if it's a wall, use front - done
				bool showfront = (otherwallpaper != WallpaperConfig.NO_WALLPAPER_ID) || (otherunit.config.unit.lobbytype == LobbyType.InLobby);
				// if it's an open floor unit (cart, peep, car, rooftop space), use front
				return showfront ? wallpaper.animfront : wallpaper.animside;
			}
			// if it's entirely empty, use front
			return wallpaper.animfront;
		}
		
		private static void PopulateEndcapCache(SpriteConfig config, Scenario.BackdropStyle style, string animprefix) {
			foreach(var pair in config.animations) {
				if (pair.Key.StartsWith(animprefix)) {
					var found = DictionaryUtil.FindOrNull(_endcapCache, style);
					if (found == null) {
						found = new Dictionary<string, string>();
						_endcapCache[style] = found;
					}
					string type = pair.Key.Substring(animprefix.Length);
					found[type] = pair.Key;
				}
			}
		}
		
		private static void PopulateEndcapCache(SpriteConfig config) {
			_endcapCache.Clear();
			PopulateEndcapCache(config, Scenario.BackdropStyle.EP1, "ep1-");
			PopulateEndcapCache(config, Scenario.BackdropStyle.CP2, "cp2-");
		}
		
		private static Dictionary<Scenario.BackdropStyle, Dictionary<string, string>> _endcapCache;
		
		// horrible anti-feature that does not belong in the sim but it's super useful
		private static string GetAnimForStyle(Entity entity, string anim, Scenario.BackdropStyle style) {
			if (_endcapCache == null) {
				_endcapCache = new Dictionary<Scenario.BackdropStyle, Dictionary<string, string>>(new Scenario.BackdropStyleEqualityComparer());
				PopulateEndcapCache(entity.config.sprite);
			}
			var dict = DictionaryUtil.FindOrNull(_endcapCache, style);
			if (dict == null)
				return anim;
			string output = DictionaryUtil.FindOrNull(dict, anim);
			return output == null ? anim : output; // stupid C#
		}
	}
}
