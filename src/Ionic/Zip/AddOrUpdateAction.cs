/*
 * Whether adding an entry only adds or may also update an existing one.
 */
namespace Ionic.Zip
{
	internal enum AddOrUpdateAction
	{
		AddOnly,
		AddOrUpdate
	}
}
