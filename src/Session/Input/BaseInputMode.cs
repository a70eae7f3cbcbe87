using Game.Services.Input;
using Game.UI.Session;
using Game.Util;
using UnityEngine;

namespace Game.Session.Input
{
using InputPhase = global::Game.Services.Input.InputPhase;

public class BaseInputMode : IInputHandler 
{
    protected bool _isDown;
    protected bool _isDragging;
    protected Vector2 _lastPos;
    protected Vector2 _lastDown;
    private float _dragThresholdPx;

    private Vector2? _panTarget;

    protected bool _mouseoverStarted = false;
    protected Vector2 _mouseoverLastPos;

    private readonly float MinMovementMouse = 3f;
    /// <summary>
    /// On mobile the drag threshold is given in inches and converted with screen dpi in
    /// OnHandlerActivated. For example, 0.05 inches at 400 dpi is 20 px. With a mouse the threshold
    /// is 3 px.
    /// </summary>
    private readonly float MinMovementMobileInches = 0.05f;

    private readonly float ZoomMultiplier = 0.5f;

    public virtual void OnHandlerActivated()
    {
        _dragThresholdPx = Game.settings.isMobile
                ? MinMovementMobileInches * Game.serv.input.dpi
                : MinMovementMouse;
    }

    public virtual void OnHandlerDeactivated()
    {
    }

    protected virtual void DoMouseDown(Vector2 pos)
    {
        // Any press cancels an ongoing tweened pan.
        _panTarget = null;
    }

    protected virtual void DoMouseMove(Vector2 pos, Vector2 lastpos)
    {
    }

    protected virtual void DoMouseUp(Vector2 pos, bool wasDragging)
    {
    }

    protected virtual void DoDragStart(Vector2 pos)
    {
        _panTarget = null;
    }

    protected virtual void DoDragEnd(Vector2 pos)
    {
    }

    protected virtual void DoDragMove(Vector2 pos, Vector2 lastpos)
    {
    }

    public virtual bool OnPan(Vector2 delta, bool tween = false)
    {
        var world = delta * Game.serv.camera.ratioWorldUnitsPerPixel;
        var cpos = Game.serv.camera.GetPosition();

        if (tween)
        {
            // Tweened pans add up on a target rather than the current camera position, so fast
            // repeated deltas are not lost mid-tween.
            if (_panTarget == null)
            {
                _panTarget = cpos;
            }

            _panTarget -= world;

            // the further away we are, the longer this should take
            float tweenTime = 0.3f;

            if (Game.settings.trailerCameraControlsEnabled)
            {
                float len = Vector2.Distance(cpos, _panTarget.Value);
                // In trailer mode the duration grows with distance: 300 world units takes 2 s.
                tweenTime = len / 150.0f;
            }

            Game.serv.camera.SetPosition(_panTarget.Value, true, tweenTime);
        }
        else
        {
            _panTarget = null;
            Vector2 pos = cpos - world;
            Game.serv.camera.SetPosition(pos, false, 1f);
        }

        return true;
    }

    public virtual bool OnZoom(Vector2? pos, float zoomfactor, bool tween)
    {
        if (UIUtil.IsInputOverUI)
        {
            return false;
        }

        float zoom = Game.serv.camera.GetZoom();
        // A negative zoomfactor multiplies zoom and a positive one divides it. With zoomfactor 0.4
        // the factor is 1.2.
        float factor = 1f + Mathf.Abs(zoomfactor * ZoomMultiplier);

        if (zoomfactor < 0f)
        {
            zoom *= factor;
        }
        else
        {
            zoom /= factor;
        }

        // Drops the press so a pinch is not read as a click or drag.
        _isDown = false;

        Game.serv.camera.SetZoom(zoom, tween, 0.3f);

        return true;
    }

    public virtual bool OnTouch(Vector2 pos, InputPhase phase)
    {
        if (UIUtil.IsInputOverUI)
        {
            return false;
        }

        switch (phase)
        {
            case InputPhase.HoverMoved:
                DoMouseMove(pos, _lastPos);
                break;

            case InputPhase.TouchBegan:
                DoMouseDown(pos);
                // Updates the cursor to the touch point before the press is recorded, since touch
                // gives no hover.
                DoMouseMove(pos, _lastPos);
                _isDown = true;
                _isDragging = false;
                _lastDown = pos;
                break;

            case InputPhase.TouchMoved:
                if (_isDown)
                {
                    if (!_isDragging)
                    {
                        float len = Vector2.Distance(pos, _lastDown);
                        // A drag begins only once the pointer moves beyond the threshold from
                        // where it was pressed; shorter moves count as a click.
                        if (len > _dragThresholdPx)
                        {
                            DoDragStart(pos);
                            _isDragging = true;
                        }
                    }
                    if (_isDragging)
                    {
                        DoDragMove(pos, _lastPos);
                    }
                }
                break;

            case InputPhase.TouchEnded:
                // The move is applied before DoMouseUp so the release acts on the final position.
                DoMouseMove(pos, _lastPos);
                if (_isDragging)
                {
                    DoDragEnd(pos);
                }
                DoMouseUp(pos, _isDragging);
                _isDragging = false;
                _isDown = false;
                _lastDown = new Vector2(0f, 0f);
                break;
        }

        _lastPos = pos;

        return true;
    }

    public virtual bool OnCancel()
    {
        return false;
    }

    public virtual ReplacementType GetReplacement()
    {
        return ReplacementType.None;
    }

    protected void MaybeHideMouseover()
    {
        HUDPlacementMouseover hud = Game.ctx.hud.placementmo;
        if (hud == null || !hud.showing)
        {
            return;
        }

        float dist = Vector2.Distance(_mouseoverLastPos, _lastPos);

        // The hint stays until the pointer moves 5 px from where it appeared.
        if (dist >= 5f)
        {
            HideMouseover();
        }
    }

    protected void HideMouseover()
    {
        HUDPlacementMouseover hud = Game.ctx.hud.placementmo;
        if (hud == null || !hud.showing)
        {
            return;
        }

        hud.Hide();
    }

    protected void TryShowMouseover(string message, float yoffset = -20f)
    {
        HUDPlacementMouseover m = Game.ctx.hud.placementmo;
        // One hint per stroke: the _mouseoverStarted flag blocks repeats until a subclass resets
        // it.
        if (_mouseoverStarted || m == null || m.showing)
        {
            return;
        }

        _mouseoverStarted = true;
        _mouseoverLastPos = _lastPos;

        Vector2 pos = _lastPos;
        pos.y += yoffset;
        m.ShowMessage(message, pos);
    }
}

}
