using Game.Services;
using Game.Session.Entities.Config;
using Game.Session.Sim;
using Game.UI.Popups;
using Game.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Session.Input;

namespace Game.UI.Session.Mods
{
	/// <summary>
	/// Popup listing user-made decorations; greys out and disables the ones the player can't
	/// afford, and clicking an affordable one closes the popup and starts placing it.
	/// </summary>
	public class PlaceModPopup : BasePopup
	{
		public PlaceModPopup()
		{
		}

		protected override UnityEngine.GameObject CreateAndAttachGameObject()
		{
			return UIUtil.MakeUIPrefab(UIPrefab.PlaceModPopup, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject()
		{
			// Listeners for the buttons
			UIUtil.GetButton(_go, "Panel/Close Button").onClick.AddListener(Close);

			// prevent the scrollrect from bouncing off the edge
			UIUtil.SetScrollRectElasticity(_go, "Panel/Scroll View");

			// hide the scrollbar until we know we need it
			UIUtil.GetChild(_go, "Panel/Scroll View/Scrollbar").SetActive(false);

			// Setup mouseovers
			serv.mouseovers.Register(MouseOvers.MouseOverType.PlaceModMouseover, new PlaceModMouseOver());

			Refresh();
		}

		protected override void ReleaseGameObject()
		{
			// remove the mouse over
			serv.mouseovers.Unregister(MouseOvers.MouseOverType.PlaceModMouseover);
		}

		public void Refresh()
		{
			// Any open tooltip is closed first, since the entry under it may be reassigned to
			// another template below.
			serv.mouseovers.OnMouseOut(MouseOvers.MouseOverType.PlaceModMouseover);

			List<EntityTemplate> usergen = ModsService.GetDecoModsUnsafe();
			if(usergen == null || usergen.Count == 0)
			{
				Logger.Error("Cannot display user generated contents, it's missing!");
				return;
			}

			// Title
			UIUtil.GetTextMesh(_go, "Panel/Title").text = Loc.Get("ui.mods.placemod.title");
			UIUtil.GetTextMesh(_go, "Panel/Description").text = Loc.Get("ui.mods.placemod.desc");

			// get the dock
			var docktr = UIUtil.GetChild(_go, "Panel/Scroll View/Contents");

			// build the dock list
			UIUtil.EnsureEntryCount(docktr, usergen.Count, MakeEntry);

			// update the entries
			var children = docktr.transform;
			int i = 0, count = children.childCount;
			for (; i < count; i++)
			{
				var child = children.GetChild(i);
				UpdateEntry(i, child.gameObject, usergen[i]);
			}

			// resize the contents
			UIUtil.RepositionScrolledContainerEntries(docktr);

			// show the scrollbar if we need it
			UIUtil.ShowOrHideScrollbar(docktr, UIUtil.GetChild(_go, "Panel/Scroll View/Scrollbar"), true);
		}

		private UnityEngine.GameObject MakeEntry()
		{
			var go = UIUtil.MakeUIPrefab(UIPrefab.PlaceModPopupEntry);
			var ctx = go.AddComponent<EntryContext>();

			go.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(
				delegate
				{
					// The handler holds this entry's own context, so a click uses whatever
					// template the last refresh gave that entry.
					OnClick(ctx);
				});

			UIUtil.GetTextMesh(go, "Text").text = string.Empty;
			return go;
		}

		private void UpdateEntry(int i, UnityEngine.GameObject go, EntityTemplate config)
		{
			var ctx = go.GetComponent<EntryContext>();
			ctx.index = i;
			ctx.template = config;

			string content = Loc.Get(config.unit.locname) + '\n' + Loc.Get(config.unit.locdesc);
			var cost = new Money(ctx.template.unit.buildcost.EvaluateGameStateOnly());

			bool canPurchase = Game.ctx.sim.player.CanSpend(cost);
			if (canPurchase)
			{
				UIUtil.GetTextMesh(go, "Icon").text = Loc.Get("ui.build.specialmods");
				UIUtil.GetTextMesh(go, "Text").text = content;
				UIUtil.GetTextMesh(go, "Cost").text = Loc.Get("ui.services.place", "cost", Loc.Money(cost));
			}
			else
			{
				UIUtil.GetTextMesh(go, "Icon").text = TextUtil.ColorifyTextMesh(Loc.Get("ui.services.icon"), "B0B0B0FF");
				UIUtil.GetTextMesh(go, "Text").text = TextUtil.ColorifyTextMesh(content, "B0B0B0FF");
				UIUtil.GetTextMesh(go, "Cost").text = Loc.Get("ui.icon.lock");
			}
			// Disabling the button stops clicks on entries the player can't pay for; affordability
			// is only checked at refresh time.
			go.GetComponent<UnityEngine.UI.Button>().enabled = canPurchase;

		}

		private void OnClick(EntryContext ctx)
		{
			// Close the window
			Close();
			
			// Select the template to create an instance
			serv.input.Replace(new BuyEntityInputMode(ctx.template));
		}

		public class EntryContext : UnityEngine.MonoBehaviour
		{
			public int index;
			public EntityTemplate template;
		}
	}
}
