using UnityEngine;

namespace Game.Session.Entities.Config
{
    /// <summary>
    /// Names the kind of empty space a unit offers, with None at 0.
    /// </summary>
    public enum EmptySpaceType
    {
        None,
        Office,
        Residential,
        Restaurant,
        Retail,
        HotelRoom
    }
}
