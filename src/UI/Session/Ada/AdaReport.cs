/*
 * Runs the report popup: a list of buttons, one per report kind for the current display mode, and
 * a printout area that shows the chosen report as text. Each button maps a Type through HANDLERS
 * to a generator that returns a ReportDataModel. ShowModel stores that model in _model and applies
 * any initial sort, then RefreshView writes its title, header line and body into the TextMeshPro
 * fields. Column headers are TMP links whose IDs are column numbers. The nested LinkClickHelper on
 * the header text turns a click into SortCurrentReport and a hover into tooltip text from
 * GetMouseOver. A static set counts the distinct report types opened across popups and calls an
 * achievement hook.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;
using Game.Util;
using Game.Services;
using Game.UI.MouseOvers;
using Game.UI.Session.Ada;
using Assets.Code.Music;

namespace Game.UI.Session.Ada
{

/// <summary>
/// Overrides the BasePopup hooks for building, wiring and releasing the prefab object held in _go.
/// </summary>
public class AdaReport : Popups.BasePopup
{
	/// <summary>
	/// Their integer values double as dictionary hashes in AdaReportTypeEqualityComparer, so
	/// BudgetOverview hashes to 0 and HotelEvents to 17.
	/// </summary>
	public enum Type
	{
		BudgetOverview,
		BudgetDetails,
		TenantOverview,
		TenantListing,
		Utilities,
		Services,
		Infrastructure,
		Population,
		Visitors,
		PeepFeedback,
		Art,
		Prestige,
		// hotel mode
		HotelRoomTypes,
		HotelRevenues,
		HotelRoomRatings,
		HotelGuestThoughts,
		HotelEventSpaces,
		HotelEvents,
	}
	/// <summary>
	/// Chooses the button list that RefreshButtonsAndPrintout shows: BASE_TYPES for Standard,
	/// HOTEL_TYPES for Hotels.
	/// </summary>
	public enum DisplayMode
	{
		Standard,
		Hotels,
	}

	/// <summary>
	/// Number of distinct report types RegisterSeen must collect before the achievement hook fires
	/// when the hotel expansion is off; it equals the count of BASE_TYPES.
	/// </summary>
	private const int TOTAL_BASE = 12;
	private const int TOTAL_BASE_AND_DLCS = 18;

	/// <summary>
	/// Sets the button order for Standard mode, top to bottom, which differs from the enum order;
	/// for example, Infrastructure comes before Utilities here.
	/// </summary>
	public static readonly List<Type> BASE_TYPES = new List<Type>
	{
		Type.BudgetOverview,
		Type.BudgetDetails,
		Type.TenantOverview,
		Type.TenantListing,
		Type.Infrastructure,
		Type.Services,
		Type.Utilities,
		Type.Population,
		Type.Visitors,
		Type.Art,
		Type.Prestige,
		Type.PeepFeedback,
	};
	/// <summary>
	/// Hotels mode reuses the two budget reports and then lists the six hotel reports.
	/// </summary>
	public static readonly List<Type> HOTEL_TYPES = new List<Type>
	{
		Type.BudgetOverview,
		Type.BudgetDetails,
		Type.HotelRoomTypes,
		Type.HotelRevenues,
		Type.HotelRoomRatings,
		Type.HotelGuestThoughts,
		Type.HotelEventSpaces,
		Type.HotelEvents,
	};

	/// <summary>
	/// Compares report types by value and hashes each by its integer value, so every key in
	/// HANDLERS gets a distinct hash.
	/// </summary>
	class AdaReportTypeEqualityComparer : IEqualityComparer<Type>
	{
		public bool Equals(Type x, Type y) { return x == y; }
		public int GetHashCode(Type obj) { return (int)obj; }
	}

	/// <summary>
	/// Pairs a report generator with the localization key used for its button label.
	/// </summary>
	class ReportHandlerDef
	{
		public Func<ReportDataModel> fn;
		public string name;
	}
	/// <summary>
	/// One lookup table serves both modes; every type in BASE_TYPES and HOTEL_TYPES has an entry
	/// here, which RefreshButtonsAndPrintout relies on when it reads def.name with no null check.
	/// </summary>
	static readonly Dictionary<Type, ReportHandlerDef> HANDLERS = new Dictionary<Type, ReportHandlerDef>(new AdaReportTypeEqualityComparer())
	{
		{ Type.BudgetOverview, new ReportHandlerDef { fn = AdaReportGenerator.GetBudgetOverview, name = "adarep.button.cashover" } },
		{ Type.BudgetDetails, new ReportHandlerDef { fn = AdaReportGenerator.GetBudgetDetails, name = "adarep.button.cashflow" } },
		{ Type.TenantOverview, new ReportHandlerDef { fn = AdaReportGenerator.GetTenantOverview, name = "adarep.button.tenantsover" } },
		{ Type.TenantListing, new ReportHandlerDef { fn = AdaReportGenerator.GetTenantListing, name = "adarep.button.tenants" } },
		{ Type.Utilities, new ReportHandlerDef { fn = AdaReportGenerator.GetUtilities, name = "adarep.button.utils" } },
		{ Type.Services, new ReportHandlerDef { fn = AdaReportGenerator.GetServices, name = "adarep.button.services" } },
		{ Type.Infrastructure, new ReportHandlerDef { fn = AdaReportGenerator.GetInfrastructure, name = "adarep.button.infra" } },
		{ Type.Population, new ReportHandlerDef { fn = AdaReportGenerator.GetPopulation, name = "adarep.button.peeps" } },
		{ Type.Visitors, new ReportHandlerDef { fn = AdaReportGenerator.GetVisitors, name = "adarep.button.visitors" } },
		{ Type.PeepFeedback, new ReportHandlerDef { fn = AdaReportGenerator.GetPeepFeedback, name = "adarep.button.feedback" } },
		{ Type.Art, new ReportHandlerDef { fn = AdaReportGenerator.GetArt, name = "adarep.button.art" } },
		{ Type.Prestige, new ReportHandlerDef { fn = AdaReportGenerator.GetPrestige, name = "adarep.button.prestige" } },

		// hotel mode
		{ Type.HotelRoomTypes, new ReportHandlerDef { fn = AdaReportGenerator.GetHotelRooms, name = "adarep.button.hotelrooms" } },
		{ Type.HotelRevenues, new ReportHandlerDef { fn = AdaReportGenerator.GetHotelRevs, name = "adarep.button.hotelrevs" } },
		{ Type.HotelRoomRatings, new ReportHandlerDef { fn = AdaReportGenerator.GetHotelRoomRatings, name = "adarep.button.hotelratings" } },
		{ Type.HotelGuestThoughts, new ReportHandlerDef { fn = AdaReportGenerator.GetHotelGuestFeedback, name = "adarep.button.hotelguests" } },
		{ Type.HotelEventSpaces, new ReportHandlerDef { fn = AdaReportGenerator.GetEventRooms, name = "adarep.button.eventrooms" } },
		{ Type.HotelEvents, new ReportHandlerDef { fn = AdaReportGenerator.GetEventDetails, name = "adarep.button.eventdetails" } },
	};

	/// <summary>
	/// Changed by the toggle handlers just before each RefreshButtonsAndPrintout.
	/// </summary>
	private DisplayMode _mode;
	private TextMeshProUGUI _title;
	private TextMeshProUGUI _header;
	private TextMeshProUGUI _body;

	/// <summary>
	/// Null until a report button is pressed or Show passes a type, and cleared again on release.
	/// </summary>
	private ReportDataModel _model;

	/// <summary>
	/// Static, so it outlives any one popup: types opened in earlier popups still count toward
	/// the total.
	/// </summary>
	private static HashSet<Type> _seenThisSession = new HashSet<Type>();

	public AdaReport(DisplayMode mode) : base(true)
	{
		_mode = mode;
	}

	// display the Ada Report dialog and optionally show a specific report type
	public static void Show(Type? type = null)
	{
		Show(DisplayMode.Standard, type);
	}

	public static void Show(DisplayMode mode, Type? type = null)
	{
		var popup = new AdaReport(mode);
		Game.serv.dialogs.AddPopup(popup);

		// ShowModel writes to _title, _body and _header, which only InitializeGameObject assigns,
		// and it runs here after AddPopup; with a null type the intro text stays.
		if (type != null) { popup.ShowModel(type.Value); }
	}

	// close the Ada Report dialog, but only if it's currently displayed.
	public static void UnsafeHide()
	{
		// Closes whatever the dialog service reports as the top popup; its type is not checked
		// here, unlike in IsShowing.
		Game.serv.dialogs.TopPopupUnsafe.Close();
	}

	// return true if the Ada Report dialog is currently showing
	public static bool IsShowing { get { return Game.serv.dialogs.TopPopupUnsafe is AdaReport; } }

	protected override GameObject CreateAndAttachGameObject()
	{
		UIPrefab prefab = UIPrefab.AdaReport;
		return UIUtil.MakeUIPrefab(prefab, UIUtil.FindCanvas());
	}

	protected override void InitializeGameObject()
	{
		UIUtil.GetButton(_go, "Panel/Selections/Close Button").onClick.AddListener(Hide);
		UIUtil.SetScrollRectElasticity(_go, "Panel/Printout/ScrollView");

		_title = UIUtil.GetTextMesh(_go, "Panel/Printout/Title");
		_body = UIUtil.GetTextMesh(_go, "Panel/Printout/ScrollView/Content/Text");
		_header = UIUtil.GetTextMesh(_go, "Panel/Printout/Header Text");

		// populate and wire the toggle panel
		UIUtil.GetChild(_go, "Panel/Toggle Panel").SetActive(Game.settings.isEP1Enabled());
		// Each handler ignores the off event and rebuilds the panel only for the toggle that
		// turned on.
		UIUtil.GetChild(_go, "Panel/Toggle Panel/Toggle Standard").GetComponent<UnityEngine.UI.Toggle>().onValueChanged.SetListener(OnToggleStandard);
		UIUtil.GetChild(_go, "Panel/Toggle Panel/Toggle Hotels").GetComponent<UnityEngine.UI.Toggle>().onValueChanged.SetListener(OnToggleHotels);

		// Builds the buttons and intro printout before any report is chosen and leaves the header
		// hidden, so no sort link can be clicked yet.
		RefreshButtonsAndPrintout();

		// The helper lives on the header text object, whose text holds the column links, and keeps
		// a back reference to this popup for sorting and tooltips.
		LinkClickHelper helper = _header.gameObject.AddComponent<LinkClickHelper>();
		helper.report = this;

		// Registered here and unregistered in ReleaseGameObject, so this tooltip kind is
		// registered only while the popup object exists.
		Game.serv.mouseovers.Register(MouseOverType.AdaMouseover, new AdaMouseover());
		Game.serv.audio.PlayUISFX(UIEffectType.AdaOpen);
	}

	private void RefreshButtonsAndPrintout()
	{
		// Rebuilds from scratch on every mode change: the old buttons are destroyed before the new
		// list is added, so buttons never pile up.
		List<Type> list = (_mode == DisplayMode.Standard) ? BASE_TYPES : HOTEL_TYPES;
		GameObject container = UIUtil.GetChild(_go, "Panel/Selections/Reports");
		UIUtil.DestroyAllChildren(container.transform);
		foreach (Type type in list)
		{
			ReportHandlerDef def = DictionaryUtil.FindOrNull(HANDLERS, type);
			AddButton(container, type, def.name);
		}

		// Resets the printout to the mode's intro while keeping _model; the header and scrollbar
		// stay hidden until RefreshView shows a report.
		_title.text = Loc.Get((_mode == DisplayMode.Standard) ? "ada.intro.title" : "ada.hotels.intro.title");
		_body.text = ReportCell.MaybeExpandText(Loc.Get((_mode == DisplayMode.Standard) ? "ada.intro" : "ada.hotels.intro"));
		_header.gameObject.SetActive(false);
		UIUtil.GetChild(_go, "Panel/Printout/Scrollbar").SetActive(false);
	}

	private void AddButton(GameObject container, Type type, string lockey)
	{
		GameObject button = UIUtil.MakeUIPrefab(UIPrefab.AdaButton, container);
		var clone = button.GetComponent<AdaReportButton>();
		// The closure captures this button's component, so a click reads the type stored on it
		// when OnReportClick runs.
		clone.Initialize(lockey, type, () => { OnReportClick(clone); });
	}

	private void OnToggleStandard(bool isOn)
	{
		// An off event leaves the mode and the panel unchanged.
		if (isOn)
		{
			_mode = DisplayMode.Standard;
			RefreshButtonsAndPrintout();
		}
	}

	private void OnToggleHotels(bool isOn)
	{
		if (isOn)
		{
			_mode = DisplayMode.Hotels;
			RefreshButtonsAndPrintout();
		}
	}

	protected override void ReleaseGameObject()
	{
		Game.serv.mouseovers.Unregister(MouseOverType.AdaMouseover);
		var container = UIUtil.GetChild(_go, "Panel/Selections/Reports");
		// Strips click listeners from each report button under the container but not from the
		// container itself, then drops the model and text references this popup holds.
		UIUtil.WalkChildren(container, (tr) => { UIUtil.GetButton(tr.gameObject, "Button").onClick.RemoveAllListeners(); }, false /* don't include parent */);

		_model = null;
		_body = null;
		_header = null;
		_title = null;
	}

	public void Hide()
	{
		Game.serv.dialogs.RemovePopup(this);
	}

	private void RefreshView()
	{
		// Expects _model to be set; only ShowModel and SortCurrentReport call this.
		_title.text = _model.title;

		_body.text = _model.Build();
		_header.text = _model.header.line;
		// A one-column report gets no header row, so it offers no sort links.
		_header.gameObject.SetActive(_model.columns > 1);

		GameObject scrollview = UIUtil.GetChild(_go, "Panel/Printout/ScrollView");
		// A normalized position of 1 is the top of a Unity ScrollRect, so each new report or
		// re-sort starts at its first row.
		scrollview.GetComponent<UnityEngine.UI.ScrollRect>().verticalNormalizedPosition = 1.0f;
		UIUtil.ShowOrHideScrollbar(_body.transform.parent.gameObject, UIUtil.GetChild(_go, "Panel/Printout/Scrollbar"), true);

		Game.instance.ReclaimMemoryAsync(true);
	}

	public void SortCurrentReport(int column)
	{
		// Column numbers come from header link IDs; one at or past the column count is ignored,
		// for example column 3 of a 3-column report.
		if (column >= _model.columns) return;
		// The sort changes the stored model, so the order stays until another report replaces it.
		_model.Sort(column);
		RefreshView();
	}

	private void OnReportClick(AdaReportButton ctx)
	{
		ShowModel(ctx.type);
	}

	private void ShowModel(Type type)
	{
		// A type with no HANDLERS entry logs a warning and leaves the current report as it was.
		ReportHandlerDef handler = DictionaryUtil.FindOrNull(HANDLERS, type);
		if (handler == null)
		{
			Logger.Warning("Unknown report type: " + type);
			return;
		}
		_model = handler.fn();
		// If both initial-sort options are set, the descending sort runs last and decides the
		// order.
		if (_model.IsOptionSet(ReportDataModel.Options.InitialSortAscending)) _model.Sort(0, true);
		if (_model.IsOptionSet(ReportDataModel.Options.InitialSortDescending)) _model.Sort(0, false);
		RefreshView();
		// A type is counted only after its report has been built and shown.
		RegisterSeen(type);
	}

	public string GetMouseOver(int column)
	{
		// With no report yet, there is no tooltip text.
		if (_model == null) return "";
		// A column of -1, or one past the end, falls back to the report title instead of a header
		// tooltip.
		if (column == -1 || column >= _model.columns)
		{
			return _model.title;
		}
		// Header cells are stored as IReportCell, so the cast is needed to reach a header's
		// tooltip text, which the localized template then wraps as its text parameter.
		string mo = ((ReportHeaderCell)(_model.header.cells[column])).mo;
		return Loc.Get("adarep.mo.template", "text", mo);
	}

	private static void RegisterSeen(Type type)
	{
		_seenThisSession.Add(type);
		// Fires on reaching TOTAL_BASE distinct types, or TOTAL_BASE_AND_DLCS when the hotel
		// expansion is on, then clears the set so the same number of distinct openings fire it
		// again; reopening a type already in the set adds nothing.
		int total = Game.settings.isEP1Enabled() ? TOTAL_BASE_AND_DLCS : TOTAL_BASE;
		if (_seenThisSession.Count >= total)
		{
			Game.serv.achievements.OnAfterAdaSeenAll();
			_seenThisSession.Clear();
		}
	}

	// the unity platform provides the actualy wiring to make a link in text clickable.
	// here, I attach a component implementing IPointerClickHandler so I can trap clicking on the text and
	// call back into the Ada Report dialog.
	class LinkClickHelper : MonoBehaviour, IPointerClickHandler
	{
		/// <summary>
		/// Set in InitializeGameObject and cleared in OnDestroy; both event paths return early
		/// while it is null.
		/// </summary>
		public AdaReport report;
	
		public void OnPointerClick(PointerEventData eventData)
		{
			if (report == null) return;
			// Only a click on a header link sorts; a click elsewhere on the header text yields -1
			// and does nothing.
			int column = FindIndexUnderCursor();
			if (column != -1)
			{
				report.SortCurrentReport(column);
			}
		}

		private int FindIndexUnderCursor()
		{
			TextMeshProUGUI tmpu = gameObject.GetComponent<TextMeshProUGUI>();
			// A null camera is what TextMesh Pro expects for a screen-space overlay canvas; the
			// result is an index into the text's link table, or -1.
			int iLink = TMP_TextUtilities.FindIntersectingLink(tmpu, Input.mousePosition, null /* canvas if screenspace-overlay */);
			if (iLink == -1)
			{
				return -1;
			}
			TMP_LinkInfo linkInfo = tmpu.textInfo.linkInfo[iLink];
			string linkId = linkInfo.GetLinkID();
			int indexUnderCursor = -1;
			// The link ID is the column number that ReportHeaderCell writes into each header link;
			// a non-numeric ID counts as no link.
			if (!Int32.TryParse(linkId, out indexUnderCursor))
			{
				return -1;
			}
			return indexUnderCursor;
		}

		/// <summary>
		/// Remembers the last column whose tooltip was set, so Update doesn't reset the same text
		/// every frame; because -1 is stored when the pointer leaves the links, re-entering the
		/// same column sets the text again.
		/// </summary>
		public int lastIndexMO = -1;

		private void UpdateMouseOver(int column)
		{
			if (Game.serv.mouseovers.showingType != MouseOverType.AdaMouseover) return;
			if (column == lastIndexMO) return;
			lastIndexMO = column;
			AdaMouseover mo = Game.serv.mouseovers.GetMouseOverUnsafe(MouseOverType.AdaMouseover) as AdaMouseover;
			// -1 is recorded in lastIndexMO but never passed to GetMouseOver, so the previous
			// tooltip text stays while the pointer is between links.
			if (mo != null && column != -1)
			{
				string text = report.GetMouseOver(column);
				mo.SetText(text);
			}
		}

		void OnDestroy()
		{
			report = null;
		}

		void Update()
		{
			// trap if we're showing the mouseover and our pointer is over a column header.
			// necessary because we don't trap mouseovers for all portions of text, only the column headers.
			// technically we could leave this as a mouseover for the entire field, but we don't show them
			// for values anyway, and the risk is a mouseover would not be dismissible.
			// (ex: AdaReport is destroyed while a mouseover is visible, or the pointer moves off screen,
			// etc.)
			// this way we don't need to trap mouse exit for headers, since having left them, they'll
			// involuntarily stop updating the mouseover.
			if (Game.serv.mouseovers.showingType == MouseOverType.AdaMouseover)
			{
				if (report != null)
				{
					int column = FindIndexUnderCursor();
					UpdateMouseOver(column);
				}
			}
		}
	}
}

}
