/*
 * Joins each cell's text, in order, into one line at construction and keeps the cells as well; a
 * static builder is reused for every construction.
 */
using Game.Util;

namespace Game.UI.Session.Ada
{
	// a list of lines and cells that we use for headers, rows, footers.
	class ReportCellList<T> where T : IReportCell
	{
		public readonly string line;
		public readonly IReportCell[] cells;

		public ReportCellList(IReportCell[] cells)
		{
			this.cells = cells;
			for (int i = 0, c = this.cells.Length; i < c; ++i)
			{
				_sb.Append(this.cells[i].GetText());
			}
			this.line = _sb.ToStringAndReset();
		}

		private static System.Text.StringBuilder _sb = new System.Text.StringBuilder(128);
	}
}
