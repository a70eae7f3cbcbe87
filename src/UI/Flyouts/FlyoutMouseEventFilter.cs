using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.Flyouts {
	public class FlyoutMouseEventFilter : MonoBehaviour, ICanvasRaycastFilter {

		public FlyoutMouseEventFilter() {

		}

		/// <summary>
		/// Always rejecting the raycast lets clicks pass through the flyout to what lies beneath.
		/// </summary>
		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) {
			return false;
		}

	}
}
