/*
 * Callback that returns the input stream for a named entry.
 */
using System.IO;

namespace Ionic.Zip
{
	public delegate Stream OpenDelegate(string entryName);
}
