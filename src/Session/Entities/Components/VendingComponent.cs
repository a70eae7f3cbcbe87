using Game.Session.Entities.Config;
using Game.Session.Entities.Data;

namespace Game.Session.Entities.Components
{
	public class VendingComponent : BaseComponent
	{
		public VendingConfig config { get { return _baseConfig as VendingConfig; } }

		/// <summary>
		/// Advances the shared layout index, wrapping at the number of sprite layouts; for example,
		/// with 3 layouts the index goes 2 then 0.
		/// </summary>
		public void IncrementIndex()
		{
			int lastindex = _entity.config.sprite.layouts.Count;
			// A sprite config with no layouts makes this a modulo by zero.
			VendingData.vendingindex = (VendingData.vendingindex + 1) % lastindex;
		}
	}
}
