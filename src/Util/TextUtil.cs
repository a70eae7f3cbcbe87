/*
 * Builds rich text for display: color and tag wrapping, dot-filled lines that align a left and
 * right value to a set width, overlaid left and right text, and number formatting. Every method
 * writes into one shared StringBuilder and ends with ToStringAndReset, so the buffer is empty
 * again before the next call.
 */
using System;
using System.Text;

namespace Game.Util
{
	public static class TextUtil
	{
		static StringBuilder _sb = new StringBuilder();
		/// <summary>
		/// Hex color values without the leading '#', which the Colorify methods add.
		/// </summary>
		public const string TEXT_DISABLED_COLOR = "808080FF";
		public const string TEXT_DISABLED_MOVEIN = "B0B0B0FF";

		/// <summary>
		/// Example: "Food", "12", linesize 12 gives m 6 and fillcount 4, so the result is "Food
		/// ....12", exactly 12 characters.
		/// </summary>
		public static string MakeFixedWidthLine(string left, string right, int linesize, char separator = '.', int padding = 1)
		{
			int m = left.Length + right.Length;
			int fillcount = Math.Max(0, linesize - (m + 2 * padding));
			_sb.Append(left);
			if (m < (linesize - 1))
				_sb.Append(' ');
			_sb.Append(separator, fillcount);
			// Once left and right together reach linesize, no spaces or fill are added and the
			// result is longer than linesize.
			if (m < linesize)
				_sb.Append(' ');
			_sb.Append(right);
			return _sb.ToStringAndReset();
		}

		/// <summary>
		/// Aligns center to end at column centercol, then aligns right against that joined text to
		/// the full linesize.
		/// </summary>
		public static string MakeThreeColumnLine(string left, string center, string right, int centercol, int linesize, char separator = '.', int padding = 1)
		{
			string s = MakeFixedWidthLine( left, center, centercol, separator, padding );
			return MakeFixedWidthLine( s, right, linesize, separator, padding );
		}

		/// <summary>
		/// Puts the color value in quotes after '#', while ColorifyTextMesh writes it unquoted.
		/// </summary>
		public static string Colorify(string text, string color, bool apply)
		{
			if (apply) {
				_sb.Append( "<color=\"#" );
				_sb.Append( color );
				_sb.Append( "\">" );
			}
			_sb.Append( text );
			if (apply) {
				_sb.Append( "</color>" );
			}
			return _sb.ToStringAndReset();
		}

		public static string ColorifyTextMesh(this string text, string color, bool force = true)
		{
			if (force) {
				_sb.Append( "<color=#" );
				_sb.Append( color );
				_sb.Append( ">" );
			}
			_sb.Append( text );
			if (force) {
				_sb.Append( "</color>" );
			}
			return _sb.ToStringAndReset();
		}

		/// <summary>
		/// Emits a self-closing tag before the text, with nothing to close it.
		/// </summary>
		public static string PrependTag(string tag, string text)
		{
			_sb.Append( "<" );
			_sb.Append( tag );
			_sb.Append( "/>" );
			_sb.Append( text );
			return _sb.ToStringAndReset();
		}

		public static string WrapWithTag(string tag, string text)
		{
			_sb.Append( "<" );
			_sb.Append( tag );
			_sb.Append( ">" );
			_sb.Append( text );
			_sb.Append( "</" );
			_sb.Append( tag );
			_sb.Append( ">" );
			return _sb.ToStringAndReset();
		}

		/// <summary>
		/// A near-zero line height draws the right-aligned second line on almost the same row, so
		/// left and right text appear side by side.
		/// </summary>
		public static string MakeDoubleLine(string left, string right)
		{
			_sb.Append( "<line-height=0.001>" );
			_sb.Append( left );
			_sb.Append( "\n\r<align=right>" );
			_sb.Append( right );
			_sb.Append( "</align></line-height>" );
			return _sb.ToStringAndReset();
		}

		public static string FormatWithPrecision(float value, int decimals)
		{
			// The int cast truncates toward zero: 2.7 gives "2" and -2.7 gives "-2".
			if (decimals == 0)
				return ((int) value).ToString();
			return value.ToString( "F" + decimals );
		}

		public static string FormatAsIntOrWithPrecision(float value, int decimals)
		{
			// Whole values print without decimals: 5 gives "5", while 5.5 with 2 decimals gives
			// "5.50".
			bool isint = value == Math.Round( value );
			if (isint)
				return value.ToString();
			return FormatWithPrecision( value, decimals );
		}
	}
}
