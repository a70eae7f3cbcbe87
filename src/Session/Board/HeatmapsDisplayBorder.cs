using Game.Services;
using Game.Util;
using UnityEngine;

namespace Game.Session.Board
{
  public class HeatmapsDisplayBorder
  {
    private CameraService _camera;
    private GameObject _container;
    private GameObject _ht;
    private GameObject _hb;
    private GameObject _vl;
    private GameObject _vr;

    public void Initialize()
    {
      _camera = serv.camera;
      _container = new GameObject();
      _container.name = "Heatmap Border Container";
      // Placed as the first child of the canvas, so the lines draw behind the rest of the UI.
      _container.transform.SetParent(UIUtil.FindCanvas().transform);
      _container.transform.SetAsFirstSibling();
      _camera.OnCameraPositionChanged.Add(OnCameraMovement);
      _camera.OnCameraZoomChanged.Add(OnCameraMovement);
      AddLines();
      Toggle(false);
    }

    public void Release() {
      Toggle(false);
      RemoveLines();
      _camera.OnCameraPositionChanged.Remove(OnCameraMovement);
      _camera.OnCameraZoomChanged.Remove(OnCameraMovement);
      UnityEngine.Object.Destroy(_container);
      _container = null;
      _camera = null;
    }

    /// <summary>
    /// Valid only between Initialize and Release; _container is null afterwards.
    /// </summary>
    public bool showing => _container.activeSelf;

    public void Toggle(bool show)
    {
      _container.SetActive(show);
      if (show)
        RepositionElements();
    }

    private void OnCameraMovement()
    {
      // Screen positions go stale whenever the camera pans or zooms, but a hidden border is
      // repositioned only when it is shown.
      if (showing)
        RepositionElements();
    }

    private void RemoveLines()
    {
      if (_container.transform.childCount > 0) {
        _vl = _vr = _ht = _hb = null;
        UIUtil.DestroyAllChildren(_container);
      }
    }

    private void AddLines()
    {
      CreateElements();
      RepositionElements();
    }

    internal void RecreateAllRulers()
    {
      RemoveLines();
      AddLines();
    }

    private void CreateElements()
    {
      _vl = UIUtil.MakeUIPrefab(UIPrefab.LotVLineBorder, _container);
      _vr = UIUtil.MakeUIPrefab(UIPrefab.LotVLineBorder, _container);
      _ht = UIUtil.MakeUIPrefab(UIPrefab.LotHLineBorder, _container);
      _hb = UIUtil.MakeUIPrefab(UIPrefab.LotHLineBorder, _container);
    }

    internal void RepositionElements()
    {
      var grid = ctx.board.grid;
      var board = ctx.scenario.board.board;
      GridPos bottom_left = new GridPos(board.left, board.bottom);
      GridPos dims = new GridPos(board.width, board.height);
      Vector2 topLeftPos = _camera.WorldToScreenPos(grid.GridPosToWorldPos(bottom_left));
      // Despite the names, these are the screen positions of the board's bottom-left and top-right
      // corners.
      Vector2 bottomRightPos = _camera.WorldToScreenPos(grid.GridPosToWorldPos(bottom_left.Add(dims)));

      float heightInScreenCoord = (bottomRightPos.y - topLeftPos.y);
      float widthInScreenCoord = (bottomRightPos.x - topLeftPos.x);

      AdjustLine(_vl, board.left, board.bottom, 0, heightInScreenCoord);
      AdjustLine(_vr, board.right, board.bottom, 0, heightInScreenCoord);
      // One extra pixel of width so the horizontal lines meet the vertical lines at the corners.
      AdjustLine(_ht, board.left, board.bottom, widthInScreenCoord + 1, 0);
      AdjustLine(_hb, board.left, board.top, widthInScreenCoord + 1, 0);
    }

    private void AdjustLine(GameObject line, int x, int y,
                            float screenwidth, float screenheight) {
      var worldpos = new WorldPos(x * Grid.CELLSIZE.x, y * Grid.CELLSIZE.y);
      var rt = line.GetComponent<RectTransform>();
      rt.localPosition = (Vector3)_camera.WorldToScreenPos(worldpos);

      UnityKluges.KlugeGoddamnUnity2017LocalPositionBug(rt);

      // A size of 0 keeps the prefab's thickness on that axis.
      if (screenheight > 0)
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, screenheight);
      if (screenwidth > 0)
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenwidth);
    }
  }
} // namespace Game.Session.Board
