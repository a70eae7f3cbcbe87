/*
 * The catalog of mods and which of them are enabled. Mods come from two providers: the local mods
 * folder and the Steam workshop. The enabled state is kept in the player's preferences. Each mod's
 * content lives in its data folder: settings.sion (a ModSettings: entity templates, layouts, text
 * and move-in entries) and PNG textures. Managers read the enabled mods when a session starts;
 * the mods' text and entity templates are applied as soon as the enabled set changes. Nothing of
 * a mod is used while modding is disabled for this build.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Services.Filesystem;
using Game.Session.Entities.Config;
using MideTra.Services;
using UnityEngine;

namespace Game.Services
{
    public class ModsService : IService
    {
        /// <summary>
        /// One source of mods.
        /// </summary>
        public class Loader
        {
            public readonly IModsProvider handler;

            public Loader(IModsProvider handler)
            {
                this.handler = handler;
            }
        }

        private const string SETTINGS_FILE = "settings.sion";

        /// <summary>
        /// Entity templates of the enabled mods; static for the requirement and popup that ask
        /// without a service at hand.
        /// </summary>
        private static List<EntityTemplate> _decomods;

        private List<ModDefinition> _defs;
        private Dictionary<ModID, IModsProvider> _owners;
        private Dictionary<ModID, ModSettings> _settings;

        public Loader localLoader { get; private set; }
        public Loader workshopLoader { get; private set; }

        public bool IsModdingEnabled
        {
            get { return Game.settings.modsEnabled; }
        }

        public void Initialize()
        {
            _defs = new List<ModDefinition>();
            _owners = new Dictionary<ModID, IModsProvider>();
            _settings = new Dictionary<ModID, ModSettings>();

            localLoader = new Loader(new LocalFilesystemModsProvider());
            workshopLoader = new Loader(new SteamModsProvider());
            foreach (var loader in new[] { localLoader, workshopLoader })
            {
                var provider = loader.handler;
                provider.Initialize();
                provider.StartLoadingModDefinitions((modid, def) =>
                {
                    _defs.Add(def);
                    _owners[modid] = provider;
                });
            }

            ApplyEnabledMods();
        }

        public void Release()
        {
            _decomods = null;
            localLoader.handler.Release();
            workshopLoader.handler.Release();
            localLoader = null;
            workshopLoader = null;
            _defs = null;
            _owners = null;
            _settings = null;
        }

        public static bool AreAnyDecoModsLoaded()
        {
            return GetDecoModsUnsafe()?.Count > 0;
        }

        /// <summary>
        /// In a session: the enabled mods' templates as the EntityManager resolved them (a parent's
        /// sections applied); those it skipped are left out. Null when the service is not running.
        /// </summary>
        public static List<EntityTemplate> GetDecoModsUnsafe()
        {
            return _decomods?.ConvertAll(t => Game.ctx.entityman.FindTemplate(t.ident.template)).FindAll(t => t != null);
        }

        public List<ModDefinition> GetAllModDefinitions()
        {
            return _defs;
        }

        /// <summary>
        /// Null for an unknown mod.
        /// </summary>
        public ModDefinition GetModDefinition(ModID modid)
        {
            return _defs.Find(def => def.modid.Equals(modid));
        }

        public bool IsModEnabled(ModID modid)
        {
            bool enabled;
            return Game.serv.saveload.player.prefs.enabledmods.TryGetValue(modid.id, out enabled) && enabled;
        }

        public void SetModEnabled(ModID modid, bool enabled)
        {
            Game.serv.saveload.player.prefs.enabledmods[modid.id] = enabled;
            Game.serv.saveload.player.SavePrefs();
            ApplyEnabledMods();
        }

        /// <summary>
        /// Known mods that are enabled, in catalog order; none while modding is disabled.
        /// </summary>
        public IEnumerable<ModID> GetEnabledMods()
        {
            if (!IsModdingEnabled)
            {
                return Enumerable.Empty<ModID>();
            }
            return _defs.Select(def => def.modid).Where(IsModEnabled).ToList();
        }

        public int CountEnabledMods()
        {
            return GetEnabledMods().Count();
        }

        /// <summary>
        /// Forgets a mod, e.g. once its files are deleted.
        /// </summary>
        public void RemoveFromModsList(ModID modid)
        {
            _defs.RemoveAll(def => def.modid.Equals(modid));
            _owners.Remove(modid);
            _settings.Remove(modid);
            ApplyEnabledMods();
        }

        /// <summary>
        /// The mod's settings file, read once; null when the mod is unknown or has none.
        /// </summary>
        public ModSettings FindModSettingsOrNull(ModID modid)
        {
            ModSettings settings;
            if (_settings.TryGetValue(modid, out settings))
            {
                return settings;
            }

            string path = MakeDataFilePathOrNull(modid, SETTINGS_FILE);
            if (path != null && File.Exists(path))
            {
                var data = MideTra.SION.SION.Parse(File.ReadAllText(path));
                settings = Game.serv.serializer.Deserialize<ModSettings>(data);
            }
            _settings[modid] = settings;
            return settings;
        }

        /// <summary>
        /// Every PNG in the mod's data folder, named by its file name without extension.
        /// </summary>
        public IEnumerable<ModTexture> LoadAllAtlases(ModID modid)
        {
            var textures = new List<ModTexture>();
            string dir = MakeDataFilePathOrNull(modid, string.Empty);
            if (dir == null || !Directory.Exists(dir))
            {
                return textures;
            }

            foreach (var file in Directory.GetFiles(dir, "*.png").OrderBy(file => file))
            {
                var texture = new Texture2D(0, 0);
                texture.LoadImage(File.ReadAllBytes(file));
                textures.Add(new ModTexture { name = Path.GetFileNameWithoutExtension(file), texture = texture });
            }
            return textures;
        }

        private string MakeDataFilePathOrNull(ModID modid, string filename)
        {
            IModsProvider provider;
            if (!_owners.TryGetValue(modid, out provider))
            {
                return null;
            }
            string dir = provider.MakeModDataDirPath(modid);
            return (dir == null) ? null : Path.Combine(dir, filename);
        }

        /// <summary>
        /// Hands the enabled mods' text to the localization service and rebuilds their templates;
        /// each template is marked with its mod's id.
        /// </summary>
        private void ApplyEnabledMods()
        {
            var texts = new List<Hashtable>();
            var templates = new List<EntityTemplate>();
            foreach (var modid in GetEnabledMods())
            {
                var settings = FindModSettingsOrNull(modid);
                if (settings == null)
                {
                    continue;
                }

                if (settings.text != null)
                {
                    texts.Add(settings.text);
                }

                if (settings.entities != null)
                {
                    foreach (var entry in settings.entities)
                    {
                        var template = Game.serv.serializer.Deserialize<EntityTemplate>(entry);
                        if (template != null && template.ident != null)
                        {
                            template.ident.modid = modid.id;
                            templates.Add(template);
                        }
                    }
                }
            }

            _decomods = templates;
            Game.serv.loc.SetModTexts(texts);
        }
    }
}
