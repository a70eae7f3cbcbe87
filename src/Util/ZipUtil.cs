/*
 * Unpacks zip data held in memory and returns its contents as text.
 */
using System.IO;

namespace Game.Util
{
	public static class ZipUtil
	{
		/// <summary>
		/// Every entry is extracted into the same stream in archive order, so several entries come
		/// out joined end to end.
		/// </summary>
		static void DecompressZipFileContents(byte[] bytes, Stream outstream)
		{
			using (MemoryStream ms = new MemoryStream(bytes)) {
				using (Ionic.Zip.ZipFile zipfile = Ionic.Zip.ZipFile.Read(ms)) {
					foreach (var entry in zipfile) {
						entry.Extract(outstream);
					}
				}
			}
		}

		public static string ReadZipContentsAsString(byte[] bytes)
		{
			string result = null;
			using (Stream st = new MemoryStream()) {
				ZipUtil.DecompressZipFileContents(bytes, st);
				// Extraction leaves the position at the end; without rewinding, ReadToEnd would
				// return an empty string.
				st.Position = 0;
				using (StreamReader sr = new StreamReader(st)) {
					result = sr.ReadToEnd();
				}
			}
			return result;
		}
	}
}
