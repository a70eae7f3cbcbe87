using UnityEngine;
using Game.Session.Assets;
using Game.Session.Board;

namespace Game.Session.Entities
{
    /// <summary>
    /// Reports whether an entity was enabled or disabled. EntityEnabled is 0 and EntityDisabled is
    /// 1.
    /// </summary>
    public enum EntityEventType
    {
        EntityEnabled,
        EntityDisabled
    }
}
