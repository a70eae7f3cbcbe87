/*
 * General three-way zip option; Default and Never are both 0 and thus equal.
 */
namespace Ionic.Zip
{
	public enum ZipOption
	{
		Default = 0,
		Never = 0,
		AsNecessary = 1,
		Always = 2
	}
}
