using System.Collections.Generic;
using Game.Util;
using MideTra.Services;
using UnityEngine;

namespace Game.UI.MouseOvers {

	/// <summary>
	/// Shows the hover panels: each kind is registered once with its panel, at most one panel shows
	/// at a time, and a panel appears after the pointer has rested for a short delay unless asked
	/// for at once. Panels are created on first use under the main canvas.
	/// </summary>
	public class MouseOverService : IUpdateService {
		/// <summary>
		/// Real seconds the pointer rests before a panel appears.
		/// </summary>
		public const float SHOW_DELAY = 0.5f;

		Dictionary<MouseOverType, BaseMouseOver> _mouseovers;

		MouseOverType _pendingType;
		Vector2 _pendingPos;
		float _pendingSince;

		public MouseOverType showingType { get; private set; }

		public void Initialize() {
			_mouseovers = new Dictionary<MouseOverType, BaseMouseOver>();
			showingType = MouseOverType.None;
			_pendingType = MouseOverType.None;
		}

		public void Release() {
			foreach (var type in new List<MouseOverType>(_mouseovers.Keys)) {
				Unregister(type);
			}
			_mouseovers = null;
		}

		public void Update() {
			if (_pendingType != MouseOverType.None && Time.realtimeSinceStartup - _pendingSince >= SHOW_DELAY) {
				var type = _pendingType;
				_pendingType = MouseOverType.None;
				Show(type, _pendingPos);
			}
		}

		/// <summary>
		/// A second registration of a kind replaces the first.
		/// </summary>
		public void Register(MouseOverType type, BaseMouseOver mouseover) {
			if (_mouseovers.ContainsKey(type)) {
				Unregister(type);
			}
			_mouseovers.Add(type, mouseover);
		}

		public void Unregister(MouseOverType type) {
			var mouseover = GetMouseOverUnsafe(type);
			if (mouseover == null) {
				return;
			}

			OnMouseOut(type);
			if (mouseover.created) {
				mouseover.OnDestroy();
			}
			_mouseovers.Remove(type);
		}

		/// <summary>
		/// Null when the kind is not registered.
		/// </summary>
		public BaseMouseOver GetMouseOverUnsafe(MouseOverType type) {
			BaseMouseOver mouseover;
			_mouseovers.TryGetValue(type, out mouseover);
			return mouseover;
		}

		/// <summary>
		/// The pointer is over something with a panel of this kind, at a screen position. A panel
		/// already showing follows the pointer, and is refreshed when the context changed.
		/// </summary>
		public void OnMouseOverOrMove(MouseOverType type, Vector2 pos, GameObject context, bool immediate) {
			var mouseover = GetMouseOverUnsafe(type);
			if (mouseover == null) {
				return;
			}

			if (showingType != MouseOverType.None && showingType != type) {
				Hide();
			}

			if (!mouseover.created) {
				mouseover.OnCreate(UIUtil.FindCanvas().transform);
				mouseover.go.AddComponent<MouseOverDialogRaycastFilter>();
				mouseover.go.SetActive(false);
			}

			bool newcontext = mouseover.context != context;
			mouseover.SetContext(context);

			if (showingType == type) {
				if (newcontext) {
					mouseover.RefreshGameObject();
				}
				mouseover.SetScreenPosition(pos);
			} else if (immediate) {
				_pendingType = MouseOverType.None;
				Show(type, pos);
			} else {
				if (_pendingType != type) {
					_pendingSince = Time.realtimeSinceStartup;
				}
				_pendingType = type;
				_pendingPos = pos;
			}
		}

		public void OnMouseOut(MouseOverType type) {
			if (_pendingType == type) {
				_pendingType = MouseOverType.None;
			}
			if (showingType == type) {
				Hide();
			}
		}

		public void OnRefreshRequest(MouseOverType type) {
			if (showingType == type) {
				_mouseovers[type].RefreshGameObject();
			}
		}

		void Show(MouseOverType type, Vector2 pos) {
			var mouseover = _mouseovers[type];
			mouseover.go.SetActive(true);
			mouseover.go.transform.SetAsLastSibling();
			mouseover.RefreshGameObject();
			mouseover.SetScreenPosition(pos);
			mouseover.OnShow();
			showingType = type;
		}

		void Hide() {
			var mouseover = _mouseovers[showingType];
			showingType = MouseOverType.None;
			mouseover.OnHide();
			mouseover.go.SetActive(false);
		}
	}
}
