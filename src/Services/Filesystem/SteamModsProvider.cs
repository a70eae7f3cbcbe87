/*
 * Mods from the Steam workshop. Steam cannot be reached from here, so the workshop lists no mods
 * and every request to create or upload an item is answered as failed, with a message that the
 * service is not available.
 */
using System;
using System.Collections.Generic;
using Steamworks;

namespace Game.Services.Filesystem
{
    public class SteamModsProvider : IModsProvider
    {
        public void Initialize()
        {
        }

        public void Release()
        {
        }

        public List<ModID> GetModIds()
        {
            return new List<ModID>();
        }

        public void StartLoadingModDefinitions(Action<ModID, ModDefinition> callback)
        {
        }

        public string MakeModPreviewPath(ModID modid)
        {
            return null;
        }

        public string MakeModDataDirPath(ModID modid)
        {
            return null;
        }

        /// <summary>
        /// The callback gets the created item, whether creating failed, and a message.
        /// </summary>
        public void CreateNewItem(Action<CreateItemResult_t, bool, string> callback)
        {
            var result = new CreateItemResult_t { m_eResult = EResult.k_EResultServiceUnavailable };
            callback(result, true, Loc.Get("modsdialog.workshop.unavailable"));
        }

        /// <summary>
        /// The callback gets whether uploading failed, and a message.
        /// </summary>
        public void UploadItem(ModDefinition def, Action<bool, string> callback)
        {
            callback(true, Loc.Get("modsdialog.workshop.unavailable"));
        }
    }
}
