/*
 * Selects what a build-menu element does when used: opens a sub-ribbon, runs a callback, or places
 * a template.
 */
namespace Game.Services.Settings
{
    public enum UIBuildElementAction
    {
        Subribbon,
        Callback,
        PlaceTemplate
    }
}
