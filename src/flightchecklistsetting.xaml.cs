/*
 * Runs a WPF overlay where the user picks airport, weather, wind and runway options and browses
 * saved session files. Each pick is stored in the application settings. Picking an airport also
 * teleports the aircraft onto that airport's first runway, and picking weather sends a numeric
 * preset through SetDataRefManager. Session JSON files come from a folder under the user's
 * application data; a selected file's details are shown on a card, and loading it copies its
 * calibration values into settings. Next and Back can also be triggered by CommandBridge events,
 * which the constructor subscribes to and OnClosed unsubscribes from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Interop;
using RenneRia.ClassSettings;
using System.Threading.Tasks;
using RenneRia.Utilities;
using System.Windows.Threading;
using System.IO;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using MessageBox = System.Windows.MessageBox;

namespace RenneRia
{
    public partial class FlightChecklistSetting : Window
    {
        /// <summary>
        /// Screen the overlay is placed on; Window_Loaded sets it, and PositionOverlay resolves it
        /// only if it is still null.
        /// </summary>
        private System.Windows.Forms.Screen _targetScreen;
        /// <summary>
        /// Last weather preset sent; it keeps its previous value when a weather tag matches none of
        /// the cases in WeatherOption_Click.
        /// </summary>
        private int WeatherPreset = 0;
        
        // Save folder
        private static string SaveFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DaldaTro", "Sessions");

        // ── State ────────────────────────────────────────────────────────
        private string _airport = "IBA";
        private string _weather = "Sunny";
        private string _wind = "0";
        private string _runway = "Hangar";
        /// <summary>
        /// Stops a second preflight overlay from opening when Next fires twice, for example from a
        /// click and a Skip command.
        /// </summary>
        private bool _nextNavigated = false;
        private bool _backNavigated = false;

        /// <summary>
        /// Filled in Window_Loaded. SetActiveButton compares each button's Tag with the stored
        /// value, so Tags must match the strings kept in the state fields exactly.
        /// </summary>
        private readonly List<Button> _airportBtns  = new();
        private readonly List<Button> _weatherBtns  = new();
        private readonly List<Button> _windBtns     = new();
        private readonly List<Button> _runwayBtns   = new();

        /// <summary>
        /// Code passed to TeleportationCRUD. It is only changed by AirportOption_Click, so before
        /// the first airport click it does not follow the _airport default.
        /// </summary>
        private string airportCode = "RPLL";

        public FlightChecklistSetting()
        {
            InitializeComponent();
            // These are static events, so they keep a reference to this window until OnClosed
            // removes the handlers; without that, a closed window would still react to Skip and
            // Back.
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            CommandBridge.BackPanelCheckBox += BackPanelBox;
        }

        private void SkipPanelBox(string command)
        {
            // Both events deliver a command string; this handler acts only on "Skip".
            if (command != "Skip") return;

            // Invoke runs the handler synchronously on the UI thread, because the navigation
            // handler creates and closes windows.
            Dispatcher.Invoke(() =>
            {
                // Null sender and args are acceptable because NextButton_Click reads neither.
                NextButton_Click(null, null);
            });
        }
        private void BackPanelBox(string command)
        {
            // Only "Back" triggers navigation here.
            if (command != "Back") return;

            Dispatcher.Invoke(() =>
            {
                BackButton_Click(null, null);
            });
        }
        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribes before the base close logic so no further commands reach this window.
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            base.OnClosed(e);
        }

        /// <summary>
        /// Anchors the window to the top-right of the screen's working area with a 14-unit margin.
        /// For example, with wa.Right at 1920 and Width at 400, Left becomes 1920 - 400 - 14 = 1506
        /// and Top becomes wa.Top + 14.
        /// </summary>
        private void PositionOverlay()
        {
            if (_targetScreen == null)
                _targetScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

            var wa = OverlayManager.WorkingAreaInDips(this, _targetScreen);
            double margin = 14;
            double left   = wa.Right  - this.Width  - margin;
            double top    = wa.Top    + margin;
            this.Left = left;
            this.Top  = top;
        }

        // ── Load ─────────────────────────────────────────────────────────
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists once the window is loaded, so the screen lookup is done
            // here rather than in the constructor.
            _targetScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

            // The lists must be filled before LoadSavedSettings, which styles buttons through
            // them.
            _airportBtns.AddRange(new[]  { BtnAirport_IBA, BtnAirport_MNL, BtnAirport_CEB, BtnAirport_DVO });
            _weatherBtns.AddRange(new[]  { BtnWeather_Sunny, BtnWeather_Cloudy, BtnWeather_Rain, BtnWeather_Storm });
            _windBtns.AddRange(new[]     { BtnWind_0, BtnWind_5, BtnWind_10, BtnWind_15, BtnWind_20 });
            _runwayBtns.AddRange(new[]   { BtnRunway_Hangar, BtnRunway_RW05, BtnRunway_RW23, BtnRunway_Apron });

            // Restores the UI only; it sends no weather or teleport to the simulator.
            LoadSavedSettings();

            // Session data
            RefreshSessionList();

            // Positioning runs after the screen is known, so PositionOverlay does not need its
            // fallback lookup.
            PositionOverlay();

            ((Storyboard)FindResource("FadeIn")).Begin(this);
        }

        /// <summary>
        /// Any empty stored setting leaves the field's default in place, such as "IBA" or "Sunny".
        /// </summary>
        private void LoadSavedSettings()
        {
            var s = Properties.Settings.Default;
            if (!string.IsNullOrEmpty(s.SettingAirport)) _airport  = s.SettingAirport;
            if (!string.IsNullOrEmpty(s.SettingWeather)) _weather  = s.SettingWeather;
            if (!string.IsNullOrEmpty(s.SettingWind))    _wind     = s.SettingWind;
            if (!string.IsNullOrEmpty(s.SettingRunway))  _runway   = s.SettingRunway;

            SetActiveButton(_airportBtns,  _airport);
            SetActiveButton(_weatherBtns,  _weather);
            SetActiveButton(_windBtns,     _wind);
            SetActiveButton(_runwayBtns,   _runway);

            // Wind is shown as-is because its value is numeric text, while the other three values
            // are upper-cased for display.
            AirportValueLabel.Text = _airport.ToUpper();
            WeatherValueLabel.Text = _weather.ToUpper();
            WindValueLabel.Text    = _wind;
            RunwayValueLabel.Text  = _runway.ToUpper();
        }

        /// <summary>
        /// Writes all four selections on every call, so each option click saves the complete set.
        /// </summary>
        private void SaveSettings()
        {
            var s = Properties.Settings.Default;
            s.SettingAirport = _airport;
            s.SettingWeather = _weather;
            s.SettingWind    = _wind;
            s.SettingRunway  = _runway;
            s.Save();
        }

        // ── Option Handlers ──────────────────────────────────────────────
        private async void AirportOption_Click(object sender, RoutedEventArgs e)
        {
            // A button with no Tag keeps the previous airport value.
            if (sender is not Button btn) return;
            _airport = btn.Tag?.ToString() ?? _airport;
            AirportValueLabel.Text = _airport.ToUpper();

            // An unknown tag leaves airportCode at whatever it was before.
            switch (_airport)
            {
                case "IBA": airportCode = "RPUI"; break;
                case "MNL": airportCode = "RPLL"; break;
                case "CEB": airportCode = "RPVM"; break;
                case "DVO": airportCode = "RPMD"; break;
            }

            // Only the first runway name is used. If the list is empty, no teleport happens but
            // the selection is still highlighted and saved.
            var runways = TeleportationCRUD.GetRunwayNames(airportCode);
            if (runways.Count > 0)
            {
                string firstRunway = runways[0];
                // A null teleport record skips the heading override and the teleport entirely.
                var achi = TeleportationCRUD.LoadTeleport(airportCode, "RUNWAY", firstRunway, "ONRUNWAY");
                if (achi != null)
                {
                    // Override_Heading is set to 1 around the teleport and reset to 0 two seconds
                    // later. Each click sets and resets it on its own two-second timer.
                    SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 1.0f);
                    CommandBridge.SendTeleport(
                        (float)achi.Latitude,
                        (float)achi.Longitude,
                        (float)achi.Altitude,
                        (float)achi.Psi,
                        (float)achi.Phi,
                        (float)achi.Theta
                    );
                    // The method is async void, so the click returns at once; the code after the
                    // await resumes on the UI thread two seconds later.
                    await Task.Delay(2000);
                    SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 0.0f);
                }
            }

            // When a teleport happened, the highlight and save run only after the two-second
            // delay.
            SetActiveButton(_airportBtns, _airport);
            SaveSettings();
        }

        private void WeatherOption_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn) return;
            _weather = btn.Tag?.ToString() ?? _weather;
            WeatherValueLabel.Text = _weather.ToUpper();
            
            // Parse integer preset based on selection
            switch (_weather)
            {
                // Example: choosing "Cloudy" sends preset 2 and choosing "Storm" sends 6 as the
                // Weather value.
                case "Sunny": WeatherPreset = 0; break;
                case "Cloudy": WeatherPreset = 2; break;
                case "Rain": WeatherPreset = 5; break;
                case "Storm": WeatherPreset = 6; break;
            }
            
            // Send weather command when clicked
            SetDataRefManager.Instance.SetDataRefValue("Weather", WeatherPreset);
            
            SetActiveButton(_weatherBtns, _weather);
            SaveSettings();
        }

        private void WindOption_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn) return;
            // Wind is stored and shown only; nothing is sent to the simulator here.
            _wind = btn.Tag?.ToString() ?? _wind;
            WindValueLabel.Text = _wind;
            SetActiveButton(_windBtns, _wind);
            SaveSettings();
        }

        private void RunwayOption_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn) return;
            // Runway is stored and shown only, with the same fallback when Tag is null.
            _runway = btn.Tag?.ToString() ?? _runway;
            RunwayValueLabel.Text = _runway.ToUpper();
            SetActiveButton(_runwayBtns, _runway);
            SaveSettings();
        }

        // ── Helper ───────────────────────────────────────────────────────
        private void SetActiveButton(List<Button> group, string activeTag)
        {
            // Styles are looked up by key on each call, and FindResource throws if a key is
            // missing.
            var activeStyle   = (Style)FindResource("OptionBtnActive");
            var inactiveStyle = (Style)FindResource("OptionBtn");
            // The Tag comparison is exact and case-sensitive; if no Tag matches, every button gets
            // the inactive style.
            foreach (var btn in group)
                btn.Style = btn.Tag?.ToString() == activeTag ? activeStyle : inactiveStyle;
        }

        // ── Session Data ─────────────────────────────────────────────────

        private readonly Dictionary<string, string> _sessionPaths = new();  // display name → full path

        private void RefreshSessionList()
        {
            // Clearing the items raises SelectionChanged with no selection, which hides the card.
            SessionFileCombo.Items.Clear();
            _sessionPaths.Clear();

            // Hide card and disable button while refreshing
            SessionInfoCard.Visibility   = Visibility.Collapsed;
            LoadSessionBtn.IsEnabled    = false;
            SessionStatusLabel.Visibility = Visibility.Collapsed;
            // Returns the Load button to its dimmed look after any earlier blue highlight.
            ResetLoadButton();

            if (!Directory.Exists(SaveFolder))
            {
                SessionFileCountLabel.Text = "0 files";
                SessionFileCombo.Items.Add("(no sessions folder found)");
                // Selecting the placeholder raises SelectionChanged; the placeholder is not in
                // _sessionPaths, so the card stays hidden and Load stays disabled.
                SessionFileCombo.SelectedIndex = 0;
                return;
            }

            // Sorted newest first by last write time.
            var files = Directory.GetFiles(SaveFolder, "*.json")
                                 .OrderByDescending(f => File.GetLastWriteTime(f))
                                 .ToList();

            // Example: one file gives "1 file" and three files give "3 files".
            SessionFileCountLabel.Text = $"{files.Count} file{(files.Count == 1 ? "" : "s")}";

            if (files.Count == 0)
            {
                SessionFileCombo.Items.Add("(no saved sessions)");
                SessionFileCombo.SelectedIndex = 0;
                return;
            }

            // ── First item: prompt ────────────────────────────────────────
            SessionFileCombo.Items.Add("— select a session —");

            foreach (var path in files)
            {
                // Try to read save name from JSON; fall back to filename
                string display = Path.GetFileNameWithoutExtension(path);
                // An unreadable or malformed file, or one with a blank SaveName, falls back to the
                // file name without any error shown.
                try
                {
                    string json   = File.ReadAllText(path);
                    var record    = System.Text.Json.JsonSerializer.Deserialize<SavedSessionRecord>(json);
                    if (record != null && !string.IsNullOrWhiteSpace(record.SaveName))
                        display = record.SaveName;
                }
                catch { }

                // Deduplicate display names
                string finalDisplay = display;
                // Example: three files all named "Morning" appear as "Morning", "Morning (2)" and
                // "Morning (3)", since the suffix keeps rising until a name is free.
                int suffix = 2;
                while (_sessionPaths.ContainsKey(finalDisplay))
                    finalDisplay = $"{display} ({suffix++})";

                _sessionPaths[finalDisplay] = path;
                SessionFileCombo.Items.Add(finalDisplay);
            }

            // Starts on the prompt item, so nothing is loaded until the user makes a choice.
            SessionFileCombo.SelectedIndex = 0;
        }

        private void SessionFileCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Prompts, placeholders and a null selection are not keys in _sessionPaths, so they
            // all take this branch.
            if (SessionFileCombo.SelectedItem is not string display ||
                !_sessionPaths.TryGetValue(display, out var path))
            {
                SessionInfoCard.Visibility = Visibility.Collapsed;
                LoadSessionBtn.IsEnabled  = false;
                ResetLoadButton();
                return;
            }

            try
            {
                string json    = File.ReadAllText(path);
                var retRecord = System.Text.Json.JsonSerializer.Deserialize<SavedSessionRecord>(json);
                // A file holding only JSON null is routed into the catch block.
                if (retRecord == null) throw new Exception("Empty record.");

                // Populate info card
                SessionInfoName.Text   = string.IsNullOrWhiteSpace(retRecord.SaveName) ? Path.GetFileNameWithoutExtension(path) : retRecord.SaveName;
                // A date that cannot be parsed is shown as its raw text, and a missing date is
                // shown as empty.
                SessionInfoDate.Text   = DateTime.TryParse(retRecord.SavedAt, out var dt) ? dt.ToString("dd MMM yyyy  HH:mm") : retRecord.SavedAt ?? "";

                // Missing Data is replaced by an empty SessionData, so the flight line still
                // renders.
                var data = retRecord.Data ?? new SessionData();
                string profileStr      = string.IsNullOrWhiteSpace(data.ActiveProfile) ? "" : $"  ·  {data.ActiveProfile}";
                SessionInfoFlight.Text = $"Flight  {data.SavedFlightTime}{profileStr}";

                SessionInfoCard.Visibility    = Visibility.Visible;
                SessionStatusLabel.Visibility = Visibility.Collapsed;

                // Enable Load button — blue highlight
                LoadSessionBtn.IsEnabled   = true;
                // The blue highlight marks the button as ready; ResetLoadButton undoes it.
                LoadSessionBtn.Background  = new LinearGradientBrush(
                    Color.FromRgb(21, 101, 192), Color.FromRgb(13, 71, 161), 0.0);
                LoadSessionBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x4A, 0x42, 0xA5, 0xF5));
                LoadSessionBtn.Foreground  = new SolidColorBrush(Colors.White);
            }
            catch (Exception ex)
            {
                SessionInfoCard.Visibility   = Visibility.Collapsed;
                LoadSessionBtn.IsEnabled    = false;
                ResetLoadButton();
                // The exception message is shown in orange and Load stays disabled.
                SessionStatusLabel.Text       = $"✕  Could not read: {ex.Message}";
                SessionStatusLabel.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0x72, 0x43));
                SessionStatusLabel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Semi-transparent white colours give the disabled, dimmed look.
        /// </summary>
        private void ResetLoadButton()
        {
            LoadSessionBtn.Background  = new SolidColorBrush(Color.FromArgb(0x14, 0xFF, 0xFF, 0xFF));
            LoadSessionBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x26, 0xFF, 0xFF, 0xFF));
            LoadSessionBtn.Foreground  = new SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0xFF, 0xFF));
        }

        private void RefreshSessions_Click(object sender, RoutedEventArgs e) => RefreshSessionList();

        private void OpenSessionFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Creating the folder first lets Explorer open even before any session has been
                // saved; any failure is ignored.
                Directory.CreateDirectory(SaveFolder);
                System.Diagnostics.Process.Start("explorer.exe", SaveFolder);
            }
            catch { }
        }

        private void LoadSession_Click(object sender, RoutedEventArgs e)
        {
            if (SessionFileCombo.SelectedItem is not string display ||
                !_sessionPaths.TryGetValue(display, out var path))
                return;

            try
            {
                // The file is read again here, so changes made since it was selected are picked
                // up.
                string json = File.ReadAllText(path);
                var record = System.Text.Json.JsonSerializer.Deserialize<SavedSessionRecord>(json);
                // A null record or a missing Data section falls through to the failure message.
                if (record?.Data == null) throw new Exception("No data in file.");

                // Write session data back to Settings
                var d = record.Data;
                var s = Properties.Settings.Default;
                // Each field is copied into settings individually, and SessionData additionally
                // keeps the whole Data object serialized as JSON.
                s.ActiveProfile       = d.ActiveProfile;
                s.SavedFlightTime     = d.SavedFlightTime;
                s.FlightEndedAt       = d.FlightEndedAt;
                s.CenterRoll          = d.CenterRoll;
                s.RollLeftRaw         = d.RollLeftRaw;
                s.RollRightRaw        = d.RollRightRaw;
                s.SmallestRoll        = d.SmallestRoll;
                s.LargestRoll         = d.LargestRoll;
                s.CenterPitch         = d.CenterPitch;
                s.PitchForwardRaw     = d.PitchForwardRaw;
                s.PitchBackRaw        = d.PitchBackRaw;
                s.SmallestPitch       = d.SmallestPitch;
                s.LargestPitch        = d.LargestPitch;
                s.YawCenter           = d.YawCenter;
                s.YawLeftRaw          = d.YawLeftRaw;
                s.YawRightRaw         = d.YawRightRaw;
                s.YawMin              = d.YawMin;
                s.YawMax              = d.YawMax;
                s.LeftMin             = d.LeftMin;
                s.LeftMax             = d.LeftMax;
                s.RightMin            = d.RightMin;
                s.RightMax            = d.RightMax;
                s.SessionData         = System.Text.Json.JsonSerializer.Serialize(d);
                // One Save call persists every copied value together.
                s.Save();

                // A null SaveName shows as empty quotes.
                SessionStatusLabel.Text       = $"✓  Loaded \"{record.SaveName}\" — calibration values restored.";
                SessionStatusLabel.Foreground = new SolidColorBrush(Color.FromRgb(0x81, 0xC7, 0x84));
                SessionStatusLabel.Visibility = Visibility.Visible;

                // Auto-hide after 4 seconds
                var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
                // The timer stops itself after its first tick. Each load creates a new timer, so
                // an earlier timer can hide a newer message before its own four seconds are up.
                timer.Tick += (_, __) => { timer.Stop(); SessionStatusLabel.Visibility = Visibility.Collapsed; };
                timer.Start();
            }
            catch (Exception ex)
            {
                SessionStatusLabel.Text       = $"✕  Load failed: {ex.Message}";
                SessionStatusLabel.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0x72, 0x43));
                SessionStatusLabel.Visibility = Visibility.Visible;
            }
        }

        // ── Window chrome ────────────────────────────────────────────────
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
        /// <summary>
        /// Closing runs OnClosed, which detaches the CommandBridge handlers.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        // ── Navigation ───────────────────────────────────────────────────
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // A value of 1 asks whether to close instead of opening the preflight overlay; Cancel
            // clears the guard flag and keeps the window open.
            if(Properties.Settings.Default.FlightChecklistIsOpen == 1)
            {
                MessageBoxResult result = MessageBox.Show(
                "Checklist is complete. Close this panel?",
                "Checklist Finished",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Information
            );

            if (result == MessageBoxResult.OK)
            {
                this.Close();
                return;
            }
            else
            {
                _nextNavigated = false;
                return;
            }
            }
            else if (_nextNavigated)
            {
                // A second Next after navigation has already started does nothing.
                return; // ignore click
            }

            // The flag is set before the new overlay is shown so a re-entrant call returns early.
            _nextNavigated = true;
            // The preflight overlay is opened before this window closes.
            new C172CockpitPreflightOverlay().Show();
            this.Close();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Back only closes this window and opens nothing else.
            this.Close();
        }
    }
}
