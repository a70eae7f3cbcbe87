using Game.Entities.Config;
using Game.Services;
using Game.Services.Filesystem;
using Game.Services.Settings;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.Util;
using UnityEngine;

namespace Game.Session.Board
{
  public partial class HeatmapsDisplay
  {
    private HeatmapType _heatmap = HeatmapType.DISABLED;
    public HeatmapType currentHeatmap => _heatmap;
    private static Heatmap _lastHeatmap;
    private static HeatmapSettingsEntry _lastSettings;
    private Texture2D _tex;
    private GameObject _texquad;
    private BoardManager _board;
    private HeatmapsDisplayBorder _border;
    private bool _heatmapsDirty = false;

    public bool isShowingHeatmap => _heatmap != HeatmapType.DISABLED;

    internal void Initialize(BoardManager board)
    {
      _board = board;
      _border = new HeatmapsDisplayBorder();
      _border.Initialize();

      // The texture has one pixel per cell, so it stretches across the whole map quad.
      _tex = new Texture2D(
          board.grid.mapwidth, board.grid.mapheight, TextureFormat.RGBA32, false);
      _tex.wrapMode = TextureWrapMode.Clamp;
      _tex.filterMode = FilterMode.Bilinear;
      // Begins as a half-transparent black fill until the first refresh.
      _tex.DrawFilledRectangle(new Rect(0.0f, 0.0f, _tex.width, _tex.height),
                               new Color32(0, 0, 0, 128));
      _tex.Apply();
      _texquad = GenerateBackground(GridDebugger.PREFAB);

      _texquad.GetComponent<MeshRenderer>().material.mainTexture = _tex;
      _texquad.name = "Heatmap Overlay";
      _texquad.SetActive(false);
    }

    internal void Release()
    {
      Object.Destroy(_texquad);
      Object.Destroy(_tex);
      _border.Release();
      _border = null;
      _board = null;
    }

    public void ShowHeatmap(HeatmapType type)
    {
      _heatmap = type;
      _heatmapsDirty = true;
      _texquad.SetActive(type != HeatmapType.DISABLED);
      _border.Toggle(type != HeatmapType.DISABLED);
    }

    private void RefreshHeatmap(HeatmapType type)
    {
      var grid = _board.grid;
      var colors = serv.saveload.player.prefs.game.overlaycolors;
      Color zeroCol;
      Color negCol;
      Color posCol;
      GetColors(colors, out negCol, out zeroCol, out posCol);
      _lastHeatmap = _board.heatmaps.GetHeatmap(_heatmap);
      _lastSettings = _lastHeatmap?.FindSettings();

      _tex.DrawFilledRectangle(new Rect(0.0f, 0.0f, _tex.width, _tex.height),
                               zeroCol);

      if (_lastSettings != null) {
        // Some heatmaps count lower values as better; flipping the sign makes "good" always map to
        // posCol.
        float sign = _lastSettings.positive ? 1.0f : -1.0f;
        GridPos mapOffset =
            new GridPos(-grid.mapleft, -grid.mapbottom);

        // Border cells are skipped, so they keep zeroCol.
        for (int y = grid.mapbottom + 1, maxy = grid.maptop - 1; y < maxy; ++y) {
          for (int x = grid.mapleft + 1, maxx = grid.mapright - 1; x < maxx; ++x) {
            GridPos cellPos = new GridPos(x, y);
            GridPos texPos = cellPos.Add(mapOffset);
            float value = _lastHeatmap.GetValue(cellPos) * sign;
            value = MathUtil.Clamp(value, -1.0f, 1.0f);
            // A sine ease spreads small values out: 0.5 becomes about 0.71 before it is blended
            // in.
            value = (float)System.Math.Sin(value * System.Math.PI / 2);
            Color c = zeroCol;

            if (value < 0) {
              c = Color.Lerp(zeroCol, negCol, -value);
            } else if (value > 0) {
              c = Color.Lerp(zeroCol, posCol, value);
            }

            _tex.SetPixel(texPos.x, texPos.y, c);
          }
        }
      }
      _tex.Apply();
    }

    internal void Update() {
      if (_heatmap == HeatmapType.DISABLED) {
        return;
      }
      // Redraws at most once per game minute, or at once after a heatmap switch.
      if (_heatmapsDirty || ctx.clock.DidMinuteChangeOnLastFrame()) {
        RefreshHeatmap(_heatmap);
        _heatmapsDirty = false;
      }
    }

    private GameObject GenerateBackground(string prefabname)
    {
      Object prefab = Resources.Load(prefabname);
      GameObject bg = Object.Instantiate(prefab) as GameObject;
      Grid grid = _board.grid;

      Rect world =
          new Rect(grid.mapleft * Grid.CELLSIZE.x, grid.mapbottom * Grid.CELLSIZE.y,
                   grid.mapwidth * Grid.CELLSIZE.x, grid.mapheight * Grid.CELLSIZE.y);
      BackdropManager.ResizeGameObjectToMatchRect(bg, world);
      Vector3 pos = bg.transform.localPosition;
      // Shifts the quad by half of (mapleft+mapright) cells, so a map running from -10 to 30 moves
      // 10 cells to the right.
      float sheetoffset =
          ((float)(grid.mapleft + grid.mapright) * (float)Grid.CELLSIZE.x) / 2.0f;
      pos.x += sheetoffset;
      pos.z = AnimationEntry.FindDepth(AnimationLayer.GridOverlay);
      bg.transform.localPosition = pos;
      return bg;
    }
  }
} // namespace Game.Session.Board
