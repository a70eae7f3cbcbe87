/*
 * Trash categories; TOTAL is 2, the count of real kinds, which suits sizing per-type arrays.
 */
namespace Game.Session.Entities.Config
{
	public enum TrashType
	{
		Trash,
		Recycling,
		TOTAL
	}
}
