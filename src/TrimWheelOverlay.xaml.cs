/*
 * Runs a WPF trim wheel calibration window: an intro panel leads, after a 1.2-second connect
 * delay, to a main panel with sensitivity, center offset, lock and swap controls. Center and swap
 * changes go to the shared DeviceSettings.DeviceData.Instance and are persisted through
 * Properties.Settings.Default. While loaded, the window listens to CommandBridge.TrimActionValue
 * to highlight the up or down indicator, and it detaches that handler when closed. Back and Next
 * either offer to end the checklist when the DeviceMenu setting is 1, or move on to another
 * overlay window. StopAllTimers runs before each of these exits.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RenneRia
{
    public partial class TrimWheelOverlay : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised through OnPropertyChanged; in this class only the CenterValue setter raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string _flightSim = "—";
        private int _sensitivity = 50;
        private int _centerOffset = 0;
        private bool _isLocked = true;
        /// <summary>
        /// Window passed to the constructor; it is null when the parameterless constructor is used.
        /// </summary>
        private readonly Window _previousOverlay;

        private bool _connected = false;
        private bool _swapDirection = false;
        /// <summary>
        /// Set by the CenterValue setter (only while unlocked) and by the swap toggle; cleared by
        /// SaveSettings and ResetUI.
        /// </summary>
        private bool _settingsChanged = false;
        /// <summary>
        /// Set by unlocked center changes, swap and save; cleared only by ResetUI.
        /// </summary>
        private bool _actionTaken = false;

        private DispatcherTimer _connectTimer;
        private Storyboard _pulseGlow;

        /// <summary>
        /// Disposed by StopAllTimers when it is not null.
        /// </summary>
        private Timer _directionResetTimer;

        private static readonly Color GreenActive = Color.FromRgb(0x4C, 0xAF, 0x50);
        private static readonly Color WhiteIdle = Colors.White;

        /// <summary>
        /// The equality check stops repeated notifications and label writes. For example, slider
        /// values 10.4 and then 10.9 both truncate to 10, so the second assignment does nothing.
        /// The new value is always stored and shown, but the change flags are set only while
        /// unlocked.
        /// </summary>
        public int CenterValue
        {
            get => _centerOffset;
            set
            {
                if (_centerOffset != value)
                {
                    _centerOffset = value;
                    OnPropertyChanged(nameof(CenterValue));
                    CenterValueLabel.Text = value.ToString();

                    if (!_isLocked)
                    {
                        _settingsChanged = true;
                        _actionTaken = true;
                    }
                }
            }
        }

        /// <summary>
        /// Chains to the main constructor with no previous overlay.
        /// </summary>
        public TrimWheelOverlay() : this(null)
        {
        }

        public TrimWheelOverlay(Window previousOverlay)
        {
            // InitializeComponent must run before LoadSettings, because LoadSettings writes to the
            // named sliders, button and icon.
            InitializeComponent();
            _previousOverlay = previousOverlay;
            LoadSettings();
        }

        /// <summary>
        /// Takes direction strings from CommandBridge. BeginInvoke queues the colour change on the
        /// UI thread without blocking the raiser. "Up" highlights the up fill and whitens the down
        /// fill, "Down" does the reverse, and any other string leaves both fills unchanged.
        /// </summary>
        private void UpdateTrimIndicators(string direction)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (direction == "Up")
                {

                    UpIndicatorFill.Color =
                        (Color)ColorConverter.ConvertFromString("#FF64B5F6");

                    DownIndicatorFill.Color = Colors.White;
                }
                else if (direction == "Down")
                {
                    DownIndicatorFill.Color =
                        (Color)ColorConverter.ConvertFromString("#FF64B5F6");

                    UpIndicatorFill.Color = Colors.White;
                }

            }));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The same factor from OverlayManager scales both axes, so the layout keeps its aspect
            // ratio.
            double ScaleFactor = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = ScaleFactor;
            UiScaleTransform.ScaleY = ScaleFactor;

            // Subscribed on load and removed in OnClosed, so a closed window stops getting
            // indicator updates.
            CommandBridge.TrimActionValue += UpdateTrimIndicators;

            // Next is usable at once, before any connect sequence has run.
            NextBtn.IsEnabled = true;
        }

        /// <summary>
        /// Any left press that reaches the window starts a drag of the whole borderless window.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        /// <summary>
        /// Switches panels first, so the CONNECTING status is visible while the delay runs.
        /// </summary>
        private void IntroOpen_Click(object sender, RoutedEventArgs e)
        {
            ShowMainPanel();
            BeginConnectSequence();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            Close();
        }

        private void LockToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) state counts as unlocked.
            _isLocked = LockToggleButton.IsChecked == true;

            if (_isLocked)
            {
                LockIcon.Text = "🔒";
                SensitivitySlider.IsEnabled = false;
                SensitivitySlider.Opacity = 0.5;

                SetStatusText("LOCKED", "Hardware calibration is locked. Click the lock icon to adjust values.");

                // The lock state is mirrored into the shared device data as 1 for locked and 0 for
                // unlocked.
                DeviceSettings.DeviceData.Instance.TrimSensitivityLock = 1;
            }
            else
            {
                LockIcon.Text = "🔓";
                SensitivitySlider.IsEnabled = true;
                SensitivitySlider.Opacity = 1.0;

                SetStatusText("UNLOCKED", "Adjust sensitivity and center offset values freely.");

                DeviceSettings.DeviceData.Instance.TrimSensitivityLock = 0;
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Timers are stopped before either branch. If the user then answers No, the window
            // stays open with its connect timer and pulse animation stopped.
            StopAllTimers();

            // With the DeviceMenu setting at 1, the user is asked instead of being sent on. Yes
            // closes the window; No returns and leaves it open.
            if (RenneRia.Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?", "Checklist Finished",
                    MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes)
                    Close();
                return;
            }

            // Otherwise this window opens the fuel tank overlay and closes itself.
            FuelTankSelectOverlay fuelTankSelectOverlay = new FuelTankSelectOverlay();
            fuelTankSelectOverlay.Show();
            Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            // Settings are saved before the branch, so they are persisted even if the user answers
            // No.
            SaveSettings();

            if (RenneRia.Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?", "Checklist Finished",
                    MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes)
                    Close();
                return;
            }

            // This window is passed on and only hidden, unlike Back, so its state and its
            // CommandBridge subscription stay alive.
            MIPOverlay mipOverlay = new MIPOverlay(this);
            mipOverlay.Show();
            Hide();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Trim Wheel Calibration\n\n" +
                "🔒 LOCK — Locks/unlocks sensitivity and center offset adjustments\n\n" +
                "SENSITIVITY — Wheel input multiplier (0-100)\n\n" +
                "CENTER OFFSET — Null-point adjustment (-100 to 100)\n\n" +
                "SWAP — Reverses trim direction\n\n" +
                "SAVE — Saves your calibration values\n\n" +
                "NEXT — Saves settings and proceeds",
                "Trim Wheel Help", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void SensitivitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The label shows the value truncated to an int. It is not stored in _sensitivity or
            // in the device data.
            SensitivityValueLabel.Text = ((int)e.NewValue).ToString();
        }

        private void CenterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The int cast truncates toward zero: 3.7 becomes 3 and -3.7 becomes -3. The setter
            // then filters out repeats before the device data takes the value.
            CenterValue = (int)e.NewValue;
            DeviceSettings.DeviceData.Instance.TrimCenterValue = CenterValue;
        }

        private void SwapDirectionButton_Click(object sender, RoutedEventArgs e)
        {

            // Toggles no matter what the lock state is; the lock only disables the sensitivity
            // slider.
            _swapDirection = !_swapDirection;
            SwapBtn.Content = _swapDirection ? "SWAP ✓" : "SWAP";
            _actionTaken = true;

            if (_swapDirection)
            {
                // A new brush is built on each toggle: a green pair of stops when swapped, a dark
                // pair when not.
                SwapBtn.Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0)
                };
                ((LinearGradientBrush)SwapBtn.Background).GradientStops.Clear();
                ((LinearGradientBrush)SwapBtn.Background).GradientStops.Add(new GradientStop(Color.FromRgb(0x2E, 0x7D, 0x32), 0));
                ((LinearGradientBrush)SwapBtn.Background).GradientStops.Add(new GradientStop(Color.FromRgb(0x1B, 0x5E, 0x20), 1));
            }
            else
            {
                SwapBtn.Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0)
                };
                ((LinearGradientBrush)SwapBtn.Background).GradientStops.Clear();
                ((LinearGradientBrush)SwapBtn.Background).GradientStops.Add(new GradientStop(Color.FromRgb(0x2C, 0x3E, 0x50), 0));
                ((LinearGradientBrush)SwapBtn.Background).GradientStops.Add(new GradientStop(Color.FromRgb(0x1A, 0x25, 0x2F), 1));
            }

            ShowPressFeedback();

            SendTrimCommand("swap", _swapDirection ? 1 : 0);

            _settingsChanged = true;
            // _trimswap and _swapDirection both start false and flip together here, so the stored
            // 1 or 0 follows the button state. It is saved at once, without needing Save.
            _trimswap = !_trimswap;
            DeviceSettings.DeviceData.Instance.TrimSwapValue = _trimswap ? 1 : 0;
            Properties.Settings.Default.TrimSwapValue = DeviceSettings.DeviceData.Instance.TrimSwapValue;
            Properties.Settings.Default.Save();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The first Save writes the current settings. TRWCenterValue is copied from the device
            // data afterwards, so the second Save is what persists it.
            SaveSettings();
            ShowPressFeedback();
            SetStatusText("SETTINGS SAVED", "Trim wheel settings have been saved successfully.");
            AnimateGlow(Color.FromArgb(21, 76, 175, 80));
            _actionTaken = true;

            Properties.Settings.Default.TRWCenterValue = DeviceSettings.DeviceData.Instance.TrimCenterValue;
            Properties.Settings.Default.Save();
        }

        private void ShowIntroPanel()
        {
            IntroPanel.Visibility = Visibility.Visible;
            MainPanel.Visibility = Visibility.Collapsed;
        }

        private void ShowMainPanel()
        {
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;
        }

        private void BeginConnectSequence()
        {
            ResetUI();
            SetStatusText("CONNECTING", "Establishing link to TRW-STD device.\nWaiting for trim wheel...");

            // The timer stops itself on its first tick, so OnDeviceLinked runs once per sequence.
            // Each call builds a new timer, and StopAllTimers only reaches the latest one.
            _connectTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1200) };
            _connectTimer.Tick += (s, e) =>
            {
                _connectTimer.Stop();
                OnDeviceLinked();
            };
            _connectTimer.Start();
        }

        private void OnDeviceLinked()
        {
            _connected = true;
            SetConnected(true);
            // The storyboard is started with this window as its owner, so StopAllTimers can stop
            // it through Stop(this).
            _pulseGlow = (Storyboard)FindResource("PulseGlow");
            _pulseGlow.Begin(this);
            NextBtn.IsEnabled = true;
        }

        private void LoadSettings()
        {
            var settings = Properties.Settings.Default;

            // Sensitivity starts from the field default of 50; the center comes from the shared
            // device data.
            SensitivitySlider.Value = _sensitivity;
            CenterSlider.Value = DeviceSettings.DeviceData.Instance.TrimCenterValue;

            if (_swapDirection)
            {
                SwapBtn.Content = "SWAP ✓";
                SwapBtn.Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0)
                };
                ((LinearGradientBrush)SwapBtn.Background).GradientStops.Clear();
                ((LinearGradientBrush)SwapBtn.Background).GradientStops.Add(new GradientStop(Color.FromRgb(0x2E, 0x7D, 0x32), 0));
                ((LinearGradientBrush)SwapBtn.Background).GradientStops.Add(new GradientStop(Color.FromRgb(0x1B, 0x5E, 0x20), 1));
            }

            // The window always opens locked, with the toggle, icon and slider matching, whatever
            // TrimSensitivityLock holds.
            _isLocked = true;
            LockToggleButton.IsChecked = true;
            LockIcon.Text = "🔒";
            SensitivitySlider.IsEnabled = false;
            SensitivitySlider.Opacity = 0.5;
        }

        /// <summary>
        /// Persists whatever Properties.Settings.Default currently holds and clears the changed
        /// flag.
        /// </summary>
        private void SaveSettings()
        {
            Properties.Settings.Default.Save();
            _settingsChanged = false;
        }

        private void SendTrimCommand(string command, int value)
        {
        }

        /// <summary>
        /// Invoke blocks the caller until the UI is updated. A null or empty version shows a dash;
        /// for example, "2020" is shown as "MSFS 2020".
        /// </summary>
        public void UpdateFlightSim(string simVersion)
        {
            Dispatcher.Invoke(() =>
            {
                _flightSim = simVersion;
                SimLabel.Text = string.IsNullOrEmpty(simVersion) ? "—" : $"MSFS {simVersion}";
            });
        }

        /// <summary>
        /// Also runs synchronously on the UI thread. Connected fades the glow to green at alpha 21;
        /// disconnected fades it to white at alpha 8.
        /// </summary>
        public void SetConnected(bool connected)
        {
            Dispatcher.Invoke(() =>
            {
                _connected = connected;
                if (connected)
                {
                    StatusTitle.Text = "CONNECTED";
                    StatusBody.Text = "TRW-STD connected successfully.\nAdjust trim wheel settings below.";
                    AnimateGlow(Color.FromArgb(21, 76, 175, 80));
                }
                else
                {
                    StatusTitle.Text = "DISCONNECTED";
                    StatusBody.Text = "Waiting for trim wheel connection.\nCheck device and try again.";
                    AnimateGlow(Color.FromArgb(8, 255, 255, 255));
                }
            });
        }
        /// <summary>
        /// Swap state kept for the device data, flipped alongside _swapDirection in the swap
        /// handler.
        /// </summary>
        private bool _trimswap = false;

        private void ShowPressFeedback()
        {
            // Stopping before Begin restarts the pop from its first frame when the button is
            // pressed again quickly.
            Storyboard pressPop = (Storyboard)FindResource("ButtonPressPop");
            pressPop.Stop(this);
            pressPop.Begin(this);
        }

        private void SetStatusText(string title, string body)
        {
            StatusTitle.Text = title;
            StatusBody.Text = body;
        }

        private void AnimateGlow(Color targetColor)
        {
            // Both animations last 0.4 s: the brush colour moves to the target while StatusGlow
            // fades in to full opacity.
            GlowBrush.BeginAnimation(SolidColorBrush.ColorProperty,
                new ColorAnimation(targetColor, TimeSpan.FromSeconds(0.4)));
            StatusGlow.BeginAnimation(OpacityProperty,
                new DoubleAnimation(1.0, TimeSpan.FromSeconds(0.4)));
        }

        private void ResetUI()
        {
            // Clears the flags and hides the glow before a new connect attempt.
            _connected = false;
            _settingsChanged = false;
            _actionTaken = false;
            StatusGlow.Opacity = 0;
            NextBtn.IsEnabled = true;
        }

        private void StopAllTimers()
        {
            // The null-conditional calls cover windows closed before any connect sequence created
            // these objects.
            _connectTimer?.Stop();
            _pulseGlow?.Stop(this);

            _directionResetTimer?.Dispose();
        }

        protected override void OnClosed(EventArgs e)
        {
            StopAllTimers();
            // Removes the handler added in Window_Loaded, so the static event no longer points at
            // this window.
            CommandBridge.TrimActionValue -= UpdateTrimIndicators;
            base.OnClosed(e);
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name when no argument is passed; CenterValue
        /// passes its name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
