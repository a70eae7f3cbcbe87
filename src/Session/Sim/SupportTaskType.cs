/*
 * Support and service task kinds with explicit values; 4, 8 to 18, 38, 39 and 64 to 68 are
 * unassigned, so a new member needs a free number to avoid duplicating one. The request groups
 * run from their Start marker up to the value before their End marker.
 */
namespace Game.Session.Sim
{
	public enum SupportTaskType
	{
		None = 0,
		TaskRepair = 1,
		TaskBuild = 2,
		TaskRemove = 3,
		TaskRenovate = 5,
		TaskTrashCollect = 6,
		TaskTrashDestroy = 7,
		TaskBuildWall = 19,
		BusinessRequestStart = 20,
		ServiceCourier = 20,
		ServiceJanitor = 21,
		ServiceSupplies = 22,
		ServiceWater = 23,
		ServiceCopy = 24,
		ServiceComputer = 25,
		ServiceCatering = 26,
		ServicePrinter = 27,
		ServiceStorage = 28,
		ServiceAuditors = 29,
		ServiceTemps = 30,
		ServiceFitness = 31,
		ServiceSecurity = 32,
		ServiceDesign = 33,
		ServiceHelicopter = 34,
		ServiceLimo = 35,
		ServiceCustodian = 36,
		BusinessRequestEnd = 37,
		ResidentRequestStart = 40,
		ServiceHandyman = 40,
		ServicePlumber = 41,
		ServiceDogs = 42,
		ServiceCleaning = 43,
		ServiceLaundry = 44,
		ServiceDrycleaning = 45,
		ServiceFlowers = 46,
		ServiceTailor = 47,
		ServiceDaycare = 48,
		ServiceDogdaycare = 49,
		ServiceGym = 50,
		ServiceYoga = 51,
		ServiceDecorator = 52,
		ServiceFinance = 53,
		ServiceMallSecurity = 54,
		ServiceMallInformation = 55,
		ServicePackages = 56,
		ServiceTrash = 57,
		ServiceRecycle = 58,
		ResidentRequestEnd = 59,
		HotelRequestStart = 60,
		ServiceHotelHousekeeping = 60,
		ServiceHotelRoomService = 61,
		ServiceHotelLuggage = 62,
		ServiceHotelSpa = 63,
		TaskEventPerformance = 69,
		HotelRequestEnd = 70,
		/// <summary>
		/// TOTAL_TYPES is 80, above the highest task code 69, so an array of that length indexed by
		/// task value fits every member.
		/// </summary>
		TOTAL_TYPES = 80,
		MaxTaskType = TOTAL_TYPES
	}
}
