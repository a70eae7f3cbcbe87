/*
 * Picks the tutorial arrow prefab for each arrow direction, and the bounce vector that moves the
 * arrow along the direction it points, in canvas units.
 */
using UnityEngine;
using Game.Util;

namespace Game.UI.Session.Tutorial {
	public partial class TutorialArrow {
		private const float BOUNCE = 20.0f;

		private void FindPrefabAndMovement(out UIPrefab prefab, out Vector2 movement) {
			switch (_type) {
				case Type.Left:
					prefab = UIPrefab.TutorialArrowLeft;
					movement = new Vector2(-BOUNCE, 0);
					break;
				case Type.Down:
					prefab = UIPrefab.TutorialArrowDown;
					movement = new Vector2(0, -BOUNCE);
					break;
				case Type.Up:
					prefab = UIPrefab.TutorialArrowUp;
					movement = new Vector2(0, BOUNCE);
					break;
				default:
					prefab = UIPrefab.TutorialArrowRight;
					movement = new Vector2(BOUNCE, 0);
					break;
			}
		}
	}
}
