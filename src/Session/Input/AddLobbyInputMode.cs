using System;
using Assets.Code.Music;
using Game.Services;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.UI.Session;
using Game.Util;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Session.Input
{

/**
 * Used for mouse interaction of lobbies.
 * Contrast this with changing it directly.
 */
public class AddLobbyInputMode : AbstractPaintInputMode
{
    /// <summary>
    /// Number of stacked cells a lobby occupies; any wallpaper height other than 2 is treated as 3.
    /// </summary>
    private int _height;
    private EntityTemplate _floortemplate;
    private WallpaperConfig _wallpaper;
    private WallpaperConfig _invis;
    private GridPos? _lastPlacementPos;
    private bool _thisMovementSucceeded;

    public AddLobbyInputMode([CanBeNull] string wallpaperId)
    {
        _wallpaper = FloorUtil.FindWallpaperConfig(wallpaperId);
        if (_wallpaper == null)
        {
            Logger.Warning("Invalid wallpaper ID: " + wallpaperId);
            // Falls back to the invisible wallpaper so later reads of _wallpaper fields do not hit
            // null.
            _wallpaper = FloorUtil.FindWallpaperConfig(WallpaperConfig.INVISIBLE_ID);
        }

        int height = _wallpaper.lobbyheight;
        // Upper lobby cells use an invisible wallpaper matching the chosen one's solidity, so a
        // glass lobby stays glass above its bottom cell.
        string invisId = _wallpaper.solid ? WallpaperConfig.INVISIBLE_ID : WallpaperConfig.INVISIBLE_GLASS_ID;
        string cursorName = height == 2 ? "talllobby-cursor-2" : "talllobby-cursor-3";

        string floorname = height == 2 ? "talllobby-base-2" : "talllobby-base-3";
        _cursortemplate = Game.ctx.entityman.FindTemplate(cursorName);
        _floortemplate = Game.ctx.entityman.FindTemplate(floorname);

        _invis = FloorUtil.FindWallpaperConfig(invisId);
        _height = height;
    }

    public override void GetInfoText(out string title, out string body, out bool delete)
    {
        title = Loc.Get("ui.mode.lobby", "height", _height);
        body = Loc.Get("ui.mode.cost", "cost", _wallpaper.cost);
        delete = false;
    }

    protected override void UpdateCursor()
    {
        base.UpdateCursor();
        if (ShouldShowPositiveCursor())
        {
            _cursor.components.sprite.SetAnimation("default", false);
        }
        else
        {
            _cursor.components.sprite.SetAnimation("error", false);
        }
    }

    protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos)
    {
        _cursor.components.placement.MoveWorld(worldpos);
    }

    protected override void DoMouseMove(Vector2 scrpos, Vector2 lastpos)
    {
        base.DoMouseMove(scrpos, lastpos);
        // Reset on every mouse move so a failure hint can show again once the cursor leaves a cell
        // that was just painted.
        _thisMovementSucceeded = false;
    }

    protected override bool CanPay()
    {
        // Lobbies are not charged here; PayAndPaint writes cells without deducting money.
        return true;
    }

    protected override bool CanPaint()
    {
        return LobbyUtil.CanSetLobby(_cursorpos, _wallpaper);
    }

    protected override void PayAndPaint()
    {
        GridPos pos = _cursor.data.placement.gridpos;
        GridCell cell = _grid.FindGridCellOrNull(pos);

        // Sound plays only when the cell differs from the last one painted, so a drag over the
        // same cell stays quiet.
        if (!_lastPlacementPos.HasValue || _lastPlacementPos.Value != pos)
        {
            PlayPaintSound(true);
        }

        LobbyUtil.WriteLobbyCell(cell, FloorType.TallLobbyBottom, _wallpaper);
        if (_height == 2)
        {
            // A height-2 lobby writes bottom and top; height 3 adds a middle cell between them.
            LobbyUtil.WriteLobbyCell(cell.GetUpNeighbor(), FloorType.TallLobbyTop, _invis);
        }
        else
        {
            GridCell up1 = cell.GetUpNeighbor();
            GridCell up2 = up1.GetUpNeighbor();

            LobbyUtil.WriteLobbyCell(up1, FloorType.TallLobbyMiddle, _invis);
            LobbyUtil.WriteLobbyCell(up2, FloorType.TallLobbyTop, _invis);
        }

        _lastPlacementPos = pos;
        _thisMovementSucceeded = true;
    }

    protected override void OnFailedPaint(bool dragging)
    {
        var builder = MideTra.Utils.StringBuilderPool.Instance.Allocate();

        if (!dragging && !_thisMovementSucceeded)
        {
            // Just let player know that this movement failed.
            GridPos pos = _cursor.data.placement.gridpos;

            // A failure on the cell just painted is expected, because that cell is already a
            // lobby, so no sound or hint is given.
            if (_lastPlacementPos.HasValue && _lastPlacementPos.Value.Equals(pos))
            {
                return;
            }

            Game.serv.audio.PlayUISFX(UIEffectType.CantBuildHere);
            // Rechecks the footprint only to turn the failure reason into hint text.
            GridCell.GridAddResult result = _grid.CanInsertIntoFootprint(_cursorpos, _floortemplate, _floortemplate.placement.reqs);
            GridUtil.HandleFailureModes(result, builder, _cursor, _cursorpos);
            var str = MideTra.Utils.StringBuilderPool.Instance.ProduceValueAndFree(builder);

            // An empty string means no failure mode produced a message.
            if (str.Length > 0)
            {
                TryShowMouseover(str);
            }
        }
    }
}

}
