using Game.Util;
using System;
using UnityEngine;

namespace Game.UI.MouseOvers {

	/// <summary>
	/// Hover panel; OnCreate must run before position or refresh calls, since go is null until
	/// then.
	/// </summary>
	public abstract class BaseMouseOver {

		protected BaseMouseOver() {

		}

		public GameObject go { get; protected set; }
		public GameObject context { get; protected set; }

		public bool created { get { return go != null; } }
		/// <summary>
		/// Created but inactive counts as not showing.
		/// </summary>
		public bool showing { get { return go != null && go.activeSelf; } }


		public virtual void OnCreate(Transform container) {
			go = CreateGameObject();
			go.transform.SetParent(container, false);
		}

		public virtual void OnDestroy() {
			go.transform.SetParent(null);
			UnityEngine.Object.Destroy(go);
			go = null;
		}

		public virtual void OnShow() {
		}

		public virtual void OnHide() {
		}

		public virtual void SetContext(GameObject context) {
			this.context = context;
		}

		/// <summary>
		/// Clamps the panel so its right edge stays inside the canvas and its bottom stays above
		/// zero; left and top are not checked.
		/// </summary>
		public virtual void SetScreenPosition(Vector2 screenpos) {
			var rext = go.GetComponent<RectTransform>();
			rext.anchoredPosition = screenpos;

			// bounds check
			var rect = rext.rect;
			var canvas = UIUtil.FindCanvas();
			var screenRect = canvas.GetComponent<RectTransform>().rect;

			var width = screenRect.width;

			var rightside = screenpos.x + rect.xMax;
			var bottomside = screenpos.y + rect.yMin;

			if (rightside > width) {
				// E.g. width 1920 and a right edge at 2000 moves the panel 80 left.
				rext.anchoredPosition += new Vector2(width - rightside, 0);
			}
			if (bottomside < 0) {
				rext.anchoredPosition += new Vector2(0, -bottomside);
			}
		}

		protected abstract GameObject CreateGameObject();
		public abstract void RefreshGameObject();
	}

	public class MouseOverDialogRaycastFilter : MonoBehaviour, UnityEngine.ICanvasRaycastFilter {

		public MouseOverDialogRaycastFilter() {

		}

		/// <summary>
		/// Always false, so the hover panel never blocks pointer events.
		/// </summary>
		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) {
			return false;
		}
	}
}
