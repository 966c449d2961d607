using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace GameDefines
{
    /// <summary>
    /// Game-wide values and the formatting of amounts, times and percentages for the UI.
    /// </summary>
    public static class GlobalDefines
    {
        /// <summary>
        /// Marks "no position"; every real position compares unequal to it.
        /// </summary>
        public static readonly Vector3 INVALID_VECTOR_3 = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

        /// <summary>
        /// Colour of the bundle and offer countdowns.
        /// </summary>
        public static Color _bundleTimeColour = new Color(1f, 0.85f, 0.3f);

        public static bool _cheatSmallLevels = false;

        /// <summary>
        /// Multipliers on every monster's damage and speed, set while a boost or spell is active.
        /// </summary>
        public static float _multiplierDamageMonsters = 1f;
        public static float _multiplierSpeedMonsters = 1f;

        /// <summary>
        /// Suffixes of each power of a thousand; past Q the two-letter suffixes aa, ab, ... az,
        /// ba, ... follow.
        /// </summary>
        private static readonly string[] NUMBER_SUFFIXES = { "", "k", "M", "B", "T", "Q" };

        private const int TIME_STRING_CACHE_LIMIT = 512;
        private const int NO_COLOUR = -1;

        /// <summary>
        /// Formatted times by whole seconds and colour, so texts that refresh every frame reuse
        /// one string a second.
        /// </summary>
        private static readonly Dictionary<(long, int), string> _cachedTimeStrings = new Dictionary<(long, int), string>();

        #region Numbers

        /// <summary>
        /// The amount with three significant digits (truncated, trailing zeros dropped; below 1 two
        /// decimals) and the suffix of its power of a thousand, in the colour given: 0.5 -> "0.5",
        /// 12 -> "12", 1234.5 -> "1.23k", 45600000 -> "45.6M", 1e18 -> "1aa". A non-finite amount
        /// gives "". When a builder is given, the text is also appended to it.
        /// </summary>
        public static string DoubleToFormattedString(this double value, Color colour, StringBuilder builder = null)
        {
            string number = FormatNumber(value);
            string text = number.Length == 0 ? number : Colourise(number, colour);

            if (builder != null)
            {
                builder.Append(text);
            }

            return text;
        }

        private static string FormatNumber(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return string.Empty;
            }

            if (value < 0.0)
            {
                return "-" + FormatNumber(-value);
            }

            if (value < 1.0)
            {
                return (Math.Floor(value * 100.0 + 1e-9) / 100.0).ToString("0.##", CultureInfo.InvariantCulture);
            }

            // Digits and exponent are read from the 16-digit decimal form, so no rounding error of
            // a division can change the truncated digits: 2.3e6 -> "2.300...E+006" -> "2.3M".
            string scientific = value.ToString("E15", CultureInfo.InvariantCulture);
            int exponent = int.Parse(scientific.Substring(scientific.IndexOf('E') + 1), CultureInfo.InvariantCulture);
            string digits = scientific.Substring(0, 1) + scientific.Substring(2, 15);

            string suffix = NumberSuffix(exponent / 3);
            if (suffix == null)
            {
                return string.Empty;
            }

            int integerDigits = exponent % 3 + 1;
            string integerPart = digits.Substring(0, integerDigits);
            string fractionPart = digits.Substring(integerDigits, 3 - integerDigits).TrimEnd('0');

            return (fractionPart.Length > 0 ? integerPart + "." + fractionPart : integerPart) + suffix;
        }

        private static string NumberSuffix(int tier)
        {
            if (tier < NUMBER_SUFFIXES.Length)
            {
                return NUMBER_SUFFIXES[tier];
            }

            int index = tier - NUMBER_SUFFIXES.Length;
            if (index >= 26 * 26)
            {
                return null;
            }

            return new string(new[] { (char)('a' + index / 26), (char)('a' + index % 26) });
        }

        /// <summary>
        /// The whole percentage with a percent sign: 25 -> "25%".
        /// </summary>
        public static string PercentageToFormattedString(int percentage)
        {
            return percentage.ToString(CultureInfo.InvariantCulture) + "%";
        }

        #endregion

        #region Times

        /// <summary>
        /// The time in its two largest units, the second one dropped when zero: "45s", "4m 09s",
        /// "2h", "1h 05m", "3d 07h". Fractions of a second are dropped and a negative time shows
        /// as "0s".
        /// </summary>
        public static string TimeSpanToFormattedString(TimeSpan timeSpan)
        {
            return TimeString(WholeSeconds(timeSpan), NO_COLOUR);
        }

        public static string TimeSpanToFormattedString(TimeSpan timeSpan, Color colour)
        {
            return TimeString(WholeSeconds(timeSpan), ColourKey(colour));
        }

        public static string MinutesToFormattedString(int minutes)
        {
            return TimeString(Math.Max(0L, minutes * 60L), NO_COLOUR);
        }

        public static string MinutesToFormattedString(int minutes, Color colour)
        {
            return TimeString(Math.Max(0L, minutes * 60L), ColourKey(colour));
        }

        public static string HoursToFormattedString(int hours)
        {
            return TimeString(Math.Max(0L, hours * 3600L), NO_COLOUR);
        }

        /// <summary>
        /// Drops the cached time strings, so each is built again on its next use (after a
        /// language change).
        /// </summary>
        public static void NullCachedTimeStrings()
        {
            _cachedTimeStrings.Clear();
        }

        private static long WholeSeconds(TimeSpan timeSpan)
        {
            return timeSpan.Ticks <= 0 ? 0L : timeSpan.Ticks / TimeSpan.TicksPerSecond;
        }

        private static string TimeString(long totalSeconds, int colourKey)
        {
            string text;
            if (_cachedTimeStrings.TryGetValue((totalSeconds, colourKey), out text))
            {
                return text;
            }

            text = FormatTime(totalSeconds);
            if (colourKey != NO_COLOUR)
            {
                text = "<color=#" + colourKey.ToString("X6") + ">" + text + "</color>";
            }

            if (_cachedTimeStrings.Count >= TIME_STRING_CACHE_LIMIT)
            {
                _cachedTimeStrings.Clear();
            }
            _cachedTimeStrings[(totalSeconds, colourKey)] = text;

            return text;
        }

        private static string FormatTime(long totalSeconds)
        {
            long days = totalSeconds / 86400;
            long hours = totalSeconds / 3600 % 24;
            long minutes = totalSeconds / 60 % 60;
            long seconds = totalSeconds % 60;

            if (days > 0)
            {
                return TwoUnits(days, "d", hours, "h");
            }
            if (hours > 0)
            {
                return TwoUnits(hours, "h", minutes, "m");
            }
            if (minutes > 0)
            {
                return TwoUnits(minutes, "m", seconds, "s");
            }
            return seconds.ToString(CultureInfo.InvariantCulture) + "s";
        }

        private static string TwoUnits(long major, string majorUnit, long minor, string minorUnit)
        {
            string text = major.ToString(CultureInfo.InvariantCulture) + majorUnit;
            if (minor > 0)
            {
                text += " " + minor.ToString("00", CultureInfo.InvariantCulture) + minorUnit;
            }
            return text;
        }

        #endregion

        #region Colour

        private static int ColourKey(Color colour)
        {
            Color32 c = colour;
            return (c.r << 16) | (c.g << 8) | c.b;
        }

        private static string Colourise(string text, Color colour)
        {
            return "<color=#" + ColourKey(colour).ToString("X6") + ">" + text + "</color>";
        }

        #endregion
    }
}
