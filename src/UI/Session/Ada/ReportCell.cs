/*
 * One cell of an Ada report row: its text fitted to the column width, plus what the row sorts by.
 * Numbers and money are right-aligned and sort by value; text cells sort by their text. Text longer
 * than the column is cut at the width, shorter text is padded on the side away from its alignment.
 */
using Game.Services;
using Game.Session.Sim;
using Game.Util;

namespace Game.UI.Session.Ada
{
	class ReportCell : IReportCell
	{
		public enum Alignment
		{
			Left,
			Right,
		}

		public readonly string text;
		/// <summary>
		/// True for cells made from a number; those sort by sortvalue, the others by sorttext.
		/// </summary>
		public readonly bool numeric;
		public readonly float sortvalue;
		public readonly string sorttext;

		public ReportCell(int width, string text, Alignment align)
		{
			this.sorttext = MaybeExpandText(text);
			this.text = TrimOrPad(this.sorttext, width, align, " ");
		}

		public ReportCell(int width, int value)
			: this(width, Loc.FormatNumber(value), Alignment.Right)
		{
			numeric = true;
			sortvalue = value;
		}

		public ReportCell(int width, Money value)
			: this(width, Loc.MoneyAda(value), Alignment.Right)
		{
			numeric = true;
			sortvalue = (float)value;
		}

		/// <summary>
		/// Shows the value with the given number of decimals, e.g. 2.345 with 1 shows 2.3.
		/// </summary>
		public ReportCell(int width, float value, int decimals)
			: this(width, value.ToString("F" + decimals), Alignment.Right)
		{
			numeric = true;
			sortvalue = value;
		}

		public string GetText()
		{
			return text;
		}

		/// <summary>
		/// Fits text to exactly width characters. The pad string is repeated as needed, so a pad of
		/// "." fills a left-aligned "Rent" to width 8 as "Rent....".
		/// </summary>
		public static string TrimOrPad(string text, int width, Alignment align, string pad)
		{
			if (text.Length >= width)
				return text.Substring(0, width);

			int missing = width - text.Length;
			if (align == Alignment.Left)
				_sb.Append(text);
			for (int i = 0; i < missing; i++)
				_sb.Append(pad[i % pad.Length]);
			if (align == Alignment.Right)
				_sb.Append(text);
			return _sb.ToStringAndReset();
		}

		/// <summary>
		/// Null becomes empty, and tabs expand to spaces up to the next column that is a multiple of
		/// TAB_WIDTH, counted from the start of each line, so tabbed text lines up in the fixed-width
		/// printout. Text without tabs is returned as it is.
		/// </summary>
		public static string MaybeExpandText(string text)
		{
			if (text == null)
				return string.Empty;
			if (text.IndexOf('\t') < 0)
				return text;

			int column = 0;
			foreach (char c in text)
			{
				if (c == '\t')
				{
					do { _sb.Append(' '); column++; } while (column % TAB_WIDTH != 0);
					continue;
				}
				_sb.Append(c);
				column = (c == '\n') ? 0 : column + 1;
			}
			return _sb.ToStringAndReset();
		}

		private const int TAB_WIDTH = 8;

		private static System.Text.StringBuilder _sb = new System.Text.StringBuilder(128);
	}
}
