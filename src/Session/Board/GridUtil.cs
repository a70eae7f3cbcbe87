using Game.Services;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Systems.Requirements;
using Game.UI.Session;
using Game.Util;
using System.Text;

namespace Game.Session.Board
{
  /// <summary>
  /// Maps a cell's floor type and an item's decoration type to a placement result; callers turn
  /// failures into hints through HandleFailureModes.
  /// </summary>
  public static class GridUtil
  {
    public static GridCell.GridAddResult ValidateFloorPlacement(GridCell cell,
        EntityTemplate et)
    {
      // Only the floor type is checked here; floor presence, units and requirements are checked by
      // GridCell.CanAddUnit.
      switch (cell.floorType) {
      case FloorType.Default:
        return ValidateDefault(et.placement.decotype);
      case FloorType.Skybridge:
        return ValidateSkybridge(et.placement.decotype);
      case FloorType.RooftopUnit:
        // A rooftop unit fills the cell, so nothing else may be placed on it.
        return GridCell.GridAddResult.FailUnitExists;
      // A reserved cell counts as having no floor, so the "floor needed" hint is shown.
      case FloorType.Reserved:
        return GridCell.GridAddResult.FailAnyFloorNeeded;
      case FloorType.TallLobbyBottom:
      case FloorType.TallLobbyMiddle:
      case FloorType.TallLobbyTop:
        return ValidateLobby(cell, et);
      // A new FloorType value lands here until it gets its own case, and callers treat Unknown as
      // a failure.
      default:
        Logger.Error("Unknown floor type: " + cell.floorType);
        return GridCell.GridAddResult.Unknown;
      }
    }

    private static GridCell.GridAddResult ValidateDefault(
        DecoType dt)
    {
      // Only big hanging items are refused on a normal floor, because they need the extra height
      // of a lobby ceiling.
      switch (dt) {
      case DecoType.HangingBig:
        return GridCell.GridAddResult.FailRequireLobbyCeiling;
      default:
        return GridCell.GridAddResult.Success;
      }
    }

    private static GridCell.GridAddResult ValidateSkybridge(
        DecoType dt)
    {
      // A skybridge takes only floor items and small hanging items; everything else, including
      // None, fails.
      switch (dt) {
      case DecoType.FloorOnly:
      case DecoType.HangingSmall:
        return GridCell.GridAddResult.Success;
      default:
        return GridCell.GridAddResult.FailCantBuildInSkybridge;
      }
    }

    private static GridCell.GridAddResult ValidateLobby(GridCell cell,
        EntityTemplate et)
    {
      var dt = et.placement.decotype;

      // Items with no decoration type cannot go into any lobby cell.
      if (dt == DecoType.None)
        return GridCell.GridAddResult.FailCantBuildInLobby;

      // A tall lobby is three stacked cells: standing items go in the bottom cell, hanging items
      // in the top cell, and the middle cell takes neither.
      switch (cell.floorType) {
      case FloorType.TallLobbyBottom:
        // Lobby candidates pass in the bottom cell whatever their decoration type.
        return (et.placement.lobbycandidate || dt == DecoType.FloorOnly ||
                dt == DecoType.LobbyFloorOnly)
                   ? GridCell.GridAddResult.Success
                   : GridCell.GridAddResult.FailRequireCeilingToHang;
      case FloorType.TallLobbyMiddle:
        // The middle cell always fails; only the hint differs, pointing standing items down and
        // hanging items up.
        return (dt == DecoType.FloorOnly || dt == DecoType.LobbyFloorOnly)
                   ? GridCell.GridAddResult.FailRequireFloorToStand
                   : GridCell.GridAddResult.FailRequireCeilingToHang;
      case FloorType.TallLobbyTop:
        return (dt == DecoType.HangingBig || dt == DecoType.HangingSmall)
                   ? GridCell.GridAddResult.Success
                   : GridCell.GridAddResult.FailRequireFloorToStand;
      default:
        Logger.Warning("Unexpected lobby floor type: " + cell.floorType);
        return GridCell.GridAddResult.Unknown;
      }
    }

    /// <summary>
    /// Appends one localized line to sb explaining a failed placement; Success, FailOutOfBounds and
    /// Unknown add nothing.
    /// </summary>
    public static void HandleFailureModes(
        GridCell.GridAddResult result, StringBuilder sb, Entity cursor,
        GridPos pos)
    {
      switch (result) {
      case GridCell.GridAddResult.FailAnyFloorNeeded:
        sb.AppendLine(Loc.Get("ui.mohint.floorneeded"));
        break;
      case GridCell.GridAddResult.FailFinishedFloorNeeded:
        sb.AppendLine(Loc.Get("ui.mohint.floorfinished"));
        break;
      case GridCell.GridAddResult.FailUnitExists:
        sb.AppendLine(Loc.Get("ui.mohint.unitexists"));
        break;
      case GridCell.GridAddResult.FailCantBuildInSkybridge:
        sb.AppendLine(Loc.Get("ui.mohint.buildablefloorneeded"));
        break;
      case GridCell.GridAddResult.FailCantBuildInLobby:
        sb.AppendLine(Loc.Get("ui.mohint.buildinlobby"));
        break;
      case GridCell.GridAddResult.FailRequireLobbyCeiling:
        sb.AppendLine(Loc.Get("ui.mohint.lobbyceiling"));
        break;
      case GridCell.GridAddResult.FailRequireCeilingToHang:
        sb.AppendLine(Loc.Get("ui.mohint.musthang"));
        break;
      case GridCell.GridAddResult.FailRequireFloorToStand:
        sb.AppendLine(Loc.Get("ui.mohint.muststand"));
        break;
      case GridCell.GridAddResult.FailRequirements:
        // Only this case reads cursor and pos, so they must be non-null when result is
        // FailRequirements.
        FeedbackUtil.AppendRequirementsFeedback(
            sb, cursor.config.placement.reqs, cursor.config, pos, true);
        break;
      }
    }
  }
} // namespace Game.Session.Board
