/*
 * A report cell that supplies its display text.
 */
namespace Game.UI.Session.Ada
{
	internal interface IReportCell
	{
		string GetText();
	}
}
