/*
 * The player's options, saved in prefs/prefs.txt as part of PreferencesFile: music and effects
 * volumes, screen resolution, clock and number formats, heat map colours, autosave, interface
 * scale, language, and the last choices made in the new game dialog. Enums are saved by number, so
 * existing values keep their positions.
 */
using System.Globalization;
using UnityEngine;

namespace Game.Services.Filesystem
{
    public class GamePreferences
    {
        public enum MenuTheme
        {
            Default,
            Preorder,
            EP1,
        }

        public enum TimeFormat
        {
            _12_HOUR,
            _24_HOUR,
        }

        /// <summary>
        /// Names the digit group separator; the decimal separator is the other of comma and
        /// period.
        /// </summary>
        public enum NumberFormat
        {
            Comma,
            Period,
            Space,
        }

        public enum OverlayColors
        {
            RedGreen,
            BlueOrange,
        }

        /// <summary>
        /// Volumes run from 0 to 1.
        /// </summary>
        public float music = 1f;
        public float sfx = 1f;

        /// <summary>
        /// Zero means no resolution was chosen yet.
        /// </summary>
        public int width;
        public int height;
        public bool fullscreen = true;

        public int lastdiffindex;
        public int lastboardindex;

        public TimeFormat timeformat = TimeFormat._12_HOUR;
        public NumberFormat numberformat = NumberFormat.Comma;
        public OverlayColors overlaycolors = OverlayColors.RedGreen;

        public bool autosave = true;

        /// <summary>
        /// A percentage: 100 is the normal size.
        /// </summary>
        public float uiscale = 100f;

        public string language = "en";

        public void SetResolution(int width, int height, bool fullscreen)
        {
            this.width = width;
            this.height = height;
            this.fullscreen = fullscreen;
            Screen.SetResolution(width, height, fullscreen);
        }

        /// <summary>
        /// Whole numbers only, e.g. 1234567 prints as 1,234,567 with Comma and 1.234.567 with
        /// Period.
        /// </summary>
        public NumberFormatInfo GetCurrentNumberFormat()
        {
            var info = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            info.NumberDecimalDigits = 0;
            switch (numberformat)
            {
                case NumberFormat.Period:
                    info.NumberGroupSeparator = ".";
                    info.NumberDecimalSeparator = ",";
                    break;
                case NumberFormat.Space:
                    info.NumberGroupSeparator = " ";
                    info.NumberDecimalSeparator = ",";
                    break;
                default:
                    info.NumberGroupSeparator = ",";
                    info.NumberDecimalSeparator = ".";
                    break;
            }
            return info;
        }
    }
}
