/*
 * Token currencies; Unused is 0, Buzz 1 and Favors 2.
 */
namespace Game.Session.Sim
{
	public enum TokenType
	{
		Unused = 0,
		Buzz,
		Favors
    }
}
