using Game.Systems.Requirements;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game.Session.Board;
using Material = UnityEngine.Material;
using System.Collections.Concurrent;
using Game.Services.Settings;
using Game.Session.Entities.Config;
namespace Game.Session.Board
{
  /// <summary>
  /// Draws cells, nav ranges and the most recent path with immediate GL calls while shownav is on,
  /// and owns the heatmap overlay.
  /// </summary>
  public class GridDebugger : SubManager<BoardManager>
  {
    public const string PREFAB = "Grid Debugger Background";
    public bool shownav = false;
    private BoardManager _board;
    private List<GridPos> _lastpath;
    private List<GridPos> _lastvisited;
    private HeatmapsDisplay _heatmaps;

    public HeatmapsDisplay heatmaps => _heatmaps;

    public void Initialize(BoardManager board)
    {
      _board = board;
      _lastpath = new List<GridPos>();
      _lastvisited = new List<GridPos>();
      _heatmaps = new HeatmapsDisplay();
      _heatmaps.Initialize(board);
    }

    public void Release()
    {
      _heatmaps.Release();
      _heatmaps = null;
      shownav = false;
      _lastpath = null;
      _board = null;
    }

    public void Update()
    {
      _heatmaps.Update();
    }

    public void ShowPath(NavResult result)
    {
      // Paths are recorded only while shownav is on, so switching it on shows nothing until the
      // next search.
      if (!shownav)
        return;
      _lastpath.Clear();
      _lastvisited.Clear();

      foreach (var s in result.path)
        _lastpath.Add(s.target);
      foreach (var s in result.visited)
        _lastvisited.Add(s.target);
    }

    public void HideHeatmaps()
    {
      _heatmaps.ShowHeatmap(HeatmapType.DISABLED);
    }

    private void DoDrawNavDebug() {
      _board.grid.ForEachGridCell(cell => DrawGridCell(cell));
      DrawRanges();
      // The green path is drawn after the red visited cells so it stays visible on top.
      if (_lastvisited.Count > 0) {
        _lastvisited.ForEach(pos => DrawPathNode(pos, Color.red));
        _lastpath.ForEach(pos => DrawPathNode(pos, Color.green));
      }
    }

    private Vector3 GridPosToDebugPos(GridPos pos) {
      var gpos = pos;
      // Puts the point at the horizontal centre of the cell, 10 units above its bottom edge, level
      // with path nodes.
      return new Vector3((gpos.x + 0.5f) * Grid.CELLSIZE.x,
                         (gpos.y) * Grid.CELLSIZE.y + 10.0f, 0.0f);
    }

    private void DrawGridCell(GridCell cell) {
      Color color = cell.hasUnit    ? Color.magenta
                    : cell.hasFloor ? Color.green
                                    : Color.gray;
      color.a = 0.5f;

      var gridPos = new Vector3((cell.pos.x + 0.5f) * Grid.CELLSIZE.x,
                                (cell.pos.y + 0.5f) * Grid.CELLSIZE.y, 0.0f);

      var gridRadius = new Vector3(0.5f * Grid.CELLSIZE.x,
                                   0.5f * Grid.CELLSIZE.y, 1.0f);

      DrawSquare(gridPos, gridRadius, color);
    }

    private void DrawRanges()
    {
      void Fn(int y)
      {
        // Instead of using cell rect, we use data from RangeService
        var floor = ctx.board.ranges.GetFloor(y);
        var ranges = floor.GetRangesUnsafe(RangeType.Nav);

        foreach (var range in ranges) {
          Vector3 first = (Vector3)ctx.board.grid.GridPosFToWorldPos(
              new GridPosF(range.left + 0.5f, range.y));
          Vector3 last = (Vector3)ctx.board.grid.GridPosFToWorldPos(
              new GridPosF(range.right + 0.5f, range.y));
          first.y += 10.0f;
          last.y += 10.0f;

          DrawPathNode(new GridPos(range.left, range.y), Color.yellow);
          DrawPathNode(new GridPos(range.right, range.y), Color.yellow);
          DrawLine(first, last, Color.yellow);

          foreach (var node in range.nodes) {
            DrawNodeAndConnections(node);
          }
        }
      }

      _board.grid.ForEachFloor(Fn);
    }

    private void DrawNodeAndConnections(RangeNode node)
    {
      Vector3 v1 = GridPosToDebugPos(node.pos);
      Vector3 radius = new Vector3(3.0f, 3.0f, 1.0f);
      DrawSquare(v1, radius, Color.magenta);

      foreach (var connector in node.connectors) {
        RangeNode other = connector.GetOtherEndpointOrNull(node);
        // A null endpoint is not checked for here.
        Vector3 v2 = GridPosToDebugPos(other.pos);

        DrawLine(v1, v2, Color.magenta);
      }
    }

    private void DrawPathNode(GridPos cellpos, Color c)
    {
      Vector3 gridPos =
          new Vector3((cellpos.x + 0.5f) * Grid.CELLSIZE.x,
                      cellpos.y * Grid.CELLSIZE.y + 10.0f, 0.0f);
      Vector3 gridRadius = new Vector3(5.0f, 5.0f, 1.0f);
      DrawSquare(gridPos, gridRadius, c);
    }

    static void CreateLineMaterial() {
      if (!lineMaterial) {
        lineMaterial = Resources.Load("DebugLinesMaterial") as Material;
      }
    }

    static Material lineMaterial;

    internal void
    OnPostRender()
    {
      // Runs after the camera renders; the material pass must be set before any GL.Begin.
      if (!shownav)
        return;
      CreateLineMaterial();
      GL.PushMatrix();

      // Apply the line material
      lineMaterial.SetPass(0);

      DoDrawNavDebug();

      GL.PopMatrix();
    }

    void DrawLine(Vector3 a, Vector3 b, Color c) {
      GL.Begin(GL.LINES);
      GL.Color(c);
      GL.Vertex(a);
      GL.Vertex(b);
      GL.End();
    }

    void DrawSquare(Vector3 center, Vector3 radius, Color c) {
      GL.Begin(GL.QUADS);
      GL.Color(c);

      GL.Vertex3(center.x - radius.x, center.y - radius.y, 0.0f);
      GL.Vertex3(center.x + radius.x, center.y - radius.y, 0.0f);
      GL.Vertex3(center.x + radius.x, center.y + radius.y, 0.0f);
      GL.Vertex3(center.x - radius.x, center.y + radius.y, 0.0f);

      GL.End();
    }
  }

} // namespace Game.Session.Board
