using System.Collections.Generic;
using Game.Util;

namespace Game.UI.Flyouts {

	/// <summary>
	/// Reusable text flyouts of one prefab. Allocate hands out a freed flyout, or makes one with its
	/// game object; Free resets a flyout and keeps it; Release destroys the kept game objects.
	/// </summary>
	public class FlyoutPool {
		readonly UIPrefab _type;
		Stack<BaseFlyout> _free;

		public FlyoutPool(UIPrefab type) {
			_type = type;
		}

		public void Initialize() {
			_free = new Stack<BaseFlyout>();
		}

		public void Release() {
			while (_free.Count > 0) {
				_free.Pop().ReleaseGameObject();
			}
			_free = null;
		}

		public BaseFlyout Allocate() {
			if (_free.Count > 0) {
				return _free.Pop();
			}

			var flyout = new TextFlyout();
			flyout.type = _type;
			flyout.InitializeGameObject();
			return flyout;
		}

		public void Free(BaseFlyout flyout) {
			flyout.Reset();
			_free.Push(flyout);
		}
	}
}
