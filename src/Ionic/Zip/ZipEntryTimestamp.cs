/*
 * Flags for which timestamp formats a zip entry stores; distinct bits combine, e.g. DOS|Unix is 5.
 */
using System;

namespace Ionic.Zip
{
	[Flags]
	public enum ZipEntryTimestamp
	{
		None = 0,
		DOS = 1,
		Windows = 2,
		Unix = 4,
		InfoZip1 = 8
	}
}
