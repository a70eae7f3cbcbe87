using System;
using System.Collections.Generic;
using Assets.Code.Music;
using Game.Services;
using Game.Services.Settings;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.UI.Session;
using Game.Util;
using JetBrains.Annotations;
using MideTra.Math;
using UnityEngine;
using Game.Session.Entities;

namespace Game.Session.Input
{
/**
 * Used for mouse interaction of pipes.
 * Contrast this with changing it directly.
 */
public class AddPipeInputMode : AbstractPaintInputMode
{
    protected InfraPipeDefinition _def;
    private string _warningText;
    private GridPos? _lastSuccessfulPlacement;

    /// <summary>
    /// Every RangeType passed to the constructor must have an entry here, or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<RangeType, string> UTIL_WARNING_LOC_KEYS = new Dictionary<RangeType, string>(new RangeTypeComparer())
    {
        {RangeType.UtilGas, "ui.utilgas.pipewarning"},
        {RangeType.UtilCable, "ui.utilcable.pipewarning"},
        {RangeType.UtilPhone, "ui.utilphone.pipewarning"},
        {RangeType.UtilPower, "ui.utilpower.pipewarning"},
        {RangeType.UtilWater, "ui.utilwater.pipewarning"},
        {RangeType.UtilHVAC, "ui.utilhvac.pipewarning"},
    };

    public AddPipeInputMode(RangeType type)
    {
        _cursortemplate = Game.ctx.entityman.FindTemplate("pipe-cursor");
        _def = Game.serv.globals.settings.infra.FindPipeDef(type);
        
        var locKey = UTIL_WARNING_LOC_KEYS[type];
        _warningText = Loc.Get(locKey);
    }

    public override void GetInfoText(out string title, out string body, out bool delete)
    {
        Money cost = GetBuildCost(_cursorpos);

        var hud_loc_key = DictionaryUtil.FindOrNull(Session.Sim.InfrastructureManager.UTIL_LOC_STRINGS_PIPES, _def.type); 
        title = hud_loc_key == null 
            ? string.Empty 
            : Loc.Get("ui.mode.place", "name", Services.Loc.Get(hud_loc_key));
        body = Loc.Get("ui.mode.cost", "cost", Loc.Money(cost));
        delete = false;
    }

    public override void OnHandlerActivated()
    {
        base.OnHandlerActivated();

        // Shows only this utility's pipes while the mode is active; this is undone in
        // OnHandlerDeactivated before the base call.
        Game.ctx.sim.infra.display.SetPipeOverride(this, _def.type);
    }

    public override void OnHandlerDeactivated()
    {
        Game.ctx.sim.infra.display.ClearPipeOverride(this);

        Game.instance.ReclaimMemoryAsync();

        base.OnHandlerDeactivated();
    }

    public RangeType type
    {
        get { return _def != null ? _def.type : RangeType.Unknown ; }
    }

    protected override void DoMouseDown(Vector2 pos)
    {
        base.DoMouseDown(pos);

        // Clearing at press start lets a click that places nothing show the warning.
        _lastSuccessfulPlacement = null;
    }

    protected override void DoMouseUp(Vector2 scrpos, bool wasDragging)
    {
        // Shift on release fills the whole floor instead of doing the normal single paint.
        if (KeyboardShortcutManager.shift)
        {
            UpdateCursorPosition(scrpos);
            TryPaintWholeFloor(false);
        }
        else
        {
            base.DoMouseUp(scrpos, wasDragging);
        }
    }

    protected override void DoMoveCursor(GridPos gridpos, WorldPos worldpos)
    {
        _cursor.components.placement.MoveWorld(worldpos);
    }

    /// <summary>
    /// Cost is the per-cell price times the horizontal distance to the point CanPlacePipe reports.
    /// For example, price 10 with partialEnd.x 3 and cursor x 7 gives 40. The pos argument is
    /// ignored; _cursorpos is used.
    /// </summary>
    private Money GetBuildCost(GridPos pos)
    {
        Money cost = (Money) _def.buildcost.Evaluate(_cursor, null);
        GridPos partialEnd;
        Game.ctx.sim.infra.CanPlacePipe(_def.type, _cursorpos, out partialEnd);
        int cells = Mathf.Abs(partialEnd.x - _cursorpos.x);
        cost *= cells;
        return cost;
    }

    protected override bool CanPaint()
    {
        if (!CanPay())
        {
            return false;
        }

        GridPos partialEnd;
        return Game.ctx.sim.infra.CanPlacePipe(_def.type, _cursorpos, out partialEnd);
    }

    private bool CanPaintWholeFloor()
    {
        GridCell left, right;
        return CanPaintWholeFloor(out left, out right);
    }

    private bool CanPaintWholeFloor(out GridCell left, out GridCell right)
    {
        left = right = null;

        RangeUtil.FloorPaintingResult res = RangeUtil.CanPaintWholeFloor(_def.type, _cursorpos);

        if (!res.success)
        {
            return false;
        }

        // Inclusive span, so left x 2 and right x 5 give 4 cells.
        int cost_dx = res.right.pos.x - res.left.pos.x + 1;

        // The fill must join an existing connector on at least one side.
        if (cost_dx <= 0 || (!res.connectorLeft && !res.connectorRight))
        {
            return false;
        }

        Money cost = (Money)((Money) _def.buildcost.Evaluate(_cursor, null) * cost_dx);

        left = res.left;
        right = res.right;

        return Game.ctx.sim.player.CanSpend(cost);
    }

    protected override bool CanPay()
    {
        return Game.ctx.sim.player.CanSpend(GetBuildCost(_cursorpos));
    }
    
    protected override bool ShouldShowPositiveCursor()
    {
        if (KeyboardShortcutManager.shift)
        {
            return CanPaintWholeFloor();
        }

        return CanPay() && Game.ctx.sim.infra.ShouldShowBuildPipeValidCursor(_def.type, _cursorpos);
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

    protected override void OnFailedPaint(bool dragging)
    {
        if (!_lastSuccessfulPlacement.HasValue && !dragging)
        {
            TryShowMouseover(_warningText);
        }
    }

    protected void TryPaintWholeFloor(bool dragging)
    {
        // Mirrors the base paint flow: it fails if the button is not down or a GUI control owns
        // the mouse.
        _successful = true;

        if (!_isDown || UnityEngine.GUIUtility.hotControl != 0)
        {
            _successful = false;
        }

        GridCell left, right;
        if (!CanPaintWholeFloor(out left, out right))
        {
            _successful = false;
        }

        if (_successful)
        {
            UpdateCursor();
            PayAndPaintWholeFloor(left, right);
            _paintcount++;
        }
        else
        {
            OnFailedPaint(dragging);
        }

        if (!dragging)
        {
            // Not reset during a drag, so at most one hint shows per drag.
            _mouseoverStarted = false;
        }
    }

    protected override void PayAndPaint()
    {
        Money cost = GetBuildCost(_cursorpos);
        Game.ctx.sim.player.DoAdd(cost, Reason.BuildCost, (GridPosF) _cursorpos);
        PlacePipe(_def.type, _cursorpos);
        UpdateCursor();
        PlayPaintSound(true);
        _lastSuccessfulPlacement = _cursorpos;
    }

    private void PayAndPaintWholeFloor([NotNull] GridCell leftEnd, [NotNull] GridCell rightEnd)
    {
        int cost_dx = rightEnd.pos.x - leftEnd.pos.x + 1;
        Money cost = (Money) ((Money)_def.buildcost.Evaluate(_cursor, null) * cost_dx);
        Game.ctx.sim.player.DoAdd(cost, Reason.BuildCost, (GridPosF) _cursorpos);
        
        GridPos pos = leftEnd.pos;
        // Lays pipe cell by cell from left to right, including both ends; it relies on left.x <=
        // right.x.
        for (; ; pos.x++)
        {
            Game.ctx.sim.infra.DoPlacePipe(type, pos);
            if (pos.x == rightEnd.pos.x)
            {
                break;
            }
        }

        UpdateCursor();
        PlayPaintSound(true);

        _lastSuccessfulPlacement = rightEnd.pos;
    }

    private void PlacePipe(RangeType type, GridPos pos)
    {
        GridPos partialEnd;
        if (!Game.ctx.sim.infra.CanPlacePipe(type, pos, out partialEnd))
        {
            return;
        }

        // Walks from the cell after partialEnd toward the cursor, so partialEnd itself is never
        // re-placed. When dx is 0 a single DoPlacePipe at partialEnd runs, then the loop stops.
        int dx = Math.Sign(pos.x - partialEnd.x);
        GridPos start = partialEnd;

        for (start.x += dx; ; start.x += dx)
        {
            Game.ctx.sim.infra.DoPlacePipe(type, start);
            if (dx == 0 || start.x == pos.x)
                break;
        }
    }

    protected override void OnFinish(bool successful)
    {
        base.OnFinish(successful);

        // Plays the end-of-paint sound.
        PlayPaintSound(false);
    }

    protected override Color GetCursorColor(bool enabled)
    {
        return enabled
            ? Session.Sim.InfrastructureManager.UTIL_COLORS[_def.type]
            : Color.red;
    }

    protected override UIEffectType GetPaintSound(bool start, bool end)
    {
        switch (_def.type)
        {
            case RangeType.UtilPower:
                return start
                    ? UIEffectType.AddPower_AddStart
                    : (end ? UIEffectType.AddPower_AddEnd : _rng.PickElement(UIEffects.ADDPOWER_SNAP));
            case RangeType.UtilPhone:
                return start
                    ? UIEffectType.AddPhone_AddStart
                    : (end ? UIEffectType.AddPhone_AddEnd : _rng.PickElement(UIEffects.ADDPHONE_SNAP));
            case RangeType.UtilCable:
                return start
                    ? UIEffectType.AddCable_AddStart
                    : (end ? UIEffectType.AddCable_AddEnd : _rng.PickElement(UIEffects.ADDCABLE_SNAP));
            case RangeType.UtilGas:
                return start
                    ? UIEffectType.AddGas_AddStart
                    : (end ? UIEffectType.AddGas_AddEnd : _rng.PickElement( UIEffects.ADDGAS_SNAP));
            case RangeType.UtilWater:
                return start
                    ? UIEffectType.AddWater_AddStart
                    : (end ? UIEffectType.AddWater_AddEnd : _rng.PickElement( UIEffects.ADDWATER_SNAP));
            case RangeType.UtilHVAC:
                return start
                    ? UIEffectType.AddHVAC_AddStart
                    : (end ? UIEffectType.AddHVAC_AddEnd : _rng.PickElement(  UIEffects.ADDHVAC_SNAP));

            // Any other type falls back to the gas sounds.
            default:
                return start
                    ? UIEffectType.AddGas_AddStart
                    : (end ? UIEffectType.AddGas_AddEnd : _rng.PickElement( UIEffects.ADDGAS_SNAP));
        }
    }
}

}
