/*
 * Whether the load/save dialog loads or saves a game.
 */
namespace Game.UI.Popups
{
	public enum LoadSaveOperation
	{
		Load,
		Save
    }
}
