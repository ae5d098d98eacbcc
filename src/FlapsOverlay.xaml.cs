/*
 * Runs a WPF overlay for calibrating flap position offsets. The intro panel gives way to the main
 * panel, and a one-shot 1.2 second timer then marks the device as linked and lights the status
 * glow. Each slider move writes its whole-number value to the application settings and the shared
 * DeviceData instance, then saves the settings at once. NEXT can save once more before opening the
 * ELT overlay and hiding this window, while BACK opens the throttle calibration overlay. When the
 * DeviceMenu setting is 1, both buttons only offer to close.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Forms;

namespace RenneRia
{
    public partial class FlapsOverlay : Window, INotifyPropertyChanged
    {
        private readonly Window _previousOverlay;
        /// <summary>
        /// Set by OnDeviceLinked and SetConnected, and cleared by ResetUI at the start of each
        /// connect sequence.
        /// </summary>
        private bool _connected = false;
        private int _tenDegreesValue = 0;
        private int _twentyDegreesValue = 0;
        /// <summary>
        /// Becomes true when either offset property takes a new value, and is cleared by
        /// SaveSettings and ResetUI; NEXT saves only while it is true.
        /// </summary>
        private bool _settingsChanged = false;
        /// <summary>
        /// Set by offset changes and by SAVE, and cleared by ResetUI.
        /// </summary>
        private bool _actionTaken = false;

        /// <summary>
        /// Created only when a connect sequence starts, so it stays null until the intro is opened;
        /// StopAllTimers tolerates that.
        /// </summary>
        private DispatcherTimer _connectTimer;
        private Storyboard _pulseGlow;
        /// <summary>
        /// Resolved the first time PositionOverlay runs and then reused, so later repositioning
        /// stays on the same monitor.
        /// </summary>
        private Screen _targetScreen;
        /// <summary>
        /// Holds the last value passed to UpdateFlightSim; it is "—" until then.
        /// </summary>
        private string _flightSim = "—";

        public int TenDegreesValue
        {
            get => _tenDegreesValue;
            set
            {
                // The equality guard skips repeats: slider values 5.2 then 5.8 both truncate to 5,
                // so the second raises no change notification and sets no flags.
                if (_tenDegreesValue != value)
                {
                    _tenDegreesValue = value;
                    OnPropertyChanged(nameof(TenDegreesValue));
                    TenDegreesValueLabel.Text = value.ToString();
                    _settingsChanged = true;
                    _actionTaken = true;
                }
            }
        }

        public int TwentyDegreesValue
        {
            get => _twentyDegreesValue;
            set
            {
                if (_twentyDegreesValue != value)
                {
                    _twentyDegreesValue = value;
                    OnPropertyChanged(nameof(TwentyDegreesValue));
                    TwentyDegreesValueLabel.Text = value.ToString();
                    _settingsChanged = true;
                    _actionTaken = true;
                }
            }
        }

        /// <summary>
        /// Chains to the main constructor with no previous overlay.
        /// </summary>
        public FlapsOverlay() : this(null) { }

        public FlapsOverlay(Window previousOverlay)
        {
            InitializeComponent();
            DataContext = new DeviceSettings.DeviceData();
            _previousOverlay = previousOverlay;
            // Runs after InitializeComponent, so the Width from XAML is already set when
            // PositionOverlay computes Left.
            LoadSettings();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // One scale factor from OverlayManager is applied to both axes so the layout keeps its
            // proportions.
            double s = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = s;
            UiScaleTransform.ScaleY = s;
            // NEXT is always enabled — just skip saving if no settings changed
            NextBtn.IsEnabled = true;
            ((Storyboard)Resources["PulseGlow"]).Begin(this);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        // ── INTRO ────────────────────────────────────────────────────────────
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

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            // With DeviceMenu at 1 the button only asks to close. Answering No leaves the window
            // open, but its timers are already stopped.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                if (System.Windows.MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    Close();
                return;
            }
            // Otherwise the throttle overlay is shown before this window closes.
            var throttleOverlay = new ThrottleInFlightCalibrationOverlay();
            throttleOverlay.Show();
            Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                if (System.Windows.MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    Close();
                return;
            }
            // Slider handlers already save on every move, so this save covers any remaining
            // unsaved state and clears the flag.
            if (_settingsChanged)
                SaveSettings();
            var eltOverlay = new ELTOverlay(this);
            eltOverlay.Show();
            // Hide rather than Close keeps this instance alive, since it is handed to the ELT
            // overlay.
            Hide();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(
                "Flaps Calibration\n\n" +
                "10° POSITION OFFSET — Adjusts the neutral position for 10° flaps (-100 to 100)\n\n" +
                "20° POSITION OFFSET — Adjusts the neutral position for 20° flaps (-100 to 100)\n\n" +
                "SAVE — Saves your calibration values\n\n" +
                "BACK — Returns to previous panel\n\n" +
                "NEXT — Saves settings and closes",
                "Flaps Calibration Help",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void TenDegreesSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates toward zero: 12.7 becomes 12 and -3.9 becomes -3.
            Properties.Settings.Default.FlapsTen = (int)e.NewValue;
            DeviceSettings.DeviceData.Instance.Flaps10Indicator = (int)e.NewValue;
            TenDegreesValue = (int)e.NewValue;

            SendFlapsCommand("10deg", TenDegreesValue);
            // Saves on every ValueChanged, so a drag writes the settings file once per step.
            Properties.Settings.Default.Save();
        }

        private void TwentyDegreesSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Properties.Settings.Default.FlapsTwenty = (int)e.NewValue;
            DeviceSettings.DeviceData.Instance.Flaps20Indicator = (int)e.NewValue;
            TwentyDegreesValue = (int)e.NewValue;

            SendFlapsCommand("20deg", TwentyDegreesValue);
            Properties.Settings.Default.Save();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the indicators the sliders wrote back into the settings before saving.
            Properties.Settings.Default.FlapsTen = DeviceSettings.DeviceData.Instance.Flaps10Indicator;
            Properties.Settings.Default.FlapsTwenty = DeviceSettings.DeviceData.Instance.Flaps20Indicator;
            Properties.Settings.Default.Save();
            SetStatusText("SETTINGS SAVED", "Flaps calibration settings have been saved successfully.");
            _actionTaken = true;
        }

        // ── Panel transitions ─────────────────────────────────────────────────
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

        // ── Connect sequence ──────────────────────────────────────────────────
        private void BeginConnectSequence()
        {
            // Clears the flags and hides the glow before the status text changes.
            ResetUI();
            SetStatusText("CONNECTING", "Establishing link to FLP-STD device.\nWaiting for flaps controller...");

            // The tick stops the timer before linking, so it fires exactly once, 1200 ms after the
            // intro is opened.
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
            // Kept in a field so StopAllTimers can stop this storyboard later.
            _pulseGlow = (Storyboard)FindResource("PulseGlow");
            _pulseGlow.Begin(this);
            NextBtn.IsEnabled = true;
        }

        // ── SETTINGS ──────────────────────────────────────────────────────────
        private void LoadSettings()
        {
            var p = Properties.Settings.Default;
            PositionOverlay();
        }

        private void PositionOverlay()
        {
            // Uses the monitor that holds this window's handle, looked up only once.
            if (_targetScreen == null)
            {
                var hwnd = new WindowInteropHelper(this).Handle;
                _targetScreen = Screen.FromHandle(hwnd);
            }
            var area = OverlayManager.WorkingAreaInDips(this, _targetScreen);
            const double margin = 14;
            // Anchors the window to the top-right corner: with a working area right edge of 1920
            // and a Width of 400, Left = 1920 - 400 - 14 = 1506.
            double x = area.Right - Width - margin;
            double y = area.Top + margin;
            Left = x;
            Top = y;
        }

        private void SaveSettings()
        {
            Properties.Settings.Default.Save();
            _settingsChanged = false;
        }

        private void SendFlapsCommand(string position, int value)
        {
        }

        // ── PUBLIC CONTROLS ───────────────────────────────────────────────────
        public void UpdateFlightSim(string simVersion)
        {
            // Invoke marshals to the UI thread and blocks the caller until it runs, so this is
            // callable from any thread.
            Dispatcher.Invoke(() =>
            {
                _flightSim = simVersion;
                // Null or empty shows "—"; "2020" shows "MSFS 2020".
                SimLabel.Text = string.IsNullOrEmpty(simVersion) ? "—" : "MSFS " + simVersion;
            });
        }

        public void SetConnected(bool connected)
        {
            // Also marshalled, so a background connection monitor can report the link state.
            Dispatcher.Invoke(() =>
            {
                _connected = connected;
                if (connected)
                {
                    StatusTitle.Text = "CONNECTED";
                    StatusBody.Text = "FLP-STD connected successfully.\nAdjust flap position offsets below.";
                    // Connected uses a glow alpha of 0x15, and disconnected a fainter 0x08 white.
                    AnimateGlow(Color.FromArgb(0x15, 0xFF, 0x98, 0x00));
                }
                else
                {
                    StatusTitle.Text = "DISCONNECTED";
                    StatusBody.Text = "Waiting for flaps controller connection.\nCheck device and try again.";
                    AnimateGlow(Color.FromArgb(0x08, 0xFF, 0xFF, 0xFF));
                }
            });
        }

        // ── Press feedback ────────────────────────────────────────────────────
        private void ShowPressFeedback()
        {
            var pop = (Storyboard)FindResource("ButtonPressPop");
            // Stopping first makes a repeat press restart the pop from its first frame rather than
            // being ignored.
            pop.Stop(this);
            pop.Begin(this);
        }

        // ── Status text ───────────────────────────────────────────────────────
        private void SetStatusText(string title, string body)
        {
            StatusTitle.Text = title;
            StatusBody.Text = body;
        }

        private void AnimateGlow(Color targetColor)
        {
            // Both animations start from the current values, so the color and opacity blend over
            // 0.4 s instead of jumping.
            GlowBrush.BeginAnimation(SolidColorBrush.ColorProperty,
                new ColorAnimation(targetColor, TimeSpan.FromSeconds(0.4)));
            StatusGlow.BeginAnimation(OpacityProperty,
                new DoubleAnimation(1.0, TimeSpan.FromSeconds(0.4)));
        }

        private void ResetUI()
        {
            _connected = false;
            _settingsChanged = false;
            _actionTaken = false;
            // The glow starts hidden so the next AnimateGlow fades it in from 0.
            StatusGlow.Opacity = 0;
            NextBtn.IsEnabled = true;
        }

        private void StopAllTimers()
        {
            // Null-conditional because either object may not exist yet if the window closes before
            // connecting or linking.
            _connectTimer?.Stop();
            _pulseGlow?.Stop(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stopping here keeps a pending connect tick from running against a closed window.
            StopAllTimers();
            base.OnClosed(e);
        }

        // ── INotifyPropertyChanged ────────────────────────────────────────────
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the name when it is omitted; the offset setters pass nameof
        /// explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
