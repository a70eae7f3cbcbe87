// Stand-in for the Unity engine: JPEG encoding for Texture2D.EncodeToJPG.
namespace UnityEngine
{
    static class Jpeg
    {
        internal static byte[] Encode(Texture2D tex, int quality) => ImageCodec.EncodePng(tex);
    }
}
