/*
 * Reads and writes a single UTF-8 text file named basename + ".txt" in the "prefs" subdirectory,
 * one provider instance per file. IO errors are not caught here and reach the caller.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Game.Services.Filesystem
{
    /// <summary>
    /// Read and write preference files to disk.
    /// </summary>
    public class DefaultPreferencesProvider : DefaultFilesystemProvider
    {
        private readonly string _basename;

        /// <param name="basename">File path, without file extension, to preferences</param>
        public DefaultPreferencesProvider(string basename) : base("prefs")
        {
            _basename = basename;
        }

        public string MakeFilePath()
        {
            // For example a basename of "gameplay" resolves through MakePath to gameplay.txt in
            // the prefs subdirectory.
            return MakePath(_basename, ".txt");
        }

        public bool PrefsExists()
        {
            return File.Exists(MakeFilePath());
        }

        public void DeletePrefs()
        {
            File.Delete(MakeFilePath());
        }

        /// <summary>
        /// Loads the preferences file from disk.
        /// </summary>
        public string LoadPrefs()
        {
            string filePath = MakeFilePath();
            using (StreamReader stream = new StreamReader(filePath, System.Text.Encoding.UTF8))
            {
                string raw = stream.ReadToEnd();
                stream.Close();
                return raw;
            }
        }

        /// <summary>
        /// Saves the preferences file to disk.
        /// </summary>
        public bool SavePrefs(String serialized)
        {
            string filePath = MakeFilePath();

            // The whole file is replaced; true is returned only after the write finishes,
            // otherwise an exception escapes.
            using (StreamWriter output = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
            {
                output.Write(serialized);
                output.Close();
                return true;
            }
        }
    }
}
