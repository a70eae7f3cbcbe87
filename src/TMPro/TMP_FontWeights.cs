/*
 * Serializable pair of regular and italic font assets for one weight.
 */
using System;

namespace TMPro
{
    [Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;
        public TMP_FontAsset italicTypeface;
    }
}
