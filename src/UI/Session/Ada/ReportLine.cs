/*
 * Wraps one report row as a line of ReportCell values.
 */
namespace Game.UI.Session.Ada
{
	class ReportLine : ReportCellList<ReportCell> 
	{
		public ReportLine(ReportCell[] cells) : base(cells)
		{
		}
	}
}
