/*
 * Callback that receives an entry name and the stream to close for it.
 */
using System.IO;

namespace Ionic.Zip
{
	public delegate void CloseDelegate(string entryName, Stream stream);
}
