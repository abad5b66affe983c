/*
 * Tests ClockHelper's saving and loading, preset lookup and time computation. The storage tests
 * point ApplicationData at a fresh temporary folder through XDG_CONFIG_HOME.
 */
using System;
using System.Globalization;
using System.IO;
using WorldClock;
using Xunit;

namespace WorldClock.Tests
{
    /// <summary>
    /// Checks that clocks survive a save and load round trip, that preset lookup ignores case, and
    /// that the computed time and date follow the offset. Each storage test gets its own folder:
    /// the constructor creates it and sets the variable before any ClockHelper call, and Dispose
    /// removes it with everything saved inside. The time tests take one reading before the call and
    /// one after it, so a second ticking over in between cannot fail them.
    /// </summary>
    public class ClockStorageTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own unique folder and
        /// never sees another test's file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "worldclock-tests-" + Guid.NewGuid().ToString("N"));

        public ClockStorageTests()
        {
            Directory.CreateDirectory(_folder);
            // ClocksFilePath reads the folder again on every call, so setting this here is enough
            // for both save and load.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
        }

        public void Dispose()
        {
            // A recursive delete is needed because SaveClocks leaves a WorldClock subfolder
            // holding clocks.json.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SavedClocksLoadBackWithTheirFieldsInOrder()
        {
            // The second clock leaves Flag at its default and City empty, so empty strings must
            // load back as empty strings.
            var clocks = new[]
            {
                new ClockItem { Flag = "F", Country = "India", City = "New Delhi", TimeZoneInput = "+05:30", DisplayCode = "IST" },
                new ClockItem { Country = "Brazil", City = "", TimeZoneInput = "-03:00", DisplayCode = "BRT" },
            };

            ClockHelper.SaveClocks(clocks);
            var loaded = ClockHelper.LoadClocks();

            Assert.Equal(2, loaded.Count);
            Assert.Equal(("F", "India", "New Delhi", "+05:30", "IST"),
                (loaded[0].Flag, loaded[0].Country, loaded[0].City, loaded[0].TimeZoneInput, loaded[0].DisplayCode));
            Assert.Equal(("", "Brazil", "", "-03:00", "BRT"),
                (loaded[1].Flag, loaded[1].Country, loaded[1].City, loaded[1].TimeZoneInput, loaded[1].DisplayCode));
        }

        [Fact]
        public void LoadWithNothingSavedIsEmpty()
        {
            // The fresh folder has no clocks.json, so LoadClocks returns an empty list from its
            // File.Exists check.
            Assert.Empty(ClockHelper.LoadClocks());
        }
    }

    public class ClockHelperTests
    {
        [Fact]
        public void FindPresetMatchesCountryOrCityIgnoringCase()
        {
            // "india" matches by Country and "tOKYO" by City.
            Assert.Equal("+05:30", ClockHelper.FindPreset("india")?.TimeZone);
            Assert.Equal("Japan", ClockHelper.FindPreset("tOKYO")?.Country);
            Assert.Null(ClockHelper.FindPreset("Atlantis"));
        }

        /// <summary>
        /// "+05:30" means 5 × 60 + 30 = 330 minutes, and "-03:00" means -180. "five past" has no
        /// leading sign, so ParseOffset falls back to zero and the expected time is plain UTC.
        /// </summary>
        [Theory]
        [InlineData("+05:30", 330)]
        [InlineData("-03:00", -180)]
        [InlineData("five past", 0)]
        public void CurrentTimeIsUtcShiftedByTheOffset(string zone, int offsetMinutes)
        {
            DateTime before = DateTime.UtcNow.AddMinutes(offsetMinutes);
            var (time, date) = ClockHelper.GetCurrentTimeAndDate(new ClockItem { TimeZoneInput = zone });
            DateTime after = DateTime.UtcNow.AddMinutes(offsetMinutes);

            Assert.Contains(time, new[] { Format(before, "HH:mm:ss"), Format(after, "HH:mm:ss") });
            Assert.Contains(date, new[] { Format(before, "ddd, dd MMM"), Format(after, "ddd, dd MMM") });
        }

        private static string Format(DateTime value, string format)
        {
            return value.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
