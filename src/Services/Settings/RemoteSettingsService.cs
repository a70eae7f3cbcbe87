/*
 * Holds the remote settings. The remote settings server cannot be reached from here and no address
 * is ever called, so the service keeps the defaults of RemoteSettingsDefinition and reports its
 * initialization as finished right away.
 */
using MideTra.Services;
using MideTra.Util;

namespace Game.Services.Settings
{
    public class RemoteSettingsService : IService
    {
        public RemoteSettingsDefinition settings { get; private set; }

        /// <summary>
        /// Fired once settings are in place.
        /// </summary>
        public Listeners OnInitializationFinished;

        public void Initialize()
        {
            OnInitializationFinished = new Listeners();
            settings = new RemoteSettingsDefinition();
            OnInitializationFinished.Invoke();
        }

        public void Release()
        {
            OnInitializationFinished.Clear();
            settings = null;
        }
    }
}
