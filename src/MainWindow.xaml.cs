/*
 * Runs a borderless, topmost window that switches between a list of clock cards and an inline
 * add/edit form, both placed in the same grid row. Clocks loaded through ClockHelper fill an
 * observable collection bound to the card list. A one-second timer rewrites each clock's time and
 * date strings, except while the form is open. Saving, deleting and every drag step write the
 * whole collection back through ClockHelper. The _isAutoFilling flag marks text set by code, so
 * the TextChanged handlers skip it, and drag state lives in fields set on mouse down and cleared
 * by EndDrag.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace WorldClock
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Bound as the card list's ItemsSource; its order is both the on-screen order and the
        /// order that gets saved.
        /// </summary>
        public ObservableCollection<ClockItem> Clocks { get; set; } = new ObservableCollection<ClockItem>();
        private readonly DispatcherTimer _clockTimer;
        private ClockItem? _editingItem;
        private bool _isFormActive = false; // Pauses timer updates during editing

        // Drag & Drop state
        private bool _isDragging;
        private ClockItem? _draggedItem;
        private Border? _draggedBorder;
        /// <summary>
        /// Window-relative point that vertical drag distance is measured from; it moves to the
        /// current point after each swap, so every further 28-unit step moves the card one more
        /// slot.
        /// </summary>
        private Point _dragStartPoint;
        /// <summary>
        /// True while code fills the form boxes, so the TextChanged handlers ignore those edits
        /// instead of running preset lookups on them.
        /// </summary>
        private bool _isAutoFilling;

        // Always-pin flag (ON by default, toggled by the header pin button)
        private bool _isPinned = true;

        public MainWindow()
        {
            // Must run first so the named elements used below exist.
            InitializeComponent();

            // Load the saved clocks
            foreach (var clock in ClockHelper.LoadClocks())
            {
                Clocks.Add(clock);
            }

            CardsItemsControl.ItemsSource = Clocks;

            // Start the live clock ticker
            _clockTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            // A DispatcherTimer ticks on the UI thread, so the handler can update the bound items
            // directly.
            _clockTimer.Tick += (s, e) => UpdateAllClocks();
            _clockTimer.Start();

            // Start in the card list view
            ShowCardsListView();
            UpdateAllClocks();
        }

        private void UpdateAllClocks()
        {
            if (_isFormActive) return; // Pause clock ticker calculations completely while editing

            foreach (var clock in Clocks)
            {
                // Each clock's display strings are computed from its own stored fields by
                // ClockHelper.
                var (time, date) = ClockHelper.GetCurrentTimeAndDate(clock);
                clock.CurrentTime = time;
                clock.CurrentDate = date;
            }
        }

        private void ShowCardsListView()
        {
            // Clearing _editingItem here means a later Save adds a new clock unless the edit form
            // sets it again. Times are refreshed at once because ticks were skipped while the form
            // was open.
            _isFormActive = false;
            _editingItem = null;
            FormViewContainer.Visibility = Visibility.Collapsed;
            CardsScrollViewer.Visibility = Visibility.Visible;
            FooterBar.Visibility = Visibility.Visible;
            HeaderIcon.Text = "\U0001F30D";
            HeaderTitle.Text = "World Clock";
            UpdateAllClocks();
        }

        // Show the INLINE edit form in place of the card list,
        // with the footer Add button hidden.
        private void ShowInPlaceEditForm(ClockItem item)
        {
            // Holds the very object from Clocks, so Save edits it in place and Delete removes it.
            _isFormActive = true;
            _editingItem = item;

            CardsScrollViewer.Visibility = Visibility.Collapsed;
            FooterBar.Visibility = Visibility.Collapsed;
            FormViewContainer.Visibility = Visibility.Visible;

            HeaderIcon.Text = "\u270F\uFE0F"; // ✏️
            HeaderTitle.Text = "Edit Clock";
            FormModeTitle.Text = $"Edit Country: {item.Country}";

            // Setting the boxes fires TextChanged. The flag makes those handlers return, so a
            // preset match on the stored country cannot overwrite the saved city, zone and code.
            _isAutoFilling = true;
            TxtCountry.Text = item.Country;
            TxtCity.Text = item.City;
            TxtTz.Text = item.TimeZoneInput;
            TxtCode.Text = item.DisplayCode;
            _isAutoFilling = false;

            // Delete appears only in edit mode, the one mode in which _editingItem is set.
            BtnDelete.Visibility = Visibility.Visible;
            BtnSave.Content = "\u2713 Save";
        }

        // Show the INLINE Add form in the same dark style as the edit form.
        private void ShowInPlaceAddForm()
        {
            _isFormActive = true;
            // A null _editingItem makes Save append a new clock instead of changing one.
            _editingItem = null;

            CardsScrollViewer.Visibility = Visibility.Collapsed;
            FooterBar.Visibility = Visibility.Collapsed;
            FormViewContainer.Visibility = Visibility.Visible;

            HeaderIcon.Text = "\u2795"; // ➕
            HeaderTitle.Text = "Add Clock";
            FormModeTitle.Text = "Add New Country";

            _isAutoFilling = true;
            TxtCountry.Text = "";
            TxtCity.Text = "";
            TxtTz.Text = "";
            TxtCode.Text = "";
            _isAutoFilling = false;

            BtnDelete.Visibility = Visibility.Collapsed;
            BtnSave.Content = "\u2713 Add";
        }

        private void TxtCountry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isAutoFilling) return;

            string input = TxtCountry.Text.Trim();
            // Emptying the country also wipes the other three boxes, so no details remain from an
            // earlier match.
            if (string.IsNullOrWhiteSpace(input))
            {
                _isAutoFilling = true;
                TxtCity.Text = "";
                TxtTz.Text = "";
                TxtCode.Text = "";
                _isAutoFilling = false;
                return;
            }

            // On a match, city, zone and code are replaced by the preset's values even if the user
            // had typed them; with no match they stay as typed.
            var preset = ClockHelper.FindPreset(input);
            if (preset != null)
            {
                _isAutoFilling = true;
                try
                {
                    // Overwrite details when the user types a matching city/country string
                    TxtCity.Text = preset.City;
                    TxtTz.Text = preset.TimeZone;
                    TxtCode.Text = preset.Code;
                }
                finally
                {
                    _isAutoFilling = false;
                }
            }
        }

        private void TxtCity_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_isAutoFilling) return;

            string city = TxtCity.Text.Trim();
            // Lookup waits for at least two characters: "P" is skipped, "Pa" is looked up.
            if (string.IsNullOrWhiteSpace(city) || city.Length < 2) return;

            var preset = ClockHelper.FindPreset(city);
            if (preset != null)
            {
                _isAutoFilling = true;
                try
                {
                    // If Country is empty, fill it automatically
                    if (string.IsNullOrWhiteSpace(TxtCountry.Text))
                    {
                        TxtCountry.Text = preset.Country;
                    }
                    // Fill details
                    TxtTz.Text = preset.TimeZone;
                    TxtCode.Text = preset.Code;
                }
                finally
                {
                    _isAutoFilling = false;
                }
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Country is the only required field; all the others may be blank.
            if (string.IsNullOrWhiteSpace(TxtCountry.Text))
            {
                MessageBox.Show("Please enter a Country or City Name.", "Missing Information", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            string country = TxtCountry.Text.Trim();
            string city = string.IsNullOrWhiteSpace(TxtCity.Text) ? "" : TxtCity.Text.Trim();

            // Resolve preset to fill in missing time zone and code
            var preset = ClockHelper.FindPreset(country);
            if (preset == null && !string.IsNullOrWhiteSpace(city))
            {
                preset = ClockHelper.FindPreset(city);
            }

            // A blank zone, or exactly "+00:00", counts as unset and takes the preset's zone, else
            // "+00:00". For example, TxtTz "+00:00" with a preset zone of "+05:30" saves "+05:30".
            string tz = string.IsNullOrWhiteSpace(TxtTz.Text) || TxtTz.Text == "+00:00" 
                ? (preset != null ? preset.TimeZone : "+00:00") 
                : TxtTz.Text.Trim();

            // A blank code, or exactly "UTC", takes the preset's code, or an empty string when no
            // preset matched.
            string code = string.IsNullOrWhiteSpace(TxtCode.Text) || TxtCode.Text == "UTC"
                ? (preset != null ? preset.Code : "")
                : TxtCode.Text.Trim();

            // Editing changes the existing object, so the card keeps its place in the list.
            if (_editingItem != null)
            {
                // Update existing clock
                _editingItem.Country = country;
                _editingItem.City = city;
                _editingItem.TimeZoneInput = tz;
                _editingItem.DisplayCode = code;
            }
            else
            {
                // Add new clock card
                var newItem = new ClockItem
                {
                    Flag = "",
                    Country = country,
                    City = city,
                    TimeZoneInput = tz,
                    DisplayCode = code
                };
                // New clocks are appended, so they appear as the last card.
                Clocks.Add(newItem);
            }

            // Persist the clock list
            ClockHelper.SaveClocks(Clocks);

            // Return to the card list view
            ShowCardsListView();
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_editingItem != null)
            {
                // The removal is saved at once; ShowCardsListView then clears _editingItem.
                Clocks.Remove(_editingItem);
                ClockHelper.SaveClocks(Clocks);
            }
            ShowCardsListView();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ShowCardsListView();
        }

        // The footer Add button opens the in-place Add form.
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            ShowInPlaceAddForm();
        }

        #region Window Controls & Dragging

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Lets the borderless window be moved by its header. DragMove requires the left
                // button to be down, hence the check.
                DragMove();
            }
        }

        private void Card_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is the template's card Border, whose DataContext is the ClockItem it
            // shows.
            if (sender is Border border && border.DataContext is ClockItem item)
            {
                if (e.ClickCount == 2)
                {
                    // The first click of a double click already started a drag and highlighted the
                    // card, so EndDrag restores its look before the form opens.
                    EndDrag();
                    ShowInPlaceEditForm(item);
                    return;
                }

                // Start tracking the potential drag motion
                _isDragging = true;
                _draggedItem = item;
                _draggedBorder = border;
                // Measured against the window, which stays put when the card itself moves to a new
                // slot.
                _dragStartPoint = e.GetPosition(this);

                // Highlight card with a selection glow
                border.BorderBrush = new SolidColorBrush(Color.FromRgb(0x38, 0xbd, 0xf8));
                border.Background = new SolidColorBrush(Color.FromRgb(0x27, 0x2a, 0x38));
            }
        }

        private void Card_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves over cards when no drag is in progress are ignored.
            if (!_isDragging || _draggedItem == null) return;

            // Drag ends when the mouse button is no longer pressed
            // (covers the case where the cursor was released outside the hovered card)
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndDrag();
                return;
            }

            Point currentPos = e.GetPosition(this);
            double deltaY = currentPos.Y - _dragStartPoint.Y;

            // The index is looked up on every move, because each swap changes it.
            int oldIndex = Clocks.IndexOf(_draggedItem);
            if (oldIndex < 0) return; // Item was removed

            // Enough vertical movement implies swapping with the adjacent item
            const double threshold = 28;

            // Example: a card at index 2 with the cursor 30 units above the baseline moves to
            // index 1. The baseline then resets, so it needs another 28 units up to reach index 0.
            // The first card cannot move up and the last cannot move down.
            if (deltaY < -threshold && oldIndex > 0)
            {
                Clocks.Move(oldIndex, oldIndex - 1);
                _dragStartPoint = currentPos; // reset baseline for next step
                // Every single swap is saved at once, not only the final order.
                ClockHelper.SaveClocks(Clocks);
            }
            else if (deltaY > threshold && oldIndex < Clocks.Count - 1)
            {
                Clocks.Move(oldIndex, oldIndex + 1);
                _dragStartPoint = currentPos;
                ClockHelper.SaveClocks(Clocks);
            }
        }

        private void Card_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EndDrag();
        }

        private void Card_MouseLeave(object sender, MouseEventArgs e)
        {
            // Safety net: if the cursor left the card without the button-up event arriving,
            // end the drag as soon as the mouse button reports released
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndDrag();
            }
        }

        /// <summary>
        /// Safe to call when no drag is active. Restores the idle colors from the XAML card
        /// template, and the finally block clears the drag state even if restoring throws.
        /// </summary>
        private void EndDrag()
        {
            try
            {
                if (_draggedBorder != null)
                {
                    _draggedBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x2e, 0x31, 0x3d));
                    _draggedBorder.Background = new SolidColorBrush(Color.FromRgb(0x20, 0x22, 0x2b));
                }
            }
            catch
            {
                // Ignore errors while restoring the card's appearance
            }
            finally
            {
                _draggedBorder = null;
                _isDragging = false;
                _draggedItem = null;
            }
        }

        private void PinButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts as true, matching Topmost="True" in the XAML.
            _isPinned = !_isPinned;
            Topmost = _isPinned;
            // The pin shows blue while pinned and grey while not.
            PinButton.Foreground = _isPinned ? new SolidColorBrush(Color.FromRgb(0x38, 0xbd, 0xf8)) : new SolidColorBrush(Color.FromRgb(0x64, 0x74, 0x8b));
            PinButton.Content = _isPinned ? "📌" : "📍";
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing the only window lets app.Run in Program.Main return.
            Close();
        }

        #endregion
    }
}
