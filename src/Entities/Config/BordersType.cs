/*
 * Lists which sides of a unit get borders, with Custom as an explicit choice.
 */
using UnityEngine;

namespace Game.Entities.Config
{
    public enum BordersType
    {
        None, 
        Around, 
        TopBottom, 
        TopBottomLeft,
        Custom
    }
}
