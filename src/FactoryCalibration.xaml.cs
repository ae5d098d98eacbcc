/*
 * Shows the stored profiles as clickable rows, lets the user pick, delete and load one, and shows
 * short status messages. On load, LoadTailNumbers reads the profiles from ProfileSettings,
 * creating "Default" if there are none, and stores that list under the key "User Profiles".
 * RefreshProfileList then rebuilds the rows from the list at _currentTailNumber. LoadProfile_Click
 * adds the typed tail number as a further key for that same list object, so every key added this
 * way shows one shared list. Selecting and deleting change only the in-memory state; only loading,
 * and the fallback in LoadTailNumbers, call ProfileSettings.SetActiveProfile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using RenneRia.ClassSettings;
using RenneRia.Utilities;

namespace RenneRia
{
    public partial class FactoryCalibration : Window
    {
        /// <summary>
        /// The "User Profiles" key holds the list returned by ProfileSettings.GetProfiles; a tail
        /// number loaded later is a further key for that same list.
        /// </summary>
        private readonly Dictionary<string, List<string>> _tailProfiles = new();
        /// <summary>
        /// Key into _tailProfiles for the list on screen; it is null until LoadTailNumbers runs.
        /// </summary>
        private string _currentTailNumber;
        /// <summary>
        /// The profile highlighted in the list; clicking a row changes it without saving.
        /// </summary>
        private string _activeProfile;

        public FactoryCalibration()
        {
            InitializeComponent();
            // Profile loading waits for the Loaded event rather than running in the constructor.
            Loaded += Window_Loaded;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadTailNumbers();
        }

        private void LoadTailNumbers()
        {
            // Clearing drops any tail-number keys added by earlier loads, so a reload starts again
            // with the single "User Profiles" key.
            _tailProfiles.Clear();
            var profiles = ProfileSettings.GetProfiles();
            // An empty store gets a "Default" profile, and the list is read again so that it
            // contains it.
            if (profiles.Count == 0)
            {
                ProfileSettings.AddProfile("Default");
                profiles = ProfileSettings.GetProfiles();
            }
            _currentTailNumber = "User Profiles";
            _tailProfiles[_currentTailNumber] = profiles;
            TailNumberBox.Text = _currentTailNumber;
            _activeProfile = ProfileSettings.GetActiveProfile();
            // The stored active profile is kept only if it names a listed profile; for example, a
            // stored "Old" with list ["A","B"] makes "A" active and saves it.
            if (string.IsNullOrWhiteSpace(_activeProfile) || !profiles.Contains(_activeProfile))
            {
                _activeProfile = profiles.FirstOrDefault() ?? "Default";
                ProfileSettings.SetActiveProfile(_activeProfile);
            }
            ActiveProfileBox.Text = _activeProfile;
            RefreshProfileList();
        }

        private void RefreshProfileList()
        {
            // Only before the window has loaded is there no key; the list is then shown empty.
            if (_currentTailNumber == null || !_tailProfiles.ContainsKey(_currentTailNumber))
            {
                ProfileListPanel.Children.Clear();
                ProfileCountLabel.Text = "0 profiles";
                ActiveProfileBox.Text = string.Empty;
                return;
            }
            var profiles = _tailProfiles[_currentTailNumber];
            // The plural "s" is dropped only for exactly one: 1 gives "1 profile", while 0 and 3
            // give "0 profiles" and "3 profiles".
            ProfileCountLabel.Text = $"{profiles.Count} profile{(profiles.Count != 1 ? "s" : "")}";
            // If the selection is no longer in the list, the first entry becomes active in memory
            // only; with an empty list the selection and text box are left as they were.
            if (_activeProfile != null && profiles.Contains(_activeProfile))
            {
                ActiveProfileBox.Text = _activeProfile;
            }
            else if (profiles.Any())
            {
                _activeProfile = profiles[0];
                ActiveProfileBox.Text = _activeProfile;
            }
            // Rows are rebuilt from scratch on every refresh, so the highlight always follows the
            // current _activeProfile.
            ProfileListPanel.Children.Clear();
            foreach (var profile in profiles)
            {
                var row = BuildProfileRow(profile);
                ProfileListPanel.Children.Add(row);
            }
        }

        private FrameworkElement BuildProfileRow(string profileName)
        {
            // The active row gets a green background, border and name text; every other row is dim
            // with white text.
            bool isActive = profileName == _activeProfile;
            var border = new Border
            {
                CornerRadius = new CornerRadius(6),
                Margin = new Thickness(0, 3, 0, 3),
                Padding = new Thickness(10, 8, 10, 8),
                Background = isActive
                    ? new SolidColorBrush(Color.FromArgb(102, 16, 106, 58))
                    : new SolidColorBrush(Color.FromArgb(51, 26, 32, 48)),
                BorderBrush = isActive
                    ? new SolidColorBrush(Color.FromArgb(204, 76, 175, 80))
                    : new SolidColorBrush(Color.FromArgb(51, 255, 255, 255)),
                BorderThickness = new Thickness(1),
                Cursor = Cursors.Hand
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var nameBlock = new TextBlock
            {
                Text = profileName,
                FontFamily = new FontFamily("Bahnschrift"),
                FontSize = 12,
                Foreground = isActive
                    ? new SolidColorBrush(Color.FromRgb(129, 199, 132))
                    : Brushes.White,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(nameBlock, 0);

            var deleteBtn = new Button
            {
                Content = "✕",
                Width = 28,
                Height = 28,
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Background = new SolidColorBrush(Color.FromArgb(204, 204, 34, 34)),
                BorderBrush = Brushes.Transparent,
                Cursor = Cursors.Hand,
                Tag = profileName,
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Visibility = Visibility.Collapsed
            };
            // The handler passes the profile name captured for this row to DeleteProfile_Click.
            deleteBtn.Click += (s, e) =>
            {
                e.Handled = true;
                DeleteProfile_Click(profileName);
            };
            Grid.SetColumn(deleteBtn, 1);

            grid.Children.Add(nameBlock);
            grid.Children.Add(deleteBtn);
            border.Child = grid;

            // Clicking a row only selects it: the row becomes active in memory and the list is
            // repainted; nothing is applied until LOAD PROFILE.
            border.MouseLeftButtonDown += (s, e) =>
            {
                if (string.IsNullOrWhiteSpace(profileName)) return;
                _activeProfile = profileName;
                ActiveProfileBox.Text = profileName;
                RefreshProfileList();
                ShowStatus($"Selected profile \"{profileName}\". Click LOAD PROFILE to apply.");
            };

            return border;
        }

        private void UpdateProfileDisplay(string profileName)
        {
            ActiveProfileBox.Text = profileName;
        }

        /// <summary>
        /// Deletion is refused while one or fewer profiles remain, so this path never empties the
        /// list. If the deleted profile was active, the first remaining one takes its place: with
        /// ["A","B"] and "A" active, deleting "A" makes "B" active. The name is removed only from
        /// the in-memory list, which every tail-number key shares.
        /// </summary>
        private void DeleteProfile_Click(string profileName)
        {
            if (_currentTailNumber == null) return;
            var profiles = _tailProfiles[_currentTailNumber];
            if (profiles.Count <= 1)
            {
                ShowStatus("At least one profile must remain.", error: true);
                return;
            }
            var confirm = MessageBox.Show(
                $"Delete profile \"{profileName}\"?",
                "Confirm Delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);
            if (confirm != MessageBoxResult.Yes) return;
            profiles.Remove(profileName);
            if (_activeProfile == profileName)
            {
                _activeProfile = profiles.FirstOrDefault();
                ActiveProfileBox.Text = _activeProfile ?? string.Empty;
            }
            RefreshProfileList();
            ShowStatus($"Profile \"{profileName}\" deleted.");
        }

        /// <summary>
        /// Both the trimmed tail number and the trimmed ActiveProfileBox text must be non-empty;
        /// whitespace-only input counts as missing. The profile comes from the text box, not from
        /// _activeProfile.
        /// </summary>
        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {
            string tail = TailNumberBox.Text?.Trim();
            string profile = ActiveProfileBox.Text?.Trim();
            if (string.IsNullOrEmpty(tail))
            {
                ShowStatus("Please enter a tail number.", error: true);
                return;
            }
            if (string.IsNullOrEmpty(profile))
            {
                ShowStatus("Please select a profile.", error: true);
                return;
            }
            try
            {
                // TryAdd maps a new tail number to the list object already shown; a tail number
                // that already exists keeps the list it had.
                _tailProfiles.TryAdd(tail, _tailProfiles[_currentTailNumber]);
                _currentTailNumber = tail;
                _activeProfile = profile;
                // The steps run in order. If ImportSettingsFromJson throws, the tail number and
                // active profile have already been switched and saved, and the error goes only to
                // the message box.
                ProfileSettings.SetActiveProfile(profile);
                CRUD_Settings.ImportSettingsFromJson(profile);
                ActiveProfileBox.Text = profile;
                RefreshProfileList();
                CommandBridge.LogMessageSend("Profile", "Loaded profile: " + profile);
                ShowStatus($"Loaded profile \"{profile}\" for tail number {tail}");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to load profile.\n\n{ex.Message}",
                    "Profile Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BackButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An already open MainWindow is shown again and brought forward; one is created only
            // if none is open.
            var mainWindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWindow != null)
            {
                mainWindow.Show();
                mainWindow.Activate();
            }
            else
            {
                mainWindow = new MainWindow();
                mainWindow.Show();
            }
            Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing the left mouse button here lets the user drag the whole window.
            DragMove();
        }

        /// <summary>
        /// Errors are shown in red and everything else in green; each message is cleared three
        /// seconds later. Every call starts its own timer, so a message shown at 2 s after an
        /// earlier one at 0 s is cleared at 3 s.
        /// </summary>
        private void ShowStatus(string message, bool error = false)
        {
            StatusMessage.Text = message;
            StatusMessage.Foreground = error
                ? new SolidColorBrush(Color.FromArgb(204, 255, 102, 102))
                : new SolidColorBrush(Color.FromArgb(204, 136, 255, 170));
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += (_, _) => { StatusMessage.Text = string.Empty; timer.Stop(); };
            timer.Start();
        }
    }
}
