
namespace Game.Session.Entities.Data
{
	/// <summary>
	/// Holds the layout name of a vending record; vendingindex is static, so it is shared by every
	/// instance.
	/// </summary>
	public class VendingData
	{
		public string layoutname;
		public static int vendingindex;
	}
}
