/*
 * Peep gender codes M, F and U, numbered 0 to 2.
 */
namespace Game.Session.Entities.Data
{
	public enum Gender
	{
		M,
		F,
		U
	}
}
