/*
 * Names the visual states a layout can show, with None at 0.
 */
using UnityEngine;
using Game.Session.Assets;

namespace Game.Session.Assets
{
    public enum LayoutType
    {
        None,
        Open,
        Closed,
        Construction,
        Broken,
        Movein
    }
}
