/*
 * Identifies each UI prefab, from menus and HUD parts to ribbons, popups, mouse-overs, tutorial
 * pieces and hotel dialogs, by an implicit value.
 */
using Game.UI;

namespace Game.Util
{
	public enum UIPrefab
	{
		/// <summary>
		/// MenuMain is 0 and each member is one more than the one before, e.g. HUDLayers is 3, so
		/// inserting a member shifts every later value and anything keyed by the number.
		/// </summary>
		MenuMain,
		MenuShowFloor,
		ShowFloorScenarioPopup,
		HUDLayers,
		HUDClock,
		HUDInfoPlacement,
		HUDWarningInfo,
		HUDPlacementMouseover,
		TextMouseover,
		TextMouseoverHotels,
		BuildRibbon,
		BuildRibbonButton,
		BuildRibbonButtonPreview,
		BuildRibbonSeparator,
		BuildRibbonText,
		BuildRibbonButtonGroup,
		BuildRibbonTabButton,
		BuildRibbonMouseOver,
		InfoUnit,
		InfoMouseOver,
		InfoPeeps,
		/// <summary>
		/// Move-in prefabs come as a dialog, entries and a mouse-over for ads, tenants and
		/// services, with residential variants of the tenant dialog and entry.
		/// </summary>
		MoveInsAdDialog,
		MoveInsAdEntry,
		MoveInsAdMouseOver,
		MoveInsTenantsDialog,
		MoveInsTenantsDialogResidential,
		MoveInsTenantEntry,
		MoveInsTenantEntryResidential,
		MoveInsTenantMouseOver,
		MoveInsServicesDialog,
		MoveInsServicesDialogEntry,
		MoveInsServicesMouseOver,
		VendingPopup,
		VendingPopupCard,
		VendingPopupMouseOver,
		QuestDialog,
		QuestEntryDescription,
		QuestEntryQuest,
		MouseOverQuestEntry,
		GoldenAgePopup,
		GoldenAgeRow,
		GoldenAgeButton,
		GoldenAgeButtonSeparator,
		GoldenAgeMouseOver,
		OKPopup,
		OKCancelPopup,
		OkHighlightPopup,
		LoadingPopup,
		NewGamePopup,
		ConsultantPopup,
		ConsultantColumn,
		ConsultantMouseOver,
		BudgetPopup,
		CashflowTodayPopup,
		RentPopup,
		LoansPopup,
		LoanCard,
		LoanMouseOver,
		OneTimeHintPanel,
		TickerPanel,
		TickerEntryText,
		TickerEntryQuest,
		FlyoutSimple,
		TutorialsPopup,
		Options,
		LoadSave,
		SaveSlot,
		NewSaveSlot,
		ScenarioPopup,
		ScenarioEntry,
		MedalsPopup,
		MedalsColumn,
		MedalsMouseOver,
		AdaReport,
		AdaHotelReport,
		AdaButton,
		AdaMouseOver,
		LotInfoDialogMinimized,
		LotInfoDialog,
		LotVLine,
		LotHLine,
		LotVLineBorder,
		LotHLineBorder,
		LotFloorNumber,
		/// <summary>
		/// Tutorial prefabs: three info panel positions, four arrow directions and a highlight.
		/// </summary>
		TutorialTopRightInfo,
		TutorialTopCenterInfo,
		TutorialMiddleCenterInfo,
		TutorialArrowRight,
		TutorialArrowLeft,
		TutorialArrowDown,
		TutorialArrowUp,
		TutorialHighlight,
		ModsPopup,
		ModsPopupEntry,
		ModsPopupExplain,
		ModsOptions,
		PlaceModPopup,
		PlaceModPopupEntry,
		PlaceModMouseover,
		HotelRoomsPopup,
		HotelRoomsCard,
		HotelRoomsMouseOver,
		HotelRatingsPopup,
		HotelPerformerListPopup,
		HotelPerformerListCard,
		HotelPerformerListMouseOver,
		HotelPerformerDetailsPopup,
		HotelPerformerDetailsMouseOver,
		HotelPerformerRoomPopup,
		/// <summary>
		/// Last member, value 109; adding new prefabs after it leaves all earlier values unchanged.
		/// </summary>
		HotelPerformerRoomCard
	}
}
