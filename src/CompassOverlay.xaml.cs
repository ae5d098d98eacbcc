/*
 * A WPF calibration window that moves from an intro panel to a main panel, where a connect
 * sequence waits a fixed 1200 ms on a DispatcherTimer and then marks the compass link as made,
 * updating the status text and fading in a coloured glow. LEFT and RIGHT send direction-only
 * nudges through CommandBridge, while the slider writes the step size into
 * DeviceSettings.DeviceData. FINISH persists the calibration flag and sends the end message before
 * closing. UpdateFlightSim and SetConnected route their work through Dispatcher.Invoke, so they
 * can be called from non-UI threads. Close, Back and Finish all stop the connect timer and pulse
 * storyboard, and OnClosed stops them again.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RenneRia
{
    public partial class CompassOverlay : Window
    {
        private readonly Window _previousOverlay;
        private bool _connected = false;

        /// <summary>
        /// Created anew by each BeginConnectSequence and stopped by its own first tick;
        /// StopAllTimers also stops it if the window closes before that tick.
        /// </summary>
        private DispatcherTimer _connectTimer;
        /// <summary>
        /// Stays null until OnDeviceLinked stores the storyboard, which is why StopAllTimers uses a
        /// null-conditional call on it.
        /// </summary>
        private Storyboard _pulseGlow;

        // ─── State ────────────────────────────────────────────────
        private string _flightSim = "—";
        /// <summary>
        /// Starts at 1, the low end of the 1° to 10° range given in the help text, until the slider
        /// changes it.
        /// </summary>
        private int    _angleStep = 1;

        public CompassOverlay() : this(null) { }

        public CompassOverlay(Window previousOverlay)
        {
            InitializeComponent();
            _previousOverlay = previousOverlay;
        }

        // ─── Window ───────────────────────────────────────────────
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The same factor goes on both axes, so the whole layout scales evenly without
            // distortion.
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;
            // The Resources indexer only searches this window's own dictionary, unlike the
            // FindResource calls used later.
            var pulse = (System.Windows.Media.Animation.Storyboard)Resources["PulseGlow"];
            pulse.Begin(this);
        }

        /// <summary>
        /// DragMove lets the window be moved by dragging anywhere on it that passes the left-button
        /// press through.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            => DragMove();

        // ─── Intro panel ──────────────────────────────────────────
        private void IntroOpen_Click(object sender, RoutedEventArgs e)
        {
            // The main panel is shown first so the CONNECTING status text set by the sequence is
            // visible.
            ShowMainPanel();
            BeginConnectSequence();
        }

        // ─── Close / navigation ───────────────────────────────────
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            Close();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            // A DeviceMenu setting of 1 only asks for confirmation and closes on OK; any other
            // value opens G1000CalibrationOverlay in place of this window.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show("Checklist is complete. Close this panel?",
                    "Checklist Finished", MessageBoxButton.OKCancel, MessageBoxImage.Information);
                if (result == MessageBoxResult.OK) Close();
            }
            else
            {
                new G1000CalibrationOverlay().Show();
                Close();
            }
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is saved before the end message is sent, so the completed state is stored
            // on disk even if the send fails.
            Properties.Settings.Default.PreflightCalibration = 1;
            Properties.Settings.Default.Save();
            CommandBridge.PreflightCalibrationEndedSend("CalibrationHasEnded");
            StopAllTimers();
            Close();
        }

        // ─── Compass command buttons ───────────────────────────────
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the direction is sent; the step size reaches DeviceData.CompassMultiplier
            // separately, through the slider handler.
            CommandBridge.CompassNudgeSend("Left");
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            CommandBridge.CompassNudgeSend("Right");
        }

        private void AngleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast truncates toward zero, so a slider value of 3.7 becomes a step of 3.
            _angleStep = (int)e.NewValue;
            DeviceSettings.DeviceData.Instance.CompassMultiplier = _angleStep;
            StepValueLabel.Text = _angleStep.ToString();
        }

        // ─── Help ─────────────────────────────────────────────────
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Compass Calibration Panel\n\n" +
                "LEFT — Rotates the compass heading counter-clockwise by the " +
                "selected step amount\n\n" +
                "RIGHT — Rotates the compass heading clockwise by the " +
                "selected step amount\n\n" +
                "ANGLE STEP — Sets the rotation amount per button press (1° to 10°)\n\n" +
                "BACK — Returns to the previous panel\n\n" +
                "FINISH — Completes calibration and closes the panel\n\n" +
                "Ensure the CMP-STD device is connected before use.",
                "Compass Calibration Help",
                MessageBoxButton.OK, MessageBoxImage.Information
            );
        }

        // ─── Panel visibility ─────────────────────────────────────
        private void ShowIntroPanel()
        {
            IntroPanel.Visibility = Visibility.Visible;
            MainPanel.Visibility  = Visibility.Collapsed;
        }

        private void ShowMainPanel()
        {
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility  = Visibility.Visible;
        }

        // ─── Connect sequence ─────────────────────────────────────
        private void BeginConnectSequence()
        {
            ResetUI();
            SetStatusText("CONNECTING",
                "Establishing link to CMP-STD device.\nWaiting for compass controller...");

            _connectTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(1200)
            };
            // Stopping inside the first tick makes the timer fire once, so OnDeviceLinked runs a
            // single time per sequence.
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
            // FindResource searches up the element tree and throws if PulseGlow is not found.
            _pulseGlow = (System.Windows.Media.Animation.Storyboard)FindResource("PulseGlow");
            _pulseGlow.Begin(this);
        }

        // ─── Flight-sim label ─────────────────────────────────────
        public void UpdateFlightSim(string simVersion)
        {
            // Invoke blocks the calling thread until the UI thread has applied the update.
            Dispatcher.Invoke(() =>
            {
                _flightSim = simVersion;
                // A null or empty version shows a dash, while "2020" would show as "MSFS 2020".
                SimLabel.Text = string.IsNullOrEmpty(simVersion) ? "—" : "MSFS " + simVersion;
            });
        }

        // ─── Connected state ──────────────────────────────────────
        public void SetConnected(bool connected)
        {
            Dispatcher.Invoke(() =>
            {
                _connected = connected;
                if (connected)
                {
                    StatusTitle.Text = "CONNECTED";
                    StatusBody.Text  = "CMP-STD connected successfully.\nUse LEFT/RIGHT to adjust heading.";
                    // The low alpha value keeps the glow tint faint behind the status text.
                    AnimateGlow(Color.FromArgb(0x15, 0x4C, 0xAF, 0x50));
                }
                else
                {
                    StatusTitle.Text = "DISCONNECTED";
                    StatusBody.Text  = "Waiting for compass controller connection.\nCheck device and try again.";
                    AnimateGlow(Color.FromArgb(0x08, 255, 255, 255));
                }
            });
        }

        // ─── Button feedback ──────────────────────────────────────
        private void ShowPressFeedback()
        {
            var storyboard = (System.Windows.Media.Animation.Storyboard)FindResource("ButtonPressPop");
            // Stopping first makes a repeated press restart the pop animation from its beginning.
            storyboard.Stop(this);
            storyboard.Begin(this);
        }

        // ─── UI helpers ───────────────────────────────────────────
        private void SetStatusText(string title, string body)
        {
            StatusTitle.Text = title;
            StatusBody.Text  = body;
        }

        private void AnimateGlow(Color targetColor)
        {
            // The colour animation has no From value, so it starts from the brush's current colour
            // and runs for 0.4 s.
            GlowBrush.BeginAnimation(
                SolidColorBrush.ColorProperty,
                new ColorAnimation(targetColor, TimeSpan.FromSeconds(0.4)));

            // ResetUI set the opacity to 0 beforehand, so this makes the glow fade in over 0.4 s.
            StatusGlow.BeginAnimation(
                OpacityProperty,
                new DoubleAnimation(1, TimeSpan.FromSeconds(0.4)));
        }

        private void ResetUI()
        {
            // Clears the flag so each connect sequence starts from a disconnected state.
            _connected = false;
            StatusGlow.Opacity = 0;
        }

        private void StopAllTimers()
        {
            // Either member may still be null if the intro panel was never opened.
            _connectTimer?.Stop();
            _pulseGlow?.Stop(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            // This also covers a close through the title bar or the system menu, which skips the
            // button handlers.
            StopAllTimers();
            base.OnClosed(e);
        }
    }
}
