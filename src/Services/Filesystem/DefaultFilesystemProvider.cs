/*
 * Base for the providers that keep files in one subdirectory of the game's persistent data folder.
 * Initialize creates the subdirectory when it is missing and Release forgets it; MakePath joins a
 * file name and its extension onto that subdirectory.
 */
using System.IO;
using UnityEngine;

namespace Game.Services.Filesystem
{
    public abstract class DefaultFilesystemProvider
    {
        private readonly string _subdirname;

        /// <summary>
        /// Null before Initialize and after Release.
        /// </summary>
        protected DirectoryInfo _subdir;

        protected DefaultFilesystemProvider(string subdirname)
        {
            _subdirname = subdirname;
        }

        public virtual void Initialize()
        {
            _subdir = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, _subdirname));
        }

        public virtual void Release()
        {
            _subdir = null;
        }

        /// <summary>
        /// For example "prefs" and ".txt" in the prefs subdirectory give .../prefs/prefs.txt.
        /// </summary>
        protected string MakePath(string basename, string extension)
        {
            return Path.Combine(_subdir.FullName, basename + extension);
        }
    }
}
