/*
 * A game-facing save service wraps DefaultSaveGameProvider for save files and screenshots and owns
 * the PlayerPreferences. Initialize must run before any other call, since every method uses
 * _handler or player; Release drops both, and initialized then reads false. Save data is turned
 * into SION text here, and the provider only moves strings and bytes to and from disk. Most
 * methods catch exceptions, log a warning and return null or false instead of throwing.
 */
using Game.Services.Filesystem;
using MideTra.SION;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MideTra.Services;
using UnityEngine;


namespace Game.Services
{
    /// <summary>
    /// Simple file-io save service for local disk.
    /// Writes save files and their screenshots, provides CRUD on save files,
    /// and gives access to the player preferences.
    /// </summary>
    public class SaveLoadService : IService
    {
        private DefaultSaveGameProvider _handler;
        public PlayerPreferences player { get; private set; }

        // session number 0 means not loaded
        public int sessionNumber => player == null ? 0 : player.prefs.stats.session;

        /// <summary>
        /// PlayerPreferences.Initialize has already counted the current session, so this is true
        /// when the stored counter reads 1 after that increment.
        /// </summary>
        public bool isFirstSession => sessionNumber == 1;

        public void Initialize()
        {
            _handler = new DefaultSaveGameProvider();
            _handler.Initialize();

            player = new PlayerPreferences();
            player.Initialize();

            // These SION print settings are global: floats print with at most 4 decimal digits and
            // one-space indents in every later SION.Print, preferences included.
            MideTra.SION.SION.PrintSettings.MaxFloatDoubleDecimalDigits = 4;
            MideTra.SION.SION.PrintSettings.IndentSpaces = 1;
        }

        public void Release()
        {
            player.Release();
            player = null;
            _handler.Release();
            _handler = null;
        }

        public bool initialized => _handler != null && player != null;

        /// <summary>
        /// returns list of save files in the user prefs
        /// </summary>
        public List<FileInfo> GetSaveFiles()
        {
            try 
            {
                // On failure this returns null rather than an empty list.
                return _handler.GetSaveFiles();
            }
            catch (Exception ex) 
            {
                Logger.Warning($"Failed to get files: {ex}");
                return null;
            }
        }

        public void DeleteGame(string id)
        {
            try 
            {
                _handler.DeleteGame(id);
            }
            catch (Exception ex) 
            {
                Logger.Warning($"Failed to delete file {id}, {ex}");
            }
        }

        /// <summary>
        /// Saves a keyed game session plus screenshot bytes to disk.
        /// </summary>
        public bool SaveGame(SaveFile savefile, byte[] image)
        {
            try 
            {
                // Only savefile.data is written into the text; the id becomes the file name and is
                // not stored in the file.
                var serialized = MideTra.SION.SION.Print(savefile.data);
                // False if either write reports failure; a null image writes no screenshot and
                // still counts as success.
                return _handler.SaveGameAndScreenshot(savefile.id, serialized, image);
            }
            catch (Exception ex) 
            {
                Logger.Warning($"Failed to save file {savefile.id}, {ex}");
                return false;
            }
        }

        /// <summary>
        /// Loads a keyed game session from disk.
        /// </summary>
        public SaveFile LoadGame(string id)
        {
            try 
            {
                var data = _handler.LoadGame(id);
                // If the text does not parse to a Hashtable, the SaveFile is still returned, with
                // null data.
                var savefile = new SaveFile(id, MideTra.SION.SION.Parse(data) as Hashtable);
                return savefile;
            }
            catch (Exception ex) 
            {
                Logger.Warning($"Failed to load file {id}, {ex}");
                return null;
            }
        }

        public Texture2D LoadScreenshot(string id)
        {
            try 
            {
                return _handler.LoadScreenshot(id);
            }
            catch
            {
                // Any failure, such as a missing screenshot file, returns null without logging.
                return null;
            }
        }   

        public bool GameExists(string id)
        {
            try
            {
                return _handler.GameExists(id);
            }
            catch (Exception e)
            {
                Logger.Warning($"Failed to retrieve existence of file {id}, {e}");
                return false;
            }
        }

        public bool SaveImage(string name, byte[] image) 
        {
            // This call has no catch, so IO exceptions reach the caller.
            return _handler.SaveScreenshot(name, image);
        }

    }
}
