/*
 * Runs a timed, purely visual Hobbs meter calibration sequence in a WPF window, lets the user pick
 * the meter's power source, and writes a scaled runtime value. Pressing START shows the main panel
 * and starts a chain of steps: a one-shot connect timer, then a progress timer that fills the bar,
 * then a three-step countdown driven by storyboard completion, then a delayed success pop. No step
 * in the sequence reads the device; each advances on fixed timings. The steps share
 * `_progressValue`, `_countdownValue` and the timer fields, and every navigation handler calls
 * StopAllTimers before closing or hiding so no pending tick keeps updating the window. Going
 * forward hides this window and passes it to the next overlay; going back closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenneRia.DeviceSettings;

namespace RenneRia
{
    public partial class HobbsMeterCalibrationOverlay : Window
    {
        /// <summary>
        /// Window handed in by the caller; it is null when the parameterless constructor is used.
        /// </summary>
        private readonly Window _previousOverlay;

        // ── Timers ────────────────────────────────────────────────────────────
        private System.Windows.Threading.DispatcherTimer _connectTimer;
        /// <summary>
        /// A new instance is created on each StartProgressBar call; the field keeps only the latest
        /// one so StopAllTimers can reach it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _progressTimer;
        private System.Windows.Threading.DispatcherTimer _countdownTimer;

        // ── Progress ──────────────────────────────────────────────────────────
        private double _progressValue = 0;
        /// <summary>
        /// Percent added per progress tick. Going from 0 to 100 takes 72 ticks: after 71 ticks the
        /// value is 99.4, and the next tick gives 100.8, which is clamped to 100.
        /// </summary>
        private const double PROGRESS_STEP     = 1.4;
        /// <summary>
        /// Milliseconds between progress ticks, so the bar fills in about 72 × 40 = 2880 ms.
        /// </summary>
        private const double PROGRESS_INTERVAL = 40;
        /// <summary>
        /// Pause in milliseconds before scanning starts; the connect timer fires once after this
        /// interval.
        /// </summary>
        private const double CONNECT_DELAY_MS  = 900;
        /// <summary>
        /// Width of ProgressFill at 100%. At 50% the fill is 135 wide.
        /// </summary>
        private const double PROGRESS_BAR_MAX  = 270;

        // ── Indicator state ───────────────────────────────────────────────────
        private enum IndicatorState { Idle, Scanning, SignalFound, Calibrated }

        /// <summary>
        /// Chains to the main constructor with null, so no previous window is stored.
        /// </summary>
        public HobbsMeterCalibrationOverlay() : this(null) { }

        public HobbsMeterCalibrationOverlay(Window previousOverlay)
        {
            InitializeComponent();
            // XAML bindings resolve against the shared DeviceData instance, and
            // SaveHobbsButton_Click reads HobbsValue from that same instance.
            DataContext  = DeviceData.Instance;
            _previousOverlay = previousOverlay;
        }

        // ── Window lifecycle ──────────────────────────────────────────────────
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The same factor goes on both axes, so the layout scales evenly without distortion.
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;
            NextBtn.IsEnabled       = true;
            ((System.Windows.Media.Animation.Storyboard)Resources["PulseGlow"]).Begin(this);
        }

        /// <summary>
        /// DragMove needs the left button to be held down, which this handler guarantees. This lets
        /// the window be dragged from any area that child controls do not handle.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            => DragMove();

        // ── Intro → Main transition ───────────────────────────────────────────
        private void IntroStart_Click(object sender, RoutedEventArgs e)
        {
            // The main panel is shown before the sequence starts, so its spinner and instruction
            // text are already visible when they are set.
            ShowMainPanel();
            StartCalibrationSequence();
        }

        // ── Header / footer ───────────────────────────────────────────────────
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Timers are stopped first so that no tick or connect callback runs against a window
            // that is closing.
            StopAllTimers();
            this.Close();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            // When DeviceMenu is 1, the user is asked to confirm instead of being sent back.
            // Answering No keeps the window open, but the timers are already stopped, so the
            // sequence does not resume.
            if (RenneRia.Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show("Checklist is complete. Close this panel?",
                                             "Checklist Finished",
                                             MessageBoxButton.YesNo,
                                             MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes)
                    this.Close();
                return;
            }
            else
            {
                // Any other DeviceMenu value opens a fresh ELTOverlay and closes this window
                // rather than hiding it.
                ELTOverlay eltOverlay = new ELTOverlay();
                eltOverlay.Show();
                this.Close();
            }
                
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();

            if (RenneRia.Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show("Checklist is complete. Close this panel?",
                                             "Checklist Finished",
                                             MessageBoxButton.YesNo,
                                             MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes)
                    this.Close();
                return;
            }
            else
            {
                // Passing this to the next overlay and hiding, instead of closing, keeps this
                // window alive so the next overlay can refer back to it.
                G1000MFDCalibrationOverlay evspOverlay
                    = new G1000MFDCalibrationOverlay(this);
                evspOverlay.Show();
                this.Hide();
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Press START to begin the Hobbs meter calibration.\n\n" +
                "The calibration reads the engine-on signal from the HBM-STD device " +
                "and synchronizes runtime counters. No physical input is required.",
                "Hobbs Meter Calibration Help", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Stops the timers and animations, then moves on to the audio panel overlay while keeping
        /// this window hidden rather than closed.
        /// </summary>
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            AudioPanelCalibrationOverlay nextOverlay
                = new AudioPanelCalibrationOverlay(this);
            nextOverlay.Show();
            this.Hide();
        }

        // ── Panel visibility ──────────────────────────────────────────────────
        private void ShowIntroPanel()
        {
            IntroPanel.Visibility   = Visibility.Visible;
            MainPanel.Visibility    = Visibility.Collapsed;
            // Zero opacity together with no hit testing keeps the invisible success overlay from
            // catching clicks meant for the panel beneath it.
            SuccessOverlay.Opacity  = 0;
            SuccessOverlay.IsHitTestVisible = false;
        }

        private void ShowMainPanel()
        {
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility  = Visibility.Visible;
        }

        // ── Calibration sequence ──────────────────────────────────────────────
        private void StartCalibrationSequence()
        {
            // The reset comes first so a repeat run starts again from 0% and countdown 3, with the
            // indicator set back to Idle.
            ResetCalibrationUI();
            StartSpinner();

            SetInstructionText(
                "READING DEVICE",
                "Initializing Hobbs meter connection.\nPlease wait while calibration begins...");

            // A new timer is made on each run, and only the latest one is kept in the field.
            _connectTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(CONNECT_DELAY_MS)
            };

            _connectTimer.Tick += (s, e) =>
            {
                // The timer stops itself on the first tick. Otherwise it would fire every 900 ms
                // and start another progress timer each time.
                _connectTimer.Stop();

                SetIndicatorState(IndicatorState.Scanning);
                SetInstructionText("DETECTING SIGNAL",
                    "Scanning for engine-on pulse from HBM-STD device...");
                ShowProgressBar();
                StartProgressBar();
            };

            _connectTimer.Start();
        }

        private void ResetCalibrationUI()
        {
            _progressValue   = 0;
            // Countdown restarts at 3 so the next ShowCountdownNumber chain runs three steps.
            _countdownValue  = 3;

            SetIndicatorState(IndicatorState.Idle);
            ProgressStack.Visibility  = Visibility.Collapsed;
            CountdownStack.Visibility = Visibility.Collapsed;
            ProgressFill.Width        = 0;
            ProgressLabel.Text        = "0%";
            InstructionGlow.Opacity   = 0;
            // This tint matches the target that OnProgressComplete animates to, so that animation
            // changes only the glow's opacity and leaves its colour the same.
            GlowBrush.Color           = System.Windows.Media.Color.FromArgb(21, 0x64, 0xB5, 0xF6);
            NextBtn.IsEnabled         = true;
        }

        private void ShowProgressBar()
        {
            ProgressStack.Visibility = Visibility.Visible;
        }

        private void StartProgressBar()
        {
            _progressTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(PROGRESS_INTERVAL)
            };
            // Subscribed once per new timer instance, so each timer has exactly one handler.
            _progressTimer.Tick += ProgressTimer_Tick;
            _progressTimer.Start();
        }

        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            _progressValue += PROGRESS_STEP;
            // Clamps the overshoot from the last step, so the value never goes past 100 and the
            // fill never grows wider than PROGRESS_BAR_MAX.
            if (_progressValue >= 100) _progressValue = 100;

            double barWidth = (_progressValue / 100.0) * PROGRESS_BAR_MAX;
            ProgressFill.Width = barWidth;
            // The cast truncates rather than rounds, so 99.4 shows as "99%".
            ProgressLabel.Text = $"{(int)_progressValue}%";

            if (_progressValue >= 100)
            {
                // The timer is stopped before the completion step runs, so later ticks cannot
                // start the countdown again.
                _progressTimer.Stop();
                ProgressStack.Visibility = Visibility.Collapsed;
                StopSpinner();
                OnProgressComplete();
            }
        }

        private void OnProgressComplete()
        {
            SetIndicatorState(IndicatorState.SignalFound);
            SetInstructionText("SYNCING METER",
                "Engine signal detected. Synchronizing runtime counters...");
            // Fades the glow in and restarts the pulse animation behind the instruction text.
            AnimateGlow(System.Windows.Media.Color.FromArgb(21, 0x64, 0xB5, 0xF6));

            // Show countdown
            CountdownStack.Visibility = Visibility.Visible;
            _countdownValue = 3;
            // Starts the countdown chain. Each number's animation schedules the next number when
            // it finishes, so no separate countdown timer runs here.
            ShowCountdownNumber(_countdownValue);
        }

        private void ShowCountdownNumber(int number)
        {
            CountdownNumber.Text = number.ToString();
            // The shared resource is cloned so each number gets its own storyboard. Adding
            // Completed handlers to the shared one would make them pile up, and every later
            // completion would run all of them.
            var storyboard = ((System.Windows.Media.Animation.Storyboard)FindResource("CountdownPop"))
                                .Clone();

            storyboard.Completed += (s, e) =>
            {
                // With a start of 3, the numbers shown are 3, 2 and 1. After the pop for 1
                // finishes, the value reaches 0 and the success step runs.
                _countdownValue--;
                if (_countdownValue > 0)
                {
                    ShowCountdownNumber(_countdownValue);
                }
                else
                {
                    CountdownStack.Visibility = Visibility.Collapsed;
                    ShowSuccess();
                }
            };

            storyboard.Begin(this);
        }

        private void ShowSuccess()
        {
            SetIndicatorState(IndicatorState.Calibrated);
            
            // Animates the glow from its current blue tint to green over 0.4 s.
            AnimateGlow(System.Windows.Media.Color.FromArgb(0x15, 0x4C, 0xAF, 0x50));
            
            NextBtn.IsEnabled        = true;

            // Small delay then show success overlay
            var delayTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(350)
            };
            delayTimer.Tick += (s, e) =>
            {
                // Stopping on the first tick makes this timer run once.
                delayTimer.Stop();
                // Hit testing is turned on before the pop animation so the success overlay can
                // take clicks once it appears.
                SuccessOverlay.IsHitTestVisible = true;
                var storyboard =
                    (System.Windows.Media.Animation.Storyboard)FindResource("SuccessPop");
                storyboard.Begin(this);
            };
            delayTimer.Start();
        }

        // ── Indicator ─────────────────────────────────────────────────────────
        private void SetIndicatorState(IndicatorState state)
        {
            // Each state sets new brushes for the dot, ring stroke, ring fill and label. Idle and
            // Scanning look the same and differ only in the label text.
            switch (state)
            {
                case IndicatorState.Idle:
                    IndicatorDot.Fill  = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(85, 0xFF, 0xFF, 0xFF));
                    IndicatorRing.Stroke = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(68, 0xFF, 0xFF, 0xFF));
                    IndicatorRing.Fill   = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(24, 0xFF, 0xFF, 0xFF));
                    IndicatorLabel.Text  = "NO SIGNAL";
                    IndicatorLabel.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0x88, 0x88, 0x88));
                    break;

                case IndicatorState.Scanning:
                    IndicatorDot.Fill  = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(85, 0xFF, 0xFF, 0xFF));
                    IndicatorRing.Stroke = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(68, 0xFF, 0xFF, 0xFF));
                    IndicatorRing.Fill   = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(24, 0xFF, 0xFF, 0xFF));
                    IndicatorLabel.Text  = "SCANNING...";
                    IndicatorLabel.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0x88, 0x88, 0x88));
                    break;

                case IndicatorState.SignalFound:
                    IndicatorDot.Fill  = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(0xB0, 0x64, 0xB5, 0xF6));
                    IndicatorRing.Stroke = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(0x80, 0x64, 0xB5, 0xF6));
                    IndicatorRing.Fill   = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(24, 0x64, 0xB5, 0xF6));
                    IndicatorLabel.Text  = "SIGNAL FOUND";
                    IndicatorLabel.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0x64, 0xB5, 0xF6));
                    break;

                case IndicatorState.Calibrated:
                    IndicatorDot.Fill  = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0x4C, 0xAF, 0x50));
                    IndicatorRing.Stroke = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(0xB0, 0x4C, 0xAF, 0x50));
                    IndicatorRing.Fill   = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(24, 0x4C, 0xAF, 0x50));
                    IndicatorLabel.Text  = "CALIBRATED";
                    IndicatorLabel.Foreground = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0x4C, 0xAF, 0x50));
                    break;
            }
        }

        // ── Spinner ───────────────────────────────────────────────────────────
        private void StartSpinner()
        {
            SpinnerCanvas.Visibility = Visibility.Visible;
            ((System.Windows.Media.Animation.Storyboard)FindResource("SpinnerRotate")).Begin(this);
        }

        private void StopSpinner()
        {
            ((System.Windows.Media.Animation.Storyboard)FindResource("SpinnerRotate")).Stop(this);
            SpinnerCanvas.Visibility = Visibility.Collapsed;
        }

        // ── Instruction text ──────────────────────────────────────────────────
        private void SetInstructionText(string title, string body)
        {
            InstructionTitle.Text = title;
            InstructionBody.Text  = body;
        }

        private void AnimateGlow(System.Windows.Media.Color targetColor)
        {
            // With no From value, the colour animation starts from the brush's current colour and
            // moves to the target over 0.4 s.
            var animation = new System.Windows.Media.Animation.ColorAnimation(
                targetColor, TimeSpan.FromSeconds(0.4));
            GlowBrush.BeginAnimation(
                System.Windows.Media.SolidColorBrush.ColorProperty, animation);

            var fadeIn = new System.Windows.Media.Animation.DoubleAnimation(1,
                TimeSpan.FromSeconds(0.4));
            // Fades the instruction glow to full opacity over the same 0.4 s as the colour change.
            InstructionGlow.BeginAnimation(UIElement.OpacityProperty, fadeIn);
            
            ((System.Windows.Media.Animation.Storyboard)FindResource("PulseGlow")).Begin(this);
        }

        // ── Cleanup ───────────────────────────────────────────────────────────
        private void StopAllTimers()
        {
            // The null checks are needed because these fields stay null until the sequence creates
            // them, for example when Close is pressed before START.
            _connectTimer?.Stop();
            _progressTimer?.Stop();
            _countdownTimer?.Stop();
            // Any exception from looking up or stopping the storyboard is swallowed, so the
            // navigation handlers still go on to close or hide the window.
            try
            {
                ((System.Windows.Media.Animation.Storyboard)FindResource("SpinnerRotate")).Stop(this);
            }
            catch { }
            try
            {
                ((System.Windows.Media.Animation.Storyboard)FindResource("PulseGlow")).Stop(this);
            }
            catch { }
        }

        private void EnginePoweredButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the button for the mode not currently active stays enabled, so the same mode
            // cannot be chosen twice in a row.
            EnginePoweredBtn.IsEnabled = false; ElectricalPoweredBtn.IsEnabled = true;
            // Sends 1 through CommandBridge and saves HobbsSwitch = 1 at once, so the choice
            // outlasts the window.
            CommandBridge.HobbsFunctionSet(1); RenneRia.Properties.Settings.Default.HobbsSwitch = 1; RenneRia.Properties.Settings.Default.Save();
        }

        private void ElectricalPoweredButton_Click(object sender, RoutedEventArgs e)
        {
            EnginePoweredBtn.IsEnabled = true; ElectricalPoweredBtn.IsEnabled = false;
            // Mirrors the engine-powered handler: it sends 0, saves HobbsSwitch = 0 and swaps
            // which button is enabled.
            CommandBridge.HobbsFunctionSet(0); RenneRia.Properties.Settings.Default.HobbsSwitch = 0; RenneRia.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Shared by ResetCalibrationUI, OnProgressComplete and the storyboard completion handlers
        /// in ShowCountdownNumber; it counts down from 3 to 0.
        /// </summary>
        private int _countdownValue = 3;

        /// <summary>
        /// Keeps the last scaled value sent by SaveHobbsButton_Click.
        /// </summary>
        private float HobbsValue;

        private void SaveHobbsButton_Click(object sender, RoutedEventArgs e)
        {
            
            // Only negative values are rejected; zero passes and is sent as 0.
            if ((DeviceData.Instance.HobbsValue) >= 0 )
            {
                // The bound value is multiplied by 360 and cast to float. For example, 2.5 becomes
                // 900.
                HobbsValue = (float)((DeviceData.Instance.HobbsValue) * 360);
                // The scaled value is written under the key "HobbsValue" through the
                // SetDataRefManager instance.
                SetDataRefManager.Instance.SetDataRefValue("HobbsValue", HobbsValue);
            }
            else
            {
                MessageBox.Show("Invalid number. Please enter a valid value.");
            }
        }

        private void HobbsRuntimeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            
        }
    }

}
