/*
 * When Zip64 extensions are used; Default and Never share 0, so they compare equal.
 */
namespace Ionic.Zip
{
	public enum Zip64Option
	{
		Default = 0,
		Never = 0,
		AsNecessary = 1,
		Always = 2
	}
}
