/*
 * Turns game values such as money, tile and floor counts, fractions, clock hours, resident types,
 * thoughts and utility kinds into display text through a shared LocalizationService held in
 * instance. Numeric helpers first format the number with the player's number format, then pass it
 * as the "x" replacement to a text key. Enum-based helpers turn the enum into a lowercase name
 * suffix through per-enum caches and append it to a fixed key prefix. Count-dependent text goes
 * through GetPluralized, which prefers a count-specific key.
 */
using System.Text;
using Game.Session.Board;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using Game.Session.Sim;
using Game.Util;
using MideTra.Math;
using System;
using System.Globalization;
using Game.Services.Filesystem;

namespace Game.Services
{
    public class Loc
    {
        /// <summary>
        /// Every Get overload and GetPluralized dereference this, so it must be assigned before any
        /// formatting call.
        /// </summary>
        public static LocalizationService instance { get ; internal set ; }

        public static string Get(string key)
        {
            return instance.GetValue(key);
        }
        
        public static string Get(string key, IRandom rng)
        {
            return instance.GetValue(key, rng);
        }

        public static string Get(string key, params object[] replacements)
        {
            return instance.GetValue(key, replacements);
        }

        public static string Get(string key, IRandom rng, params object[] replacements)
        {
            return instance.GetValue(key, rng, replacements);
        }
        
        /// <summary>
        /// Tries the key with the count appended first, for example ui.size.tiles with count 3
        /// becomes ui.size.tiles.3, and falls back to the plain key when that is absent, so only
        /// counts needing their own wording need extra entries.
        /// </summary>
        public static string GetPluralized(string key, int count, params object[] replacements)
        {
            // Builds the suffixed key in the shared static builder to avoid a concatenation
            // allocation.
            _sb.Append(key);
            _sb.Append(".");
            _sb.Append(count);
            string pluralizedKey = _sb.ToStringAndReset();

            string final_key = instance.HasKey(pluralizedKey) ? pluralizedKey : key;
            
            return instance.GetValue(final_key, replacements);
        }

        public static string MoneyAda(Money amount)
        {
            string formatted = FormatNumber((int)amount);
            return Loc.Get("ui.money.ada", "x", formatted);
        }
        
        public static string Money(Money amount)
        {
            string formatted = FormatNumber((int)amount);
            return Loc.Get("ui.withicon.money", "x", formatted);
        }
        
        public static string Money(string num)
        {
            return Loc.Get("ui.withicon.money", "x", num);
        }

        /// <summary>
        /// Uses the same tile key as Width, so area and width read identically; only the count
        /// selects the plural form.
        /// </summary>
        public static string Area(int tiles)
        {
            string formatted = FormatNumber(tiles);
            return Loc.GetPluralized("ui.size.tiles", tiles, "x", formatted);
        }
        
        public static string Width(int tiles)
        {
            string formatted = FormatNumber(tiles);
            return Loc.GetPluralized("ui.size.tiles", tiles, "x", formatted);
        }

        public static string Height(int floors)
        {
            string formatted = FormatNumber(floors);
            return Loc.GetPluralized("ui.size.floors", floors, "x", formatted);
        }
        
        /// <summary>
        /// Scales the fraction to a whole percent, for example 0.456 gives 45.6 and rounds to 46;
        /// the number is not passed through FormatNumber, so it has no digit grouping.
        /// </summary>
        public static string Percentage(float fraction)
        {
            int percent = (int)Math.Round(fraction * 100f);
            return Loc.Get("ui.percentage", "x", percent.ToString());
        }

        private static StringBuilder _sb = new StringBuilder();
        /// <summary>
        /// The first lambda gives the cache an integer index per enum value, and the second gives
        /// the lowercase enum name used as the key suffix.
        /// </summary>
        private static ItemToNameCache<PeepType> _peepTypeCache = new ItemToNameCache<PeepType>((type) => (int)type, (type) => Enum.GetName(typeof(PeepType), type).ToLowerInvariant());

        /// <summary>
        /// Builds a key such as peeptype. followed by the lowercase type name, then lets
        /// GetPluralized choose a count-specific entry for count.
        /// </summary>
        public static string Peep(PeepType type, int count = 1)
        {
            //kind of hacky with the cache lookup but necessary to prevent excessive string allocations

            string typeName = "peeptype." + _peepTypeCache.ToCachedString(type);

            return Loc.GetPluralized(typeName, count); 
        }

        private static ItemToNameCache<PeepThought> _peepThoughtCache = new ItemToNameCache<PeepThought>((type) => (int)type, (type) => Enum.GetName(typeof(PeepThought), type).ToLowerInvariant());

        // result varies between calls!
        public static string PeepThought(PeepThought thought, IRandom random)
        {
            string langKey = "peep.thought." + _peepThoughtCache.ToCachedString(thought);
            return Game.serv.loc.GetValue(langKey, random);
        }

        public static string PeepThought(PeepThought thought)
        {
            string langKey = "peep.thought." + _peepThoughtCache.ToCachedString(thought);
            return Loc.Get(langKey);
        }

        /// <summary>
        /// Returns null when no hotel-specific text exists for this thought, so callers can tell
        /// there is nothing to show and choose other text.
        /// </summary>
        public static string PeepThoughtHotelOrNull(PeepThought thought, IRandom random)
        {
            string langKey = "peep.hotelthought." + _peepThoughtCache.ToCachedString(thought);
            if (!Game.serv.loc.HasKey(langKey)) return null;
            return Game.serv.loc.GetValue(langKey, random);
        }

        private static ItemToNameCache<RangeType> _taskTypeCache = new ItemToNameCache<RangeType>((type) => (int)type, (type) => Enum.GetName(typeof(RangeType), type).ToLowerInvariant());

        public static string UtilityName(RangeType type)
        {
            string langKey = "ui." + _taskTypeCache.ToCachedString(type);
            return Loc.Get(langKey);
        }

        public static string UtilityIcon(RangeType type)
        {
            string langKey = "ui.icon." + _taskTypeCache.ToCachedString(type);
            return Loc.Get(langKey);
        }

        /// <summary>
        /// The n format inserts group separators and the decimal digits configured in the player's
        /// selected NumberFormatInfo.
        /// </summary>
        public static string FormatNumber(int value)
        {
            NumberFormatInfo ni = Game.serv.saveload.player.prefs.game.GetCurrentNumberFormat();
            return value.ToString("n", ni);
        }
        
        public static string LanguageName(string id)
        {
            return Game.serv.loc.GetValue("lang." + id);
        }
        
        /// <summary>
        /// Splits a fractional hour into whole hours and truncated minutes, for example 13.5 gives
        /// 13 and 30. In 12-hour mode hours below 12 use the am key, others subtract 12, and 0
        /// becomes 12, so 0.25 gives 12 and 15 with the am key, and 13.5 gives 1 and 30 with the pm
        /// key.
        /// </summary>
        public static string TimeFromHourOfDay(float hourofday)
        {
            int hours = (int) hourofday;
            int minutes = (int)((hourofday - hours) * 60f);

            string mm = minutes.ToString("00", CultureInfo.InvariantCulture);

            if (Game.serv.saveload.player.prefs.game.timeformat == GamePreferences.TimeFormat._24_HOUR)
            {
                string hh = hours.ToString(CultureInfo.InvariantCulture);
                return Loc.Get("ui.time.24", "h", hh, "m", mm);
            }
            else
            {
                bool ampm_0 = hours < 12;
                string langkey = ampm_0 ? "ui.time.am" : "ui.time.pm";
                int hours_12 = ampm_0 ? hours : hours - 12;
                hours_12 = (hours_12 == 0) ? 12 : hours_12;
                string hh = hours_12.ToString(CultureInfo.InvariantCulture);
                return Loc.Get(langkey, "h", hh, "m", mm);
            }
        }
        
        public static string TimeRange(float hfrom, float hto)
        {
            return Loc.Get("ui.timerange", "x", TimeFromHourOfDay(hfrom), "y", TimeFromHourOfDay(hto));
        }

        /// <summary>
        /// Truncates to whole hours and whole minutes, so 135.9 gives 2:15; minutes are always
        /// zero-padded to two digits.
        /// </summary>
        public static string TimeSpanMinutes(float minutes)
        {
            int hours   = (int)(minutes / 60);
            int mins   = (int)(minutes - (hours * 60));

            return hours.ToString(CultureInfo.InvariantCulture) + ":" + mins.ToString("D2", CultureInfo.InvariantCulture);
        }
    }
}
