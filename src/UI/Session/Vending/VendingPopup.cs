/*
 * Lists the visible vending entries from the economy settings as clickable cards in a two-column
 * scroll grid. Initialize registers the card hover tip, builds the cards, refreshes their state
 * and subscribes to cash and token changes, each of which refreshes every card again. Release
 * undoes the subscriptions and the registration. Clicking a runnable card closes the popup and
 * swaps input to a mode that buys the card's template.
 */
using System;
using System.Collections.Generic;
using Game.Session.Sim;
using Game.Services;
using Game.Services.Settings;
using Game.UI.MouseOvers;
using Game.UI.Popups;
using Game.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Game.UI.Session.Vending {
	public class VendingPopup : BasePopup {
		/// <summary>
		/// Attached to each card; index is the entry's position in the full settings list, which
		/// can differ from the card's position among the container children when entries are
		/// hidden.
		/// </summary>
		public class VendingCardContext : MonoBehaviour {
			public int index;
			public VendingDefinition def;
		}
		
		protected override GameObject CreateAndAttachGameObject() {
			return UIUtil.MakeUIPrefab(
				UIPrefab.VendingPopup,
				UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject() {
			serv.mouseovers.Register(MouseOverType.VendingMouseOver, new VendingMouseOver());
			
			UIUtil.GetButton(this._go, "Panel/Close Button").onClick.SetListener(Close);
			UIUtil.GetTextMesh(this._go, "Panel/Title").text = Loc.Get("vending.title");
			UIUtil.GetTextMesh(this._go, "Panel/Description").text = Loc.Get("vending.description");

			var contents = UIUtil.GetChild(_go, "Panel/Scroll View/Contents");
			MakeContents(contents);
			RefreshContents();

			ctx.sim.player.OnCashChange.Add(OnCashChange);
			ctx.sim.player.OnTokenChange.Add(OnTokenChange);
		}

		protected override void ReleaseGameObject() {
			ctx.sim.player.OnCashChange.Remove(OnCashChange);
			ctx.sim.player.OnTokenChange.Remove(OnTokenChange);

			UIUtil.GetButton(this._go, "Panel/Close Button").onClick.RemoveAllListeners();

			serv.mouseovers.Unregister(MouseOverType.VendingMouseOver);
		}

		// NOTE: for now it's simplest to just do this - if it becomes a perf issue then we can make
		// it only refresh based on actual token value or cash value changes (especially now that we
		// have callbacks for them)
		void OnCashChange(Money before, Money after) {
			RefreshContents();
		}

		void OnTokenChange(TokenType type, int before, int after) {
			RefreshContents();
		}

		GameObject MakeCard() {
			GameObject card = UIUtil.MakeUIPrefab(UIPrefab.VendingPopupCard);
			card.AddComponent<VendingCardContext>();
			UIUtil.AttachSFXToAllButtons(card);
			return card;
		}

		void MakeContents(GameObject container) {
			Transform contents = container.transform;

			var vendings = serv.globals.settings.economy.vending;
			for (int i = 0, n = vendings.Count; i < n; ++i) {
				if (!vendings[i].IsVisible()) {
					continue;
				}
				var go = MakeCard();
				var context = go.GetComponent<VendingCardContext>();
				context.index = i;
				context.def = vendings[i];
				// go is declared inside the loop, so each click closure captures its own card.
				go.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => this.OnCardClick(go));
				go.transform.SetParent(contents, false);
			}

			var scrollobj = contents.parent.gameObject;
			UIUtil.SetScrollRectElasticity(scrollobj);
			var grid = 2;
			// Rows round up for two columns; e.g. 5 cards give (5+1)/2 = 3 rows, and the container
			// is resized to 2 cell widths by 3 cell heights.
			var rows = (contents.childCount + 1) / grid;
			var layout = container.GetComponent<GridLayoutGroup>();
			UIUtil.ForceRectSizeHack(container, layout.cellSize.x * grid, layout.cellSize.y * rows);
			UIUtil.ShowOrHideScrollbar(container, UIUtil.GetChild(scrollobj, "Scrollbar"), true);
		}

		void RefreshContents() {
			var container = UIUtil.GetChild(_go, "Panel/Scroll View/Contents");
			for (int i = 0, n = container.transform.childCount; i < n; ++i) {
				var card = container.transform.GetChild(i).gameObject;
				var def = card.GetComponent<VendingCardContext>().def;

				// Runnability decides three things together: whether the button accepts clicks,
				// whether the title is colored gray, and whether the lock icon shows.
				bool runnable = def.IsRunnable();

				card.GetComponent<UnityEngine.UI.Button>().interactable = runnable;
				UIUtil.GetTextMesh(card, "Title").text = TextUtil.ColorifyTextMesh(Loc.Get(def.locname), "808080FF", false == runnable);
				UIUtil.GetTextMesh(card, "Icon").text = runnable ? string.Empty : Loc.Get("ui.icon.lock");

				var index = def.imageindex;
				var banners = UIUtil.GetChild(card, "Banners");

				UIUtil.WalkChildren(banners, btr => btr.gameObject.SetActive(false), false);
				// The image index clamps into the banner range; e.g. index 9 with 3 banners shows
				// banner 2, and a negative index shows banner 0.
				int x = MathUtil.Clamp(index, 0, banners.transform.childCount - 1);
				banners.transform.GetChild(x).gameObject.SetActive(true);
			}
		}

		void OnCardClick(GameObject card) {
			var context = card.GetComponent<VendingCardContext>();

			// Clicks on cards that are not runnable do nothing.
			if (!context.def.IsRunnable()) {
				return;
			}

			var template = context.def.template;
			Close();

			// NOTE: 'vending' behavior replaces input mode
			// NOTE: we close the popup first, that way serv.input.Replace doesn't pop the input mode we're about to create
			serv.input.Replace(new global::Game.Session.Input.BuyEntityInputMode(template));
		}
	}
}
