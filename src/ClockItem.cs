/*
 * One clock shown as a card: what the user entered (flag, country, city, zone offset and code) and
 * the time and date strings that the window's timer rewrites every second. Every setter raises
 * PropertyChanged, so bound cards follow both the ticks and in-place edits. Only the entered
 * fields are saved; the computed strings are left out of the JSON.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace WorldClock
{
    public class ClockItem : INotifyPropertyChanged
    {
        private string _flag = "";
        private string _country = "";
        private string _city = "";
        private string _timeZoneInput = "";
        private string _displayCode = "";
        private string _currentTime = "";
        private string _currentDate = "";

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Flag
        {
            get => _flag;
            set => SetField(ref _flag, value);
        }

        public string Country
        {
            get => _country;
            set => SetField(ref _country, value);
        }

        public string City
        {
            get => _city;
            set => SetField(ref _city, value);
        }

        /// <summary>
        /// The offset from UTC as typed in the form, like "+05:30" or "-03:00".
        /// </summary>
        public string TimeZoneInput
        {
            get => _timeZoneInput;
            set => SetField(ref _timeZoneInput, value);
        }

        public string DisplayCode
        {
            get => _displayCode;
            set => SetField(ref _displayCode, value);
        }

        [JsonIgnore]
        public string CurrentTime
        {
            get => _currentTime;
            set => SetField(ref _currentTime, value);
        }

        [JsonIgnore]
        public string CurrentDate
        {
            get => _currentDate;
            set => SetField(ref _currentDate, value);
        }

        private void SetField(ref string field, string value, [CallerMemberName] string? propertyName = null)
        {
            if (field == value) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
