/*
 * Selects how a build-menu element is drawn.
 */
namespace Game.Services.Settings
{
    public enum UIBuildElementType
    {
        Separator,
        Button,
        ButtonPreview,
        Text
    }
}
