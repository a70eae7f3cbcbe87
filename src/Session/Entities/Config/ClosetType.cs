using UnityEngine;

namespace Game.Session.Entities.Config
{
    /// <summary>
    /// Names the closet kinds, with Unknown at 0 as the default.
    /// </summary>
    public enum ClosetType
    {
        Unknown,
        Closet,
        Meter
    }
}
