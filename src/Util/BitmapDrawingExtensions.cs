/*
 * Texture2D extension methods that draw outlined and filled circles, lines and rectangles, and
 * flood-fill a color region. Circles walk one octant in integer steps and mirror each step, either
 * as single pixels or as horizontal spans drawn by the shared Bresenham line routine. Only pixel
 * data is written, so callers still need Texture2D.Apply for the changes to reach the GPU.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Game.Util {

  
public static class BitmapDrawingExtensions
{
        static Color[] _tmp_colors = new Color[0];

  public static void DrawCircle(
    this Texture2D texture,
    int x,
    int y,
    int radius,
    Color color)
  {
    Circle(texture, x, y, radius, color);
  }
  
  public static void DrawFilledCircle(
    this Texture2D texture,
    int x,
    int y,
    int radius,
    Color color)
  {
    Circle(texture, x, y, radius, color, true);
  }

  static void Circle(Texture2D texture,
    int x,
    int y,
    int radius,
    Color color,
    Boolean filled = false)
  {
    // d is the current horizontal offset, starting at the radius, lx is the vertical offset and ly
    // is the decision term. The walk ends once lx passes d, covering one eighth of the circle;
    // e.g. radius 0 plots only the center and stops after one pass.
    int d = radius;
    int lx = 0;
    int ly = 1 - d;

    while (d >= lx)
    {
      if (!filled)
        PlotCircle(texture, d, x, lx, y, color);
      else
        ScanLineCircle(texture, d, x, lx, y, color);

      lx++;

      if (ly < 0)
      {
        ly += 2 * lx + 1;
      }
      else
      {
        d--;
        ly += 2 * (lx - d + 1);
      }
    }
  }

  /// <summary>
  /// cx and cy are the two offsets and x and y are the center, so the eight calls cover every sign
  /// and swap of (cx, cy).
  /// </summary>
  static void PlotCircle(
    Texture2D texture,
    int cx, int x,
    int cy, int y,
    Color color)
  {
    texture.SetPixel(cx + x, cy + y, color);
    texture.SetPixel(cy + x, cx + y, color);
    texture.SetPixel(-cx + x, cy + y, color);
    texture.SetPixel(-cy + x, cx + y, color);
    texture.SetPixel(-cx + x, -cy + y, color);
    texture.SetPixel(-cy + x, -cx + y, color);
    texture.SetPixel(cx + x, -cy + y, color);
    texture.SetPixel(cy + x, -cx + y, color);
  }

  /// <summary>
  /// Joins each pair of mirrored points with a horizontal line across the center, filling the four
  /// rows at plus and minus cy and cx.
  /// </summary>
  static void ScanLineCircle(Texture2D texture,
    int cx, int x,
    int cy, int y,
    Color color)
  {
    DrawLine(texture, cx + x, cy + y, -cx + x, cy + y, color);
    DrawLine(texture, cy + x, cx + y, -cy + x, cx + y, color);
    DrawLine(texture, -cx + x, -cy + y, cx + x, -cy + y, color);
    DrawLine(texture, -cy + x, -cx + y, cy + x, -cx + y, color);
  }

  private struct Point
  {
    public Point(int x, int y)
    {
      X = x;
      Y = y;
    }

    public int X;
    public int Y;
  }

  private class Flat2DArray
  {
    public Flat2DArray(int height, int width, Color[] data)
    {
      Height = height;
      Width = width;
      this.data = data;
    }

    public int Height { get; private set; }
    public int Width { get; private set; }

    public Color[] data;

    public Color this[int x, int y]
    {
      get
      {
        // Row-major with y counting rows, matching the order of GetPixels; e.g. width 4 puts (1,2)
        // at index 9.
        return this.data[x + (y * Width)];
      }
      set
      {
        this.data[x + (y * Width)] = value;
      }
    }
  }

  public static void FloodFill(
    this Texture2D texture,
    int startX, int startY,
    Color newColor)
  {
    var Q = new Point(startX, startY);
    var area = new Flat2DArray(texture.height, texture.width, texture.GetPixels());
    Color Qc = texture.GetPixel(Q.X, Q.Y);
    var width = texture.width;
    var height = texture.height;

    // Without this check, painted pixels would still match the start color and be queued again.
    if (Qc == newColor)
    {
      return;
    }

    Color c = newColor;
    // Pixels are recolored when queued rather than when dequeued, so each one enters the queue at
    // most once; the fill spreads only to the four direct neighbours.
    area[Q.X, Q.Y] = c;

    var q = new Queue<Point>();
    q.Enqueue(Q);
    int flowlimit = 0;
    int flowmax = width * height;

    while (q.Count > 0)
    {
      ++flowlimit;
      // If more than width times height points are dequeued, the method returns before writing the
      // copy back, leaving the texture unchanged.
      if (flowlimit > flowmax)
      {
        return;
      }
      Point n = q.Dequeue();
      int x = n.X;
      int y = n.Y;

      if (x > 0 && area[x - 1, y] == Qc)
      {
        area[x - 1, y] = c;
        q.Enqueue(new Point(x - 1, y));
      }

      if (x < width - 1 && area[x + 1, y] == Qc)
      {
        area[x + 1, y] = c;
        q.Enqueue(new Point(x + 1, y));
      }

      if (y > 0 && area[x, y - 1] == Qc)
      {
        area[x, y - 1] = c;
        q.Enqueue(new Point(x, y - 1));
      }

      if (y < height - 1 && area[x, y + 1] == Qc)
      {
        area[x, y + 1] = c;
        q.Enqueue(new Point(x, y + 1));
      }
    }

    texture.SetPixels(area.data);
  }

  public static void DrawRectangle(this Texture2D texture, Rect rectangle, Color color)
  {
    int x = (int)rectangle.x;
    int y = (int)rectangle.y;
    int height = (int)rectangle.height;
    int width = (int)rectangle.width;
    DrawLine(texture, x, y, x, y + height, color);
    DrawLine(texture, x, y + height, x + width, y + height, color);
    DrawLine(texture, x + width, y + height, x + width, y, color);
    DrawLine(texture, x + width, y, x, y, color);
  }

  public static void DrawFilledRectangle(this Texture2D texture, Rect rectangle, Color color)
  {
        // Sizes are truncated to whole pixels, e.g. 3.7 by 2 fills 3 by 2; the shared buffer is
        // reallocated only when the pixel count changes.
        var numpixels = (int)rectangle.width * (int)rectangle.height;
        if (_tmp_colors.Length != numpixels)
        {
            // NOTE: race condition here. Assumes only called from main thread.
            _tmp_colors = new Color[numpixels];
        }

    for (int p = 0; p < numpixels; p++)
    {
      _tmp_colors[p] = color;
    }
    
    texture.SetPixels(
      (int)rectangle.x,
      (int)rectangle.y,
      (int)rectangle.width,
      (int)rectangle.height,
      _tmp_colors);
  }

  public static void DrawLine(
    this Texture2D texture,
    Vector3 start,
    Vector3 end,
    Color color)
  {
    Line(texture, (int)start.x, (int)start.y, (int)end.x, (int)end.y, color);
  }

  public static void DrawLine(
    this Texture2D texture,
    Vector2 start,
    Vector2 end,
    Color color)
  {
    Line(texture, (int)start.x, (int)start.y, (int)end.x, (int)end.y, color);
  }

  public static void DrawLine(
    this Texture2D texture,
    int x0, int y0,
    int x1, int y1,
    Color color)
  {
    Line(texture, x0, y0, x1, y1, color);
  }

  static void Line(Texture2D texture,
    int x0, int y0,
    int x1, int y1,
    Color color)
  {
    // For steep lines the axes are swapped so the loop always runs along the longer axis, and the
    // endpoints are swapped so x increases.
    bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

    if (steep)
    {
      Swap(ref x0, ref y0);
      Swap(ref x1, ref y1);
    }

    if (x0 > x1)
    {
      Swap(ref x0, ref x1);
      Swap(ref y0, ref y1);
    }

    int dX = x1 - x0;
    int dY = Math.Abs(y1 - y0);
    int err = dX / 2;
    int yStep;
    int y = y0;

    if (y0 < y1)
    {
      yStep = 1;
    }
    else
    {
      yStep = -1;
    }

    // Runs from x0 up to but not including x1; e.g. (0,0) to (4,2) gives dX 4, dY 2 and err 2, and
    // plots (0,0), (1,0), (2,1) and (3,1).
    for (int x = x0; x < x1; x++)
    {
      if (steep)
      {
        texture.SetPixel(y, x, color);
      }
      else
      {
        texture.SetPixel(x, y, color);
      }
      err = err - dY;
      if (err < 0)
      {
        y += yStep;
        err += dX;
      }
    }
  }

  static void Swap(ref int x, ref int y)
  {
    int t = x;
    x = y;
    y = t;
  }
}
}
