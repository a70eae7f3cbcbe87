using UnityEngine;

namespace Game.Session.Entities.Config
{
    /// <summary>
    /// Chooses when a block can be removed: always, elevator-dependent, or never.
    /// </summary>
    public enum BlockRemoveTest
    {
        Always,
        Elevator,
        Never
    };
}
