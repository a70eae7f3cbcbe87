/*
 * Lists the installed mods by ID and loads their definitions. Each definition comes back through a
 * callback that receives the mod's ID and definition. It also builds file paths for a mod's
 * preview and data directory from its ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Services.Filesystem
{
    public interface IModsProvider
    {
        void Initialize();
        void Release();

        List<ModID> GetModIds();
        void StartLoadingModDefinitions(Action<ModID, ModDefinition> callback);

        string MakeModPreviewPath(ModID modid);
        string MakeModDataDirPath(ModID modid);
    }
}
