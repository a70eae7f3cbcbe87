using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.UI.MouseOvers {

	/// <summary>
	/// Put on a UI element to show the hover panel of its kind while the pointer is over it, placed
	/// at the pointer or at the element. The element itself is the panel's context.
	/// </summary>
	public class MouseOverTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
		public MouseOverType type;
		public MouseOverAnchor anchor = MouseOverAnchor.Mouse;

		protected bool showing;

		public virtual void OnPointerEnter(PointerEventData eventData) {
			showing = true;
			Refresh();
		}

		public virtual void OnPointerExit(PointerEventData eventData) {
			showing = false;
			Game.serv.mouseovers.OnMouseOut(type);
		}

		/// <summary>
		/// Tells the service where the pointer is, each frame while it stays over the element.
		/// </summary>
		public virtual void Refresh() {
			if (!showing) {
				return;
			}
			Vector2 pos = (anchor == MouseOverAnchor.Mouse) ? (Vector2)UnityEngine.Input.mousePosition : (Vector2)transform.position;
			Game.serv.mouseovers.OnMouseOverOrMove(type, pos, gameObject, false);
		}

		void Update() {
			if (showing) {
				Refresh();
			}
		}

		void OnDisable() {
			if (showing) {
				OnPointerExit(null);
			}
		}
	}
}
