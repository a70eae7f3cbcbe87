/*
 * Links a sprite index to its character and vertex indices.
 */
namespace TMPro
{
    public struct TMP_SpriteInfo
    {
        public int spriteIndex;
        public int characterIndex;
        public int vertexIndex;
    }
}
