/*
 * Gets hooks that run just before a save and just after a load.
 */
namespace Game.Services
{
    public interface ISaveLoadObserver
    {
        void OnBeforeSave();
        void OnAfterLoad();
    }
}
