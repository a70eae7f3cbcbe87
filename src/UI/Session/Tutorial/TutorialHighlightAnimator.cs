/*
 * Shows a pulsing rectangle over a board area given in grid cells. TutorialHighlight converts the
 * area to a world rectangle once and creates the prefab as the canvas's first child. Its animator
 * then projects the rectangle's corners through the main camera each frame, so the highlight
 * follows camera movement and zoom.
 */
using UnityEngine;
using Game.Session.Board;
using UnityEngine.UI;
using Game.Util;

namespace Game.UI.Session.Tutorial {
	public class TutorialHighlightAnimator : MonoBehaviour {
		public Rect worldrect;
		public float speed = 2.0f;

		private Image bg;

		public void Update() {
			if (bg == null) {
				bg = gameObject.transform.Find("Image").GetComponent<Image>();
			}

			float a = Mathf.Cos(Time.realtimeSinceStartup * speed);
			// Cos squared times 0.7 plus 0.3 keeps alpha between 0.3 and 1, so the highlight never
			// fully disappears.
			a = a * a * 0.7f + 0.3f;
			bg.color = new Color(1.0f, 1.0f, 1.0f, a);

			// The highlight is sized and offset as if there were no camera movement or zooming.
			// However the camera is zoomed and shifted, so we have to apply transforms on top of the
			// original UI hack to make it look right on top of the zoomed playfield.

			Vector2 bl = (Vector2)serv.camera.main.WorldToScreenPoint(this.worldrect.min);
			this.transform.position = bl;

			Vector2 tr = (Vector2)serv.camera.main.WorldToScreenPoint(this.worldrect.max);

			UIUtil.ForceRectSizeHack(gameObject, tr.x - bl.x, tr.y - bl.y);
		}
	}

	public class TutorialHighlight {
		private Rect worldrect;

		public GameObject go { get; private set; }

		public TutorialHighlight(GridPos pos, GridPos size) {
			var bl = ctx.board.grid.GridPosToWorldPos(pos);
			var tr = ctx.board.grid.GridPosToWorldPos(pos.Add(size));
			var canvasScaleFactor = UIUtil.FindCanvas().GetComponent<Canvas>().scaleFactor;
			// Width and height are divided by the canvas scale factor before being stored; e.g. 4
			// world units at factor 2 becomes 2.
			var width = (tr.x - bl.x) / canvasScaleFactor;
			var height = (tr.y - bl.y) / canvasScaleFactor;
			this.worldrect = new Rect(bl.x, bl.y, width, height);
		}

		public void Initialize() {
			this.go = UIUtil.MakeUIPrefab(UIPrefab.TutorialHighlight, UIUtil.FindCanvas());
			this.go.transform.SetAsFirstSibling(); // ensure this happens before any other UI elements on this canvas

			var animator = this.go.AddComponent<TutorialHighlightAnimator>();
			animator.worldrect = this.worldrect;
			animator.Update();
		}

		public void Release() {
			GameObject.Destroy(this.go);
			this.go = null;
		}
	}
}
