/*
 * Outcome codes for what a peep thought or found; groups labelled OK use positive values, the
 * failure groups use negative values, and Noop is zero.
 */
namespace Game.Session.Entities.Data
{
	public enum PeepThought
	{
		/// <summary>
		/// Each group owns a block of ten, e.g. visit successes 10 to 17 and visit failures -10 to
		/// -17, so a new code should take a free value inside its block.
		/// </summary>
		Noop = 0,
		GoingToWork = 1,
		GoingHome = 2,

		// Visit OK
		FindBreakfastOK = 10,
		FindCoffeeOK = 11,
		FindLunchOK = 12,
		FindDinnerOK = 13,
		FindBarOK = 14,
		FindVendingOK = 15,
		VisitRetailOK = 16,
		VisitCasinoOK = 17,

		// Checks out OK
		TrafficMapOK = 50,
		FloorMapOK = 51,
		ElevatorMapOK = 52,
		NoiseMapOK = 53,
		SmellMapOK = 54,
		AestheticsMapOK = 55,

		// Visit failures
		FindBreakfastFail = -10,
		FindCoffeeFail = -11,
		FindLunchFail = -12,
		FindDinnerFail = -13,
		FindBarFail = -14,
		FoodTimeout = -15,
		VisitRetailFail = -16,
		VisitCasinoFail = -17,

		// Path failures
		PathFailToWork = -20,
		PathFailToPoi = -21,
		PathFailToHome = -22,
		PathFailBroken = -23,

		// Map Failures
		TooManyStairs = -30,
		TooManyEscalators = -31,
		TooMuchGrime = -32,

		// Hotel related failures
		HotelNoCleanRooms = -40,
		HotelRandom = -41,
		HotelOkay = -42,
		HotelRoomMissingPower = -45,
		HotelRoomMissingPhone = -46,
		HotelRoomMissingCable = -47,
		HotelRoomMissingWater = -48,
		HotelRoomMissingGas = -49,
		HotelRoomMissingHVAC = -50,
		HotelFailedServiceHotelRoomService = -55,
		HotelFailedServiceHotelLuggage = -56,
		HotelFailedServiceHotelSpa = -57,

		// Failed Maps
		TrafficMapFail = -60,
		FloorMapFail = -61,
		ElevatorMapFail = -62,
		NoiseMapFail = -63,
		SmellMapFail = -64,
		AestheticsMapFail = -65
	}
}
