/*
 * Runs one step of a calibration checklist in a WPF window: the parking brake check, from an intro
 * panel through a timed connection sequence to a toggle that engages or releases the brake. The
 * sequence is a chain in which a one-shot delay timer starts a progress timer, which on reaching
 * 100% starts a countdown storyboard that re-triggers itself until the indicator shows READY.
 * Brake values arriving through CommandBridge update the indicator label and flash the indicator,
 * and public update methods let other threads push brake and simulator state through the
 * dispatcher. Back and Next either confirm closing when the DeviceMenu setting is 1, or open the
 * neighbouring calibration window.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace RenneRia
{
    public partial class ParkingBrakeOverlay : Window
    {
        private readonly Window _previousOverlay;
        /// <summary>
        /// Created fresh by StartConnectionSequence and StartProgressBar, so they stay null until
        /// the intro is dismissed; StopAllTimers therefore uses null-conditional calls.
        /// </summary>
        private DispatcherTimer _connectTimer;
        private DispatcherTimer _progressTimer;
        private DispatcherTimer _countdownTimer;
        /// <summary>
        /// Percent complete, kept in 0..100 by the clamp in ProgressTimer_Tick and reset to 0 by
        /// ResetUI.
        /// </summary>
        private double _progressValue;
        /// <summary>
        /// Counts down once per CountdownPop completion; reaching 0 ends the countdown and moves
        /// the indicator to READY.
        /// </summary>
        private int _countdownValue = 3;
        private string _flightSim = "—";
        /// <summary>
        /// Decides whether the brake button engages or releases, and is also overwritten by
        /// UpdateParkingBrakeState.
        /// </summary>
        private bool _isBrakeEngaged;
        private bool _connected;
        private bool _isInSetupMode;

        /// <summary>
        /// At 1.4 percent per 40 ms tick the bar needs 72 ticks (71 ticks reach 99.4), so it fills
        /// in roughly 2.9 s after the 900 ms connect delay.
        /// </summary>
        private const double PROGRESS_STEP = 1.4;
        private const double PROGRESS_INTERVAL = 40;
        private const double CONNECT_DELAY_MS = 900;
        /// <summary>
        /// Pixel width of a full bar; progress is scaled into it, so 50% gives a fill width of 135.
        /// </summary>
        private const double PROGRESS_BAR_MAX = 270;

        /// <summary>
        /// Chains to the main constructor with no previous window.
        /// </summary>
        public ParkingBrakeOverlay() : this(null) { }

        public ParkingBrakeOverlay(Window previousOverlay)
        {
            InitializeComponent();
            _previousOverlay = previousOverlay;
        }

        #region ── Window Lifecycle ──

        /// <summary>
        /// Scales the UI, subscribes to calibration values and starts the glow pulse. The
        /// subscription is paired with the removal in OnClosed, so the handler is registered only
        /// while the window is open.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;
            CommandBridge.ParkingBrakeCalibrationValue += OnControlActivated;
            NextBtn.IsEnabled = true;

            // Start pulse animation
            var pulseAnim = (System.Windows.Media.Animation.Storyboard)Resources["PulseGlow"];
            pulseAnim.Begin(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            CommandBridge.ParkingBrakeCalibrationValue -= OnControlActivated;
            base.OnClosed(e);
        }

        /// <summary>
        /// Ignores null or blank ids. Only "Off" and "On" change the label text; any other
        /// non-blank id leaves the label as it is but still flashes the indicator. The work is
        /// queued on the dispatcher because the event may be raised off the UI thread.
        /// </summary>
        private void OnControlActivated(string controlId)
        {
            if (string.IsNullOrWhiteSpace(controlId))
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (controlId == "Off")
                {
                    IndicatorLabel.Text = "OFF";
                }

                if (controlId == "On")
                {
                    IndicatorLabel.Text = "ON";
                }

                PulseIndicator();
            }));
        }

        private CancellationTokenSource? _indicatorPulseToken;

        /// <summary>
        /// Flashes the indicator for 80 ms. A new pulse cancels the previous token, so an earlier
        /// pulse's reset is skipped. For example, with two values 50 ms apart, the reset happens 80
        /// ms after the second one rather than after the first.
        /// </summary>
        private async void PulseIndicator()
        {
            _indicatorPulseToken?.Cancel();
            _indicatorPulseToken = new CancellationTokenSource();
            var token = _indicatorPulseToken.Token;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Uses the same RGB as the Released indicator state.
                IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0x4C, 0xAF, 0x50));
                IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xAF, 0x50));
                IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(0x22, 0x4C, 0xAF, 0x50));
            }));

            try
            {
                // When a newer pulse cancels the token, this throws TaskCanceledException, which
                // the catch below swallows so the stale reset never runs.
                await System.Threading.Tasks.Task.Delay(80, token);

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Restores the same colours the Idle indicator state uses.
                    IndicatorDot.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#55FFFFFF"));
                    IndicatorRing.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#44FFFFFF"));
                    IndicatorRing.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#18FFFFFF"));
                }));
            }
            catch (System.Threading.Tasks.TaskCanceledException) { }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, which this handler guarantees.
            DragMove();
        }

        private void IntroOpen_Click(object sender, RoutedEventArgs e)
        {
            // Switches to the main panel before the sequence starts, so the indicator and progress
            // controls it drives are visible.
            ShowMainPanel();
            StartConnectionSequence();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            Close();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Timers are stopped before any dialog or navigation so no tick runs against a closing
            // window; if the user cancels, the window stays open with its timers stopped.
            StopAllTimers();
            // A DeviceMenu value of 1 ends the checklist at this step instead of navigating.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information);

                if (result == MessageBoxResult.OK)
                {
                    Close();
                }
                return;
            }

            // Opens the previous step in a new window and closes this one.
            var breakerPanelOverlay = new BreakerPanelCalibrationOverlay();
            breakerPanelOverlay.Show();
            Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information);

                if (result == MessageBoxResult.OK)
                {
                    Close();
                }
                return;
            }

            var rudderInFlightCalOverlay = new ClassSettings.RudderInFlightCalibrationOverlay();
            rudderInFlightCalOverlay.Show();
            // Hide rather than Close keeps this window, and its CommandBridge subscription, alive
            // behind the next step.
            Hide();
        }
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Parking Brake Control Panel\n\n" +
                "ENGAGE — Activates the aircraft parking brake.\n\n" +
                "RELEASE — Disengages the parking brake.\n\n" +
                "BACK — Returns to the previous panel.\n\n" +
                "NEXT — Proceeds to the next step (requires brake engaged).\n\n" +
                "The status indicator shows the current brake state (ENGAGED/RELEASED).\n\n" +
                "Ensure the PBK-STD device is connected before use.",
                "Parking Brake Help",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Toggles on the current flag, so each click alternates between engage and release.
        /// </summary>
        private void ParkingBrakeButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isBrakeEngaged)
            {
                ReleaseParkingBrake();
            }
            else
            {
                EngageParkingBrake();
            }
        }

        private void DismissButton_Click(object sender, RoutedEventArgs e)
        {
            // Dismisses the success overlay by hand; the auto-dismiss timer in ShowSuccessOverlay
            // checks IsHitTestVisible and does nothing once this has run.
            SuccessOverlay.Opacity = 0;
            SuccessOverlay.IsHitTestVisible = false;
        }

        #endregion

        #region ── Panel Switching ──

        /// <summary>
        /// Returns to the intro and clears the setup flag, hiding any success overlay that was
        /// showing.
        /// </summary>
        private void ShowIntroPanel()
        {
            IntroPanel.Visibility = Visibility.Visible;
            MainPanel.Visibility = Visibility.Collapsed;
            SuccessOverlay.Opacity = 0;
            SuccessOverlay.IsHitTestVisible = false;
            _isInSetupMode = false;
        }

        private void ShowMainPanel()
        {
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;
            _isInSetupMode = true;
        }

        #endregion

        #region ── Indicator State ──

        /// <summary>
        /// The connection sequence runs through Idle, then Scanning, SignalFound and Ready; after
        /// that the brake control switches between Engaged and Released.
        /// </summary>
        private enum IndicatorState
        {
            Idle, Scanning, SignalFound, Ready, Engaged, Released
        }

        /// <summary>
        /// Each case replaces the dot fill, ring stroke, ring fill, label text and label colour
        /// with new brushes, so a state fully overwrites whatever the previous state or a pulse
        /// left behind.
        /// </summary>
        private void SetIndicatorState(IndicatorState state)
        {
            switch (state)
            {
                case IndicatorState.Idle:
                    IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(0x55, 0xFF, 0xFF, 0xFF));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(0x44, 0xFF, 0xFF, 0xFF));
                    IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(0x18, 0xFF, 0xFF, 0xFF));
                    IndicatorLabel.Text = "UNKNOWN";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
                    break;
                case IndicatorState.Scanning:
                    IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(0x55, 0xFF, 0xFF, 0xFF));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(0x44, 0xFF, 0xFF, 0xFF));
                    IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(0x18, 0xFF, 0xFF, 0xFF));
                    IndicatorLabel.Text = "SCANNING...";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
                    break;
                case IndicatorState.SignalFound:
                    IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(0xB0, 0xEF, 0x53, 0x50));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(0x80, 0xEF, 0x53, 0x50));
                    IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(0x18, 0xEF, 0x53, 0x50));
                    IndicatorLabel.Text = "SIGNAL FOUND";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(0xEF, 0x53, 0x50));
                    break;
                case IndicatorState.Ready:
                    IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(0xB0, 0x64, 0xB5, 0xF6));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(0x80, 0x64, 0xB5, 0xF6));
                    IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(0x18, 0x64, 0xB5, 0xF6));
                    IndicatorLabel.Text = "READY";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(0x64, 0xB5, 0xF6));
                    break;
                case IndicatorState.Engaged:
                    IndicatorDot.Fill = new SolidColorBrush(Color.FromRgb(0xEF, 0x53, 0x50));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(0xB0, 0xEF, 0x53, 0x50));
                    IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(0x18, 0xEF, 0x53, 0x50));
                    IndicatorLabel.Text = "ENGAGED";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(0xEF, 0x53, 0x50));
                    break;
                case IndicatorState.Released:
                    IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(0x55, 0x4C, 0xAF, 0x50));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(0x80, 0x4C, 0xAF, 0x50));
                    IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(0x18, 0x4C, 0xAF, 0x50));
                    IndicatorLabel.Text = "RELEASED";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
                    break;
            }
        }

        #endregion

        #region ── Spinner ──

        private void StartSpinner()
        {
            SpinnerCanvas.Visibility = Visibility.Visible;
            // Beginning against this window scopes the rotation to it, matching the Stop call in
            // StopSpinner and StopAllTimers.
            var sb = (System.Windows.Media.Animation.Storyboard)FindResource("SpinnerRotate");
            sb.Begin(this);
        }

        private void StopSpinner()
        {
            var sb = (System.Windows.Media.Animation.Storyboard)FindResource("SpinnerRotate");
            sb.Stop(this);
            SpinnerCanvas.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region ── Instruction Text ──

        private void SetInstructionText(string title, string body)
        {
            InstructionTitle.Text = title;
            InstructionBody.Text = body;
        }

        /// <summary>
        /// Animates the glow brush from its current colour to the target over 0.4 s, fades the glow
        /// from its current opacity to 1, and restarts the pulse storyboard. From
        /// OnConnectionComplete the target equals the colour ResetUI set, so only the fade-in is
        /// visible.
        /// </summary>
        private void AnimateGlow(Color targetColor)
        {
            var colorAnim = new System.Windows.Media.Animation.ColorAnimation(
                targetColor, TimeSpan.FromSeconds(0.4));
            GlowBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);

            var fadeAnim = new System.Windows.Media.Animation.DoubleAnimation(
                1, TimeSpan.FromSeconds(0.4));
            InstructionGlow.BeginAnimation(OpacityProperty, fadeAnim);

            var pulseAnim = (System.Windows.Media.Animation.Storyboard)FindResource("PulseGlow");
            pulseAnim.Begin(this);
        }

        #endregion

        #region ── Connection Sequence ──

        private void StartConnectionSequence()
        {
            // Resets first so a repeated start begins from 0% with the countdown at 3 and the
            // indicator Idle.
            ResetUI();

            StartSpinner();
            SetInstructionText("READING DEVICE", "Initializing parking brake connection.\nPlease wait while calibration begins...");

            _connectTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(CONNECT_DELAY_MS) };
            // Stopping inside the tick makes this a one-shot delay, so the progress timer is
            // started only once.
            _connectTimer.Tick += (s, e) =>
            {
                _connectTimer.Stop();
                SetIndicatorState(IndicatorState.Scanning);
                SetInstructionText("DETECTING SIGNAL", "Scanning for PBK-STD device signal...");
                ShowProgressBar();
                StartProgressBar();
            };
            _connectTimer.Start();
        }

        /// <summary>
        /// Puts every field and visual the sequence touches back to its pre-connection value,
        /// including hiding the progress and countdown areas and zeroing the bar.
        /// </summary>
        private void ResetUI()
        {
            _progressValue = 0;
            _countdownValue = 3;
            _connected = false;
            _isBrakeEngaged = false;
            _isInSetupMode = false;

            SetIndicatorState(IndicatorState.Idle);

            ProgressStack.Visibility = Visibility.Collapsed;
            CountdownStack.Visibility = Visibility.Collapsed;
            ProgressFill.Width = 0;
            ProgressLabel.Text = "0%";
            InstructionGlow.Opacity = 0;
            GlowBrush.Color = Color.FromArgb(0x15, 0xEF, 0x53, 0x50);

            NextBtn.IsEnabled = true;
            BackBtn.IsEnabled = true;
        }

        private void ShowProgressBar()
        {
            ProgressStack.Visibility = Visibility.Visible;
        }

        private void StartProgressBar()
        {
            _progressTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(PROGRESS_INTERVAL) };
            _progressTimer.Tick += ProgressTimer_Tick;
            _progressTimer.Start();
        }

        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            // The clamp handles the last step overshooting. On tick 72 the value goes from 99.4 to
            // 100.8 and is held at 100, which also ends the timer below.
            _progressValue += PROGRESS_STEP;
            if (_progressValue >= 100)
                _progressValue = 100;

            double fillWidth = (_progressValue / 100) * PROGRESS_BAR_MAX;
            ProgressFill.Width = fillWidth;
            // The label truncates, so 99.4 shows as 99%.
            ProgressLabel.Text = $"{(int)_progressValue}%";

            if (_progressValue >= 100)
            {
                // Stopping the timer here prevents OnConnectionComplete from running more than
                // once.
                _progressTimer.Stop();
                ProgressStack.Visibility = Visibility.Collapsed;
                StopSpinner();
                OnConnectionComplete();
            }
        }

        private void OnConnectionComplete()
        {
            // Marks the device as connected, then shows SIGNAL FOUND and starts the countdown from
            // 3.
            _connected = true;

            SetIndicatorState(IndicatorState.SignalFound);
            SetInstructionText("DEVICE READY", "PBK-STD connected successfully.\nUse the button below to control parking brake.");

            var targetColor = Color.FromArgb(0x15, 0xEF, 0x53, 0x50);
            AnimateGlow(targetColor);

            NextBtn.IsEnabled = true;
            CountdownStack.Visibility = Visibility.Visible;
            _countdownValue = 3;
            ShowCountdownNumber(_countdownValue);
        }

        /// <summary>
        /// Each number pops a clone of CountdownPop, and the clone's completion shows the next
        /// number, so 3, 2 and 1 each appear once before READY. Cloning gives every step its own
        /// Completed handler instead of stacking handlers on the shared resource.
        /// </summary>
        private void ShowCountdownNumber(int number)
        {
            CountdownNumber.Text = number.ToString();
            var popAnim = (System.Windows.Media.Animation.Storyboard)FindResource("CountdownPop");
            var clone = popAnim.Clone();
            clone.Completed += (s, e) =>
            {
                _countdownValue--;
                if (_countdownValue > 0)
                {
                    ShowCountdownNumber(_countdownValue);
                }
                else
                {
                    CountdownStack.Visibility = Visibility.Collapsed;
                    SetIndicatorState(IndicatorState.Ready);
                    SetInstructionText("PARKING BRAKE READY",
                        "Device is ready. Click the button to engage or release the parking brake.\nThen click NEXT to proceed.");
                }
            };
            clone.Begin(this);
        }

        #endregion

        #region ── Parking Brake Control ──

        /// <summary>
        /// Sets the flag before updating the UI so the next click releases, then sends the command
        /// and shows the success overlay.
        /// </summary>
        private void EngageParkingBrake()
        {
            _isBrakeEngaged = true;

            // Update indicator state to ENGAGED
            SetIndicatorState(IndicatorState.Engaged);

            SetInstructionText("BRAKE ENGAGED", "Parking brake is active. Aircraft is secured.\nClick NEXT to continue.");

            SendBrakeCommand(true);

            // Show success overlay
            ShowSuccessOverlay(true);

            // Enable NEXT button
            NextBtn.IsEnabled = true;
        }

        /// <summary>
        /// Unlike engaging, releasing shows no success overlay.
        /// </summary>
        private void ReleaseParkingBrake()
        {
            _isBrakeEngaged = false;

            // Update indicator state to RELEASED
            SetIndicatorState(IndicatorState.Released);

            SetInstructionText("BRAKE RELEASED", "Parking brake is disengaged. Aircraft may roll.\nClick ENGAGE to set brake.");

            SendBrakeCommand(false);
        }

        private void SendBrakeCommand(bool engage)
        {
        }

        /// <summary>
        /// Expects the overlay's child to be a StackPanel with the title at index 1 and the
        /// subtitle at index 2. If the child is not a StackPanel, only the pop animation and
        /// auto-dismiss run.
        /// </summary>
        private void ShowSuccessOverlay(bool engaged)
        {
            var stack = SuccessOverlay.Child as StackPanel;
            if (stack != null)
            {
                var title = stack.Children[1] as TextBlock;
                var subtitle = stack.Children[2] as TextBlock;
                if (title != null) title.Text = engaged ? "PARKING BRAKE ENGAGED" : "PARKING BRAKE RELEASED";
                if (subtitle != null)
                    subtitle.Text = engaged
                        ? "Parking brake is now active."
                        : "Parking brake has been released.";
            }

            SuccessOverlay.IsHitTestVisible = true;
            var popAnim = (System.Windows.Media.Animation.Storyboard)FindResource("SuccessPop");
            popAnim.Begin(this);

            // Each call creates its own 1.5 s timer, so an overlay shown again within that time
            // can be hidden by the earlier call's timer.
            var dismissTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
            dismissTimer.Tick += (s, e) =>
            {
                dismissTimer.Stop();
                if (SuccessOverlay.IsHitTestVisible)
                {
                    SuccessOverlay.Opacity = 0;
                    SuccessOverlay.IsHitTestVisible = false;
                }
            };
            dismissTimer.Start();
        }

        /// <summary>
        /// Callable from any thread; Dispatcher.Invoke blocks the caller until the flag and visuals
        /// are updated on the UI thread. It mirrors the engage and release texts without sending a
        /// command or showing the overlay.
        /// </summary>
        public void UpdateParkingBrakeState(bool engaged)
        {
            Dispatcher.Invoke(() =>
            {
                _isBrakeEngaged = engaged;
                if (engaged)
                {
                    SetIndicatorState(IndicatorState.Engaged);
                    SetInstructionText("BRAKE ENGAGED", "Parking brake is active. Aircraft is secured.\nClick NEXT to continue.");
                }
                else
                {
                    SetIndicatorState(IndicatorState.Released);
                    SetInstructionText("BRAKE RELEASED", "Parking brake is disengaged. Aircraft may roll.\nClick ENGAGE to set brake.");
                }
                NextBtn.IsEnabled = true;
            });
        }

        /// <summary>
        /// A null or empty version shows a dash; otherwise the label reads "MSFS " followed by the
        /// version.
        /// </summary>
        public void UpdateFlightSim(string simVersion)
        {
            Dispatcher.Invoke(() =>
            {
                _flightSim = simVersion;
                SimLabel.Text = string.IsNullOrEmpty(simVersion) ? "—" : "MSFS " + simVersion;
            });
        }

        #endregion

        #region ── Cleanup ──

        /// <summary>
        /// Stops whichever timers exist and both storyboards. Each FindResource sits in its own try
        /// because it throws when a key cannot be found, and one failure should not skip the other
        /// stop.
        /// </summary>
        private void StopAllTimers()
        {
            _connectTimer?.Stop();
            _progressTimer?.Stop();
            _countdownTimer?.Stop();
            try { ((System.Windows.Media.Animation.Storyboard)FindResource("SpinnerRotate")).Stop(this); } catch { }
            try { ((System.Windows.Media.Animation.Storyboard)FindResource("PulseGlow")).Stop(this); } catch { }
        }

        #endregion
    }
}
