/*
 * Pairs a texture loaded from a mod with its name.
 */
using UnityEngine;

namespace Game.Services
{
    public struct ModTexture
    {
        public string name;
        public Texture2D texture;
    }
}
