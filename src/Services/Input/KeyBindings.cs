/*
 * Names the mouse buttons and the actions keys can be bound to. Key actions are grouped in blocks
 * of ten, with a block for each kind of command.
 */
using UnityEngine;

namespace Game.Services.Input
{
    public enum InputButton
    {
        None,
        Left,
        Right,
        Middle,
        Wheel
    }

    /// <summary>
    /// Value 1 has no member. The groups start at 2, 10, 20, 30, 40 and 50, and the values inside a
    /// group count up by one.
    /// </summary>
    public enum KeyAction
    {
        None,
        //Basic Commands
        HideUI = 2,
        ShowGround,
        Quicksave,
        CycleCamera,
        //Time Controls
        SpeedPauseToggle = 10,
        SpeedStandard,
        SpeedFast,
        //Pan and Zoom Regular
        CameraUp = 20,
        CameraDown,
        CameraLeft,
        CameraRight,
        CameraZoomIn,
        CameraZoomOut,
        //Snap Turns
        CameraUpSnap = 30,
        CameraDownSnap,
        CameraLeftSnap,
        CameraRightSnap,
        CameraZoomInSnap,
        CameraZoomOutSnap,
        /// <summary>
        /// Bulldoze is 40, FloorNormal is 41 and Elevator is 42.
        /// </summary>
        Bulldoze = 40,
        FloorNormal,
        Elevator,
        AdaReport = 50,
        // Other names for the actions above.
        ToggleUI = HideUI,
        Save = Quicksave,
        Deleter = Bulldoze,
        NewFloor = FloorNormal,
        ToggleNotifReport = AdaReport,
    }
}
