/*
 * Category of the current selection, numbered implicitly from None at 0, so inserting a member
 * shifts every later value.
 */
namespace Game.Session.Entities.Config
{
	public enum SelectionMode
	{
		None,
		Floor,
		Unit,
		Office,
		Service,
		Restaurant,
		NPC,
		Entertainment,
		Infrastructure,
		Support,
		Trash,
		Residence,
		EmptySpace,
		Closet,
		Civic,
		Retail,
		Consultant,
		Deco,
		Spawner,
		Vending,
		Custodian,
		HotelFrontDesk,
		HotelRoom,
		EventSpace,
		Casino,
		Placement
	}
}
