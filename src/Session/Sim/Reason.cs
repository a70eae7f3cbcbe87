/*
 * Finance entry categories for revenue and expense lines, numbered implicitly from RentIncome at 0
 * with Unused at 1.
 */
namespace Game.Session.Sim
{
	public enum Reason
	{
		RentIncome,
		Unused,
		OtherOneTimeRevenue,
		OtherOpx,
		BuildCost,
		Utilities,
		OtherOneTimeExpense,
		LoanPayments,
		Renovations,
		HotelRevenues,
		EventRevenues,
		EventBookingExpense,
		DebugManualAdd,
		DebugLaundering
    }
}
