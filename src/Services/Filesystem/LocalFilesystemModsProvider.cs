/*
 * Mods kept on disk, one folder each in the "mods" subdirectory of the game's data folder. The
 * folder name is the mod's id. Inside it, mod.sion holds the definition (name, description and,
 * once shared, workshopid), preview.png the preview image, and the data folder the mod's content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Game.Services.Filesystem
{
    public class LocalFilesystemModsProvider : DefaultFilesystemProvider, IModsProvider
    {
        private const string DEFINITION_FILE = "mod.sion";

        public LocalFilesystemModsProvider() : base("mods")
        {
        }

        public List<ModID> GetModIds()
        {
            return _subdir.GetDirectories().Select(dir => new ModID(dir.Name)).OrderBy(id => id.id).ToList();
        }

        /// <summary>
        /// Definitions arrive one by one inside this call. A mod without a readable definition
        /// file is named by its id.
        /// </summary>
        public void StartLoadingModDefinitions(Action<ModID, ModDefinition> callback)
        {
            foreach (var modid in GetModIds())
            {
                callback(modid, LoadModDefinition(modid));
            }
        }

        public string MakeModPreviewPath(ModID modid)
        {
            return Path.Combine(MakePath(modid.id, string.Empty), "preview.png");
        }

        public string MakeModDataDirPath(ModID modid)
        {
            return Path.Combine(MakePath(modid.id, string.Empty), "data");
        }

        public void SaveModDefinition(ModDefinition def)
        {
            var data = new Hashtable
            {
                { "name", def.name },
                { "description", def.description },
                { "workshopid", def.workshopid },
            };
            File.WriteAllText(MakeDefinitionPath(def.modid), MideTra.SION.SION.Print(data));
        }

        /// <summary>
        /// Deletes the mod's folder with everything in it; false when that fails.
        /// </summary>
        public bool DeleteModPermanently(ModDefinition def)
        {
            try
            {
                Directory.Delete(MakePath(def.modid.id, string.Empty), true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warning($"Failed to delete mod {def.modid.id}: {ex}");
                return false;
            }
        }

        private ModDefinition LoadModDefinition(ModID modid)
        {
            var def = new ModDefinition { modid = modid, name = modid.id, description = string.Empty, local = true };
            string path = MakeDefinitionPath(modid);
            if (!File.Exists(path))
            {
                return def;
            }

            try
            {
                var data = MideTra.SION.SION.Parse(File.ReadAllText(path)) as Hashtable;
                def.name = data["name"] as string ?? def.name;
                def.description = data["description"] as string ?? def.description;
                def.workshopid = data["workshopid"] as string;
            }
            catch (Exception ex)
            {
                Logger.Warning($"Failed to read mod definition {path}: {ex}");
            }
            return def;
        }

        private string MakeDefinitionPath(ModID modid)
        {
            return Path.Combine(MakePath(modid.id, string.Empty), DEFINITION_FILE);
        }
    }
}
