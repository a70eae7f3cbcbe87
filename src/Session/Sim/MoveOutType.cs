/*
 * Why a tenant left: deleted with or without trash, evicted, or left unhappy.
 */
namespace Game.Session.Sim
{
	public enum MoveOutType
	{
		DeletedNoTrash,
		DeletedWithTrash,
		Evicted,
		LeftUnhappy
	}
}
