using System;
using Game.Services;
using Game.Session.Input;
using Game.Util;
using UnityEngine;

namespace Game.UI.Session.Lot
{
	/// <summary>
	/// Full lot dialog: the tower's size next to the lot's limits, plus a buttons to minimize it
	/// and to open the consultants.
	/// </summary>
	public class LotInfoDialog : BaseDialog, ICancelableHudDialog
	{
		public LotInfoDialog()
			: base(false)
		{
		}

		protected override GameObject CreateGameObject()
		{
			return UIUtil.MakeUIPrefab(UIPrefab.LotInfoDialog, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject()
		{
			UIUtil.GetTextMesh(_go, "Title").text = Loc.Get("ui.lot.title");

			// setup the buttons
			UIUtil.GetButton(_go, "Close Button").onClick.SetListener(OnCancel);
			UIUtil.GetButton(_go, "Rolldown Button").onClick.SetListener(OnRolldown);
			UIUtil.GetButton(_go, "Consultant Button").onClick.SetListener(OnConsultant);

			// description texts
			UIUtil.GetTextMesh(_go, "Height Details/Header Left").text = Loc.Get("ui.lot.headerleft");
			UIUtil.GetTextMesh(_go, "Height Details/Header Right").text = Loc.Get("ui.lot.headerright");
			UIUtil.GetTextMesh(_go, "Height Details/Preprint Left").text = Loc.Get("ui.lot.infoleft");
			UIUtil.GetTextMesh(_go, "Height Details/Preprint Right").text = string.Empty;

			UIUtil.GetTextMesh(_go, "Details/Preprint Left").text = Loc.Get("ui.lot.detailsleft");
			UIUtil.GetTextMesh(_go, "Details/Preprint Right").text = Loc.Get("ui.lot.detailsright");

			// Keeps the numbers current while the dialog is open; ReleaseGameObject removes this
			// same handler.
			Game.ctx.board.space.onBuildingStatsChanged.Add(RefreshContents);

			// Fixed sibling index sets where this dialog sits in the canvas draw order.
			_go.transform.SetSiblingIndex(2);
			RefreshContents();
		}

		protected override void ReleaseGameObject()
		{
			UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
			UIUtil.GetButton(_go, "Rolldown Button").onClick.RemoveAllListeners();
			UIUtil.GetButton(_go, "Consultant Button").onClick.RemoveAllListeners();

			Game.ctx.board.space.onBuildingStatsChanged.Remove(RefreshContents);
		}

		public void RefreshContents()
		{
			var lotbound = Game.ctx.scenario.board.lot;
			var stats = Game.ctx.board.space.stats;

			// Floors count from 0, so a max floor of 9 means 10 floors.
			int totalfloors = (stats.maxFloor + 1);
			// Both cap columns are counted: caps at 3 and 7 give a width of 5.
			int width = Math.Abs(stats.rightCap - stats.leftCap) + 1;

			// refresh numbers
			UIUtil.GetTextMesh(_go, "Height Details/Numbers Left").text =
				Loc.Width(width) + "\n" +
				Loc.Height(totalfloors) + "\n" +
				Loc.Area(stats.floorTiles);

			UIUtil.GetTextMesh(_go, "Height Details/Numbers Right").text = 
				Loc.Width(lotbound.width) + "\n" +
				Loc.Height(lotbound.top) + "\n" +
				Loc.Area(lotbound.floorspacecap);

			UIUtil.GetTextMesh(_go, "Details/Numbers Left").text = 
				'\n' +
				Loc.Height(-stats.minFloor) + "\n" +
				Loc.Area(stats.plazaTiles);

			UIUtil.GetTextMesh(_go, "Details/Numbers Right").text = FindCategory(totalfloors);
		}

		/// <summary>
		/// Bands: under 4 floors is low, under 12 mid, under 40 high, otherwise sky. The number
		/// passed to each text is that band's limit.
		/// </summary>
		private string FindCategory(int floors)
		{
			if (floors < 4)
				return Loc.Get("ui.lot.cat.low", "x", 3);

			if (floors < 12)
				return Loc.Get("ui.lot.cat.mid", "x", 11);

			if (floors < 40)
				return Loc.Get("ui.lot.cat.high", "x", 39);

			return Loc.Get("ui.lot.cat.sky", "x", 40);
		}

		public void OnRolldown()
		{
			ctx.hud.lots.ShowInfoBox(true);
		}

		public bool CanCancel()
		{
			return true;
		}

		/// <summary>
		/// In the default input mode, closing hides the whole lot display; in any other mode only
		/// this dialog is hidden.
		/// </summary>
		public void OnCancel()
		{
			if(DefaultInputMode.IsDefaultActive)
				ctx.hud.lots.ShowLotDisplay(false);
			else
				Hide();
		}

		public void OnConsultant()
		{
			ctx.sim.consultants.ShowPopup();
		}

	}

	/// <summary>
	/// Minimized form of the lot dialog: title and buttons only, with no stats and no stats
	/// listener.
	/// </summary>
	public class LotInfoDialogMinimized : BaseDialog, ICancelableHudDialog
	{
		public LotInfoDialogMinimized()
			: base(false)
		{
		}

		protected override GameObject CreateGameObject()
		{
			return UIUtil.MakeUIPrefab(UIPrefab.LotInfoDialogMinimized, UIUtil.FindCanvas());
		}

		protected override void InitializeGameObject()
		{
			UIUtil.GetTextMesh(_go, "Title").text = Loc.Get("ui.lot.title");

			// setup the buttons
			UIUtil.GetButton(_go, "Close Button").onClick.AddListener(OnCancel);
			UIUtil.GetButton(_go, "Rolldown Button").onClick.AddListener(OnRolldown);

			_go.transform.SetSiblingIndex(2);
		}

		protected override void ReleaseGameObject()
		{
			UIUtil.GetButton(_go, "Close Button").onClick.RemoveAllListeners();
			UIUtil.GetButton(_go, "Rolldown Button").onClick.RemoveAllListeners();
		}

		public void OnRolldown()
		{
			ctx.hud.lots.ShowInfoBox(false);
		}

		public bool CanCancel()
		{
			return true;
		}

		public void OnCancel()
		{
			if(DefaultInputMode.IsDefaultActive)
				ctx.hud.lots.ShowLotDisplay(false);
			else
				Hide();
		}
	}

}
