/*
 * Runs the MIP instrument orientation step. The intro button shows the main panel and starts a
 * 1200 ms timer; when it fires, the window is marked connected and the status text and glow
 * change. The three swap buttons each flip a persisted settings flag between 0 and 1, save the
 * settings at once and track the flip in MIPcounter. Back and Next stop the timers first. When
 * Settings.DeviceMenu is 1, either button only offers to close the window. Otherwise Back opens a
 * new TrimWheelOverlay, and Next opens ThrottleInFlightCalibrationOverlay and hides this window.
 * The public Update and SetConnected methods run their work through Dispatcher.Invoke, so they can
 * be called from other threads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RenneRia.Properties;

namespace RenneRia
{
    public partial class MIPOverlay : Window
    {
        private readonly Window _previousOverlay;

        /// <summary>
        /// Angles kept in the 0–359 range by NormalizeAngle; ResetUI sets them to zero.
        /// </summary>
        private int _altimeterRotation;
        private int _attitudeRotation;
        private int _airSpeedRotation;

        private const int RotationStep = 90;

        /// <summary>
        /// Read by the status-reset timer in SendRotationCommand to choose which text to restore.
        /// </summary>
        private bool _connected;
        private bool _rotationMade;

        /// <summary>
        /// Both are held in fields so StopAllTimers can halt them. Each stays null until the
        /// connect sequence runs.
        /// </summary>
        private DispatcherTimer _connectTimer;
        private Storyboard _pulseGlow;
        private string _flightSim = "—";
        /// <summary>
        /// Index 0 follows AsenReverse (attitude button), 1 follows AttenReverse (air speed
        /// button), 2 follows AltenReverse (altimeter button).
        /// </summary>
        int[] MIPcounter = new int[3];
        public MIPOverlay() : this(null) { }

        public MIPOverlay(Window previousOverlay)
        {
            InitializeComponent();
            _previousOverlay = previousOverlay;
        }

        #region Window lifecycle

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;

            // Next is enabled from the start, so moving on does not wait for any rotation.
            NextBtn.IsEnabled = true;

            var glow = (Storyboard)Resources["PulseGlow"];
            glow.Begin(this);
            
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion

        #region Panel flow

        /// <summary>
        /// Shows the main panel before the connect sequence, so its status texts are visible while
        /// "CONNECTING" is shown.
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

        /// <summary>
        /// The timers are stopped before the prompt. If the user answers No, the window stays open
        /// with the connect timer and glow already stopped.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?",
                        "Checklist Finished", MessageBoxButton.YesNo,
                        MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    Close();
                }
                return;
            }
            else
            {

                // Opens a fresh TrimWheelOverlay instead of reusing a stored window, and this one
                // is closed, not hidden.
                var previous = new TrimWheelOverlay();
                previous.Show();
                Close();
            }

        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();

            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?",
                        "Checklist Finished", MessageBoxButton.YesNo,
                        MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    Close();
                }
                return;
            }
            else
            {

                // Passing this lets the next overlay show this window again; hiding keeps its
                // state, including MIPcounter.
                var next = new ThrottleInFlightCalibrationOverlay(this);
                next.Show();
                Hide();
            }
        }
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "MIP Instrument Rotation Controls\n\n" +
                "ALTIMETER — Rotates the altimeter gauge display. Each press swaps the instrument by 90°.\n\n" +
                "ATTITUDE INDICATOR — Rotates the attitude indicator (artificial horizon).\n\n" +
                "AIR SPEED INDICATOR — Rotates the air speed gauge.\n\n" +
                "BACK — Returns to the previous panel.\n\n" +
                "NEXT — Proceeds to the next step (requires at least one rotation).\n\n" +
                "Use these controls to adjust instrument orientations for your cockpit setup.",
                "MIP Rotation Panel Help",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
        #endregion

        #region Instrument rotation controls

        /// <summary>
        /// Each press flips AltenReverse. Starting from 0 it becomes 1 and MIPcounter[2] goes 0→1;
        /// the next press sets it back to 0 and resets the counter to 0.
        /// </summary>
        private void AltimeterButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPressFeedback();

            _rotationMade = true;
            NextBtn.IsEnabled = true;

            if (Properties.Settings.Default.AltenReverse == 0)
            {

                Properties.Settings.Default.AltenReverse = 1;
                MIPcounter[2]++;
            }
            else
            {

                Properties.Settings.Default.AltenReverse = 0;

                MIPcounter[2] = 0;

            }
            // Saving on every press writes the flag to the user settings at once, so it outlasts
            // the window.
            Settings.Default.Save();

        }

        private void AttitudeButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPressFeedback();

            _rotationMade = true;
            NextBtn.IsEnabled = true;

            if (Properties.Settings.Default.AsenReverse == 0)
            {

                Properties.Settings.Default.AsenReverse = 1;
                MIPcounter[0]++;
            }
            else
            {

                Properties.Settings.Default.AsenReverse = 0;

                MIPcounter[0] = 0;

            }
            Settings.Default.Save();
        }

        private void AirSpeedButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPressFeedback();

            _rotationMade = true;
            NextBtn.IsEnabled = true;

            if (Properties.Settings.Default.AttenReverse == 0)
            {

                Properties.Settings.Default.AttenReverse = 1;
                MIPcounter[1]++;
            }
            else
            {

                Properties.Settings.Default.AttenReverse = 0;

                MIPcounter[1] = 0;

            }
            Settings.Default.Save();
        }
        #endregion

        #region Next step animation

        /// <summary>
        /// The timer stops itself in its Tick handler, so the window closes once, 1.5 s after the
        /// success text and green glow appear.
        /// </summary>
        private void ShowSuccessAndClose()
        {
            string prevTitle = StatusTitle.Text;
            string prevBody = StatusBody.Text;

            SetStatusText("ROTATION COMPLETE", "Instrument rotation settings saved.\nClosing panel...");
            AnimateGlow(Color.FromArgb(21, 76, 175, 80));

            var closeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
            closeTimer.Tick += (s, e) =>
            {
                closeTimer.Stop();
                StopAllTimers();
                Close();
            };
            closeTimer.Start();
        }
        #endregion

        #region Panel visibility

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
        #endregion

        #region Connect / connected state
        /// <summary>
        /// ResetUI runs first so every start begins disconnected with zeroed angles. Each call
        /// builds a new timer and replaces the one held in _connectTimer.
        /// </summary>
        private void BeginConnectSequence()
        {
            ResetUI();
            SetStatusText("CONNECTING", "Establishing link to MIP device.\nWaiting for instrument panel...");

            _connectTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1200) };
            // Stopping inside Tick makes OnDeviceLinked run only once per sequence.
            _connectTimer.Tick += (s, e) =>
            {
                _connectTimer.Stop();
                OnDeviceLinked();
            };
            _connectTimer.Start();
        }

        /// <summary>
        /// Restarts the PulseGlow storyboard that Window_Loaded began, and keeps a reference to it
        /// so StopAllTimers can stop it.
        /// </summary>
        private void OnDeviceLinked()
        {
            _connected = true;
            SetConnected(true);
            _pulseGlow = (Storyboard)FindResource("PulseGlow");
            _pulseGlow.Begin(this);
        }

        /// <summary>
        /// Every angle is normalized before display. For example, -90 gives -90 % 360 = -90, which
        /// plus 360 is 270, and 450 gives 90. Any nonzero result enables Next.
        /// </summary>
        public void UpdateInstrumentRotations(int altimeter, int attitude, int airspeed)
        {
            Dispatcher.Invoke(() =>
            {
                _altimeterRotation = NormalizeAngle(altimeter);
                _attitudeRotation = NormalizeAngle(attitude);
                _airSpeedRotation = NormalizeAngle(airspeed);

                AltimeterStatus.Text = $"Rotation: {_altimeterRotation}°";
                AttitudeStatus.Text = $"Rotation: {_attitudeRotation}°";
                AirSpeedStatus.Text = $"Rotation: {_airSpeedRotation}°";

                if (_altimeterRotation != 0 || _attitudeRotation != 0 || _airSpeedRotation != 0)
                {
                    _rotationMade = true;
                    NextBtn.IsEnabled = true;
                }
             

            });
        }
        public void UpdateFlightSim(string simVersion)
        {
            Dispatcher.Invoke(() =>
            {
                _flightSim = simVersion;
                // Null or empty shows a dash; otherwise the text is prefixed, so "1.2" shows as
                // "MSFS 1.2".
                SimLabel.Text = string.IsNullOrEmpty(simVersion) ? "—" : "MSFS " + simVersion;
            });
        }

        /// <summary>
        /// Invoke runs synchronously on the UI thread, so the texts are updated when the call
        /// returns. Only the connected branch enables Next; the disconnected one leaves it as it
        /// was.
        /// </summary>
        public void SetConnected(bool connected)
        {
            Dispatcher.Invoke(() =>
            {
                _connected = connected;

                if (connected)
                {
                    StatusTitle.Text = "CONNECTED";
                    StatusBody.Text = "MIP rotation controls are active.\nUse the SWAP buttons to cycle instrument orientations.\nThen click NEXT to proceed.";
                    // Alpha 21 of 255 gives a faint blue tint. The disconnected colour uses alpha
                    // 8, so that glow is almost transparent.
                    AnimateGlow(Color.FromArgb(21, 51, 102, 204));
                    NextBtn.IsEnabled = true;
                }
                else
                {
                    StatusTitle.Text = "DISCONNECTED";
                    StatusBody.Text = "Waiting for flight simulator connection.\nCheck MSFS and try again.";
                    AnimateGlow(Color.FromArgb(8, 255, 255, 255));
                }
            });
        }
        #endregion

        #region Serial communication

        /// <summary>
        /// Touches the controls directly, without the Dispatcher, so it must be called on the UI
        /// thread.
        /// </summary>
        private void SendRotationCommand(string instrument, int angle)
        {
            StatusTitle.Text = "COMMAND SENT";
            StatusBody.Text = $"{instrument.ToUpper()} rotated to {angle}°";

            // After 1.5 s the status reverts according to _connected as it is at that moment, not
            // when the command was shown.
            var resetTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
            resetTimer.Tick += (s, e) =>
            {
                resetTimer.Stop();
                if (_connected)
                {
                    StatusTitle.Text = "CONNECTED";
                    StatusBody.Text = "MIP rotation controls are active.\nUse the SWAP buttons to cycle instrument orientations.\nThen click NEXT to proceed.";
                }
                else
                {
                    StatusTitle.Text = "DISCONNECTED";
                    StatusBody.Text = "Waiting for flight simulator connection.\nCheck MSFS and try again.";
                }
            };
            resetTimer.Start();
        }
        #endregion

        #region UI helpers

        private void ShowPressFeedback()
        {
            Storyboard pop = (Storyboard)FindResource("ButtonPressPop");
            // Stopping first restarts the pop from the beginning when buttons are pressed in quick
            // succession.
            pop.Stop(this);
            pop.Begin(this);
        }

        private void SetStatusText(string title, string body)
        {
            StatusTitle.Text = title;
            StatusBody.Text = body;
        }

        private void AnimateGlow(Color targetColor)
        {
            // Neither animation sets From, so both start from the current colour and opacity,
            // which gives a smooth 0.4 s blend from any earlier state.
            var colorAnim = new ColorAnimation(targetColor, TimeSpan.FromSeconds(0.4));
            var fadeIn = new DoubleAnimation(1.0, TimeSpan.FromSeconds(0.4));

            GlowBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);
            StatusGlow.BeginAnimation(OpacityProperty, fadeIn);
        }

        private int NormalizeAngle(int angle)
        {
            // The C# remainder keeps the sign of the dividend, so negative input stays negative
            // here and is lifted by the next line.
            angle = angle % 360;
            if (angle < 0) angle += 360;
            return angle;
        }

        /// <summary>
        /// Clears both state flags and the three angles, shows zero rotation and no simulator,
        /// hides the glow, and leaves Next and Back enabled.
        /// </summary>
        private void ResetUI()
        {
            _connected = false;
            _rotationMade = false;
            _altimeterRotation = 0;
            _attitudeRotation = 0;
            _airSpeedRotation = 0;

            AltimeterStatus.Text = "Rotation: 0°";
            AttitudeStatus.Text = "Rotation: 0°";
            AirSpeedStatus.Text = "Rotation: 0°";
            SimLabel.Text = "—";
            StatusGlow.Opacity = 0;
            NextBtn.IsEnabled = true;
            BackBtn.IsEnabled = true;
        }

        /// <summary>
        /// The null checks cover a window closed before the connect sequence ever created the timer
        /// or stored the storyboard.
        /// </summary>
        private void StopAllTimers()
        {
            _connectTimer?.Stop();
            _pulseGlow?.Stop(this);
        }
        #endregion
    }
}
