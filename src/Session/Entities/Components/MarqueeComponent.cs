using TMPro;
using UnityEngine;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Session.Assets;
using Game.Services;
using Game.Util;
using IRandom = MideTra.Math.IRandom;
using NonRandomMock = MideTra.Math.NonRandomMock; // I'll invent something better one of these decades but today is not that day

namespace Game.Session.Entities.Components {

	/// <summary>
	/// Spawns a text display under the entity. It shows the player message or a default message
	/// chosen per entity.
	/// </summary>
	public class MarqueeComponent : BaseComponent {
		private GameObject _display;
		private TextMeshProUGUI _text;

		public MarqueeComponent() {}
		
		public MarqueeConfig config { get { return _baseConfig as MarqueeConfig; } }
		
		public MarqueeData data { get { return _entity.data.marquee; } }

		//
		// setup
		//

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
			_display = Object.Instantiate(Resources.Load("Text Display"), _entity.go.transform) as GameObject;
			_text = UIUtil.GetTextMesh(_display, "Text");
			_text.rectTransform.sizeDelta = new Vector2(config.size.x, config.size.y);
			_text.rectTransform.anchoredPosition = new Vector2(config.offset.x, config.offset.y);
			Reset();
		}

		/// <summary>
		/// Drops the display references so later calls cannot touch the destroyed object.
		/// </summary>
		public override void OnBeforeEntityRemoved(bool shutdown) {
			Object.Destroy(_display);
			_display = null;
			_text = null;
		}

		//
		// business rules
		//

		private static IRandom _rng = new NonRandomMock();

		public void Reset() {
			if (data.playermessage != null) {
				_text.text = data.playermessage;
			} else {
				// Seeding with the id gives the same pick of default message every time for that
				// sign.
				_rng.Init((uint)entity.id);
				string str = Loc.Get(config.defaultmessage, _rng, "hotelname", Game.ctx.scenario.bldgname.ToUpper());
				_text.text = str;
			}
			// Reset always ends with the Closed layout toggled off.
			SetState(false);
		}

		public void SetState(bool active) {
			_entity.components.sprite.ToggleLayout(LayoutType.Closed, active);
		}

		/// <summary>
		/// Null input leaves the text as it is; this does not touch the saved player message.
		/// </summary>
		public void SetText(string input) {
			if (input != null) {
				_text.text = input;
			}
		}
	}
}
