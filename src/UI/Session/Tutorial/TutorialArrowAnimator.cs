/*
 * Creates a bouncing tutorial arrow prefab and animates it each frame. TutorialArrow picks a
 * prefab and a bounce vector, attaches TutorialArrowAnimator, optionally moves the arrow onto the
 * canvas, and runs one Update at once so the arrow is placed before the first frame. The animator
 * then swings between basepos and basepos plus movement, optionally following a world position
 * projected to the screen.
 */
using UnityEngine;
using Game.Session.Board;
using Game.Util;

namespace Game.UI.Session.Tutorial {
	public class TutorialArrowAnimator : MonoBehaviour {
		public System.Func<WorldPos> worldAnchorGenerator;
		public float scale = 1.0f;
		public float speed = 2.0f;
		public Vector2 basepos;
		public Vector2 movement;

		private RectTransform _rect;

		public void Update() {
			if (_rect == null) {
				_rect = GetComponent<RectTransform>();
			}

			// Squaring the sine keeps t in 0..1, so the arrow eases out to the full movement and
			// back without going past basepos.
			float t = Mathf.Sin(Time.realtimeSinceStartup * speed);
			t *= t;

			if (worldAnchorGenerator != null) {
				WorldPos worldAnchorPos = worldAnchorGenerator();
				Vector2 screenAnchorPos = serv.camera.WorldToScreenPos(worldAnchorPos);
				Vector2 bp = basepos + screenAnchorPos;
				Vector2 m = movement;
				// Screen positions are in pixels while anchoredPosition is in canvas units, so
				// both are divided by the canvas scale factor; e.g. factor 2, anchor (400,300) and
				// basepos (10,0) give (205,150).
				if (scale != 1.0f) {
					bp.Scale(new Vector2(1.0f / scale, 1.0f / scale));
					m.Scale(new Vector2(1.0f / scale, 1.0f / scale));
				}
				var bpm = Vector2.Lerp(bp, bp + m, t);
				_rect.anchoredPosition = bpm;
				return;
			}

			var pos = Vector2.Lerp(basepos, basepos + movement, t);

			_rect.anchoredPosition = pos;
		}
	}

	public partial class TutorialArrow {
		public enum Type {
			Right,
			Left,
			Down,
			Up,
		}

		public Type _type;
		public Vector2 _offset;

		public TutorialArrow(Type type, Vector2 offset) {
			_type = type;
			_offset = offset;
		}
		public GameObject go { get; private set; }

		public void Initialize(GameObject parent, bool reparentToCanvas, System.Func<WorldPos> anchorGen = null) {
			float canvasScaleFactor = UIUtil.FindCanvas().GetComponent<Canvas>().scaleFactor;

			Vector2 movement;
			UIPrefab prefab;
			FindPrefabAndMovement(out prefab, out movement);

			this.go = UIUtil.MakeUIPrefab(prefab, parent);

			var animator = this.go.AddComponent<TutorialArrowAnimator>();
			animator.basepos = _offset;
			animator.movement = movement;
			animator.worldAnchorGenerator = anchorGen;
			animator.scale = anchorGen == null ? 1.0f : canvasScaleFactor;

			if (reparentToCanvas) {
				ReparentToCanvas(animator);
			}

			animator.Update();
		}

		public void Release() {
			GameObject.Destroy(this.go);
			this.go = null;
		}

		/// <summary>
		/// After local position is zeroed and the arrow is reparented with its world position kept,
		/// its anchored position is the old parent's origin in canvas space. That value is added to
		/// basepos so the offset stays relative to the old parent.
		/// </summary>
		private void ReparentToCanvas(TutorialArrowAnimator animator) {
			// temporarily mess with local position so that we can compute anchored position after reparenting to canvas
			this.go.transform.localPosition = new Vector3(0, 0, 0);

			// reparent to canvas
			this.go.transform.SetParent(UIUtil.FindCanvas().transform, true);

			global::Game.Util.UnityKluges.KlugeGoddamnUnity2017LocalPositionBug(this.go);

			Vector2 basepos = this.go.GetComponent<RectTransform>().anchoredPosition;
			animator.basepos += basepos;
		}
	}
}
