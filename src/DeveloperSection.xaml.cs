/*
 * Runs a developer window with three panels (devices, logs, settings) that the navigation handlers
 * switch between by visibility and button style. Clicking a device tile reads the device name from
 * the tile's Tag and sends calibration commands through CommandBridge. The logs panel rebuilds its
 * text lines from a JSON array of strings stored under the application's Data folder. The settings
 * panel also saves every Settings.Default property as an indented JSON profile under the user's
 * AppData folder, and loads one back by converting each value to the setting's declared type.
 * Settings.Default, ProfileFolder and LogMessageList are shared by these paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using RenneRia.DeviceProfile;
using RenneRia.Properties;

namespace RenneRia
{
    public partial class DeveloperSection : Window
    {
        // ── Profile folder & helpers ──────────────────────────────────────────
        private static readonly string ProfileFolder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                         "RenneRia", "ConfigProfiles");

        // ── Window ────────────────────────────────────────────────────────────

        public DeveloperSection() => InitializeComponent();

        /// <summary>
        /// Starts the open animation, fills the log list, syncs the toggle and then lists saved
        /// profiles, so existing profiles appear before any save is made.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((Storyboard)Resources["OpenAnimation"]).Begin(this);
            LoadLogsFromFile();
            // When this is true, PanelSkipToggle_Checked runs, which sets DaldatroProperties and
            // saves the settings again. When it is false, no handler runs and DaldatroProperties
            // is left as it was.
            PanelSkipToggle.IsChecked = Properties.Settings.Default.PanelSkipEnabled;
            RefreshProfileList();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held, so the check avoids WPF
            // throwing when the event arrives in another state.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Each navigation handler shows exactly one of the three panels and gives only its own
        /// button the active style. A new panel would need a Visibility line and a Style line in
        /// all three handlers.
        /// </summary>
        private void NavDevices_Click(object sender, RoutedEventArgs e)
        {
            DevicesPanel.Visibility  = Visibility.Visible;
            LogsPanel.Visibility     = Visibility.Collapsed;
            SettingsPanel.Visibility = Visibility.Collapsed;
            NavDevicesBtn.Style   = (Style)FindResource("NavButtonActiveStyle");
            NavLogsBtn.Style      = (Style)FindResource("NavButtonStyle");
            NavSettingsBtn.Style  = (Style)FindResource("NavButtonStyle");
        }

        private void NavLogs_Click(object sender, RoutedEventArgs e)
        {
            DevicesPanel.Visibility  = Visibility.Collapsed;
            LogsPanel.Visibility     = Visibility.Visible;
            SettingsPanel.Visibility = Visibility.Collapsed;
            NavDevicesBtn.Style   = (Style)FindResource("NavButtonStyle");
            NavLogsBtn.Style      = (Style)FindResource("NavButtonActiveStyle");
            NavSettingsBtn.Style  = (Style)FindResource("NavButtonStyle");
            // The log file is re-read on every visit, so entries written since the window opened
            // appear. The list is rebuilt rather than appended because LoadLogsFromFile clears it
            // first.
            LoadLogsFromFile();
        }

        private void NavSettings_Click(object sender, RoutedEventArgs e)
        {
            DevicesPanel.Visibility  = Visibility.Collapsed;
            LogsPanel.Visibility     = Visibility.Collapsed;
            SettingsPanel.Visibility = Visibility.Visible;
            NavDevicesBtn.Style   = (Style)FindResource("NavButtonStyle");
            NavLogsBtn.Style      = (Style)FindResource("NavButtonStyle");
            NavSettingsBtn.Style  = (Style)FindResource("NavButtonActiveStyle");
        }

        // ── Settings toggles ──────────────────────────────────────────────────

        private void PanelSkipToggle_Checked(object sender, RoutedEventArgs e)
        {
            // The static flag, the stored setting and the save run together, so the current
            // session and the next start agree on the value.
            DaldatroProperties.PanelSkipEnabled = true;
            Properties.Settings.Default.PanelSkipEnabled = true;
            Properties.Settings.Default.Save();
        }

        private void PanelSkipToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            DaldatroProperties.PanelSkipEnabled = false;
            Properties.Settings.Default.PanelSkipEnabled = false;
            Properties.Settings.Default.Save();
        }

        // ── Calibration panel ─────────────────────────────────────────────────

        private void Device_Click(object sender, MouseButtonEventArgs e)
        {
            // Device tiles are Borders whose Tag holds the display name. Any other sender, or a
            // non-string Tag, is ignored without a message.
            if (sender is not Border border || border.Tag is not string deviceName) return;

            // Each recognised name sends a three-letter code with the value 1. Rudder and Yoke
            // first send a start message through their own calibration call, and Rudder also calls
            // RudderUISet(1).
            switch (deviceName)
            {
                case "Rudder":
                    CommandBridge.RudderCalibrationSend("RudderCalibrationHasStarted");
                    CommandBridge.DeviceCalibrationUISend("RUD", 1);
                    CommandBridge.RudderUISet(1);
                    break;
                case "Yoke":
                    CommandBridge.YokeCalibrationSend("YokeCalibrationHasStarted");
                    CommandBridge.DeviceCalibrationUISend("YOK", 1);
                    break;
                case "Trim Wheel":   CommandBridge.DeviceCalibrationUISend("TRW", 1); break;
                case "Flaps Panel":  CommandBridge.DeviceCalibrationUISend("FLP", 1); break;
                case "Throttle":     CommandBridge.DeviceCalibrationUISend("THR", 1); break;
                // All three G1000 names fall through to the same code, so they share one
                // calibration command.
                case "G1000":
                case "G1000 PFD":
                case "G1000 MFD":   CommandBridge.DeviceCalibrationUISend("XFD", 1); break;
                case "Compass":      CommandBridge.DeviceCalibrationUISend("CMP", 1); break;
                case "Circuit Breaker Panel":
                    // A new overlay window opens on every click, before the code is sent.
                    new ClassSettings.FailureNotificationOverlay().Show();
                    CommandBridge.DeviceCalibrationUISend("BRK", 1);
                    break;
                case "Fuel Tank Selector": CommandBridge.DeviceCalibrationUISend("FTS", 1); break;
                case "Parking Brake":     CommandBridge.DeviceCalibrationUISend("PBK", 1); break;
                case "Switch Panel":      CommandBridge.DeviceCalibrationUISend("SWP", 1); break;
                case "Multi-Instrument Panel": CommandBridge.DeviceCalibrationUISend("MIP", 1); break;
                case "Hobbs Meter":       CommandBridge.DeviceCalibrationUISend("HBM", 1); break;
                case "ELT Switch":        CommandBridge.DeviceCalibrationUISend("ELT", 1); break;
                case "Audio Panel":       CommandBridge.DeviceCalibrationUISend("ADP", 1); break;
                // Brakes is matched explicitly so it gets no message box, although nothing is sent
                // for it.
                case "Brakes":            break;
                default:
                    // Any unknown Tag reaches this case; a Tag of "Autopilot" would show "No
                    // settings window available for: Autopilot".
                    MessageBox.Show($"No settings window available for: {deviceName}",
                        "Developer Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
            }
        }

        // ── Logs ──────────────────────────────────────────────────────────────

        private void LoadLogsFromFile()
        {
            // Every read and parse error is caught, so a bad log file becomes one red line instead
            // of an exception escaping from Loaded or a click.
            try
            {
                // Clearing first makes repeated calls replace the list rather than duplicate it.
                LogMessageList.Children.Clear();
                string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "ErrorLogs.Json");

                if (!File.Exists(logPath))
                {
                    // There are three grey placeholder cases: the file is missing, the text is
                    // blank, or the JSON is null or an empty array.
                    AddLogLine("[No log file found]", "#FF444466");
                    return;
                }

                string json   = File.ReadAllText(logPath);
                if (string.IsNullOrWhiteSpace(json))
                {
                    AddLogLine("[Log file is empty]", "#FF444466");
                    return;
                }

                // The file must be a JSON array of strings. An array of objects or numbers throws
                // a JsonException, which the catch below turns into a red line.
                var entries = JsonSerializer.Deserialize<List<string>>(json);
                if (entries == null || entries.Count == 0)
                {
                    AddLogLine("[No log entries]", "#FF444466");
                    return;
                }

                int index = 1;
                foreach (var entry in entries)
                {
                    // D4 pads the index to four digits, so the third entry shows as "0003
                    // message". Past 9999 the number simply grows wider.
                    AddLogLine($"{index:D4}  {entry}", "#FFEDEADE");
                    index++;
                }

                // Entries are shown in array order, so scrolling to the end brings the last entry
                // into view.
                LogScrollViewer.ScrollToEnd();
            }
            catch (Exception ex)
            {
                // If parsing fails partway through the loop, lines already added stay in place
                // above this error line.
                AddLogLine($"[Error reading logs: {ex.Message}]", "#FFFF5252");
            }
        }

        /// <summary>
        /// colorHex must be a string that ColorConverter accepts; every caller passes 8-digit ARGB
        /// such as "#FFEDEADE". An unparseable value would throw here.
        /// </summary>
        private void AddLogLine(string text, string colorHex)
        {
            var tb = new TextBlock
            {
                Text          = text,
                FontSize      = 11,
                FontFamily    = new FontFamily("Consolas"),
                Foreground    = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorHex)),
                TextWrapping  = TextWrapping.Wrap,
                Margin        = new Thickness(0, 3, 0, 3)
            };
            LogMessageList.Children.Add(tb);
        }

        private void ClearLogs_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(
                "Clear all stored logs?\n\nThis cannot be undone.",
                "Clear Logs",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Any answer other than Yes, including closing the dialog, leaves the file untouched.
            if (result != MessageBoxResult.Yes) return;

            try
            {
                string logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "ErrorLogs.Json");
                // Writing "[]" instead of deleting means a later load shows "[No log entries]"
                // rather than "[No log file found]". If the Data folder is missing, the write
                // throws and the error dialog shows.
                File.WriteAllText(logPath, "[]");
                LogMessageList.Children.Clear();
                AddLogLine("[Logs cleared]", "#FF444466");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to clear logs:\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Testing(object sender, RoutedEventArgs e)
        {
            // Each call opens another non-modal Teleport window.
            Teleport teleportWindow = new Teleport();
            teleportWindow.Show();
        }

        // ── Config Profiles ───────────────────────────────────────────────────

        private void SaveProfile_Click(object sender, RoutedEventArgs e)
        {
            // Trimming first means a name of only spaces counts as empty and is rejected.
            string name = ProfileNameBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                SetProfileStatus("Please enter a profile name.", "#FFFF8A65");
                return;
            }

            // Strip invalid characters from the file name
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');

            try
            {
                // CreateDirectory does nothing if the folder exists. Only the file name is
                // sanitised, so typing "A/B" writes A_B.json while ProfileName stays "A/B".
                Directory.CreateDirectory(ProfileFolder);

                // Settings sits under its own key in the JSON, and LoadProfile_Click looks for
                // that key to unwrap it. AppVersion is a fixed string, not read from the assembly.
                var snapshot = new
                {
                    ProfileName = ProfileNameBox.Text.Trim(),   // keep original display name
                    SavedAt     = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    AppVersion  = "3.2.0",
                    Settings    = SnapshotCurrentSettings()
                };

                string json = JsonSerializer.Serialize(snapshot,
                    new JsonSerializerOptions { WriteIndented = true });

                // Saving under a name that already exists overwrites that file without asking.
                File.WriteAllText(Path.Combine(ProfileFolder, name + ".json"), json);
                SetProfileStatus($"Saved  →  {name}.json", "#FF69F0AE");
                // The refresh sorts by write time, so the file just saved appears first in the
                // list.
                RefreshProfileList();
            }
            catch (Exception ex)
            {
                SetProfileStatus($"Save failed: {ex.Message}", "#FFFF5252");
            }
        }

        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {
            // List items are bare file names with their extension, exactly as RefreshProfileList
            // added them.
            if (ProfileListBox.SelectedItem is not string selectedFile)
            {
                SetProfileStatus("Select a profile from the list first.", "#FFFF8A65");
                return;
            }

            string filePath = Path.Combine(ProfileFolder, selectedFile);
            try
            {
                string json = File.ReadAllText(filePath);
                using JsonDocument doc = JsonDocument.Parse(json);
                // The JsonDocument is disposed when the try block ends, so everything needed from
                // it is read inside the block.
                var root = doc.RootElement;

                // Support both wrapped format and plain settings dictionary
                JsonElement settingsEl = root.TryGetProperty("Settings", out var wrapped)
                    ? wrapped
                    : root;

                // Re-parsing the raw text keeps each value as a JsonElement, so
                // ApplySettingsDictionary can convert it to the right type. A non-object root
                // throws and is reported as a load failure.
                var dict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(
                    settingsEl.GetRawText());

                // A profile holding only the JSON literal null deserialises to a null dictionary
                // and is rejected here.
                if (dict == null) throw new InvalidDataException("Empty or invalid profile.");

                // The settings file is saved inside this call before the UI is refreshed.
                ApplySettingsDictionary(dict);

                // Refresh UI controls that reflect app settings
                PanelSkipToggle.IsChecked = Properties.Settings.Default.PanelSkipEnabled;

                // SavedAt is read from the root only, so a plain settings dictionary loads with no
                // date suffix.
                string displayName = Path.GetFileNameWithoutExtension(selectedFile);
                string savedInfo   = root.TryGetProperty("SavedAt", out var savedEl)
                                     ? $"  (saved {savedEl.GetString()})"
                                     : "";
                SetProfileStatus($"Loaded  ←  {displayName}{savedInfo}", "#FF4FC3F7");
            }
            catch (Exception ex)
            {
                SetProfileStatus($"Load failed: {ex.Message}", "#FFFF5252");
            }
        }

        private void DeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            if (ProfileListBox.SelectedItem is not string selectedFile)
            {
                SetProfileStatus("Select a profile to delete.", "#FFFF8A65");
                return;
            }

            var result = MessageBox.Show(
                $"Delete profile  \"{Path.GetFileNameWithoutExtension(selectedFile)}\"?\n\nThis cannot be undone.",
                "Delete Profile", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            // Closing the dialog counts as No, so the file stays.
            if (result != MessageBoxResult.Yes) return;

            try
            {
                // File.Delete does not throw for a missing file, so a profile removed outside the
                // app still shows as deleted and drops off the refreshed list.
                File.Delete(Path.Combine(ProfileFolder, selectedFile));
                SetProfileStatus($"Deleted  ✕  {selectedFile}", "#FFFF8A65");
                RefreshProfileList();
            }
            catch (Exception ex)
            {
                SetProfileStatus($"Delete failed: {ex.Message}", "#FFFF5252");
            }
        }

        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The folder is created first so Explorer always receives a path that exists.
                Directory.CreateDirectory(ProfileFolder);
                Process.Start("explorer.exe", ProfileFolder);
            }
            catch (Exception ex)
            {
                SetProfileStatus($"Could not open folder: {ex.Message}", "#FFFF5252");
            }
        }

        // ── Profile helpers ───────────────────────────────────────────────────

        private void RefreshProfileList()
        {
            // With no folder yet, the list is simply left empty.
            ProfileListBox.Items.Clear();
            if (!Directory.Exists(ProfileFolder)) return;

            // Newest first by last write time, so an overwritten profile moves back to the top.
            foreach (var file in Directory.GetFiles(ProfileFolder, "*.json")
                                          .OrderByDescending(File.GetLastWriteTime))
            {
                ProfileListBox.Items.Add(Path.GetFileName(file));
            }
        }

        private void SetProfileStatus(string message, string colorHex)
        {
            ProfileStatusText.Text       = message;
            ProfileStatusText.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(colorHex));
        }

        /// <summary>Reads every defined SettingProperty from Settings.Default and returns a snapshot dictionary.</summary>
        private Dictionary<string, object> SnapshotCurrentSettings()
        {
            // Each setting is stored under its own name. A null value is stored as an empty
            // string, which loads back only into string-typed settings.
            var settings = Properties.Settings.Default;
            var snapshot = new Dictionary<string, object>();

            foreach (System.Configuration.SettingsProperty prop in settings.Properties)
            {
                snapshot[prop.Name] = settings[prop.Name] ?? "";
            }

            return snapshot;
        }

        /// <summary>Reads a profile dictionary and writes each value back into Settings.Default, then saves.</summary>
        private void ApplySettingsDictionary(Dictionary<string, JsonElement> dict)
        {
            // Unknown keys are skipped, so profiles with extra or renamed keys still load what
            // matches.
            var settings = Properties.Settings.Default;

            foreach (var kvp in dict)
            {
                string key   = kvp.Key;
                var    value = kvp.Value;

                // Only try to apply keys that actually exist as settings
                if (settings.Properties[key] == null) continue;

                // Each key is converted on its own, so one bad value does not stop the rest from
                // applying.
                try
                {
                    // Match the declared type so bool/int/double deserialise correctly
                    Type targetType = settings.Properties[key]!.PropertyType;
                    // For example, true into a bool setting gives true and 5 into an int gives 5.
                    // A string value for an int throws, and that key keeps its current value.
                    object? converted = JsonSerializer.Deserialize(value.GetRawText(), targetType);
                    settings[key] = converted;
                }
                catch { /* skip keys whose type doesn't round-trip cleanly */ }
            }

            // Save runs once after the loop, so every key that converted is persisted even if
            // others were skipped.
            settings.Save();
        }
    }
}
