/*
 * Reasons behind a satisfaction change, numbered implicitly from ReasonNone at 0.
 */
namespace Game.Systems.Values
{
	public enum SatisfactionReason
	{
		ReasonNone,
		ReasonRent,
		ReasonWorkers,
		ReasonFloorMap,
		ReasonElevatorMap,
		ReasonTrafficMap,
		ReasonPlacementReq,
		ReasonProfitPercent,
		ReasonRegularsVel,
		ReasonNoiseMap,
		ReasonSmellMap,
		ReasonAestheticsMap,
		ReasonUtilsPower,
		ReasonUtilsWater,
		ReasonUtilsGas,
		ReasonUtilsPhone,
		ReasonUtilsCable,
		ReasonUtilsHVAC,
		ReasonGrime,
		ReasonTrashBin,
		ReasonRecyclingBin,
		ReasonEntityCountAtLeast,
		ReasonEntityCountLessThan,
		ReasonEntityCountExactly,
		ReasonCustomerCount,
		ReasonGoldenAge,
		ReasonEconomy,
		ReasonServiceOverloaded,
		ReasonResidents,
		ReasonHotelRating,
		ReasonPrestige,
		ReasonRandomEvents,
		ReasonMallDirectory,
		/// <summary>
		/// TOTAL is 33, the count of reasons above it, so it can size per-reason arrays; adding a
		/// reason after it would break that.
		/// </summary>
		TOTAL
	}
}
