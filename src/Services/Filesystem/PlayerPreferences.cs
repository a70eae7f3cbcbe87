/*
 * Data classes describe the preferences, gameplay-progress and save files, and PlayerPreferences
 * loads the first two from prefs.txt and gameplay.txt at startup. Each file goes through the game
 * serializer and then SION text in both directions. A missing or unreadable file leaves a freshly
 * built default object in its place. Initialize also counts one more session and writes both files
 * back at once, and failures while saving or loading are logged and reported as false or null
 * rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Game.Services.Filesystem
{
    public class PreferencesFile
    {
        /// <summary>
        /// stats.session is the counter that SaveLoadService.sessionNumber reads.
        /// </summary>
        public UserStats stats = new UserStats();
        public GamePreferences game = new GamePreferences();
        public Dictionary<string, bool> enabledmods = new Dictionary<string, bool>();
    }

    public class GameplayProgressFile
    {
        public Dictionary<string, bool> medals = new Dictionary<string, bool>();

        public Dictionary<string, bool> onetimehints = new Dictionary<string, bool>();

        public Dictionary<string, int> tutorials = new Dictionary<string,int>();
    }

    public class SaveFile
    {
        public string id;
        /// <summary>
        /// data is the table that SaveLoadService prints to and parses from SION text; id is used
        /// as the file name.
        /// </summary>
        public Hashtable data;

        public SaveFile(string id, Hashtable data)
        {
            this.id = id;
            this.data = data;
        }
    }

    /// <summary>
    /// Loads, holds and saves the player's preferences and gameplay progress.
    ///
    /// If a file doesn't get loaded, its object is
    /// left at default.
    /// </summary>
    public class PlayerPreferences
    {
        public PreferencesFile prefs { get; private set; }

        public GameplayProgressFile progress { get; private set; }

        private DefaultPreferencesProvider _prefshandler;
        private DefaultPreferencesProvider _progresshandler;

        public void Initialize()
        {
            _prefshandler = new DefaultPreferencesProvider("prefs");
            _prefshandler.Initialize();

            _progresshandler = new DefaultPreferencesProvider("gameplay");
            _progresshandler.Initialize();

            // loaded preferences, if any, overwrite this blank set.
            prefs = new PreferencesFile();

            // Exists swallows errors, so an inaccessible file is treated as absent and the
            // defaults stay.
            if (Exists(_prefshandler))
            {
                PreferencesFile loaded_prefs = ForceReload<PreferencesFile>(_prefshandler);
                // A null from ForceReload, such as for a corrupt file, keeps the defaults, and the
                // save at the end of Initialize then overwrites that file with them.
                if (loaded_prefs != null)
                {
                    prefs = loaded_prefs;
                }
            }

            progress = new GameplayProgressFile();

            if (Exists(_progresshandler))
            {
                GameplayProgressFile loaded_progress = ForceReload<GameplayProgressFile>(_progresshandler);
                if (loaded_progress != null)
                {
                    progress = loaded_progress;
                }
            }

            // increment session count
            prefs.stats.session++;
            // Both files are written straight after the increment, so a stored session of 4 is 5
            // on disk before anything else runs.
            SavePrefs();
            SaveProgress();
        }

        public void Release()
        {
            prefs = null;
            _prefshandler.Release();
            _prefshandler = null;
            progress = null;
            _progresshandler.Release();
            _progresshandler = null;
        }

        /// <summary>
        /// fails silently
        /// </summary>
        private bool Exists(DefaultPreferencesProvider handler)
        {
            try
            {
                return handler.PrefsExists();
            }
            catch (Exception ex)
            {
                Logger.Warning($"Failed to access preferences: {ex}");
                return false;
            }
        }

        public bool SavePrefs()
        {
            return Save<PreferencesFile>(prefs, _prefshandler);
        }

        public bool SaveProgress()
        {
            return Save<GameplayProgressFile>(progress, _progresshandler);
        }

        private static bool Save<T>(T data, DefaultPreferencesProvider handler)
        {
            // The data is null after Release (prefs also after DeletePrefs), so saving is refused then.
            if (data == null)
            {
                Logger.Warning($"Can't save missing preferences, was this called after shutdown?");
                return false;
            }

            try
            {
                // The serializer turns the object into plain tables and values, and SION.Print
                // renders them with the global print settings.
                var serialized = Game.serv.serializer.Serialize(data);
                var sion = MideTra.SION.SION.Print(serialized);
                return handler.SavePrefs(sion);
            }
            catch (Exception ex)
            {
                Logger.Warning($"Failed to save preferences: {ex}");
                return false;
            }
        }

        /// <summary>
        /// returns null if something goes wrong (file corruption etc)
        /// </summary>
        private static T ForceReload<T>(DefaultPreferencesProvider handler) where T : class
        {
            try
            {
                var sion = handler.LoadPrefs();
                var serialized = MideTra.SION.SION.Parse(sion);
                // A file whose contents do not fit T makes Deserialize throw, which the catch
                // turns into null.
                var ret_val = Game.serv.serializer.Deserialize<T>(serialized);
                return ret_val;
            }
            catch (Exception ex)
            {
                Logger.Warning($"Failed to load preferences: {ex}");
                return null;
            }
        }

        public void DeletePrefs()
        {
            try
            {
                _prefshandler.DeletePrefs();
                // With prefs null, SavePrefs returns false and SaveLoadService.sessionNumber reads
                // 0 until Initialize runs again.
                prefs = null;
            }
            catch (Exception ex)
            {
                Logger.Warning($"Failed to delete preferences: {ex}");
            }
        }
    }
}
