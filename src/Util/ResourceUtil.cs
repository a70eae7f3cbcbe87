/*
 * Loads a text resource from Resources, parses it and deserializes it with the game's serializer.
 * SION and JSON files both go through the SION parser, which reads JSON as well; zipped text is
 * unpacked first.
 */
using System;
using UnityEngine;

namespace Game.Util
{
	public static class ResourceUtil
	{
		/// <summary>
		/// A missing resource or one that fails to parse is logged as an error and gives the default
		/// of T.
		/// </summary>
		public static T LoadParseAndDeserialize<T>(string path, ResourceType type)
		{
			var asset = Resources.Load(path) as TextAsset;
			if (asset == null) {
				Logger.Error("Missing resource: " + path);
				return default(T);
			}

			object data;
			try {
				string text = (type == ResourceType.TextZip) ? ZipUtil.ReadZipContentsAsString(asset.bytes) : asset.text;
				data = MideTra.SION.SION.Parse(text);
			} catch (Exception ex) {
				Logger.Error("Failed to parse resource " + path + ": " + ex.Message);
				return default(T);
			}

			return Game.serv.serializer.Deserialize<T>(data);
		}
	}
}
