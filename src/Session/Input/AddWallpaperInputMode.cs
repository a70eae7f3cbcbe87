using Game.Services;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using JetBrains.Annotations;

namespace Game.Session.Input
{

/**
 * Used for mouse interaction of wallpaper.
 * Contrast this with changing it directly.
 */
public class AddWallpaperInputMode : AbstractPaintInputMode
{
    protected WallpaperConfig _wallpaper;

    public AddWallpaperInputMode([CanBeNull] string wallpaperid)
    {
        // An empty id maps to the no-wallpaper config; null is passed through unchanged.
        wallpaperid = (wallpaperid != string.Empty)
            ? wallpaperid
            : WallpaperConfig.NO_WALLPAPER_ID;

        _cursortemplate = Game.ctx.entityman.FindTemplate("floor-cursor");
        _wallpaper = FloorUtil.FindWallpaperConfig(wallpaperid);
    }

    public override void GetInfoText(out string title, out string body, out bool delete)
    {
        title = Loc.Get("ui.mode.wallpaper");
        body = Loc.Get("ui.mode.addfloorcost", "cost", Loc.Money(_wallpaper.cost));
        delete = false;
    }

    protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos)
    {
        _cursor.components.placement.MoveWorld(worldpos);
    }

    protected override bool CanPaint()
    {
        if (!CanPay())
        {
            return false;
        }

        GridPos pos = _cursor.data.placement.gridpos;
        return _grid.CanSetWallpaper(pos, _wallpaper);
    }

    protected override bool CanPay()
    {
        return Game.ctx.sim.player.CanSpend(_wallpaper.cost);
    }

    protected override void PayAndPaint()
    {
        GridPos pos = _cursor.data.placement.gridpos;
        Game.ctx.sim.player.DoAdd(_wallpaper.cost, Sim.Reason.BuildCost, (GridPosF) pos);
        _grid.SetWallpaper(pos, _wallpaper);

        bool wallpaperChanged = _wallpaper != null;
        // _paintcount is read before any increment, so only the first paint of a stroke triggers
        // the achievement.
        bool isFirstPaint = _paintcount == 0;
        
        if (wallpaperChanged && isFirstPaint)
        {
            Game.serv.achievements.OnAfterWallpaperStarted();
        }
    }
}

}
