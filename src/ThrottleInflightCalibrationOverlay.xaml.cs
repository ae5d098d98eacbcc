/*
 * Runs a step-by-step calibration wizard for two analog levers, throttle and mixture, in a
 * draggable WPF window. Raw 0–4095 readings arrive through CommandBridge and are cached per axis,
 * then a 16 ms render timer smooths them with an exponential moving average to drive the bars and
 * session min/max figures. A 100 ms poll timer watches the axis for the current step and waits
 * first for a large move, then for three seconds of stillness, after which a countdown timer
 * records the raw reading and moves through Idle, ThrottleMin, ThrottleMax, MixtureMin, MixtureMax
 * and Done. First-time runs take two passes whose raw endpoints are averaged, and the results are
 * saved as 0–100 percentages to application settings. Panel Skip/Back commands and the Back/Next
 * buttons go through the same step logic, and Cleanup detaches the bridge handlers and stops the
 * timers before the window is left.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace RenneRia
{
    public partial class ThrottleInFlightCalibrationOverlay : Window, INotifyPropertyChanged
    {
        //  Window handle wrapper 

        private readonly Window _previousOverlay;

        //  Calibration state 

        private enum CalibStep { Idle, ThrottleMin, ThrottleMax, MixtureMin, MixtureMax, Done }
        /// <summary>
        /// _step decides which axis PollTimer_Tick samples, which endpoint RecordAndAdvance writes
        /// and what ApplyStepUI shows; only AdvanceStep moves it forward, while EnterMainPanel,
        /// StartPass2, ResetToIdle and the help handler put it back to Idle.
        /// </summary>
        private CalibStep _step = CalibStep.Idle;

        // True if this is the user's very first time and we are running the wizard
        private bool _isFirstTime = false;

        /// <summary>
        /// Recorded endpoints are raw readings, not percentages; SaveValues converts them with
        /// Remap, so raw 4095 saves as 100 and raw 2048 as about 50.01.
        /// </summary>
        private int _throttleMinValue = 0;
        private int _throttleMaxValue = 0;
        private int _mixtureMinValue = 0;
        private int _mixtureMaxValue = 0;

        // Pass 1 results (stored separately so Pass 2 can average them)
        private int _p1ThrottleMin = 0;
        private int _p1ThrottleMax = 0;
        private int _p1MixtureMin = 0;
        private int _p1MixtureMax = 0;

        // Which pass are we in? 1 = blind first pass, 2 = live-data verification pass
        private int _currentPass = 2; // 2 = standard recalibrate, live data visible from the start
        /// <summary>
        /// These start at 2 and true, but Window_Loaded and the intro handlers reassign both; only
        /// EnterMainPanel, ApplyStepUI, UpdatePassPills and HandleDone read them.
        /// </summary>
        private bool _pass1Complete = true;

        // Latest raw ADC values from the most recent packet
        private int _lastThrottleRaw = 0;
        /// <summary>
        /// Both raw caches are written only inside OnCalibValue's dispatcher callback, so the poll
        /// timer and RecordAndAdvance, which also run on the UI thread, always read the most recent
        /// packet.
        /// </summary>
        private int _lastMixtureRaw = 0;

        //  Stillness-detection thresholds 
        private const int MOVE_THRESHOLD = 150; // must cross this in one 100 ms tick
        /// <summary>
        /// Both thresholds compare consecutive 100 ms samples in raw units, so 150 is about 3.7% of
        /// the 0–4095 range and 20 about 0.5%.
        /// </summary>
        private const int STILL_SPREAD = 20;  // max raw variation to count as "still"
        /// <summary>
        /// A countdown starts after 30 quiet ticks in a row, so a settled lever waits about 3 s of
        /// stillness plus the 3 s countdown, roughly 6 s, before a value is recorded.
        /// </summary>
        private const int STILL_TICKS = 30;  // 100 ms  30 = 3 seconds

        // Stillness state machine
        private bool _waitingForMove = true;  // true = waiting for motion start; false = waiting to settle
        /// <summary>
        /// Holds the previous poll sample; AdvanceStep and StartPass2 reset it to 0, so a lever
        /// already resting above raw 150 counts as a move on the very first poll of a step.
        /// </summary>
        private int _prevRaw = 0;
        private int _stillCount = 0;
        /// <summary>
        /// While true, quiet poll ticks are ignored and only a change above STILL_SPREAD cancels
        /// the countdown.
        /// </summary>
        private bool _countingDown = false;
        /// <summary>
        /// Wall-clock start of the countdown; CountdownTimer_Tick derives the remaining seconds
        /// from it instead of counting ticks.
        /// </summary>
        private DateTime _countdownStart;
        /// <summary>
        /// Last whole-second value shown, so the countdown UI is refreshed only when that figure
        /// changes.
        /// </summary>
        private int _countdownSeconds = COUNTDOWN_SECS;
        private const int COUNTDOWN_SECS = 3;

        //  Timers 
        private readonly DispatcherTimer _pollTimer;       // 100 ms  stillness detection
        private readonly DispatcherTimer _countdownTimer;  // 100 ms  countdown display
        /// <summary>
        /// All three are DispatcherTimers, so every Tick handler runs on the UI thread, in order
        /// with the callbacks that OnCalibValue queues.
        /// </summary>
        private readonly DispatcherTimer _renderTimer;     // 16 ms  smooth animation

        //  Display values 

        private double _tCur, _tMin, _tMax;
        private double _mCur, _mMin, _mMax;

        /// <summary>
        /// Bindable 0–100 percentages; each setter raises PropertyChanged with its own name through
        /// CallerMemberName, and DataContext = this lets the XAML bind to them.
        /// </summary>
        public double ThrottleCurrentValue { get => _tCur; set { _tCur = value; OnPropertyChanged(); } }
        public double ThrottleMinValue { get => _tMin; set { _tMin = value; OnPropertyChanged(); } }
        public double ThrottleMaxValue { get => _tMax; set { _tMax = value; OnPropertyChanged(); } }
        public double MixtureCurrentValue { get => _mCur; set { _mCur = value; OnPropertyChanged(); } }
        public double MixtureMinValue { get => _mMin; set { _mMin = value; OnPropertyChanged(); } }
        public double MixtureMaxValue { get => _mMax; set { _mMax = value; OnPropertyChanged(); } }

        // Session low/high trackers used to auto-update Min/Max display
        private double _tHi = double.MinValue, _tLo = double.MaxValue;
        /// <summary>
        /// The trackers start at the opposite extremes so the first smoothed sample replaces both;
        /// ResetSessionTrackers restores these sentinels.
        /// </summary>
        private double _mHi = double.MinValue, _mLo = double.MaxValue;

        // EMA constants
        private const double EMA_ALPHA = 0.18;
        /// <summary>
        /// Each render tick moves the smoothed value 18% of the way to its target: going from 0
        /// toward 100 it reads 18 after one tick and 32.76 after two, and passes 90 after 12 ticks,
        /// about 0.2 s at 16 ms.
        /// </summary>
        private double _smoothThrottle = 0, _smoothMixture = 0;
        /// <summary>
        /// Latest 0–100 targets set by the display updaters; they are the only inputs the render
        /// tick smooths.
        /// </summary>
        private double _pendingThrottleCalib = 0, _pendingMixtureCalib = 0;

        //  Animations 
        private Storyboard? _sbPulse;

        //  Constructor 

        public ThrottleInFlightCalibrationOverlay() : this(null) { }

        /// <summary>
        /// Only the render timer starts here, so smoothing runs for the window's lifetime while
        /// polling waits for a lever step; the three bridge handlers added below are the same three
        /// Cleanup removes.
        /// </summary>
        public ThrottleInFlightCalibrationOverlay(Window? previousOverlay)
        {
            InitializeComponent();
            _previousOverlay = previousOverlay as Window;
            DataContext = this;

            _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _pollTimer.Tick += PollTimer_Tick;

            _countdownTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _countdownTimer.Tick += CountdownTimer_Tick;

            _renderTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            _renderTimer.Tick += RenderTimer_Tick;
            _renderTimer.Start();

            // CommandBridge is reached through its type name, so these subscriptions keep this
            // window referenced until Cleanup removes them; Back, Next, CloseButton and OnClosed
            // all call Cleanup.
            CommandBridge.ThrottleCalibrationValue += OnCalibValue;
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            CommandBridge.BackPanelCheckBox += BackPanelBox;
        }

        //  GS panel button handlers 

        private void SkipPanelBox(string command)
        {
            if (command != "Skip") return;
            // Dispatcher.Invoke runs the action on the UI thread and blocks the bridge caller
            // until it finishes. Skip acts by context: No on the intro, Next once Done, Start from
            // Idle, and in a lever step it records the current raw reading at once without waiting
            // for stillness.
            Dispatcher.Invoke(() =>
            {
                // If intro panel is visible, treat Skip as "No"
                if (IntroPanel.Visibility == Visibility.Visible)
                { IntroNo_Click(null, null); return; }

                if (_step == CalibStep.Done)
                { NextButton_Click(null, null); return; }

                if (_step == CalibStep.Idle)
                    AdvanceStep();
                else
                    RecordAndAdvance();
            });
        }

        private void BackPanelBox(string command)
        {
            // Only the exact string "Back" is acted on; it runs the same path as the Back button,
            // on the UI thread.
            if (command == "Back")
                Dispatcher.Invoke(() => BackButton_Click(null, null));
        }

        //  Cleanup 

        private void Cleanup()
        {
            // Can run twice on one exit: Back and CloseButton call it before Close, and OnClosed
            // then calls it again.
            _pollTimer?.Stop();
            _countdownTimer?.Stop();
            _renderTimer?.Stop();
            CommandBridge.ThrottleCalibrationValue -= OnCalibValue;
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            StopAllAnims();
        }

        //  Window loaded  settings check 

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;

            // NextBtn must always remain enabled.
            NextBtn.IsEnabled = true;

            // Pulse animation
            ((Storyboard)Resources["PulseGlow"]).Begin(this);

            // Three branches: a never-calibrated user stays on the intro panel that the XAML
            // already shows; an unfinished first-time wizard also stays on the intro with pass
            // state set to 1; anyone else goes straight to the main panel as a standard
            // recalibrate.
            var settings = RenneRia.Properties.Settings.Default;

            // First time user  has never completed a calibration
            if (!settings.ThrottleHasCalibrated)
            {
                // Pass state is left alone here; IntroYes or IntroNo sets pass 1 before the main
                // panel opens.
                _isFirstTime = true;
                return; // intro panel is already Visibility=Visible in XAML
            }

            // Returning user  check if they were mid-2-pass
            if (settings.ThrottleIsFirstTimeCalib)
            {
                // They started a first-time wizard but closed without finishing
                _isFirstTime = true;
                _currentPass = 1; // restart from pass 1
                _pass1Complete = false;
                return; // still show intro panel
            }

            // Standard recalibrate user  go straight to main panel
            _isFirstTime = false;
            _currentPass = 1;
            _pass1Complete = false;
            EnterMainPanel();
        }

        //  Intro panel handlers 

        private void ShowIntroPanel()
        {
            IntroPanel.Visibility = Visibility.Visible;
            MainPanel.Visibility = Visibility.Collapsed;

            var settings = RenneRia.Properties.Settings.Default;
            // The wording depends on ThrottleHasCalibrated, which SaveValues sets once a
            // calibration finishes.
            if (!settings.ThrottleHasCalibrated)
            {
                IntroQuestionText.Text = "Is this your first time calibrating your throttle?";
                IntroSubText.Text = "First-time calibration runs a guided 2-pass setup to ensure accurate throttle and mixture ranges.";
            }
            else
            {
                IntroQuestionText.Text = "Would you like to run a first-time 2-pass calibration,\nor a standard recalibrate?";
                IntroSubText.Text = "2-pass runs blind first, then shows live data to verify accuracy.";
            }
        }

        private void IntroYes_Click(object sender, RoutedEventArgs e)
        {
            var settings = RenneRia.Properties.Settings.Default;
            // The flag is saved before the wizard starts, so closing mid-wizard brings the user
            // back to the intro at pass 1 on the next load, through Window_Loaded.
            settings.ThrottleIsFirstTimeCalib = true;
            settings.Save();

            _isFirstTime = true;
            _currentPass = 1;
            _pass1Complete = false;

            EnterMainPanel();
        }

        private void IntroNo_Click(object sender, RoutedEventArgs e)
        {
            var settings = RenneRia.Properties.Settings.Default;
            // With the flag cleared and ThrottleHasCalibrated already true, an interrupted
            // standard run reopens straight into the main panel next time.
            settings.ThrottleIsFirstTimeCalib = false;
            settings.Save();

            _isFirstTime = false;
            _currentPass = 1;
            _pass1Complete = false;

            EnterMainPanel();
        }

        private void EnterMainPanel()
        {
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;

            // First-time users see Pass 1 presentation
            WizardBtn.Content = _isFirstTime ? "▶   CALIBRATE" : "▶   RECALIBRATE";

            // Hide stats during pass 1 (blind)
            bool showStats = !_isFirstTime || _currentPass == 2;
            // Stats rows are collapsed only for a first-time run in pass 1; StartPass2 and
            // ResetToIdle show them again.
            SetStatsVisibility(showStats);

            // Show pass indicator only for first-time/blind users
            PassIndicator.Visibility = _isFirstTime ? Visibility.Visible : Visibility.Collapsed;
            if (_isFirstTime) UpdatePassPills();

            // Wait for user input Do NOT auto-start
            _step = CalibStep.Idle;
            // Clears smoothing and the min/max sentinels so the session figures restart for this
            // run.
            ResetSessionTrackers();
            ApplyStepUI();
        }

        private void SetStatsVisibility(bool visible)
        {
            var vis = visible ? Visibility.Visible : Visibility.Collapsed;
            StatsHeaderRow.Visibility = vis;
            ThrottleRow.Visibility = vis;
            MixtureRow.Visibility = vis;
            StatsDivider.Visibility = vis;
        }

        private void UpdatePassPills()
        {
            // Pass 1 lights pill 1 blue and dims pill 2's label; any other pass turns pill 1 green
            // and lights pill 2. The hex strings are ARGB, so a leading 44 is about 27% opacity.
            if (_currentPass == 1)
            {
                Pass1Bg.Color = (Color)ColorConverter.ConvertFromString("#441565C0");
                Pass2Bg.Color = (Color)ColorConverter.ConvertFromString("#22FFFFFF");
                Pass2Label.Foreground = new SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0xFF, 0xFF));
            }
            else
            {
                Pass1Bg.Color = (Color)ColorConverter.ConvertFromString("#444CAF50"); // green = done
                Pass2Bg.Color = (Color)ColorConverter.ConvertFromString("#441565C0");
                Pass2Label.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
        }

        private void ResetSessionTrackers()
        {
            _tHi = double.MinValue; _tLo = double.MaxValue;
            _mHi = double.MinValue; _mLo = double.MaxValue;
            // Zeroing both the smoothed and pending values drops the bars to 0 until the next
            // bridge packet arrives, after which the EMA climbs back to the lever position.
            _smoothThrottle = 0;
            _pendingThrottleCalib = 0;
            _smoothMixture = 0;
            _pendingMixtureCalib = 0;
        }

        //  Help Button Handler 
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Stop any active timers
            _pollTimer.Stop();
            _countdownTimer.Stop();
            StopAllAnims();
            HideCountdownUI();

            // Reset state
            _step = CalibStep.Idle;
            // Pass state returns to 1, but _isFirstTime, stats visibility and the pass pills are
            // left as they are, so the Idle text that ApplyStepUI shows follows the current
            // _isFirstTime.
            _currentPass = 1;
            _pass1Complete = false;
            ApplyStepUI();
        }

        //  BridgeNode value 

        private void OnCalibValue(string control, int raw)
        {
            // BeginInvoke queues the update without blocking the bridge caller; control names
            // other than "Throttle" and "Mixture" are ignored.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                switch (control)
                {
                    case "Throttle":
                        _lastThrottleRaw = raw;
                        UpdateThrottleDisplay(raw);
                        break;
                    case "Mixture":
                        _lastMixtureRaw = raw;
                        UpdateMixtureDisplay(raw);
                        break;
                }
            });
        }

        private void UpdateThrottleDisplay(int raw)
        {
            // Maps raw 0–4095 linearly to 0–100 and clamps it, so raw 2048 gives about 50.01 and
            // 5000 gives 100; the render tick then overwrites ThrottleCurrentValue with its
            // rounded EMA on its next tick.
            ThrottleCurrentValue = Clamp(Remap(raw, 0, 4095, 0, 100));
            _pendingThrottleCalib = ThrottleCurrentValue;
            // These fold the instant value into the displayed min and max; the render tick also
            // writes both from its smoothed trackers.
            ThrottleMinValue = MinValue(ThrottleMinValue, ThrottleCurrentValue);
            ThrottleMaxValue = MaxValue(ThrottleMaxValue, ThrottleCurrentValue);
        }
        private void UpdateMixtureDisplay(int raw)
        {
            // Same mapping as the throttle path, applied to the mixture axis.
            MixtureCurrentValue = Clamp(Remap(raw, 0, 4095, 0, 100));
            _pendingMixtureCalib = MixtureCurrentValue;
            MixtureMinValue = MinValue(MixtureMinValue, MixtureCurrentValue);
            MixtureMaxValue = MaxValue(MixtureMaxValue, MixtureCurrentValue);
        }

        private double MinValue(double a, double b) => a < b ? a : b;
        private double MaxValue(double a, double b) => a > b ? a : b;
        //  Render tick 

        private void RenderTimer_Tick(object? sender, EventArgs e)
        {
            // EMA step, for example smooth 40 and pending 60 gives 40 + 0.18 × 20 = 43.6, which is
            // shown as 44.
            _smoothThrottle += EMA_ALPHA * (_pendingThrottleCalib - _smoothThrottle);
            _smoothMixture += EMA_ALPHA * (_pendingMixtureCalib - _smoothMixture);

            ThrottleCurrentValue = Math.Round(_smoothThrottle);
            MixtureCurrentValue = Math.Round(_smoothMixture);

            // The extremes follow the smoothed value, not the raw readings, so a short spike that
            // the EMA has not caught up with does not set a new min or max.
            if (_smoothThrottle < _tLo) { _tLo = _smoothThrottle; ThrottleMinValue = Math.Round(_tLo); }
            if (_smoothThrottle > _tHi) { _tHi = _smoothThrottle; ThrottleMaxValue = Math.Round(_tHi); }
            if (_smoothMixture < _mLo) { _mLo = _smoothMixture; MixtureMinValue = Math.Round(_mLo); }
            if (_smoothMixture > _mHi) { _mHi = _smoothMixture; MixtureMaxValue = Math.Round(_mHi); }

            // The bars take the unrounded smoothed value; DriveUnipolarBar shows anything at or
            // below 3 as empty.
            DriveUnipolarBar(_smoothThrottle, ThrottleBarB);
            DriveUnipolarBar(_smoothMixture, MixtureBarB);
        }

        //  Stillness-detection timer

        private void PollTimer_Tick(object? sender, EventArgs e)
        {
            // Determine which axis we care about for this step
            int relevantRaw = CurrentStepRaw();

            // First phase: a single-tick jump above MOVE_THRESHOLD arms the stillness phase;
            // smaller changes only refresh _prevRaw, so a drift under 150 per 100 ms never counts
            // as a move.
            if (_waitingForMove)
            {
                // Throttle/Mixture step: wait for a big move first
                if (Math.Abs(relevantRaw - _prevRaw) > MOVE_THRESHOLD)
                {
                    _waitingForMove = false;
                    _prevRaw = relevantRaw;
                    _stillCount = 0;
                    ShowStatusOnly("Hold still…");
                }
                else
                {
                    _prevRaw = relevantRaw;
                }
                return;
            }

            // Now watching for stillness
            bool movedTooMuch = Math.Abs(relevantRaw - _prevRaw) > STILL_SPREAD;
            // Only consecutive samples are compared, so a change of 20 or less per tick counts as
            // still whatever the total drift.
            _prevRaw = relevantRaw;

            if (movedTooMuch)
            {
                // If we are counting down and the user moves, CANCEL it.
                // We want to record the value ONLY when the user has stopped.
                if (_countingDown)
                {
                    _countdownTimer.Stop();
                    _countingDown = false;
                    _countdownSeconds = COUNTDOWN_SECS; // Reset for next attempt
                    HideCountdownUI();
                }

                _stillCount = 0;
                ShowStatusOnly("Hold still…");
                return;
            }

            // If we are already counting down (no movement), do nothing, let the timer finish.
            if (_countingDown) return;

            // After 30 quiet ticks in a row, about 3 s, StartCountdown hands timing to the
            // countdown timer, while this timer keeps running to catch movement that cancels it.
            _stillCount++;

            if (_stillCount >= STILL_TICKS)
            {
                StartCountdown();
            }
        }

        private int CurrentStepRaw()
        {
            // Idle and Done fall back to the throttle reading; the poll timer is only started in
            // the four lever steps.
            return _step switch
            {
                CalibStep.ThrottleMin or CalibStep.ThrottleMax => _lastThrottleRaw,
                CalibStep.MixtureMin or CalibStep.MixtureMax => _lastMixtureRaw,
                _ => _lastThrottleRaw
            };
        }

        //  Countdown 

        private void StartCountdown()
        {
            _countingDown = true;
            // Shows 3 at once and stores 3, so ticks that still compute 3 remaining do nothing.
            _countdownSeconds = COUNTDOWN_SECS;
            _countdownStart = DateTime.Now;
            ShowCountdownUI(COUNTDOWN_SECS);
            _countdownTimer.Start();
        }

        private void CountdownTimer_Tick(object? sender, EventArgs e)
        {
            // Count how many full seconds have elapsed since the countdown started
            var elapsed = (int)Math.Floor((DateTime.Now - _countdownStart).TotalSeconds);
            // Example: 1.4 s after the start, elapsed floors to 1 and remaining is 2, so the
            // display changes once from 3 to 2; from 3.0 s on, remaining is clamped to 0 and the
            // value is recorded. A late tick can skip a shown digit.
            int remaining = Math.Max(0, COUNTDOWN_SECS - elapsed);

            if (remaining == _countdownSeconds)
                return; // second hasn't ticked over yet  do nothing

            _countdownSeconds = remaining;

            if (remaining > 0)
            {
                ShowCountdownUI(remaining);
            }
            else
            {
                _countdownTimer.Stop();
                _countingDown = false;
                // The value is recorded when the countdown ends, from the latest cached raw
                // reading, not an average over the still period.
                RecordAndAdvance();
            }
        }

        //  Record & advance 

        private void RecordAndAdvance()
        {
            // Stores the latest raw sample for the active step; from Idle or Done nothing is
            // recorded and AdvanceStep still runs, with Done staying Done.
            switch (_step)
            {
                case CalibStep.ThrottleMin: _throttleMinValue = _lastThrottleRaw; break;
                case CalibStep.ThrottleMax: _throttleMaxValue = _lastThrottleRaw; break;
                case CalibStep.MixtureMin: _mixtureMinValue = _lastMixtureRaw; break;
                case CalibStep.MixtureMax: _mixtureMaxValue = _lastMixtureRaw; break;
            }
            AdvanceStep();
        }

        private void AdvanceStep()
        {
            // Both step timers stop and the stillness state is cleared before _step changes, so
            // the new step starts by waiting for a fresh move; ApplyStepUI restarts polling for
            // lever steps.
            _pollTimer.Stop();
            _countdownTimer.Stop();
            StopAllAnims();
            HideCountdownUI();
            _countingDown = false;

            _waitingForMove = true;
            _stillCount = 0;
            _prevRaw = 0;

            _step = _step switch
            {
                CalibStep.Idle => CalibStep.ThrottleMin,
                CalibStep.ThrottleMin => CalibStep.ThrottleMax,
                CalibStep.ThrottleMax => CalibStep.MixtureMin,
                CalibStep.MixtureMin => CalibStep.MixtureMax,
                CalibStep.MixtureMax => CalibStep.Done,
                _ => CalibStep.Done
            };

            ApplyStepUI();
        }

        //  Apply UI for current step 

        private void ApplyStepUI()
        {
            // Next is enabled in every step; only its colour changes, green at Done and blue
            // otherwise.
            SetNextButtonEnabled(_step == CalibStep.Done);

            switch (_step)
            {
                case CalibStep.Idle:
                    InstructionTitle.Text = "CALIBRATION WIZARD";
                    if (_isFirstTime && _currentPass == 1)
                        InstructionBody.Text = "Pass 1 of 2 — Blind calibration.\nPress START and follow the steps.\nLive data is hidden for this pass.";
                    else if (_isFirstTime && _currentPass == 2)
                        InstructionBody.Text = "Pass 2 of 2 — Verification.\nRepeat the same motions.\nLive data is now visible.";
                    else
                        InstructionBody.Text = "Press RECALIBRATE to begin.\nFollow each step to set the full axis range.";
                    WizardBtn.Content = _isFirstTime ? (_currentPass == 1 ? "▶   CALIBRATE — PASS 1" : "▶   CALIBRATE — PASS 2") : "▶   RECALIBRATE";
                    WizardBtn.IsEnabled = true;
                    SetBtnBlue();
                    ResetDots();
                    StopAllAnims();
                    HideCountdownUI();
                    break;

                case CalibStep.ThrottleMin:
                    InstructionTitle.Text = "STEP 1 — THROTTLE IDLE";
                    InstructionBody.Text = "Pull the THROTTLE lever fully back\n(idle / minimum position), then hold still.";
                    WizardBtn.Content = "Waiting…";
                    WizardBtn.IsEnabled = false;
                    SetDotActive(Dot1);
                    SetGlow("#15FFB74D");
                    _sbPulse?.Begin(this, isControllable: true);
                    ShowStatusOnly("Pull THROTTLE to IDLE then hold still…");
                    // Starting the poll timer arms stillness detection for this step; WizardBtn
                    // stays disabled, so only stillness or a panel Skip can advance.
                    _pollTimer.Start();
                    break;

                case CalibStep.ThrottleMax:
                    InstructionTitle.Text = "STEP 2 — THROTTLE FULL";
                    InstructionBody.Text = "Push the THROTTLE lever fully forward\n(full power / maximum), then hold still.";
                    WizardBtn.Content = "Waiting…";
                    WizardBtn.IsEnabled = false;
                    SetDotDone(Dot1); SetDotActive(Dot2);
                    SetGlow("#15FFB74D");
                    _sbPulse?.Begin(this, isControllable: true);
                    ShowStatusOnly("Push THROTTLE to FULL then hold still…");
                    _pollTimer.Start();
                    break;

                case CalibStep.MixtureMin:
                    InstructionTitle.Text = "STEP 3 — MIXTURE LEAN";
                    InstructionBody.Text = "Pull the MIXTURE lever fully back\n(full lean / cut-off), then hold still.";
                    WizardBtn.Content = "Waiting…";
                    WizardBtn.IsEnabled = false;
                    SetDotDone(Dot2); SetDotActive(Dot3);
                    SetGlow("#1564B5F6");
                    _sbPulse?.Begin(this, isControllable: true);
                    ShowStatusOnly("Pull MIXTURE to FULL LEAN then hold still…");
                    _pollTimer.Start();
                    break;

                case CalibStep.MixtureMax:
                    InstructionTitle.Text = "STEP 4 — MIXTURE RICH";
                    InstructionBody.Text = "Push the MIXTURE lever fully forward\n(full rich), then hold still.";
                    WizardBtn.Content = "Waiting…";
                    WizardBtn.IsEnabled = false;
                    SetDotDone(Dot3); SetDotActive(Dot4);
                    SetGlow("#1564B5F6");
                    _sbPulse?.Begin(this, isControllable: true);
                    ShowStatusOnly("Push MIXTURE to FULL RICH then hold still…");
                    _pollTimer.Start();
                    break;

                case CalibStep.Done:
                    SetDotDone(Dot4); SetDotDone(DotDone);
                    DotDone.Fill = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
                    // HandleDone decides whether this Done ends pass 1 of a first-time run or is
                    // the final save.
                    HandleDone();
                    break;
            }
        }

        private void HandleDone()
        {
            // At the end of pass 1 the endpoints are set aside, and the success animation's
            // callback starts pass 2 instead of saving.
            if (_isFirstTime && _currentPass == 1)
            {
                // Pass 1 complete  store values, show success, then advance automatically
                _p1ThrottleMin = _throttleMinValue;
                _p1ThrottleMax = _throttleMaxValue;
                _p1MixtureMin = _mixtureMinValue;
                _p1MixtureMax = _mixtureMaxValue;
                _pass1Complete = true;

                SuccessTitle.Text = "PASS 1 COMPLETE";
                SuccessBody.Text = "Great! Now repeat the same motions\nwith live data visible.";
                ShowSuccessOverlay(() => StartPass2());
                return;
            }

            // Pass 2 complete (or returning user)  average with Pass 1 if first-time
            if (_isFirstTime && _pass1Complete)
            {
                // Integer average of the two passes, for example raws 100 and 151 give 125.
                _throttleMinValue = (_throttleMinValue + _p1ThrottleMin) / 2;
                _throttleMaxValue = (_throttleMaxValue + _p1ThrottleMax) / 2;
                _mixtureMinValue = (_mixtureMinValue + _p1MixtureMin) / 2;
                _mixtureMaxValue = (_mixtureMaxValue + _p1MixtureMax) / 2;
            }

            // Settings are written before the success overlay starts, so they are saved even if
            // the window closes during the animation.
            SaveValues();

            SuccessTitle.Text = "CALIBRATION COMPLETE";
            SuccessBody.Text = "Throttle and Mixture axes registered.";
            ShowSuccessOverlay(() => ResetToIdle());
        }

        private void StartPass2()
        {
            // Transition to pass 2: show stats, reset to idle, enable START button
            _currentPass = 2;
            // _isFirstTime and _pass1Complete stay set, so the next Done takes the averaging
            // branch.
            _step = CalibStep.Idle;
            _waitingForMove = true;
            _stillCount = 0;
            _prevRaw = 0;
            ResetDots();
            StopAllAnims();

            SetStatsVisibility(true);
            UpdatePassPills();

            ApplyStepUI();
            // Sit in Idle  user presses START when ready
        }

        private void ResetToIdle()
        {
            _step = CalibStep.Idle;
            _currentPass = 1;
            _pass1Complete = false;
            // After a full save the screen returns to a plain recalibrate Idle with the pass pills
            // hidden, so another run from here is a single-pass recalibrate.
            _isFirstTime = false;

            SetStatsVisibility(true);
            if (PassIndicator != null)
                PassIndicator.Visibility = Visibility.Collapsed;

            ApplyStepUI();
        }

        private void SaveValues()
        {
            var s = RenneRia.Properties.Settings.Default;
            // Settings hold percentages, not raw values: raw 0 saves 0 and raw 4095 saves 100.
            s.ThrottleMin = (float)Remap(_throttleMinValue, 0, 4095, 0, 100);
            s.ThrottleMax = (float)Remap(_throttleMaxValue, 0, 4095, 0, 100);
            s.MixtureMin = (float)Remap(_mixtureMinValue, 0, 4095, 0, 100);
            s.MixtureMax = (float)Remap(_mixtureMaxValue, 0, 4095, 0, 100);
            s.ThrottleHasCalibrated = true;
            // With this cleared and ThrottleHasCalibrated set, Window_Loaded opens the main panel
            // directly next time.
            s.ThrottleIsFirstTimeCalib = false; // wizard complete
            s.Save();
        }

        //  UI helpers between steps 

        private void ShowStatusOnly(string message)
        {
            // Reuses the countdown container for plain status text by hiding the bar, ring and
            // digit.
            CountdownContainer.Visibility = Visibility.Visible;
            CountdownText.Text = message;
            CountdownBar.Visibility = Visibility.Collapsed;
            CountdownRing.Visibility = Visibility.Collapsed;
            CountdownDigit.Visibility = Visibility.Collapsed;
        }

        private void ShowCountdownUI(int seconds)
        {
            CountdownContainer.Visibility = Visibility.Visible;
            CountdownDigit.Text = seconds.ToString();
            CountdownText.Text = $"Recording in {seconds}…";
            // The bar value is the seconds left, so it steps down 3, 2, 1 as the countdown runs.
            CountdownBar.Value = seconds;
            CountdownBar.Visibility = Visibility.Visible;
            CountdownRing.Visibility = Visibility.Visible;
            CountdownDigit.Visibility = Visibility.Visible;

            // Colour: amber when counting, green on last second
            var colour = seconds <= 1
                ? Color.FromRgb(0x4C, 0xAF, 0x50)
                : Color.FromRgb(0xFF, 0xC1, 0x07);
            CountdownRing.BorderBrush = new SolidColorBrush(colour);
            CountdownDigit.Foreground = new SolidColorBrush(colour);
            CountdownBar.Foreground = new SolidColorBrush(colour);
        }

        private void HideCountdownUI()
        {
            CountdownContainer.Visibility = Visibility.Collapsed;
        }

        private void ShowSuccessOverlay(Action afterAction)
        {
            // The overlay takes no clicks while it animates, so input passes through to the
            // controls below.
            SuccessOverlay.IsHitTestVisible = false;
            ((Storyboard)Resources["SuccessPop"]).Begin(this);

            // After a brief pause, fade out and call the callback
            var fadeOut = (Storyboard)Resources["SuccessFadeOut"];
            EventHandler? handler = null;
            handler = (s, e) =>
            {
                // The handler removes itself before running the callback, so a later run of the
                // same storyboard resource does not call this callback again.
                fadeOut.Completed -= handler;
                SuccessOverlay.Opacity = 0;
                afterAction?.Invoke();
            };
            fadeOut.Completed += handler;
            fadeOut.Begin(this);
        }

        //  Wizard button 

        private void WizardActionButton_Click(object sender, RoutedEventArgs e)
        {
            // Only starts a run from Idle; during steps the button is disabled, and after Done the
            // flow goes on through the success overlay callback.
            if (_step == CalibStep.Idle)
                AdvanceStep();
        }

        //  Back / Next 

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Cleanup runs first on both paths; with DeviceMenu set to 1 the window closes only on
            // OK, otherwise a new MIPOverlay is shown and this window closes.
            Cleanup();
            if (RenneRia.Properties.Settings.Default.DeviceMenu == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?",
                                    "Checklist Finished", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                    Close();
                return;
            }
            var mip = new MIPOverlay();
            mip.Show();
            Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            Cleanup();
            if (RenneRia.Properties.Settings.Default.DeviceMenu == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?",
                                    "Checklist Finished", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                    Close();
                return;
            }
            // This window is hidden, not closed, and passed to FlapsOverlay's constructor; Cleanup
            // has already detached its timers and bridge handlers.
            var flaps = new FlapsOverlay(this);
            flaps.Show();
            Hide();
        }

        //  Next button buttonStyleBlue   buttonStyleGreen at Done 

        private void SetNextButtonEnabled(bool done)
        {
            // Whatever the argument, the button stays enabled; done only picks the green or blue
            // styling. Alpha 38 is about 15% and 179 about 70% opacity.
            NextBtn.IsEnabled = true;
            if (done)
            {
                NextBtn.Background = new LinearGradientBrush(Color.FromRgb(0x2E, 0x7D, 0x32), Color.FromRgb(0x1B, 0x5E, 0x20), 0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
            else
            {
                NextBtn.Background = new LinearGradientBrush(Color.FromRgb(0x15, 0x65, 0xC0), Color.FromRgb(0x0D, 0x47, 0xA1), 0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(38, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground = new SolidColorBrush(Color.FromArgb(179, 0xFF, 0xFF, 0xFF));
            }
        }

        //  Visual helpers replicated from CalibrationOverlay.xaml.cs 

        private void StopAllAnims()
        {
            _sbPulse?.Stop(this);
            // Zeroing the glow's opacity hides it until an animation raises it again; SetGlow only
            // changes its colour.
            InstructionGlow.Opacity = 0;
        }
        private void SetBtnBlue()
        {
            WizardBtn.Background = new LinearGradientBrush(Color.FromRgb(0x15, 0x65, 0xC0), Color.FromRgb(0x0D, 0x47, 0xA1), 0);
            WizardBtn.IsEnabled = true;
        }
        private void SetGlow(string hex) => GlowBrush.Color = (Color)ColorConverter.ConvertFromString(hex);

        private void ResetDots()
        {
            var gray = new SolidColorBrush(Color.FromArgb(0x2B, 0xFF, 0xFF, 0xFF));
            var strk = new SolidColorBrush(Color.FromArgb(0x44, 0xFF, 0xFF, 0xFF));
            // One shared brush per colour goes to all five dots; SetDotActive and SetDotDone
            // assign new brushes, so changing one dot never recolours the others.
            Dot1.Fill = Dot2.Fill = Dot3.Fill = Dot4.Fill = DotDone.Fill = gray;
            Dot1.Stroke = Dot2.Stroke = Dot3.Stroke = Dot4.Stroke = DotDone.Stroke = strk;
        }

        private static void SetDotActive(Ellipse dot) =>
            dot.Fill = new SolidColorBrush(Color.FromRgb(0xFF, 0xC1, 0x07));

        private static void SetDotDone(Ellipse dot)
        {
            dot.Fill = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
            dot.Stroke = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
        }

        private void DriveUnipolarBar(double value, ProgressBar bar) =>
            bar.Value = value <= 3.0 ? 0 : Clamp(value);

        /// <summary>
        /// DragMove needs the left button held down, which this handler's event ensures.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();
        private void CloseButton_Click(object sender, RoutedEventArgs e) { Cleanup(); Close(); }

        protected override void OnClosed(EventArgs e) { Cleanup(); base.OnClosed(e); }

        //  Utilities 

        private static double Remap(double v, double i0, double i1, double o0, double o1) =>
            o0 + (v - i0) * (o1 - o0) / (i1 - i0);

        /// <summary>
        /// Remap above does no clamping, so this limits the display path to 0–100; NaN passes
        /// through unchanged because both comparisons are false.
        /// </summary>
        private static double Clamp(double v) => v < 0 ? 0 : v > 100 ? 100 : v;

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? n = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
