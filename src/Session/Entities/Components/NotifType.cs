namespace Game.Session.Entities.Components
{
    /// <summary>
    /// Names the notification kinds, with None at 0 and move-ins from 5.
    /// </summary>
    public enum NotifType
    {
        None,
        MoveInOffice = 5,
        MoveInRetail,
        MoveInRestaurant,
        MoveInApartment,
        MoveInPending,
        UnitUpset,
        TrashProblem,
        ServiceOverloaded,
        /// <summary>
        /// The shortage notices use 20 to 25 and the connection notices use 30 to 35, in the same
        /// utility order. Each NeedConn value is its NotEnough value plus 10; for gas, 24 becomes
        /// 34.
        /// </summary>
        NotEnoughPower = 20,
        NotEnoughPhone = 21,
        NotEnoughCable = 22,
        NotEnoughWater = 23,
        NotEnoughGas = 24,
        NotEnoughHVAC = 25,
        NeedConnPower = 30,
        NeedConnPhone = 31,
        NeedConnCable = 32,
        NeedConnWater = 33,
        NeedConnGas = 34,
        NeedConnHVAC = 35,
        MoveInHotelRoom = 40,
        /// <summary>
        /// TOTAL is 41, one past MoveInHotelRoom at 40, so it is not a count of the members.
        /// </summary>
        TOTAL
    }
}
