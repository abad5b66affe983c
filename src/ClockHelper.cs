/*
 * Saves and loads the clock list as JSON in the user's application data folder, holds the
 * built-in country/city presets that fill the form, and computes a clock's current time and date
 * from its fixed UTC offset. An offset that does not parse counts as UTC, so the timer never throws
 * on what the user typed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace WorldClock
{
    /// <summary>
    /// A country with its main city, fixed UTC offset (the form's "+05:30" format) and zone code.
    /// </summary>
    public record ClockPreset(string Country, string City, string TimeZone, string Code);

    public static class ClockHelper
    {
        private static readonly ClockPreset[] _presets =
        {
            new("India", "New Delhi", "+05:30", "IST"),
            new("Nepal", "Kathmandu", "+05:45", "NPT"),
            new("Pakistan", "Karachi", "+05:00", "PKT"),
            new("Bangladesh", "Dhaka", "+06:00", "BST"),
            new("Thailand", "Bangkok", "+07:00", "ICT"),
            new("China", "Beijing", "+08:00", "CST"),
            new("Singapore", "Singapore", "+08:00", "SGT"),
            new("Japan", "Tokyo", "+09:00", "JST"),
            new("South Korea", "Seoul", "+09:00", "KST"),
            new("Australia", "Sydney", "+10:00", "AEST"),
            new("New Zealand", "Auckland", "+12:00", "NZST"),
            new("United Arab Emirates", "Dubai", "+04:00", "GST"),
            new("Russia", "Moscow", "+03:00", "MSK"),
            new("Egypt", "Cairo", "+02:00", "EET"),
            new("South Africa", "Johannesburg", "+02:00", "SAST"),
            new("Germany", "Berlin", "+01:00", "CET"),
            new("France", "Paris", "+01:00", "CET"),
            new("United Kingdom", "London", "+00:00", "GMT"),
            new("Brazil", "Sao Paulo", "-03:00", "BRT"),
            new("United States", "New York", "-05:00", "EST"),
            new("Canada", "Toronto", "-05:00", "EST"),
            new("Mexico", "Mexico City", "-06:00", "CST"),
        };

        private static string ClocksFilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WorldClock", "clocks.json");

        /// <summary>
        /// The saved clocks in their saved order; an empty list when nothing was saved yet.
        /// </summary>
        public static List<ClockItem> LoadClocks()
        {
            string path = ClocksFilePath;
            if (!File.Exists(path)) return new List<ClockItem>();
            return JsonSerializer.Deserialize<List<ClockItem>>(File.ReadAllText(path)) ?? new List<ClockItem>();
        }

        /// <summary>
        /// Writes the whole list, in its order, creating the folder when needed.
        /// </summary>
        public static void SaveClocks(IEnumerable<ClockItem> clocks)
        {
            string path = ClocksFilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(clocks.ToList()));
        }

        /// <summary>
        /// The preset whose country or city equals the input, ignoring case, else null.
        /// </summary>
        public static ClockPreset? FindPreset(string input)
        {
            return _presets.FirstOrDefault(p =>
                string.Equals(p.Country, input, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(p.City, input, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The current time ("HH:mm:ss") and short date ("ddd, dd MMM") at the clock's offset
        /// "+HH:mm" or "-HH:mm"; an offset that does not parse counts as "+00:00".
        /// </summary>
        public static (string time, string date) GetCurrentTimeAndDate(ClockItem clock)
        {
            DateTime local = DateTime.UtcNow + ParseOffset(clock.TimeZoneInput);
            return (local.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                    local.ToString("ddd, dd MMM", CultureInfo.InvariantCulture));
        }

        private static TimeSpan ParseOffset(string? input)
        {
            string text = input?.Trim() ?? "";
            if (text.Length > 1 && (text[0] == '+' || text[0] == '-') &&
                TimeSpan.TryParseExact(text.Substring(1), @"hh\:mm", CultureInfo.InvariantCulture, out TimeSpan offset))
            {
                return text[0] == '-' ? -offset : offset;
            }
            return TimeSpan.Zero;
        }
    }
}
