/*
 * A text page's first and last character indices plus its ascender, baseline and descender.
 */
namespace TMPro
{
    /// <summary>
    /// Structure containing Page data.
    /// </summary>
    public struct TMP_PageInfo
    {
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    }
}
