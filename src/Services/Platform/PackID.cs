/*
 * Identifies the content packs, with None at 0 as the default.
 */
namespace Game.Services.Platform
{
    public enum PackID
    {
        None,
        Preorder,
        EP1,
        CP1,
        CP2,
        CP3,
        CP4
    }
}
