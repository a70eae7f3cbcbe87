/*
 * Ways an entity can be removed, from plain deletion to eviction and special cases.
 */
namespace Game.Session.Entities.Config
{
	public enum RemoveType
	{
		Delete,
		Rubble,
		Evict,
		SpecialEvents,
		SpecialHotelRooms,
		SpecialFrontDesk
	}
}
