/*
 * Loads the global game data from Resources: the balance settings (Settings/GlobalSettings) and
 * the room layouts (Settings/LayoutSettings). Both are SION read through the serializer, which
 * reports bad data through the hooks ServiceContext sets; a file that cannot be read is logged
 * and leaves the defaults in place. The serializer is first told the namespaces and factories
 * that settings and entity template data rely on.
 */
using Game.Services.Settings;
using Game.Session.Entities.Config;
using Game.Util;
using MideTra.Services;

namespace Game.Services
{
    public class GlobalSettingsService : IService
    {
        public const string SETTINGS_PATH = "Settings/GlobalSettings";
        public const string LAYOUTS_PATH = "Settings/LayoutSettings";

        public GlobalSettings settings { get; private set; }
        public LayoutSettings layouts { get; private set; }

        public void Initialize()
        {
            var serializer = Game.serv.serializer;
            EntityTemplate.RegisterImplicitNamespaces(serializer);
            EntityTemplate.RegisterFactories(serializer);

            settings = ResourceUtil.LoadParseAndDeserialize<GlobalSettings>(SETTINGS_PATH, ResourceType.SIONFile) ?? new GlobalSettings();
            layouts = ResourceUtil.LoadParseAndDeserialize<LayoutSettings>(LAYOUTS_PATH, ResourceType.SIONFile) ?? new LayoutSettings();
        }

        public void Release()
        {
            settings = null;
            layouts = null;
        }
    }
}
