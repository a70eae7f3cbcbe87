/*
 * Colour curve: keys (ascending) map to colours given as "RRGGBB" hex strings. Eval blends the
 * two neighbouring colours linearly and holds the first or last colour outside the keys.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace MideTra.Math
{
	public class ColorMapper
	{
		private List<float> _keys = new List<float>();
		private List<Color> _colors = new List<Color>();

		public void InitFromHexStrings(List<float> keys, List<string> hexColors)
		{
			_keys = new List<float>(keys);
			_colors = new List<Color>();
			foreach (string hex in hexColors)
			{
				uint rgb = uint.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				_colors.Add(new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f));
			}
		}

		/// <summary>
		/// With no colours this gives black.
		/// </summary>
		public Color Eval(float x)
		{
			int count = System.Math.Min(_keys.Count, _colors.Count);
			if (count == 0)
			{
				return Color.black;
			}
			if (x <= _keys[0])
			{
				return _colors[0];
			}
			for (int i = 1; i < count; i++)
			{
				if (x < _keys[i])
				{
					float t = (x - _keys[i - 1]) / (_keys[i] - _keys[i - 1]);
					Color a = _colors[i - 1];
					Color b = _colors[i];
					return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
				}
			}
			return _colors[count - 1];
		}
	}
}
