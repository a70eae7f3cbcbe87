/*
 * One Ada report: a title, a header line of column cells and the rows added with AddCells. Sort
 * reorders the rows by one column, numbers by value and text by its letters; the order is stable,
 * so rows that tie keep their relative order. Build joins the rows, one line each, into the body
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Util;

namespace Game.UI.Session.Ada
{
	class ReportDataModel
	{
		[Flags]
		public enum Options
		{
			InitialSortNone = 0,
			InitialSortAscending = 1,
			InitialSortDescending = 2,
		}

		public readonly string title;
		public readonly ReportHeaderLine header;
		private readonly Options _options;
		private List<ReportLine> _rows = new List<ReportLine>();

		/// <summary>
		/// The column of the last sort and its direction, so sorting the same column again flips
		/// the order; -1 before any sort.
		/// </summary>
		private int _sortcolumn = -1;
		private bool _ascending;

		public ReportDataModel(string title, Options options, params ReportHeaderCell[] headers)
		{
			this.title = title;
			_options = options;
			header = new ReportHeaderLine(headers);
		}

		public int columns { get { return header.cells.Length; } }

		public bool IsOptionSet(Options option)
		{
			return (_options & option) != 0;
		}

		public void AddCells(params ReportCell[] cells)
		{
			_rows.Add(new ReportLine(cells));
		}

		/// <summary>
		/// A new column sorts ascending first; the same column again reverses the last order.
		/// </summary>
		public void Sort(int column)
		{
			Sort(column, column == _sortcolumn ? !_ascending : true);
		}

		public void Sort(int column, bool ascending)
		{
			_sortcolumn = column;
			_ascending = ascending;
			var sorted = ascending
				? _rows.OrderBy(row => CellAt(row, column), CellComparer.Instance)
				: _rows.OrderByDescending(row => CellAt(row, column), CellComparer.Instance);
			_rows = sorted.ToList();
		}

		public string Build()
		{
			for (int i = 0, c = _rows.Count; i < c; i++)
			{
				_sb.AppendLine(_rows[i].line);
			}
			return _sb.ToStringAndReset();
		}

		/// <summary>
		/// A row shorter than the column has no cell there and sorts before every cell.
		/// </summary>
		private static ReportCell CellAt(ReportLine row, int column)
		{
			return column < row.cells.Length ? row.cells[column] as ReportCell : null;
		}

		private class CellComparer : IComparer<ReportCell>
		{
			public static readonly CellComparer Instance = new CellComparer();

			public int Compare(ReportCell a, ReportCell b)
			{
				if (a == null || b == null)
					return (a == null ? 0 : 1) - (b == null ? 0 : 1);
				if (a.numeric && b.numeric)
					return a.sortvalue.CompareTo(b.sortvalue);
				return string.Compare(a.sorttext, b.sorttext, StringComparison.CurrentCultureIgnoreCase);
			}
		}

		private static System.Text.StringBuilder _sb = new System.Text.StringBuilder(1024);
	}
}
