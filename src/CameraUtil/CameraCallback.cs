using UnityEngine;

namespace Game.CameraUtil
{
    // Special monobehavior that allows us to callback the post rendering
    // Since it's technically a node on the game object, it allows us to inject our render calls per camera
    public class CameraCallback : MonoBehaviour
    {
        /// <summary>
        /// Unity calls this only on components attached to a camera's game object, once per camera
        /// that renders, after that camera finishes.
        /// </summary>
        public void OnPostRender()
        {
            // Post rendering callback, we can utilize Graphics.DrawMesh because the camera is now active
            // for a drop in replacement of Gizmos
            if (Game.instance != null)
            {
                // Game.instance is null until Game.Start runs, so frames rendered before that draw
                // nothing.
                Game.instance.DrawDebug();
            }
        }
    }
}
