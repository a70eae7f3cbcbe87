using System.Collections.Generic;

namespace Game.Util
{
    /// <summary>
    /// Maps each UIPrefab value to the path of its stored layout, relative to a Resources folder,
    /// so screens are created by enum rather than by hand-typed path strings.
    /// </summary>
    internal class UIPrefabNames
    {
        /// <summary>
        /// Paths are relative to a Resources folder and carry no file extension, because they are
        /// passed straight to Resources.Load. Renaming or moving a stored layout means changing its
        /// entry here, or loading it will fail at run time rather than at compile time.
        /// </summary>
        private static readonly Dictionary<UIPrefab, string> names = new Dictionary<UIPrefab, string>
        {
            {UIPrefab.MenuMain, "Main Menu/Main Menu"},
            {UIPrefab.MenuShowFloor, "Main Menu/Show Floor Menu"},
            {UIPrefab.ShowFloorScenarioPopup, "Main Menu/Show Floor Scenario Popup"},

            {UIPrefab.HUDLayers, "HUD/Layers"},
            {UIPrefab.HUDClock, "HUD/Clock"},
            {UIPrefab.HUDInfoPlacement, "HUD/Info Placement"},
            {UIPrefab.HUDWarningInfo, "HUD/Warning Info"},
            {UIPrefab.HUDPlacementMouseover, "HUD/Placement Mouseover"},
            {UIPrefab.TextMouseover, "HUD/Text Mouseover"},
            {UIPrefab.TextMouseoverHotels, "HUD/Text Mouseover Hotels"},

            {UIPrefab.BuildRibbon, "HUD/Build/Ribbon"},
            {UIPrefab.BuildRibbonButton, "HUD/Build/Ribbon Button"},
            {UIPrefab.BuildRibbonButtonPreview, "HUD/Build/Ribbon Button Preview"},
            {UIPrefab.BuildRibbonSeparator, "HUD/Build/Ribbon Panel"},
            {UIPrefab.BuildRibbonButtonGroup, "HUD/Build/Ribbon Button Group"},
            {UIPrefab.BuildRibbonText, "HUD/Build/Ribbon Text"},
            {UIPrefab.BuildRibbonTabButton, "HUD/Build/Tab Button"},
            {UIPrefab.BuildRibbonMouseOver, "HUD/Build/Ribbon Mouseover"},

            {UIPrefab.InfoUnit, "Unit Info/UnitInfoDialog"},
            {UIPrefab.InfoPeeps, "Unit Info/PeepInfo"},
            {UIPrefab.InfoMouseOver, "Unit Info/Info MouseOver"},

            {UIPrefab.MoveInsAdDialog, "MoveIns/Ad Dialog"},
            {UIPrefab.MoveInsAdEntry, "MoveIns/Ad Entry"},
            {UIPrefab.MoveInsAdMouseOver, "MoveIns/Ad Entry Mouseover"},
            {UIPrefab.MoveInsTenantsDialog, "MoveIns/Move In Dialog"},
            {UIPrefab.MoveInsTenantsDialogResidential, "MoveIns/Move In Dialog Residential"},
            {UIPrefab.MoveInsTenantEntry, "MoveIns/Move In Entry"},
            {UIPrefab.MoveInsTenantEntryResidential, "MoveIns/Move In Entry Residential"},
            {UIPrefab.MoveInsTenantMouseOver, "MoveIns/Move In Entry Mouseover"},
            {UIPrefab.MoveInsServicesDialog, "MoveIns/Services Dialog"},
            {UIPrefab.MoveInsServicesDialogEntry, "MoveIns/Services Dialog Entry"},
            {UIPrefab.MoveInsServicesMouseOver, "MoveIns/Services Mouseover"},

            {UIPrefab.VendingPopup, "Vending/Vending Popup"},
            {UIPrefab.VendingPopupCard, "Vending/Card"},
            {UIPrefab.VendingPopupMouseOver, "Vending/Mouseover"},

            {UIPrefab.QuestDialog, "Quests/Quest Dialog"},
            {UIPrefab.QuestEntryDescription, "Quests/Entry Text"},
            {UIPrefab.QuestEntryQuest, "Quests/Entry Quest"},
            {UIPrefab.MouseOverQuestEntry, "Quests/MouseOver Quest Entry"},

            {UIPrefab.GoldenAgePopup, "Golden Age/Popup"},
            {UIPrefab.GoldenAgeRow, "Golden Age/Row"},
            {UIPrefab.GoldenAgeButton, "Golden Age/Button"},
            {UIPrefab.GoldenAgeButtonSeparator, "Golden Age/Separator"},
            {UIPrefab.GoldenAgeMouseOver, "Golden Age/Mouseover"},

            {UIPrefab.OKPopup, "Popups/Ok Popup"},
            {UIPrefab.OKCancelPopup, "Popups/Ok Cancel Popup"},
            {UIPrefab.OkHighlightPopup, "Popups/Ok Highlight Popup"},
            {UIPrefab.LoadingPopup, "Popups/Loading Popup"},
            {UIPrefab.NewGamePopup, "Popups/New Game Popup"},

            {UIPrefab.ConsultantPopup, "Consultants/Consultant Popup"},
            {UIPrefab.ConsultantColumn, "Consultants/Consultant Column"},
            {UIPrefab.ConsultantMouseOver, "Consultants/Consultant Mouseover"},

            {UIPrefab.BudgetPopup, "Economy/Budget Dialog"},
            {UIPrefab.CashflowTodayPopup, "Economy/Cashflow Today"},
            {UIPrefab.RentPopup, "Economy/Rent Dialog"},
            {UIPrefab.LoansPopup, "Economy/Loans Dialog"},
            {UIPrefab.LoanCard, "Economy/Loan Card"},
            {UIPrefab.LoanMouseOver, "Economy/Loan Mouseover"},

            {UIPrefab.OneTimeHintPanel, "One Time Hint Panel"},

            {UIPrefab.TickerPanel, "Tickers/Ticker Panel"},
            {UIPrefab.TickerEntryText, "Tickers/Ticker Entry Text"},
            {UIPrefab.TickerEntryQuest, "Tickers/Ticker Entry Quest"},

            {UIPrefab.FlyoutSimple, "Flyout - Simple"},

            {UIPrefab.TutorialsPopup, "Popups/Tutorials Popup"},
            {UIPrefab.Options, "Popups/Options Popup"},

            {UIPrefab.LoadSave, "Saving/Load Save Popup"},
            {UIPrefab.SaveSlot, "Saving/Save File Panel"},
            {UIPrefab.NewSaveSlot, "Saving/New Save Panel"},

            {UIPrefab.ScenarioPopup, "Scenarios/Scenario Popup"},
            {UIPrefab.ScenarioEntry, "Scenarios/Scenario Entry"},
            {UIPrefab.MedalsPopup, "Scenarios/Medals Popup"},
            {UIPrefab.MedalsColumn, "Scenarios/Medals Column"},
            {UIPrefab.MedalsMouseOver, "Scenarios/Medals Mouseover"},

            {UIPrefab.AdaReport, "Ada/Report Dialog"},
            {UIPrefab.AdaHotelReport, "Ada/Hotel Report Dialog"},
            {UIPrefab.AdaButton, "Ada/Button Entry"},
            {UIPrefab.AdaMouseOver, "Ada/Mouseover"},

            {UIPrefab.LotInfoDialogMinimized, "Lot Display/Lot Info Minimized"},
            {UIPrefab.LotInfoDialog, "Lot Display/Lot Info"},
            {UIPrefab.LotHLine, "Lot Display/HLine"},
            {UIPrefab.LotVLine, "Lot Display/VLine"},
            {UIPrefab.LotHLineBorder, "Lot Display/HLine Border"},
            {UIPrefab.LotVLineBorder, "Lot Display/VLine Border"},
            {UIPrefab.LotFloorNumber, "Lot Display/Floor Number"},

            {UIPrefab.TutorialTopRightInfo, "Tutorial/Top Right Info"},
            {UIPrefab.TutorialTopCenterInfo, "Tutorial/Top Center Info"},
            {UIPrefab.TutorialMiddleCenterInfo, "Tutorial/Middle Center Info"},
            {UIPrefab.TutorialArrowRight, "Tutorial/Arrow Right"},
            {UIPrefab.TutorialArrowLeft, "Tutorial/Arrow Left"},
            {UIPrefab.TutorialArrowDown, "Tutorial/Arrow Down"},
            {UIPrefab.TutorialArrowUp, "Tutorial/Arrow Up"},
            {UIPrefab.TutorialHighlight, "Tutorial/Highlight"},

            {UIPrefab.ModsPopup, "Mods/Mods Popup"},
            {UIPrefab.ModsPopupEntry, "Mods/Mods Popup Entry"},
            {UIPrefab.ModsPopupExplain, "Mods/Mods Popup Explain"},
            {UIPrefab.ModsOptions, "Mods/Mods Options Popup"},
            {UIPrefab.PlaceModPopup, "Mods/Place Mod Popup"},
            {UIPrefab.PlaceModPopupEntry, "Mods/Place Mod Popup Entry"},
            {UIPrefab.PlaceModMouseover, "Mods/Place Mod Mouseover"},

            {UIPrefab.HotelRoomsPopup, "Hotels/Hotel Rooms Popup"},
            {UIPrefab.HotelRoomsCard, "Hotels/Hotel Rooms Card"},
            {UIPrefab.HotelRoomsMouseOver, "Hotels/Hotel Rooms Mouseover"},
            {UIPrefab.HotelRatingsPopup, "Hotels/Hotel Ratings Popup"},
            {UIPrefab.HotelPerformerListPopup, "Hotels/Performer List Popup"},
            {UIPrefab.HotelPerformerListCard, "Hotels/Performer List Card"},
            {UIPrefab.HotelPerformerListMouseOver, "Hotels/Performer List Mouseover"},
            {UIPrefab.HotelPerformerDetailsPopup, "Hotels/Performer Details Popup"},
            {UIPrefab.HotelPerformerDetailsMouseOver, "Hotels/Performer Details Mouseover"},
            {UIPrefab.HotelPerformerRoomPopup, "Hotels/Performer Room Popup"},
            {UIPrefab.HotelPerformerRoomCard, "Hotels/Performer Room Card"},
        };

        /// <summary>
        /// Returns the resource path for a prefab. A value with no entry here goes through
        /// FindOrWarn with a "Missing prefab" message, and MakeUIPrefab treats a null result as
        /// nothing to create.
        /// </summary>
        public static string Get(UIPrefab prefab)
        {
            // Every new UIPrefab value needs an entry in the table above, or lookups for it take
            // this warning path.
            return DictionaryUtil.FindOrWarn(names, prefab, "Missing prefab");
        }
    }
}
