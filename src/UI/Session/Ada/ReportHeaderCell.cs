/*
 * Builds header cells whose text is a TMP link around the column title, fitted to the column width
 * by ReportCell.TrimOrPad. The link ID is the column index, which LinkClickHelper in AdaReport
 * parses back to sort and to find the tooltip text kept in mo. ReportHeaderLine joins these cells
 * into the header row.
 */
using Game.Util;

namespace Game.UI.Session.Ada
{
	// a header just has to keep track of the current sort order in the report, which implies
	// the sort methods for when the user clicks on the header.
	class ReportHeaderCell : IReportCell
	{
		public readonly int index;
		public readonly string rawtext;
		public readonly string text;
		public readonly string mo;

		public ReportHeaderCell(int index, int width, string text, string mo, ReportCell.Alignment align = ReportCell.Alignment.Right)
		{
			this.index = index;
			rawtext = text;
			this.mo = mo;
			string field = ReportCell.TrimOrPad(text, width, align, ".");
			_sb.Append("<link=\"");
			_sb.Append(index);
			_sb.Append("\">");
			_sb.Append(field);
			_sb.Append("</link>");
			this.text = _sb.ToStringAndReset();
		}

		public string GetText()
		{
			return text;
		}

		private static System.Text.StringBuilder _sb = new System.Text.StringBuilder(128);
	}

	class ReportHeaderLine : ReportCellList<ReportHeaderCell> 
	{
		public ReportHeaderLine(ReportHeaderCell[] cells) : base(cells)
		{
		}
	}

}
