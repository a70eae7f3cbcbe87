/*
 * An award that can be carried out and described as text.
 */
namespace Game.Systems.Grants
{
	public interface IGrant
	{
		void Perform();
		string Describe();
	}
}
