/*
 * Selects which special layout an entity uses; None means no special layout.
 */
namespace Game.Session.Entities.Config
{
	public enum LayoutSelector
	{
		None,
		Vending,
		Hvac,
		Hotelrooms,
		Eventspaces
	}
}
