/*
 * Handles main-window events for profiles, calibration and device overlays, aircraft-dependent
 * overlay visibility, registration and kiosk pop-out windows. Several handlers write a value to
 * Properties.Settings.Default and save it at once, then change the UI or open another window, so
 * the setting is stored before the next screen appears. Profile names flow from ProfileSettings
 * into ProfileComboBox through LoadProfiles; choosing one makes it active, imports its settings
 * and refreshes the name and initials through UpdateProfileDisplay. Navigation works by switching
 * Visibility between frames such as MainFrame, CalibrationFrame, DeviceFrame and KioskFrame, and
 * kiosk pop-outs are tracked in fields that are cleared when each window closes.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using RenneRia.ClassSettings;
using RenneRia.DeviceSettings;
using RenneRia.Properties;
using RenneRia.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using Control = System.Windows.Controls.Control;
using Grid = System.Windows.Controls.Grid;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace RenneRia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private void CircuitBreakerSwap(object sender, RoutedEventArgs e)
        {
            // The mode value is saved before the UI changes, so it is stored even if the rest of
            // the handler fails.
            Properties.Settings.Default.IGPMode = 0;
            Properties.Settings.Default.Save();
            // Called from a UI event, so Dispatcher.Invoke runs the block synchronously on the
            // same thread; the message box inside blocks until the user dismisses it.
            Dispatcher.Invoke(() =>
            {
                // Disable the button that was clicked
                BRKButton.IsEnabled = false;
                // Enable the other button
                IGPButton.IsEnabled = true;
                // Update the UI text and images
                BrakerPanelText.Text = "Circuit Breaker Panel";
                // Both image controls get their own BitmapImage instance from the same pack
                // resource inside the application assembly.
                CbpImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/cbpImage3.png"));
                ProductImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/cbpImage3.png"));
                // Show a message
                System.Windows.MessageBox.Show("Switched to CBK Mode.", @"Switch ", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        private void G1000Button(object sender, RoutedEventArgs e)
        {
            // Setting SixPacks to 0 and saving it before the UI updates makes the choice persist
            // across restarts.
            Properties.Settings.Default.SixPacks = 0;
            Properties.Settings.Default.Save();
            Dispatcher.Invoke(() =>
            {
                // The two buttons act as a pair: enabling one and disabling the other means only
                // the mode not in use can be chosen.
                SIXPackButton.IsEnabled = true;
                // Disable itself (XFDButton)
                XFDButton.IsEnabled = false;
                // Update the UI text and images
                XFDDeviceName.Text = "G1000";
                XFDProductPicture.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/g1000Image.png"));
                XFDDevicePicture.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/g1000Image.png"));
                // Show a message
                System.Windows.MessageBox.Show("Switched to XFD Mode.", @"Switch", MessageBoxButton.OK, MessageBoxImage.Information);
            });
        }

        private void SetSplitIndicator()
        {
            // Only the value 1 selects the single state; any other value, including 0 or a
            // negative number, falls to the split branch.
            if (DeviceData.Instance.TrimValueangle == 1)
            {
                // SINGLE → bottom lime, top gray
                TopStop.Color = Colors.Gray;
                BottomStop.Color = Colors.LimeGreen;
            }
            else
            {
                // SPLIT → top lime, bottom gray
                TopStop.Color = Colors.LimeGreen;
                BottomStop.Color = Colors.Gray;
            }
        }

        //kosong//
        private void Testing(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Toggles the profile panel open or closed on each click of its header and animates the
        /// chevron to match.
        /// </summary>
        private void ProfileHeader_MouseLeftButtonDown(
            object sender,
            MouseButtonEventArgs e)
        {
            // toggle state
            _profileExpanded = !_profileExpanded;

            // chevron rotate animation
            var anim = new DoubleAnimation
            {
                To = _profileExpanded ? 180 : 0,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new CubicEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            // The animation has no From value, so it always starts at the chevron's current angle;
            // a second click during the 200 ms turn reverses smoothly instead of jumping back.
            ChevronRotate.BeginAnimation(RotateTransform.AngleProperty, anim);

            // toggle visibility
            if (_profileExpanded)
            {
                // The section and its sub label are shown and hidden together, so both always
                // share the same expanded state.
                ProfileExpandSection.Visibility = Visibility.Visible;
                ProfileSubLabel.Visibility = Visibility.Visible;
            }
            else
            {
                // Collapsed rather than Hidden, so the panel gives up its layout space and the
                // controls below move up.
                ProfileExpandSection.Visibility = Visibility.Collapsed;
                ProfileSubLabel.Visibility = Visibility.Collapsed;
            }

            // prevent event bubbling
            e.Handled = true;
        }


        // ── Profile combo: populate from storage ─────────────────────────
        private void LoadProfiles()
        {
            // Fills ProfileComboBox from storage, with the default profile always first, then
            // reselects the active profile and refreshes the sidebar name and initials.
            var profiles = ProfileSettings.GetProfiles();

            // Ensure Default always exists
            if (!profiles.Contains(DefaultProfileName))
            {
                // The list is read again after the add, so the later active-profile check sees the
                // newly created default entry.
                ProfileSettings.AddProfile(DefaultProfileName);
                profiles = ProfileSettings.GetProfiles(); // refresh
            }

            // The combo is emptied first, so calling LoadProfiles again never duplicates items;
            // while it is empty SelectedItem is null, which ProfileComboBox_SelectionChanged
            // ignores.
            ProfileComboBox.Items.Clear();

            // ✅ FORCE DEFAULT TO TOP
            ProfileComboBox.Items.Add(DefaultProfileName);

            // Add remaining profiles (excluding default)
            foreach (var profile in profiles.Where(p => p != DefaultProfileName))
            {
                // Order is kept as storage returns it, after the default entry.
                ProfileComboBox.Items.Add(profile);
            }

            // If the stored active profile is not in the list, the default profile is selected
            // instead, so the combo always ends with a selection.
            string active = ProfileSettings.GetActiveProfile();

            if (profiles.Contains(active))
                ProfileComboBox.SelectedItem = active;
            else
                ProfileComboBox.SelectedItem = DefaultProfileName;

            // The selected item is read back from the combo so the display matches what is
            // actually shown.
            UpdateProfileDisplay(ProfileComboBox.SelectedItem?.ToString());
        }



        // ── Update avatar + name display ─────────────────────────────────
        private void UpdateProfileDisplay(string name)
        {
            // Null or blank names return early and leave the previous name and initials on screen.
            if (string.IsNullOrWhiteSpace(name)) return;
            // Initials come from at most the first two words, each reduced to its upper-cased
            // first letter: "night ops crew" gives "NO", and a single word such as "Default" gives
            // "D".
            ProfileNameDisplay.Text = name;

            // Build 2-char initials from the name
            var words = name.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // RemoveEmptyEntries guarantees every word has at least one character, so w[0] cannot
            // go out of range even when words are separated by several spaces.
            string initials = string.Concat(
                words.Take(2).Select(w => char.ToUpper(w[0]).ToString()));
            ProfileAvatarText.Text = initials;
        }

        // ── New Profile input: Enter key ─────────────────────────────────
        private void NewProfileInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.Return and Key.Enter are the same key value in WPF, so pressing Enter here also
            // adds the profile.
            if (e.Key == Key.Return)
                AddProfileFromInput();
        }

        /// <summary>
        /// Adds the typed name as a new profile, makes it active and reloads the combo; the Enter
        /// key and the plus button both use this path.
        /// </summary>
        private void AddProfileFromInput()
        {
            // Trimmed so that leading or trailing spaces cannot produce a name that looks like an
            // existing profile.
            var raw = NewProfileInput.Text.Trim();

            // The placeholder text stays in the box while it is unfocused, so without this check
            // clicking the plus button on an empty box would save the placeholder as a profile.
            if (string.IsNullOrEmpty(raw) || raw == ProfileInputPlaceholder)
                return;

            // Prevent duplicates (case-insensitive)
            if (ProfileSettings.GetProfiles()
                .Any(p => p.Equals(raw, StringComparison.OrdinalIgnoreCase)))
                return;

            // 🔥 Save + switch
            ProfileSettings.AddProfile(raw);
            // The profile is made active before LoadProfiles runs, so the reload selects the new
            // name instead of the previous one.
            ProfileSettings.SetActiveProfile(raw);

            // Reload UI
            LoadProfiles();

            // 🔥 RESET ONLY THIS PROFILE STATE

            CalibrationProfileStateStore.ResetCurrentProfile();
        }
        // ── New Profile input: placeholder behaviour ─────────────────────
        private void SetupProfileInputPlaceholder()
        {
            // Starts the box in placeholder state: the placeholder text shown in translucent
            // white, with an alpha of 0x55 out of 0xFF.
            NewProfileInput.Text = ProfileInputPlaceholder;
            NewProfileInput.Foreground = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString("#55FFFFFF"));

            // On focus the placeholder is removed and the text colour changes to a light grey, but
            // only when the box still holds the exact placeholder, so typed text is never erased.
            NewProfileInput.GotFocus += (s, e) =>
            {
                if (NewProfileInput.Text == ProfileInputPlaceholder)
                {
                    NewProfileInput.Text = "";
                    NewProfileInput.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#EAEAEA"));
                }
            };
            // On leaving focus, an empty or whitespace-only box gets the placeholder back, keeping
            // the check in AddProfileFromInput meaningful.
            NewProfileInput.LostFocus += (s, e) =>
            {
                if (string.IsNullOrWhiteSpace(NewProfileInput.Text))
                {
                    NewProfileInput.Text = ProfileInputPlaceholder;
                    NewProfileInput.Foreground = new SolidColorBrush(
                        (Color)ColorConverter.ConvertFromString("#55FFFFFF"));
                }
            };
        }

        // ── New Profile "+" button click ──────────────────────────────────
        private void AddProfileButton_Click(object sender, RoutedEventArgs e)
        {
            // Shares the same validation and duplicate check as the Enter key.
            AddProfileFromInput();
        }

        // ── Profile selection changed → load that profile's settings ──────
        // NOTE: only selects the profile and loads its settings — does NOT
        // create a new aircraft file. Loading is read-only / passive.
        private void ProfileComboBox_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // Null appears while the combo is being cleared or refilled, and this guard skips
            // those passes.
            var selected = ProfileComboBox.SelectedItem?.ToString();
            if (string.IsNullOrWhiteSpace(selected)) return;

            // Both steps run inside the try, so a failed import still leaves the profile marked
            // active, but the sidebar display is not updated.
            try
            {
                // Switch active profile tracking
                ProfileSettings.SetActiveProfile(selected);

                // Load that profile's aircraft settings
                CRUD_Settings.ImportSettingsFromJson();

                // Refresh the sidebar display
                UpdateProfileDisplay(selected);

                // Logged only after the import and display update both succeed.
                CommandBridge.LogMessageSend("Profile", $"Loaded profile: {selected}");
            }
            catch (Exception ex)
            {
                // The exception is shown rather than rethrown, so a bad profile file leaves the
                // window open and usable.
                MessageBox.Show(
                    $"Failed to load profile.\n\n{ex.Message}",
                    "Profile Load Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
        //PROTOTYPE SETTING//
        private void DaldatroLogo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Recomputed on each access: the Sessions folder under the user's roaming application data
        /// directory.
        /// </summary>
        static string SaveFolder =>
     Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
         "DaldaTro", "Sessions");


        /// <summary>
        /// Opens the session folder in Explorer, creating it first so a fresh install still opens a
        /// valid path.
        /// </summary>
        private void OpenSessionFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CreateDirectory does nothing if the folder already exists, so calling it on
                // every click is harmless; any failure here or in Process.Start is swallowed and
                // the click simply does nothing.
                Directory.CreateDirectory(SaveFolder);
                Process.Start("explorer.exe", SaveFolder);
            }
            catch { }
        }

        private void PreFlightCalibration_Click(object sender, MouseButtonEventArgs e)
        {
            // A new overlay instance is created on every click and shown without a modal owner, so
            // the main window stays usable.
            SwitchPanelCalibrationOverlay switchPanelCalibrationOverlay = new SwitchPanelCalibrationOverlay();
            switchPanelCalibrationOverlay.Show();
        }

        //Back button//
        private void BackButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Returns from the calibration screen to the main frame by swapping which frame is
            // visible.
            MainFrame.Visibility = Visibility.Visible;
            CalibrationFrame.Visibility = Visibility.Collapsed;
        }

        //Back button//
        private void FactoryBackButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Returns from the factory screen to the calibration screen, one level back rather
            // than to the main frame.
            CalibrationFrame.Visibility = Visibility.Visible;
            FactoryFrame.Visibility = Visibility.Collapsed;
        }

        //In-Flight setup//
        private void InFlightCalibration_Click(object sender, MouseButtonEventArgs e)
        {
            // The in-flight checklist opens only when the stored PreflightCalibration setting
            // equals 1; any other value makes the click do nothing.
            if (Settings.Default.PreflightCalibration == 1)
            {
                FlightChecklistSetting flightChecklistSetting = new FlightChecklistSetting();
                flightChecklistSetting.Show();
            }
        }
        //Factory Overlay//
        private void FactoryCalibration_Click(object sender, MouseButtonEventArgs e)
        {
            // The main window is hidden rather than closed, so it stays alive and can be shown
            // again later.
            FactoryCalibration factory = new FactoryCalibration();
            factory.Show();
            this.Hide();
        }


        private void TailNumberCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ActiveProfileCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void AddProfile_Click(object sender, RoutedEventArgs e)
        {

        }

        private void LoadProfile_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SaveProfile_Click(object sender, RoutedEventArgs e)
        {

        }


        //Button Registration and Login//
        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            // The tail number is trimmed, while the password is taken exactly as typed, spaces
            // included.
            string tailNumber = RegistrationTailNumberInput.Text.Trim();
            string password = RegistrationPasswordInput.Password;

            // Each empty field stops the handler with a red status message, so nothing is saved
            // unless both values are present.
            if (string.IsNullOrEmpty(tailNumber))
            {
                RegistrationStatusText.Text = "Please enter a tail number.";
                RegistrationStatusText.Foreground = new SolidColorBrush(Color.FromRgb(255, 102, 102));
                return;
            }

            if (string.IsNullOrEmpty(password))
            {
                RegistrationStatusText.Text = "Please enter a password.";
                RegistrationStatusText.Foreground = new SolidColorBrush(Color.FromRgb(255, 102, 102));
                return;
            }

            // An amber status marks that the attempt was accepted and stored.
            RegistrationStatusText.Text = $"Registration attempt for tail number: {tailNumber}";
            RegistrationStatusText.Foreground = new SolidColorBrush(Color.FromRgb(232, 152, 32));

            // Clear captured values
            RegistrationPasswordInput.Clear();
            // The password was copied into the local variable before the box was cleared, so the
            // hash below still uses the typed value.
            Settings.Default.TailNumberProfile = tailNumber;
            // Only a salted hash is kept: "salt:hash", both Base64, PBKDF2-SHA256.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            // PBKDF2 with 100000 iterations of SHA-256 over a fresh 16-byte random salt gives a
            // 32-byte key, so registering twice with the same password stores different values.
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
            // Base64 of 16 bytes is 24 characters and of 32 bytes is 44, so the stored value is
            // always 69 characters including the colon.
            Settings.Default.PasswordProfile = Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
            Settings.Default.Save();
        }



        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // Reads the same input controls as registration, so both buttons act on one form.
            string tailNumber = RegistrationTailNumberInput.Text.Trim();
            string password = RegistrationPasswordInput.Password;

            if (string.IsNullOrEmpty(tailNumber))
            {
                RegistrationStatusText.Text = "Please enter a tail number.";
                RegistrationStatusText.Foreground = new SolidColorBrush(Color.FromRgb(255, 102, 102));
                return;
            }

            // A non-empty tail number turns the status green and shows the factory calibration
            // button.
            RegistrationStatusText.Text = $"Login attempt for tail number: {tailNumber}";
            RegistrationStatusText.Foreground = new SolidColorBrush(Color.FromRgb(76, 175, 80));
            Btn_FactoryCalibration.Visibility = Visibility.Visible;
        }

        private void ParkingBrake_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // The menu value is saved before the overlay opens, so it is already stored when the
            // overlay appears; the same order holds for the three handlers below.
            Settings.Default.DeviceMenu = 1; // 1 Device 2 Calibration
            Settings.Default.Save();
            OverlayManager.ShowWindow<ParkingBrakeOverlay>();
        }

        private void FuelTank_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Settings.Default.DeviceMenu = 1; // 1 Device 2 Calibration
            Settings.Default.Save();
            OverlayManager.ShowWindow<FuelTankSelectOverlay>();
        }

        private void EltSwitch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Settings.Default.DeviceMenu = 1; // 1 Device 2 Calibration
            Settings.Default.Save();
            OverlayManager.ShowWindow<ELTOverlay>();
        }

        private void AudioPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Settings.Default.DeviceMenu = 1; // 1 Device 2 Calibration
            Settings.Default.Save();
            OverlayManager.ShowWindow<AudioPanelCalibrationOverlay>();
        }

        //Refresh button
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first, so repeated clicks during the two-second spin cannot start several
            // animations or restarts.
            RefreshButton.IsEnabled = false; // prevent double-click

            // Try to find the Path inside the button's template
            var spinPath = ((Control)RefreshButton).Template.FindName("RefreshPath", RefreshButton) as System.Windows.Shapes.Path;
            // If the template has no element named RefreshPath, no animation or restart happens.
            if (spinPath != null)
            {
                // A new transform is set on every run, and the origin at 0.5, 0.5 makes the path
                // spin around its centre instead of its top-left corner.
                var rotate = new RotateTransform(0);
                spinPath.RenderTransform = rotate;
                spinPath.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);

                // WPF requires AccelerationRatio plus DecelerationRatio to be at most 1; here 0.2
                // + 0.4 = 0.6, leaving 40 percent of the two seconds at steady speed.
                var spinAnim = new DoubleAnimation
                {
                    From = 0,
                    To = 360,
                    Duration = TimeSpan.FromSeconds(2),
                    AccelerationRatio = 0.2,   // slow start
                    DecelerationRatio = 0.4,   // slow end
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
                };

                // The restart runs only once the spin has finished, so the user sees the whole
                // animation first.
                spinAnim.Completed += (s, args) =>
                {
                    // 🔄 Restart the application
                    Process.Start(Process.GetCurrentProcess().MainModule.FileName);
                    // The new process is started before this one shuts down, so two instances
                    // exist briefly.
                    Application.Current.Shutdown();
                };

                rotate.BeginAnimation(RotateTransform.AngleProperty, spinAnim);
            }
        }

        /// <summary>
        /// Writes the current settings out through CRUD_Settings and reports the result in a
        /// message box.
        /// </summary>
        private void SaveProfileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the export throws, the success message is skipped and the error text is shown
                // instead.
                CRUD_Settings.ExportSettingsToJson();

                MessageBox.Show(
                    $"Profile '{Settings.Default.ActiveProfile}' saved successfully.",
                    "Profile Saved",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Failed to save profile.\n\n{ex.Message}",
                    "Save Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        //Aircraft Selector//

        private void AircraftSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only ComboBoxItem entries are handled, and their Tag, not their displayed text, is
            // the value used, so labels can change without altering the stored value.
            if (AircraftSelector.SelectedItem is not System.Windows.Controls.ComboBoxItem item)
                return;

            string? selectedValue = item.Tag?.ToString();
            if (string.IsNullOrEmpty(selectedValue))
                return;

            // The choice is kept both in a field and in saved settings, so it survives a restart.
            _selectedAircraft = selectedValue;
            Properties.Settings.Default.SelectedAircraft = selectedValue;
            Properties.Settings.Default.Save();

            // Apply visibility based on selected aircraft
            ApplyAircraftSelection(selectedValue);
        }

        /// <summary>
        /// Switches between two layouts: for the one aircraft value tested here, every named
        /// overlay grid is shown and IGPGrid is hidden; for any other value the reverse applies.
        /// </summary>
        private void ApplyAircraftSelection(string aircraft)
        {
            // The comparison is ordinal and case-sensitive, so a Tag that differs only in letter
            // case takes the else branch.
            if (aircraft == "G1000")
            {
                Dispatcher.Invoke(() =>
                {
                    foreach (var name in _allOverlayNames)
                    {
                        // Grids are looked up by name at run time, so each entry in
                        // _allOverlayNames must match an x:Name in the XAML.
                        var grid = FindName(name) as Grid;
                        // A missing name shows a message box and continues, so the other grids
                        // still update.
                        if (grid == null)
                        {
                            MessageBox.Show($"{name} not found");
                            continue;
                        }
                        grid.Visibility = Visibility.Visible;
                    }
                    IGPGrid.Visibility = Visibility.Hidden;
                });
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    foreach (var name in _allOverlayNames)
                    {
                        var grid = FindName(name) as Grid;
                        if (grid == null)
                        {
                            MessageBox.Show($"{name} not found");
                            continue;
                        }
                        // Hidden rather than Collapsed, so the grids keep their layout space and
                        // the rest of the layout does not shift.
                        grid.Visibility = Visibility.Hidden;
                    }
                    IGPGrid.Visibility = Visibility.Visible;
                });
            }
            Settings.Default.Save();
        }
        //Filter Button//
        private void SetCardVisibilityByRect(Rectangle? rect, bool visible, bool animate)
        {
            // Works on the Grid that contains the given rectangle; a null rectangle or a parent
            // that is not a Grid makes the method return without changes.
            var panel = rect?.Parent as Grid;
            if (panel == null)
                return;
            double opacity = visible ? 1.0 : 0.0;

            // The animation has no From value, so it fades from the panel's current opacity to 0
            // or 1 over 300 ms.
            if (animate)
            {
                var anim = new DoubleAnimation
                {
                    To = opacity,
                    Duration = TimeSpan.FromMilliseconds(300)
                };
                panel.BeginAnimation(OpacityProperty, anim);
            }
            else
            {
                panel.Opacity = opacity;
            }

            // The rectangle itself is skipped and keeps its own visibility, while every other
            // child is shown or hidden; the cast assumes each child is a UIElement, which holds
            // for Grid children.
            foreach (var child in panel.Children)
            {
                if (child is Rectangle r && r == rect)
                    continue;
                if (!visible)
                    ((UIElement)child).Visibility = Visibility.Hidden;
                else
                    ((UIElement)child).Visibility = Visibility.Visible;
            }

            // Turning off hit testing stops a hidden card from catching clicks meant for controls
            // beneath it.
            panel.IsHitTestVisible = visible;
        }
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The dialog returns the user's menu choice, and any choice not listed below leaves
            // the screen as it is.
            var choice = ImageMenuDialog.Show(this);

            switch (choice)
            {
                case ImageMenuDialog.Choice.Logs:
                    // The main frame is collapsed so the logs frame takes its place.
                    MainFrame.Visibility = Visibility.Collapsed;
                    LogsFrame.Visibility = Visibility.Visible;
                    break;
                case ImageMenuDialog.Choice.Updates:
                    // A fixed informational message listing the devices supported in this release.
                    MessageBox.Show(
                        "This software is currently in Beta.\n\n" +
                        "Supported devices in this release:\n" +
                        "  •  G1000\n" +
                        "  •  Trim Wheel\n" +
                        "  •  Compass",
                        "Updates — Beta",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    break;
                case ImageMenuDialog.Choice.TOC:
                    // Opened without a modal owner, so the main window stays usable while the
                    // terms are shown.
                    var termsAndConditions = new TermsAndConditionsWindow();
                    termsAndConditions.Show();
                    break;

                case ImageMenuDialog.Choice.FlightProcedure:
                    // — SHOW FLIGHT PROCEDURE FEATURE —
                    FlightProcedureDialog.Show(this);
                    break;
            }
        }
        //Kisok - Back Menu Button//
        private void KioskMenuClick(object sender, RoutedEventArgs e)
        {
            // Converts the 1-based monitor numbers held by DeviceData.Instance into 0-based
            // display indexes: monitor 2 becomes index 1, and a value of 0 becomes -1, which the
            // checks below treat as not assigned.
            Settings.Default.Monitor1DisplayIndex = DeviceData.Instance.Monitor1 - 1;
            Settings.Default.Monitor2DisplayIndex = DeviceData.Instance.Monitor2 - 1;
            Settings.Default.Monitor3DisplayIndex = DeviceData.Instance.Monitor3 - 1;
            Settings.Default.Monitor4DisplayIndex = DeviceData.Instance.Monitor4 - 1;
            Settings.Default.Save();

            // The raw 1-based numbers are passed here, not the converted indexes.
            SaveScreenDetails(DeviceData.Instance.Monitor1, "M1");
            SaveScreenDetails(DeviceData.Instance.Monitor2, "M2");
            SaveScreenDetails(DeviceData.Instance.Monitor3, "M3");
            SaveScreenDetails(DeviceData.Instance.Monitor4, "M4");

            // Handle Window1
            if (Settings.Default.Monitor1DisplayIndex != -1)
            {
                // A window that still exists and is visible is not opened twice; only a message is
                // shown.
                if (_window1 != null && _window1.IsVisible)
                {
                    MessageBox.Show("Window1 is already popped out.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    _window1 = new SkyView.Window1();
                    // Clearing the field on close lets the next click create a fresh window.
                    _window1.Closed += (s, args) => _window1 = null;


                    _window1.Show();

                    // Placement runs after Show, so the window already exists when it is moved; a
                    // zero handle and the saved width and height for that monitor are passed.
                    PlaceWindowOnScaledMonitor("Window1", IntPtr.Zero, Settings.Default.Monitor1DisplayIndex, Settings.Default.Monitor1Width, Settings.Default.Monitor1Height, true);
                }
            }

            // Handle Window2
            if (Settings.Default.Monitor2DisplayIndex != -1)
            {
                // In this branch an open window ends the handler at once, so the blocks that
                // follow are not reached on that click.
                if (_window2 != null && _window2.IsVisible)
                {
                    MessageBox.Show("Window2 is already popped out.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Same pattern as the first window: create, clear the field on close, show, then
                // place on the saved monitor.
                _window2 = new SkyView.Window2();
                _window2.Closed += (s, args) => _window2 = null;
                _window2.Show();

                PlaceWindowOnScaledMonitor("Window2", IntPtr.Zero, Settings.Default.Monitor2DisplayIndex, Settings.Default.Monitor2Width, Settings.Default.Monitor2Height, true);
            }

            // Handle Window3
            if (Settings.Default.Monitor3DisplayIndex != -1)
            {
                if (_window3 != null && _window3.IsVisible)
                {
                    MessageBox.Show("Window3 is already popped out.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Uses the third monitor's saved index and size.
                _window3 = new SkyView.Window3();
                _window3.Closed += (s, args) => _window3 = null;
                _window3.Show();

                PlaceWindowOnScaledMonitor("Window3", IntPtr.Zero, Settings.Default.Monitor3DisplayIndex, Settings.Default.Monitor3Width, Settings.Default.Monitor3Height, true);
            }
            
            // Handle Window4
            if (Settings.Default.Monitor4DisplayIndex != -1)
            {
                if (_window4 != null && _window4.IsVisible)
                {
                    MessageBox.Show("Window4 is already popped out.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Uses the fourth monitor's saved index and size.
                _window4 = new SkyView.Window4();
                _window4.Closed += (s, args) => _window4 = null;
                _window4.Show();

                PlaceWindowOnScaledMonitor("Window4", IntPtr.Zero, Settings.Default.Monitor4DisplayIndex, Settings.Default.Monitor4Width, Settings.Default.Monitor4Height, true);
            }
        }

        //Kiosk - On/Off/Go Button//
        private void KioskModeOn(object sender, RoutedEventArgs e)
        {
            // Stop explorer.exe. A declined elevation prompt throws and leaves it running.
            try
            {
                // UseShellExecute must be true for the runas verb to raise the elevation prompt,
                // and taskkill with /f forces Explorer to end.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c taskkill /f /im explorer.exe",
                    Verb = "runas",  // Request elevation
                    UseShellExecute = true
                });
            }
            catch (System.ComponentModel.Win32Exception) { }
        }

        /// <summary>
        /// Starts Explorer again, which restores the desktop shell after kiosk mode.
        /// </summary>
        private void KioskModeOff(object sender, RoutedEventArgs e)
        {
            // Start explorer.exe
            Process.Start("explorer.exe");
        }

        /// <summary>
        /// This overload, which takes mouse button arguments, only switches from the main frame to
        /// the kiosk frame, unlike the RoutedEventArgs overload that opens the pop-out windows.
        /// </summary>
        private void KioskMenuClick(object sender, MouseButtonEventArgs e)
        {
            MainFrame.Visibility = Visibility.Collapsed;
            KioskFrame.Visibility = Visibility.Visible;
        }
        //Locking System//
        private void UnlockButton_Click(object sender, RoutedEventArgs e)
        {
            // The button and the Enter key in the password box both lead to UnlockDevices.
            UnlockDevices();
        }

        //Device Back Button//
        private void GateBackButtonOverlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hides the password gate and returns to the main frame.
            DevicePassword.Visibility = Visibility.Collapsed;
            MainFrame.Visibility = Visibility.Visible;
        }
        private void AccessPasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Key.Enter and Key.Return are the same value, so the main Enter key triggers the
            // unlock.
            if (e.Key == Key.Enter)
            {
                UnlockDevices();
            }
        }

        //Button Back Menu//
        private void DeviceButton()
        {
            // Runs on the UI thread and chooses between the password gate and the device frame
            // based on the install type.
            Dispatcher.Invoke(() =>
            {
                MainFrame.Visibility = Visibility.Collapsed;
                // A null InstallType becomes an empty string, and the value is trimmed and
                // upper-cased, so " aatd version " matches the first pattern.
                var version = (Properties.Settings.Default.InstallType ?? "")
                  .Trim()
                  .ToUpperInvariant();

                // The three listed spellings lead to the password gate; any other value, including
                // an empty one, opens the device frame directly.
                if (version is "AATD-VERSION" or "AATD VERSION" or "AATD")
                {
                    CommandBridge.LogMessageSend("Error", "AATD Version Detected");
                    DevicePassword.Visibility = Visibility.Visible;
                    // Opacity is set to 1 along with Visibility, so a gate that was earlier faded
                    // out appears fully opaque.
                    DevicePassword.Opacity = 1;

                    // The window is restored from minimized so the password gate can be seen.
                    if (WindowState == WindowState.Minimized)
                        WindowState = WindowState.Normal;

                    // Setting Topmost on and then off brings the window in front of others without
                    // keeping it pinned above them.
                    Topmost = true;   // briefly raise
                    Topmost = false;  // release, keeps normal z-order after
                }
                else
                {
                    CommandBridge.LogMessageSend("Error", "Standard Version Detected");
                    DeviceFrame.Visibility = Visibility.Visible;
                    // The device menu flag and the checklist flag are both saved before
                    // StartDeviceListener runs, so both values are stored when listening begins;
                    // the second Save also covers the first change.
                    Properties.Settings.Default.DeviceMenu = 1;
                    Properties.Settings.Default.Save();
                    Properties.Settings.Default.FlightChecklistIsOpen = 1;
                    Properties.Settings.Default.Save();
                    StartDeviceListener();
                }
            });
        }
    }
}
