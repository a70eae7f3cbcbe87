using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game.UI.Session.Consultants {
	/// <summary>
	/// Hover handler on a category column that shows or hides its button rows on the owning popup.
	/// </summary>
	public class ConsultantCardTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
		public bool available;
		public Popups.ConsultantPopup parent;

		/// <summary>
		/// Only reacts while the column is still locked; once unlocked the rows stay visible
		/// through RefreshContents.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData) {
			if (available) parent.RevealCard(gameObject, true);
		}
		
		public void OnPointerExit(PointerEventData eventData) {
			if (available) parent.RevealCard(gameObject, false);
		}
	}
}
