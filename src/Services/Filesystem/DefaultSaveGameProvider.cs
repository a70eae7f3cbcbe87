/*
 * Each save id maps to two files in the "saves" subdirectory: id.sion holding the text and id.png
 * holding the screenshot bytes, both located through the base class's MakePath. The methods list,
 * delete, test, read and write these files as UTF-8 text or raw bytes, and IO errors surface as
 * exceptions for SaveLoadService to catch.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using UnityEngine;



namespace Game.Services.Filesystem
{
    /// <summary>
    /// Reads and writes save games and their screenshots on disk.
    ///
    /// Note that see DefaultFilesystemProvider.MakePath for the source of the base path
    /// for all game data.
    /// </summary>
    public class DefaultSaveGameProvider : DefaultFilesystemProvider
    {
        private const string SAVEFILE_SUFFIX = ".sion";
        private const string SCREENSHOT_SUFFIX = ".png";
        private const string SAVEFILE_PATTERN = "*.sion";

        public DefaultSaveGameProvider() : base("saves")
        {
        }

        public List<FileInfo> GetSaveFiles()
        {
            // A null _subdir from the base class yields an empty list instead of an exception.
            if (_subdir is null)
            {
                return new List<FileInfo>();
            }
            // Only .sion files are listed, so a screenshot without its save file never shows up.
            return _subdir.GetFiles(SAVEFILE_PATTERN).ToList();
        }

        public void DeleteGame(string id)
        {
            // File.Delete does nothing for a missing file, so a save without a screenshot still
            // deletes without error.
            File.Delete(MakePath(id, SAVEFILE_SUFFIX));
            File.Delete(MakePath(id, SCREENSHOT_SUFFIX));
        }

        public bool SaveGameAndScreenshot(string id, string serialized, byte[] image)
        {
            bool dataSaved = SaveData(id, serialized);
            // Data is written before the screenshot, so a failed screenshot write leaves the new
            // data file in place.
            bool screenshotSaved = image == null || SaveScreenshot(id, image);
            return dataSaved && screenshotSaved;
        }

        public bool GameExists(string id)
        {
            // Existence is judged by the .sion file alone; the screenshot may be missing.
            return File.Exists(MakePath(id, SAVEFILE_SUFFIX));
        }

        /// <summary>
        /// Loads a keyed game session from disk.
        /// </summary>
        public string LoadGame(string id)
        {
            string filePath = MakePath(id, SAVEFILE_SUFFIX);
            using (StreamReader stream = new StreamReader(filePath, System.Text.Encoding.UTF8))
            {
                string raw = stream.ReadToEnd();
                stream.Close();
                return raw;
            }
        }

        public Texture2D LoadScreenshot(string id)
        {
            // LoadImage decodes PNG or JPG bytes and resizes this empty texture to the image's
            // size.
            var screenshot = new Texture2D(0, 0);
            string screenshotPath = MakePath(id, SCREENSHOT_SUFFIX);
            byte[] imageData = File.ReadAllBytes(screenshotPath);
            screenshot.LoadImage(imageData);
            return screenshot;
        }

        /// <summary>
        /// Saves a keyed game session to disk.
        /// </summary>
        private bool SaveData(string id, string serialized)
        {
            string filePath = MakePath(id, SAVEFILE_SUFFIX);

            // The append flag is false, so an existing save under the same id is overwritten in
            // full.
            using (StreamWriter output = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
            {
                output.Write(serialized);
                output.Close();
                return true;
            }
        }

        public bool SaveScreenshot(string id, byte[] image)
        {
            var fullpath = MakePath(id, SCREENSHOT_SUFFIX);
            File.WriteAllBytes(fullpath, image);
            // Success is always reported as true; failure shows up only as an exception.
            return true;
        }
    }
}
