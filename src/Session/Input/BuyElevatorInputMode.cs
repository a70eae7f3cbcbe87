using System;
using Game.Services;
using Game.Session.Board;
using Game.Services.Input;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Session.Input
{

/*
 * Used for mouse interaction of placing elevators/paths, which
 * need a higher resolution interaction as cursors will need
 * to overlap such that paths tile correctly.
 */
public class BuyElevatorInputMode : BuyEntityInputMode
{
    public BuyElevatorInputMode(string templateName, [CanBeNull] Action<bool> finishCallback = null)
        : base(templateName, finishCallback)
    { }

    public BuyElevatorInputMode(EntityTemplate template, [CanBeNull] Action<bool> finishCallback = null)
        : base(template, finishCallback)
    { }

    public override ReplacementType GetReplacement()
    {
        return ReplacementType.Elevator;
    }

    protected override bool CanPaint()
    {
        if (!base.CanPaint() || _cursortemplate.path == null)
        {
            return false;
        }

        switch (_cursortemplate.path.stacking)
        {
            case PathConfig.Stacking.ElevatorFromGroundFloor:
                // Ground-floor elevators may start only at y 0; elsewhere they must sit directly
                // above or below a matching shaft.
                return _cursorpos.y == 0 || IsStacked(-1) || IsStacked(1);

            case PathConfig.Stacking.ElevatorFromAnyFloor:
                // Any-floor elevators either extend a matching shaft or stand alone, with neither
                // edge column touching any path entity above or below.
                return IsStacked(-1) || IsStacked(1) 
                    || (NotTouchingElevator(1) && NotTouchingElevator(-1));

            default:
                Logger.Warning("Unexpected elevator stacking: " + _cursortemplate.path.stacking);
                return false;
        }
    }

    private enum FindElevatorResult
    {
        FailedNoElevatorFound = 0,
        FailedNotMatching = 1,
        FailedNotAligned = 2,
        OK = 3,
    }

    private FindElevatorResult FoundElevator(GridPos pos)
    {
        Entity found = Game.ctx.board.grid.FindEntityOrNull(pos);

        if (found == null)
        {
            return FindElevatorResult.FailedNoElevatorFound;
        }

        // Entities without a path count as empty space, not as blocking.
        if (found.config.path == null)
        {
            return FindElevatorResult.FailedNoElevatorFound;
        }
        if (found.config.path.type != _cursortemplate.path.type
                || found.config.path.stacking != _cursortemplate.path.stacking)
        {
            return FindElevatorResult.FailedNotMatching;
        }

        GridPos pos2 = found.components.placement.GetGridPosition();

        // A shaft counts as stacked only when its anchor column matches the cursor's, so offset
        // shafts of the same type do not join.
        if (pos2.x != _cursorpos.x)
        {
            return FindElevatorResult.FailedNotAligned;
        }

        return FindElevatorResult.OK;
    }

    private bool IsStacked(int dy)
    {
        GridPos pos = _cursorpos.Add(0, dy);
        return FoundElevator(pos) == FindElevatorResult.OK;
    }

    private bool NotTouchingElevator(int dy)
    {
        int dx = _cursortemplate.placement.size.x;
        // Checks only the leftmost and rightmost columns of the footprint.
        int dx2 = dx - 1;
        return NotTouchingElevator(0, dy)
               && NotTouchingElevator(dx2, dy);
    }

    private bool NotTouchingElevator(int dx, int dy)
    {
        GridPos pos = _cursorpos.Add(dx, dy);
        return FoundElevator(pos) == FindElevatorResult.FailedNoElevatorFound;
    }

    private string ElevatorHintKey()
    {
        if (_cursortemplate.path.type == PathModType.ElevatorWide)
        {
            return "ui.mohint.elevatorwide";
        }
        if (_cursortemplate.path.stacking == PathConfig.Stacking.ElevatorFromAnyFloor)
        {
            return "ui.mohint.elevatorfancy";
        }
        return "ui.mohint.elevator";
    }

    protected override void OnFailedPaint(bool dragging)
    {
        // Placement-rule failures get an elevator-specific hint; other failures go to the base
        // handler.
        if (!CanPaint())
        {
            string locKey;
            GridCell gridCell = _grid.FindGridCellOrNull(_cursorpos);

            if (gridCell != null && gridCell.floorType != FloorType.Unknown)
            {
                switch (gridCell.floorType)
                {
                    case FloorType.TallLobbyBottom:
                    case FloorType.TallLobbyMiddle:
                    case FloorType.TallLobbyTop:
                        locKey = "ui.mohint.buildinlobby";
                        break;

                    case FloorType.Skybridge: 
                        locKey = "ui.mohint.buildablefloorneeded";
                        break;
                    
                    default:
                        locKey = ElevatorHintKey();
                        break;
                }
            }
            else
            {
                // Hints are also given when the cell has no floor type, or no cell exists there.
                locKey = ElevatorHintKey();
            }

            TryShowMouseover(Loc.Get(locKey));
            PlayPaintSound(false);
            return;
        }

        base.OnFailedPaint(dragging);
    }
}

}
