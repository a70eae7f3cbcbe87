/*
 * Enums and a struct for text masking, rich-text tag parsing and caret placement.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


namespace TMPro
{
    public enum MaskingOffsetMode { Percentage, Pixel }


    /// <summary>
    /// Masking Type
    /// </summary>
    public enum MaskingTypes
    {
        MaskOff = 0,
        MaskHard = 1,
        MaskSoft = 2
    }


    /// <summary>
    /// Use to specify the type of tag
    /// </summary>
    [Flags]
    public enum TagType
    {
        None = 0x0,
        /// <summary>
        /// Each kind is a distinct bit, so one tag may mark several, e.g. NumericalValue|ColorValue
        /// is 5.
        /// </summary>
        NumericalValue = 0x1,
        StringValue = 0x2,
        ColorValue = 0x4
    }


    public enum TagUnits
    {
        Pixels = 0,
        FontUnits = 1,
        Percentage = 2
    }


    public enum CaretPosition
    {
        None = 0,
        Left = 1,
        Right = 2
    }

    /// <summary>
    /// Locates a tag within text by start index and length, with a hash code for it.
    /// </summary>
    public struct TagAttribute
    {
        public int startIndex;
        public int length;
        public int hashCode;
    }
}
