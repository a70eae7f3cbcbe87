/*
 * Reads files from the streaming assets folder. Paths come without extension; the resource type
 * picks it. Results arrive on the next frame, never inside the call, so a service can start a load
 * in Initialize and signal its receivers from the callback once they are attached.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

namespace Game.Util
{
	public static class SteamingAssetsUtil
	{
		/// <summary>
		/// A file that is missing or is not a SION table is logged as an error, and the callback is
		/// not called.
		/// </summary>
		public static void LoadAndParseSION(string path, Action<Hashtable> onLoaded)
		{
			Load(path, ResourceType.SIONFile, (byte[] bytes) => {
				if (bytes == null) {
					Logger.Error("Missing streaming asset: " + path);
					return;
				}

				Hashtable data = null;
				try {
					data = MideTra.SION.SION.Parse(Encoding.UTF8.GetString(bytes)) as Hashtable;
				} catch (Exception ex) {
					Logger.Error("Failed to parse streaming asset " + path + ": " + ex.Message);
					return;
				}

				if (data == null) {
					Logger.Error("Streaming asset is not a table: " + path);
					return;
				}

				onLoaded(data);
			});
		}

		/// <summary>
		/// Hands over the file's bytes, or null when the file does not exist.
		/// </summary>
		public static void Load(string path, ResourceType type, Action<byte[]> onLoaded)
		{
			string fullpath = Path.Combine(Application.streamingAssetsPath, path + GetExtension(type));
			TimerUtil.RunNextFrame(() => {
				onLoaded(File.Exists(fullpath) ? File.ReadAllBytes(fullpath) : null);
			});
		}

		static string GetExtension(ResourceType type)
		{
			switch (type) {
				case ResourceType.JSONFile: return ".json";
				case ResourceType.SIONFile: return ".sion";
				case ResourceType.TextZip: return ".zip";
				case ResourceType.PrologFile: return ".pl";
				default: return ".png";
			}
		}
	}
}
