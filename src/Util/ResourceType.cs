/*
 * Kinds of resource file the game loads: JSON, SION, zipped text, Prolog and PNG.
 */
namespace Game.Util
{
	public enum ResourceType
	{
		JSONFile,
		SIONFile,
		TextZip,
		PrologFile,
		PngFile
	}
}
