/*
 * The heat map overlay's colours for each overlay colour option: a half-transparent dark tint for
 * zero, and one colour each for bad (negative) and good (positive) values.
 */
using Game.Services.Filesystem;
using UnityEngine;

namespace Game.Session.Board
{
  public partial class HeatmapsDisplay
  {
    private static readonly Color ZERO_COLOR = new Color(0f, 0f, 0f, 0.5f);

    private static void GetColors(GamePreferences.OverlayColors colors, out Color negCol, out Color zeroCol, out Color posCol)
    {
      zeroCol = ZERO_COLOR;
      switch (colors) {
        case GamePreferences.OverlayColors.BlueOrange:
          negCol = new Color(1f, 0.5f, 0f, 0.75f);
          posCol = new Color(0f, 0.45f, 1f, 0.75f);
          break;
        default:
          negCol = new Color(1f, 0f, 0f, 0.75f);
          posCol = new Color(0f, 1f, 0f, 0.75f);
          break;
      }
    }
  }
} // namespace Game.Session.Board
