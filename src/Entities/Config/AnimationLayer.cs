/*
 * Names the animation layers, from the far backdrop through to the cursor. The members have
 * implicit values 0 through 20 in the order declared, so inserting one shifts every later value.
 */
using UnityEngine;

namespace Game.Entities.Config
{
    public enum AnimationLayer
    {
        BackdropFar,
        BackdropClouds,
        BackdropBedrock,
        BackdropGround,
        BackdropRocks,
        BackdropPipe,
        RightEndcap,
		LotOverlay,
        EmptyFloor,
        LeftEndcap,
        Wallpaper,
        Grime,
        Worker,
        Deco,
        Walker,
        Foreground,
        Border,
        GridOverlay,
        FrontCloset,
        Pipes,
        Cursor
    }
}
