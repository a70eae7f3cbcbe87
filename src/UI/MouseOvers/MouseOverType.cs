/*
 * Mouse-over panel kinds, numbered implicitly except where a value is set.
 */
namespace Game.UI.MouseOvers
{
	public enum MouseOverType
	{
		None,
		QuestEntry,
		MoveInsAdEntry,
		MoveInsTenantsEntry,
		MoveInsServiceEntry,
		ConsultantPopupEntry,
		BuildRibbonButton,
		MainHudRibbonButton,
		HUDPlacementMouseover,
		/// <summary>
		/// Set to 10, so 9 is unused and the members that follow run 11 to 25.
		/// </summary>
		RenovateButton = 10,
		OptionsMenu,
		GoldenAgeButton,
		LoansCard,
		TextMouseover,
		AdaMouseover,
		MedalsMouseover,
		PlaceModMouseover,
		EmployeesResidentsMouseover,
		SatisfactionInfoMouseover,
		VendingMouseOver,
		RentPopupMouseover,
		PerformerListMouseover,
		PerformerDetailsMouseover,
		RelocateMouseover,
		TextMouseoverHotels,
		/// <summary>
		/// Set to 30, leaving 26 to 29 unused.
		/// </summary>
		QuestCancelMouseover = 30
	}
}
