/*
 * Guides the user through a rudder pedal calibration wizard and shows live, smoothed readings of
 * the yaw axis and both toe brakes. Raw values arrive through CommandBridge events and are turned
 * into 0–100 targets. A 16 ms render timer eases the displayed values, session min/max and bars
 * toward those targets. A 100 ms poll timer watches the active axis: once it has moved and then
 * held still, a 3-second countdown records the raw value and the step machine moves on (Center,
 * YawRight, YawLeft, ToeLeft, ToeRight, Done). First-time mode runs two passes and averages the
 * centre and rest readings before saving to application settings. Cleanup must run on close so the
 * event subscriptions and timers stop.
 */
using RenneRia.DeviceSettings;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RenneRia.ClassSettings
{
    public partial class RudderInFlightCalibrationOverlay : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// AdvanceStep defines the run order, not the order of this enum: Idle, Center, YawRight,
        /// YawLeft, ToeLeft, ToeRight, Done.
        /// </summary>
        private enum CalibStep { Idle, Center, YawLeft, YawRight, ToeLeft, ToeRight, Done }

        private CalibStep             _step;
        /// <summary>
        /// These start values are replaced before a run: the intro buttons, Window_Loaded's
        /// standard branch and HelpButton_Click all reset the pass to 1 before EnterMainPanel or
        /// the intro is shown.
        /// </summary>
        private int                   _currentPass   = 2;
        private bool                  _pass1Complete = true;
        private bool                  _isFirstTime;
        /// <summary>
        /// Holds the last whole second shown. CountdownTimer_Tick compares against it so the UI is
        /// redrawn only when the second changes.
        /// </summary>
        private int                   _countdownSeconds = COUNTDOWN_SECS;
        /// <summary>
        /// Set to true at the start of every step. While it is true, stillness is ignored until the
        /// axis has first moved, so a step cannot record the position it began in.
        /// </summary>
        private bool _waitingForMove = true;

        /// <summary>
        /// Raw captures for the current pass. Center fills the yaw centre and both brake rest
        /// values at once, and each later step fills one extreme.
        /// </summary>
        private int _centerYawRaw, _yawLeftValue, _yawRightValue;
        private int _toeLeftValue, _toeRightValue, _leftRestRaw, _rightRestRaw;
        /// <summary>
        /// Snapshot of pass 1 taken in HandleDone. Pass 2 averages only the centre and rest values
        /// with these; the extremes saved come from pass 2 alone.
        /// </summary>
        private int _p1CenterYaw, _p1YawLeft, _p1YawRight;
        private int _p1ToeLeft, _p1ToeRight, _p1LeftRest, _p1RightRest;
        /// <summary>
        /// Latest raw reading per axis, written by OnCalibValue and read by the poll logic and
        /// RecordAndAdvance.
        /// </summary>
        private int _lastYawRaw, _lastLeftRaw, _lastRightRaw;

        /// <summary>
        /// MOVE_THRESHOLD is a raw-unit distance from the step's reference; STILL_SPREAD is the
        /// largest tick-to-tick change still counted as still. STILL_TICKS at the 100 ms poll means
        /// about 3 s of stillness before the 3 s countdown starts, so a hold takes roughly 6 s.
        /// </summary>
        private const int MOVE_THRESHOLD = 150;
        private const int STILL_SPREAD   = 20;
        private const int STILL_TICKS    = 30;
        private void ScaleWindowToCurrentScreen()
        {
            // Get the screen the window is currently on
            var screen      = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            var screenArea  = screen.WorkingArea;

            double scaleX = screenArea.Width  / 1920.0;
            double scaleY = screenArea.Height / 1080.0;
            double scale  = Math.Min(scaleX, scaleY);

            // Clamp to reasonable bounds (never make it unusably small or huge)
            scale = Math.Max(0.65, Math.Min(scale, 1.5));
        }
        /// <summary>
        /// Poll state. _prevRaw is the previous tick's reading, _stillCount counts consecutive
        /// still ticks, and _countingDown stops still ticks from piling up while the countdown
        /// runs.
        /// </summary>
        private int  _prevRaw;
        private int  _stillCount;
        private bool _countingDown;
        /// <summary>
        /// Wall-clock start of the countdown. The remaining seconds are computed from it, not from
        /// the number of ticks.
        /// </summary>
        private DateTime _countdownStart;
        private const int COUNTDOWN_SECS = 3;

        /// <summary>
        /// Backing fields for the bound display properties, already rounded to whole numbers on the
        /// 0–100 scale.
        /// </summary>
        private double  _yawCur = 0, _yawMin = 0, _yawMax = 0;
        private double  _lCur   = 0, _lMin   = 0, _lMax   = 0;
        private double  _rCur   = 0, _rMin   = 0, _rMax   = 0;
        /// <summary>
        /// Session extremes of the smoothed values. They start at opposite limits so the first
        /// render tick sets both min and max.
        /// </summary>
        private double  _yawHi  = double.MinValue, _yawLo = double.MaxValue;
        private double  _lHi    = double.MinValue, _lLo   = double.MaxValue;
        private double  _rHi    = double.MinValue, _rLo   = double.MaxValue;

        /// <summary>
        /// Unipolar brake bars show 0 at or below this value, so resting jitter near zero leaves
        /// them empty.
        /// </summary>
        private const double UI_DZ = 3.0;
        /// <summary>
        /// Each 16 ms render tick moves the shown value 18% of the remaining gap. Example toward a
        /// target of 100 from 50: 50 → 59 → 66.38 …
        /// </summary>
        private const double EMA_ALPHA = 0.18;
        /// <summary>
        /// Smoothing starts with yaw at mid-scale 50 and the brakes at 0. ResetSessionTrackers
        /// restores these.
        /// </summary>
        private double _smoothYaw = 50, _smoothLeft = 0, _smoothRight = 0;
        private double _pendingYawCalib = 50, _pendingLeftCalib = 0, _pendingRightCalib = 0;

        /// <summary>
        /// _pollTimer runs only during an active step, _countdownTimer only during a countdown, and
        /// _renderTimer for the whole life of the window.
        /// </summary>
        private readonly DispatcherTimer _pollTimer;
        private readonly DispatcherTimer _countdownTimer;
        private readonly DispatcherTimer _renderTimer;
        /// <summary>
        /// Loaded from resources in Window_Loaded. The null-conditional calls cover any use before
        /// that.
        /// </summary>
        private Storyboard _sbYawL, _sbYawR, _sbToeL, _sbToeR, _sbPulse;

        System.Windows.Forms.Screen _targetScreen;

        /// <summary>
        /// Every setter raises PropertyChanged even when the value is the same, so bindings on
        /// DataContext = this refresh on each render tick.
        /// </summary>
        public double YawCurrentValue { get => _yawCur; set { _yawCur = value; OnPropertyChanged(); } }
        public double YawMinValue     { get => _yawMin; set { _yawMin = value; OnPropertyChanged(); } }
        public double YawMaxValue     { get => _yawMax; set { _yawMax = value; OnPropertyChanged(); } }
        public double LeftCurrentValue{ get => _lCur;   set { _lCur   = value; OnPropertyChanged(); } }
        public double LeftMinValue    { get => _lMin;   set { _lMin   = value; OnPropertyChanged(); } }
        public double LeftMaxValue    { get => _lMax;   set { _lMax   = value; OnPropertyChanged(); } }
        public double RightCurrentValue{get => _rCur;   set { _rCur   = value; OnPropertyChanged(); } }
        public double RightMinValue   { get => _rMin;   set { _rMin   = value; OnPropertyChanged(); } }
        public double RightMaxValue   { get => _rMax;   set { _rMax   = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters need not pass it.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));

        public RudderInFlightCalibrationOverlay()
        {
            InitializeComponent();
            DataContext = this;

            // These subscriptions are removed in Cleanup. Without that, the handlers would keep
            // running against a closed window.
            CommandBridge.RudderCalibrationValue += OnCalibValue;
            CommandBridge.SkipPanelCheckBox      += SkipPanelBox;
            CommandBridge.BackPanelCheckBox      += BackPanelBox;

            _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _pollTimer.Tick += PollTimer_Tick;

            _countdownTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _countdownTimer.Tick += CountdownTimer_Tick;

            // The render timer starts at once, so bars ease toward their targets even before a
            // step starts. The poll timer is started per step by ApplyStepUI.
            _renderTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            _renderTimer.Tick += RenderTimer_Tick;
            _renderTimer.Start();
        }

        /// <summary>
        /// Treats an external "Skip" command as the forward action for whatever is on screen.
        /// Dispatcher.Invoke runs it synchronously on the window's thread so the UI elements can be
        /// touched.
        /// </summary>
        private void SkipPanelBox(string command)
        {
            if (command != "Skip") return;

            Dispatcher.Invoke(() =>
            {
                if (IntroPanel.Visibility == Visibility.Visible)
                {
                    IntroNo_Click(null, null);
                }
                else if (_step == CalibStep.Done)
                {
                    NextButton_Click(null, null);
                }
                else if (_step == CalibStep.Idle)
                {
                    AdvanceStep();
                }
                else
                {
                    // During an active step this records the latest raw value at once, without
                    // waiting for movement, stillness or the countdown.
                    RecordAndAdvance();
                }
            });
        }

        /// <summary>
        /// Handles an external "Back" command the same way as the Back button, on the window's
        /// dispatcher.
        /// </summary>
        private void BackPanelBox(string command)
        {
            if (command != "Back") return;

            Dispatcher.Invoke(() =>
            {
                BackButton_Click(null, null);
            });
        }

        /// <summary>
        /// Applies the shared UI scale, starts the fade-in, caches the step storyboards, then uses
        /// two settings flags to choose whether to stay on the intro panel or go straight to the
        /// wizard.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var scale = OverlayManager.GetScale();

            var transform = UiScaleTransform as ScaleTransform;
            if (transform != null)
            {
                transform.ScaleX = scale;
                transform.ScaleY = scale;
            }

            _targetScreen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(this).Handle);

            ((Storyboard)Resources["FadeIn"]).Begin(this);

            _sbYawR  = (Storyboard)Resources["AnimYawRight"];
            _sbYawL  = (Storyboard)Resources["AnimYawLeft"];
            _sbToeL  = (Storyboard)Resources["AnimToeLeft"];
            _sbToeR  = (Storyboard)Resources["AnimToeRight"];
            _sbPulse = (Storyboard)Resources["PulseGlow"];

            var s = RenneRia.Properties.Settings.Default;
            // Never calibrated: the intro panel stays up and IntroYes_Click or IntroNo_Click
            // chooses the mode.
            if (!s.RudderHasCalibrated)
            {
                _isFirstTime = false;
                return;  // IntroPanel is already visible from XAML — stop here
            }

            // With the first-time flag stored, this branch sets pass fields but does not call
            // EnterMainPanel, so the intro panel also stays visible. Every branch leaves
            // _isFirstTime false; only IntroYes_Click sets it true.
            if (s.RudderIsFirstTimeCalib)
            {
                _isFirstTime   = false;
                _currentPass   = 1;
                _pass1Complete = true;
            }
            else
            {
                // Otherwise it goes straight to a standard single-pass run with live data visible.
                _isFirstTime   = false;
                _currentPass   = 1;
                _pass1Complete = false;
                EnterMainPanel();
            }
        }

        /// <summary>
        /// Called from HelpButton_Click. The intro wording depends on whether a calibration has
        /// been saved before.
        /// </summary>
        private void ShowIntroPanel()
        {
            IntroPanel.Visibility  = Visibility.Visible;
            MainPanel.Visibility   = Visibility.Collapsed;

            if (!RenneRia.Properties.Settings.Default.RudderHasCalibrated)
            {
                IntroQuestionText.Text = "Is this your first time calibrating your rudder?";
                IntroSubText.Text = "First-time calibration runs a guided 2-pass setup to ensure accurate axis ranges.";
            }
            else
            {
                IntroQuestionText.Text =
                    "Would you like to run a first-time 2-pass calibration,\n" +
                    "or a standard recalibrate?";
                IntroSubText.Text =
                    "2-pass runs blind first, then shows live data to verify accuracy.";
            }
        }

        /// <summary>
        /// Stores the first-time choice and starts two-pass mode at pass 1, where live data is
        /// hidden.
        /// </summary>
        private void IntroYes_Click(object sender, RoutedEventArgs e)
        {
            RenneRia.Properties.Settings.Default.RudderIsFirstTimeCalib = true;
            RenneRia.Properties.Settings.Default.Save();
            _isFirstTime   = true;
            _currentPass   = 1;
            _pass1Complete = false;
            EnterMainPanel();
        }

        /// <summary>
        /// Stores the standard choice and starts a single pass with live data visible.
        /// </summary>
        private void IntroNo_Click(object sender, RoutedEventArgs e)
        {
            RenneRia.Properties.Settings.Default.RudderIsFirstTimeCalib = false;
            RenneRia.Properties.Settings.Default.Save();
            _isFirstTime   = false;
            _currentPass   = 1;
            _pass1Complete = false;
            EnterMainPanel();
        }

        /// <summary>
        /// Opens the wizard at Idle. It resets the session trackers so the min/max shown cover only
        /// this run.
        /// </summary>
        private void EnterMainPanel()
        {
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility  = Visibility.Visible;

            WizardBtn.Content = _isFirstTime ? "▶   CALIBRATE" : "▶   CALIBRATE";

            // Stats are hidden only for first-time pass 1, the blind pass; pass 2 and standard
            // runs show them.
            bool showStats = !_isFirstTime || _currentPass == 2;
            SetStatsVisibility(showStats);

            PassIndicator.Visibility = _isFirstTime ? Visibility.Visible : Visibility.Collapsed;
            if (_isFirstTime) UpdatePassPills();

            _step = CalibStep.Idle;
            ResetSessionTrackers();
            ApplyStepUI();
        }

        private void SetStatsVisibility(bool visible)
        {
            var v = visible ? Visibility.Visible : Visibility.Collapsed;
            StatsHeaderRow.Visibility = v;
            YawRow.Visibility         = v;
            LeftRow.Visibility        = v;
            RightRow.Visibility       = v;
            StatsDivider.Visibility   = v;
        }

        /// <summary>
        /// Highlights the pill for the current pass. In pass 2, pass 1's pill takes a different
        /// colour and pass 2's label becomes fully opaque.
        /// </summary>
        private void UpdatePassPills()
        {
            if (_currentPass == 1)
            {
                Pass1Bg.Color = (Color)ColorConverter.ConvertFromString("#441565C0");
                Pass2Bg.Color = (Color)ColorConverter.ConvertFromString("#22FFFFFF");
                Pass2Label.Foreground = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0xFF, 0xFF));
            }
            else
            {
                Pass1Bg.Color = (Color)ColorConverter.ConvertFromString("#444CAF50");
                Pass2Bg.Color = (Color)ColorConverter.ConvertFromString("#441565C0");
                Pass2Label.Foreground = new System.Windows.Media.SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
        }

        /// <summary>
        /// Puts the extremes back at opposite limits and returns the smoothed and target values to
        /// neutral, so the display eases from rest.
        /// </summary>
        private void ResetSessionTrackers()
        {
            _yawHi = double.MinValue; _yawLo = double.MaxValue;
            _lHi   = double.MinValue; _lLo   = double.MaxValue;
            _rHi   = double.MinValue; _rLo   = double.MaxValue;

            _smoothYaw = 50;          _pendingYawCalib = 50;
            _smoothLeft = 0;          _pendingLeftCalib = 0;
            _smoothRight = 0;         _pendingRightCalib = 0;
        }

        /// <summary>
        /// Stops any step or countdown and goes back to the intro. Captured raw values are left as
        /// they are; the next EnterMainPanel resets the display state.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            _pollTimer.Stop();
            _countdownTimer.Stop();
            StopAllAnims();
            HideCountdownUI();
            _step          = CalibStep.Idle;
            _currentPass   = 1;
            _pass1Complete = false;
            ShowIntroPanel();
        }

        /// <summary>
        /// Only "Yaw", "Left" and "Right" are handled; other control names are ignored. BeginInvoke
        /// queues the update on the application dispatcher without blocking the sender.
        /// </summary>
        private void OnCalibValue(string control, int raw)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (control)
                {
                    case "Yaw":   _lastYawRaw   = raw; UpdateYawDisplay(raw);   break;
                    case "Left":  _lastLeftRaw  = raw; UpdateLeftDisplay(raw);  break;
                    case "Right": _lastRightRaw = raw; UpdateRightDisplay(raw); break;
                }
            }));
        }

        /// <summary>
        /// When a saved yaw extreme exists, it picks the side whose saved extreme is nearer the raw
        /// value and maps that half on its own scale: centre → 50, extreme → 0 or 100. Example:
        /// centre 2000, left 500, right 3600, raw 1250: the left side is nearer (750 vs 2350), so
        /// 50 + (−750)(−50)/(−1500) = 25.
        /// </summary>
        private void UpdateYawDisplay(int raw)
        {
            var s = RenneRia.Properties.Settings.Default;
            if (s.YawLeftRaw != 0 || s.YawRightRaw != 0)
            {
                bool useLeft = Math.Abs(raw - s.YawLeftRaw) < Math.Abs(raw - s.YawRightRaw);
                _pendingYawCalib = useLeft
                    ? Clamp(Remap(raw, s.YawCenter4, s.YawLeftRaw,  50, 0))
                    : Clamp(Remap(raw, s.YawCenter4, s.YawRightRaw, 50, 100));
            }
            else
            {
                // With no saved extremes, it maps raw linearly over 0–4095.
                _pendingYawCalib = Clamp(Remap(raw, 0, 4095, 0, 100));
            }
        }

        /// <summary>
        /// Picks a mapping in order. First the saved LeftMin/LeftMax, used only when they differ,
        /// so Remap never divides by zero. Then this run's recorded rest value up to 4095. Then the
        /// full 0–4095 range. Example: min 300, max 3300, raw 1800 → 50.
        /// </summary>
        private void UpdateLeftDisplay(int raw)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var s = RenneRia.Properties.Settings.Default;
                if (s.LeftMax != 0 && s.LeftMax != s.LeftMin)
                    _pendingLeftCalib = Clamp(Remap(raw, s.LeftMin, s.LeftMax, 0, 100));
                else if (_leftRestRaw > 0)
                    _pendingLeftCalib = Clamp(Remap(raw, _leftRestRaw, 4095, 0, 100));
                else
                    _pendingLeftCalib = Clamp(Remap(raw, 0, 4095, 0, 100));
            });
        }

        /// <summary>
        /// Same order as the left brake, using the right-side settings and rest value.
        /// </summary>
        private void UpdateRightDisplay(int raw)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var s = RenneRia.Properties.Settings.Default;
                if (s.RightMax != 0 && s.RightMax != s.RightMin)
                    _pendingRightCalib = Clamp(Remap(raw, s.RightMin, s.RightMax, 0, 100));
                else if (_rightRestRaw > 0)
                    _pendingRightCalib = Clamp(Remap(raw, _rightRestRaw, 4095, 0, 100));
                else
                    _pendingRightCalib = Clamp(Remap(raw, 0, 4095, 0, 100));
            });
        }

        /// <summary>
        /// Runs every 16 ms. It eases each axis toward its target, publishes rounded values,
        /// updates the session extremes and drives the bars.
        /// </summary>
        private void RenderTimer_Tick(object sender, EventArgs e)
        {
            _smoothYaw  += EMA_ALPHA * (_pendingYawCalib  - _smoothYaw);
            _smoothLeft += EMA_ALPHA * (_pendingLeftCalib - _smoothLeft);
            _smoothRight += EMA_ALPHA * (_pendingRightCalib - _smoothRight);

            YawCurrentValue   = RoundValue(_smoothYaw);
            LeftCurrentValue  = RoundValue(_smoothLeft);
            RightCurrentValue = RoundValue(_smoothRight);

            // Extremes follow the smoothed values, not the raw ones, so a single-sample spike that
            // the easing absorbs never counts as a min or max.
            if (_smoothYaw < _yawLo) { _yawLo = _smoothYaw; YawMinValue = RoundValue(_yawLo); }
            if (_smoothYaw > _yawHi) { _yawHi = _smoothYaw; YawMaxValue = RoundValue(_yawHi); }
            if (_smoothLeft < _lLo) { _lLo = _smoothLeft; LeftMinValue = RoundValue(_lLo); }
            if (_smoothLeft > _lHi) { _lHi = _smoothLeft; LeftMaxValue = RoundValue(_lHi); }
            if (_smoothRight < _rLo) { _rLo = _smoothRight; RightMinValue = RoundValue(_rLo); }
            if (_smoothRight > _rHi) { _rHi = _smoothRight; RightMaxValue = RoundValue(_rHi); }

            // Yaw uses paired bars split at mid-scale; each brake uses one bar that starts at
            // zero.
            DriveSymmetricBars(_smoothYaw, YawLeftBar, YawRightBar);
            DriveUnipolarBar(_smoothLeft, LeftBarB);
            DriveUnipolarBar(_smoothRight, RightBarB);
        }

        /// <summary>
        /// Runs every 100 ms during a step. Center first waits for any tick-to-tick change above
        /// STILL_SPREAD, then needs STILL_TICKS still ticks in a row. Other steps wait until the
        /// axis is more than MOVE_THRESHOLD from its reference, then apply the same stillness rule.
        /// Movement during a countdown cancels it and restarts the count.
        /// </summary>
        private void PollTimer_Tick(object sender, EventArgs e)
        {
            int raw = CurrentStepRaw();

            if (_step == CalibStep.Center)
            {
                // Movement here is the change since the last tick, not distance from a position,
                // so a slow steady drift under 20 per tick still counts as still.
                bool moving = AbsValue(raw - _prevRaw) > STILL_SPREAD;
                _prevRaw = raw;

                if (!_waitingForMove)
                {
                    if (moving)
                    {
                        if (_countingDown)
                        {
                            _countdownTimer.Stop();
                            _countingDown = false;
                            _countdownSeconds = COUNTDOWN_SECS;
                            HideCountdownUI();
                        }
                        _stillCount = 0;
                        ShowStatusOnly("Return to center and hold still…");
                        return;
                    }

                    // During the countdown, CountdownTimer_Tick does the recording; this tick only
                    // watches for movement that would cancel it.
                    if (_countingDown) return;

                    _stillCount++;
                    if (_stillCount >= STILL_TICKS)
                    {
                        StartCountdown();
                    }
                    return;
                }

                if (moving)
                {
                    _waitingForMove = false;
                    _stillCount = 0;
                    ShowStatusOnly("Return to center and hold still…");
                }
                return;
            }

            if (_waitingForMove)
            {
                // Example: yaw centre 2000, raw 2200 → 200 > 150, so the hold phase starts. For
                // the toe steps, the reference is the rest value taken in the Center step.
                int center = CurrentStepCenter();
                bool pastCenter = AbsValue(raw - center) > MOVE_THRESHOLD;
                if (pastCenter)
                {
                    _waitingForMove = false;
                    // Seeds the previous reading with the value that crossed the threshold, so the
                    // next stillness check compares against it and not a stale value.
                    _prevRaw        = raw;
                    _stillCount     = 0;
                    ShowStatusOnly("Hold still…");
                }
                return;
            }

            // From here on, pushing further or letting go counts as moving and resets the hold.
            bool isMoving = AbsValue(raw - _prevRaw) > STILL_SPREAD;
            _prevRaw = raw;

            if (isMoving)
            {
                if (_countingDown)
                {
                    _countdownTimer.Stop();
                    _countingDown    = false;
                    _countdownSeconds = COUNTDOWN_SECS;
                    HideCountdownUI();
                }
                _stillCount = 0;
                ShowStatusOnly("Hold still…");
                return;
            }

            if (_countingDown) return;

            _stillCount++;
            if (_stillCount >= STILL_TICKS)
                StartCountdown();
        }

        /// <summary>
        /// Yaw steps and Center read the yaw axis; each toe step reads its own brake. Idle and Done
        /// fall back to yaw.
        /// </summary>
        private int CurrentStepRaw() => _step switch
        {
            CalibStep.YawLeft   => _lastYawRaw,
            CalibStep.YawRight  => _lastYawRaw,
            CalibStep.Center    => _lastYawRaw,
            CalibStep.ToeLeft   => _lastLeftRaw,
            CalibStep.ToeRight  => _lastRightRaw,
            _                   => _lastYawRaw,
        };
        /// <summary>
        /// Reference point each step must move away from before a hold can count.
        /// </summary>
        private int CurrentStepCenter() => _step switch
        {
            CalibStep.YawLeft  => _centerYawRaw,
            CalibStep.YawRight => _centerYawRaw,
            CalibStep.ToeLeft  => _leftRestRaw,
            CalibStep.ToeRight => _rightRestRaw,
            _                  => _centerYawRaw,
        };

        /// <summary>
        /// Records the wall-clock start so CountdownTimer_Tick can compute the remaining seconds
        /// from real elapsed time.
        /// </summary>
        private void StartCountdown()
        {
            _countingDown    = true;
            _countdownSeconds = COUNTDOWN_SECS;
            _countdownStart  = System.DateTime.Now;
            ShowCountdownUI(COUNTDOWN_SECS);
            _countdownTimer.Start();
        }

        /// <summary>
        /// Example: 1.3 s elapsed → floor 1 → 2 remaining, shown once thanks to the equality check.
        /// At 3 s or more, remaining is 0, so the countdown stops and the value is recorded.
        /// Math.Max keeps a late tick from going negative.
        /// </summary>
        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            double elapsed  = (System.DateTime.Now - _countdownStart).TotalSeconds;
            int    remaining = Math.Max(0, COUNTDOWN_SECS - (int)Math.Floor(elapsed));

            if (remaining == _countdownSeconds) return;
            _countdownSeconds = remaining;

            if (remaining > 0)
            {
                ShowCountdownUI(remaining);
            }
            else
            {
                _countdownTimer.Stop();
                _countingDown = false;
                RecordAndAdvance();
            }
        }

        /// <summary>
        /// Saves the latest raw reading for the current step, then advances. Center captures three
        /// axes at once; Idle and Done record nothing.
        /// </summary>
        private void RecordAndAdvance()
        {
            switch (_step)
            {
                case CalibStep.Center:
                    _centerYawRaw = _lastYawRaw;
                    _leftRestRaw  = _lastLeftRaw;
                    _rightRestRaw = _lastRightRaw;
                    break;
                case CalibStep.YawLeft:  _yawLeftValue  = _lastYawRaw;  break;
                case CalibStep.YawRight: _yawRightValue = _lastYawRaw;  break;
                case CalibStep.ToeLeft:
                    _toeLeftValue = _lastLeftRaw;
                    LeftCheck.Visibility = Visibility.Visible;
                    break;
                case CalibStep.ToeRight:
                    _toeRightValue = _lastRightRaw;
                    RightCheck.Visibility = Visibility.Visible;
                    break;
            }

            AdvanceStep();
        }

        /// <summary>
        /// Stops both step timers and animations, then resets movement and stillness state so the
        /// next step starts waiting for movement. ApplyStepUI restarts polling for the new step.
        /// Done maps to itself.
        /// </summary>
        private void AdvanceStep()
        {
            _pollTimer.Stop();
            _countdownTimer.Stop();
            StopAllAnims();
            HideCountdownUI();

            _countingDown    = false;
            _waitingForMove = true;
            _stillCount      = 0;
            _prevRaw         = 0;

            _step = _step switch
            {
                CalibStep.Idle     => CalibStep.Center,
                CalibStep.Center   => CalibStep.YawRight,
                CalibStep.YawRight => CalibStep.YawLeft,
                CalibStep.YawLeft  => CalibStep.ToeLeft,
                CalibStep.ToeLeft  => CalibStep.ToeRight,
                CalibStep.ToeRight => CalibStep.Done,
                _                  => CalibStep.Done,
            };

            ApplyStepUI();
        }

        /// <summary>
        /// Clears the toe arrows and glows first, so each case only turns on what its step needs.
        /// </summary>
        private void ApplyStepUI()
        {
            ToeLeftArrow.Visibility  = Visibility.Collapsed;
            ToeRightArrow.Visibility = Visibility.Collapsed;
            LeftGlow.Opacity  = 0;
            RightGlow.Opacity = 0;

            // The Next button is enabled in every step; this only chooses its style.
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
                        InstructionBody.Text = "Press CALIBRATE to begin.\nFollow each step to set the full axis range.";

                    WizardBtn.Content = _isFirstTime
                        ? (_currentPass == 1 ? "▶   CALIBRATE — PASS 1" : "▶   CALIBRATE — PASS 2")
                        : "▶   CALIBRATE";
                    WizardBtn.IsEnabled = true;
                    SetBtnBlue();
                    ResetDots();
                    LeftCheck.Visibility  = Visibility.Collapsed;
                    RightCheck.Visibility = Visibility.Collapsed;
                    StopAllAnims();
                    HideCountdownUI();
                    break;

                case CalibStep.Center:
                    InstructionTitle.Text  = "WARM UP — MOVE PEDALS";
                    InstructionBody.Text   = "Release brakes fully.\nMove the pedals in any direction,\nthen return to center and hold still.";
                    WizardBtn.Content      = "Waiting for movement…";
                    WizardBtn.IsEnabled    = false;
                    LeftGlow.Opacity       = 0.3;
                    RightGlow.Opacity      = 0.3;
                    SetGlow("#1564B5F6");
                    ShowStatusOnly("Release brakes, move pedals freely, then return to center…");
                    _pollTimer.Start();
                    break;

                case CalibStep.YawRight:
                    InstructionTitle.Text  = "STEP 1 — YAW RIGHT";
                    InstructionBody.Text   = "Push pedals fully to the RIGHT,\nthen hold still.";
                    WizardBtn.Content      = "Waiting…";
                    WizardBtn.IsEnabled    = false;
                    SetDotActive(Dot1);
                    LeftGlow.Opacity       = 0.5;
                    RightGlow.Opacity      = 0.5;
                    SetGlow("#1564B5F6");
                    _sbYawL?.Begin(this, true);
                    _sbPulse?.Begin(this, true);
                    ShowStatusOnly("Push FULL RIGHT then hold still…");
                    _pollTimer.Start();
                    break;

                case CalibStep.YawLeft:
                    InstructionTitle.Text  = "STEP 2 — YAW LEFT";
                    InstructionBody.Text   = "Push pedals fully to the LEFT,\nthen hold still.";
                    WizardBtn.Content      = "Waiting…";
                    WizardBtn.IsEnabled    = false;
                    SetDotDone(Dot1); SetDotActive(Dot2);
                    LeftGlow.Opacity       = 0.5;
                    RightGlow.Opacity      = 0.5;
                    SetGlow("#1564B5F6");
                    _sbYawR?.Begin(this, true);
                    _sbPulse?.Begin(this, true);
                    ShowStatusOnly("Push FULL LEFT then hold still…");
                    _pollTimer.Start();
                    break;

                case CalibStep.ToeLeft:
                    InstructionTitle.Text  = "STEP 3 — LEFT TOE BRAKE";
                    InstructionBody.Text   = "Press the LEFT toe brake FULLY DOWN,\nthen hold still.";
                    WizardBtn.Content      = "Waiting…";
                    WizardBtn.IsEnabled    = false;
                    SetDotDone(Dot2); SetDotActive(Dot3);
                    ToeLeftArrow.Visibility = Visibility.Visible;
                    LeftGlow.Opacity        = 0.45;
                    SetGlow("#1581C784");
                    _sbToeL?.Begin(this, true);
                    _sbPulse?.Begin(this, true);
                    ShowStatusOnly("Press LEFT toe brake fully then hold still…");
                    _pollTimer.Start();
                    break;

                case CalibStep.ToeRight:
                    InstructionTitle.Text  = "STEP 4 — RIGHT TOE BRAKE";
                    InstructionBody.Text   = "Press the RIGHT toe brake FULLY DOWN,\nthen hold still.";
                    WizardBtn.Content      = "Waiting…";
                    WizardBtn.IsEnabled    = false;
                    SetDotDone(Dot3); SetDotActive(Dot4);
                    ToeRightArrow.Visibility = Visibility.Visible;
                    RightGlow.Opacity        = 0.45;
                    SetGlow("#15FFB74D");
                    _sbToeR?.Begin(this, true);
                    _sbPulse?.Begin(this, true);
                    ShowStatusOnly("Press RIGHT toe brake fully then hold still…");
                    _pollTimer.Start();
                    break;

                // Marks all dots done, gives the final dot its fill, then hands over to HandleDone
                // for saving or pass 2.
                case CalibStep.Done:
                    SetDotDone(Dot4); SetDotDone(DotDone);
                    DotDone.Fill = new System.Windows.Media.SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
                    HandleDone();
                    break;
            }
        }

        /// <summary>
        /// Three outcomes. First-time pass 1 snapshots the captures without saving and continues to
        /// pass 2. First-time pass 2 averages the centre and rest values with pass 1 and saves. A
        /// standard run saves directly.
        /// </summary>
        private void HandleDone()
        {
            if (_isFirstTime && _currentPass == 1)
            {
                _p1CenterYaw = _centerYawRaw;
                _p1YawLeft   = _yawLeftValue;
                _p1YawRight  = _yawRightValue;
                _p1ToeLeft   = _toeLeftValue;
                _p1ToeRight  = _toeRightValue;
                _p1LeftRest  = _leftRestRaw;
                _p1RightRest = _rightRestRaw;
                _pass1Complete = true;
                SuccessTitle.Text = "PASS 1 COMPLETE";
                SuccessBody.Text  = "Great! Now repeat the same motions\nwith live data visible.";
                ShowSuccessOverlay(StartPass2);
            }
            else if (_isFirstTime && _pass1Complete)
            {
                // Integer division truncates: for example, 2001 and 2004 give 2002.
                _centerYawRaw = (_centerYawRaw + _p1CenterYaw) / 2;
                _leftRestRaw  = (_leftRestRaw  + _p1LeftRest)  / 2;
                _rightRestRaw = (_rightRestRaw + _p1RightRest) / 2;
                SaveValues();
                SuccessTitle.Text = "CALIBRATION COMPLETE";
                SuccessBody.Text  = "Yaw, Left and Right axes registered.";
                ShowSuccessOverlay(ResetToIdle);
            }
            else
            {
                SaveValues();
                SuccessTitle.Text = "CALIBRATION COMPLETE";
                SuccessBody.Text  = "Yaw, Left and Right axes registered.";
                ShowSuccessOverlay(ResetToIdle);
            }
        }

        /// <summary>
        /// Starts pass 2 from Idle with stats shown. It does not call ResetSessionTrackers, so the
        /// min/max from pass 1 stay on screen. _pass1Complete stays true, so HandleDone takes the
        /// averaging branch next.
        /// </summary>
        private void StartPass2()
        {
            _currentPass    = 2;
            _step           = CalibStep.Idle;
            _waitingForMove = true;
            _stillCount     = 0;
            _prevRaw        = 0;
            LeftCheck.Visibility  = Visibility.Collapsed;
            RightCheck.Visibility = Visibility.Collapsed;
            ResetDots();
            StopAllAnims();
            SetStatsVisibility(true);
            UpdatePassPills();
            ApplyStepUI();
        }

        /// <summary>
        /// Leaves first-time mode after a finished run, so a new run from this screen is a standard
        /// single pass with stats visible.
        /// </summary>
        private void ResetToIdle()
        {
            _step           = CalibStep.Idle;
            _currentPass    = 1;
            _pass1Complete  = false;
            _isFirstTime    = false;
            SetStatsVisibility(true);
            if (PassIndicator != null) PassIndicator.Visibility = Visibility.Collapsed;
            ApplyStepUI();
        }

        /// <summary>
        /// Stores the raw captures, then percent copies mapped over the full 0–4095 range. The int
        /// casts truncate: raw 2047 → 49.987 → 49. Save() persists everything at once.
        /// </summary>
        private void SaveValues()
        {
            var settings = RenneRia.Properties.Settings.Default;
            settings.YawCenter4   = _centerYawRaw;
            settings.YawLeftRaw   = _yawLeftValue;
            settings.YawRightRaw  = _yawRightValue;
            settings.LeftMin      = _leftRestRaw;
            settings.LeftMax      = _toeLeftValue;
            settings.RightMin     = _rightRestRaw;
            settings.RightMax     = _toeRightValue;

            RenneRia.Properties.Settings.Default.LeftBrakeMax  = (int)Remap(_toeLeftValue,  0, 4095, 0, 100);
            RenneRia.Properties.Settings.Default.LeftBrakeMin  = (int)Remap(_leftRestRaw,   0, 4095, 0, 100);
            RenneRia.Properties.Settings.Default.RightBrakeMax = (int)Remap(_toeRightValue, 0, 4095, 0, 100);
            RenneRia.Properties.Settings.Default.RightBrakeMin = (int)Remap(_rightRestRaw,  0, 4095, 0, 100);
            RenneRia.Properties.Settings.Default.YAWSliderMappedA = (float)Remap(_yawLeftValue,  0, 4095, 0, 100);
            RenneRia.Properties.Settings.Default.YAWSliderMappedB = (float)Remap(_yawRightValue, 0, 4095, 0, 100);
            RenneRia.Properties.Settings.Default.CenterYaw        = (int)Remap(_centerYawRaw,     0, 4095, 0, 100);
            RenneRia.Properties.Settings.Default.Save();
        }

        private double MinValue(double a, double b) => a < b ? a : b;
        private double MaxValue(double a, double b) => a > b ? a : b;

        /// <summary>
        /// Rounds half away from zero: 2.5 → 3 and −2.5 → −3.
        /// </summary>
        private int RoundValue(double value) => (int)(value + (value >= 0 ? 0.5 : -0.5));
        /// <summary>
        /// Also called with int differences, which widen to double.
        /// </summary>
        private double AbsValue(double value) => value < 0 ? -value : value;

        /// <summary>
        /// Reuses the countdown container as a plain status line by hiding its bar, ring and digit.
        /// </summary>
        private void ShowStatusOnly(string message)
        {
            CountdownContainer.Visibility = Visibility.Visible;
            CountdownText.Text            = message;
            CountdownBar.Visibility       = Visibility.Collapsed;
            CountdownRing.Visibility      = Visibility.Collapsed;
            CountdownDigit.Visibility     = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the seconds left on the digit, text and bar. The colour changes once one second or
        /// less remains.
        /// </summary>
        private void ShowCountdownUI(int seconds)
        {
            CountdownContainer.Visibility = Visibility.Visible;
            CountdownDigit.Text           = seconds.ToString();
            CountdownText.Text            = $"Recording in {seconds}…";
            CountdownBar.Value            = seconds;
            CountdownBar.Visibility       = Visibility.Visible;
            CountdownRing.Visibility      = Visibility.Visible;
            CountdownDigit.Visibility     = Visibility.Visible;

            var color = seconds <= 1
                ? Color.FromRgb(0x4C, 0xAF, 0x50)
                : Color.FromRgb(0xFF, 0xC1, 0x07);
            CountdownRing.BorderBrush     = new System.Windows.Media.SolidColorBrush(color);
            CountdownDigit.Foreground     = new System.Windows.Media.SolidColorBrush(color);
            CountdownBar.Foreground       = new System.Windows.Media.SolidColorBrush(color);
        }

        private void HideCountdownUI()
        {
            CountdownContainer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Toggles the JoystickMode setting, saves it and reports the new state.
        /// </summary>
        private void Open_Legacy(object sender, RoutedEventArgs e)
        {
            bool newState = !RenneRia.Properties.Settings.Default.JoystickMode;
            RenneRia.Properties.Settings.Default.JoystickMode = newState;
            RenneRia.Properties.Settings.Default.Save();
            System.Windows.MessageBox.Show(newState ? "Joystick mode enabled." : "Joystick mode disabled.",
                "Joystick Mode", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private bool _invertBrakes = false;

        /// <summary>
        /// Starts at 0 for each window instance and is not read from settings, so the first
        /// Swap_Axis_Brakes click in a window always sends 1.
        /// </summary>
        int toebrake = 0;

        private void Swap_Toe_Brakes(object sender, RoutedEventArgs e)
        {
            // The toggle is taken as the opposite of the stored SwapBrakesValue, so each click
            // flips the saved direction.
            _invertBrakes = RenneRia.Properties.Settings.Default.SwapBrakesValue == 0;
            // The setting is written back from DeviceData, so the stored and device values match.
            DeviceData.Instance.InvertBrakes = _invertBrakes ? 1 : 0;
            RenneRia.Properties.Settings.Default.SwapBrakesValue = (int)DeviceData.Instance.InvertBrakes;
            RenneRia.Properties.Settings.Default.Save();

            CommandBridge.RudderUISet(0);
            System.Windows.MessageBox.Show("Swapped Brakes.", "Swap", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Opens a different rudder calibration overlay through OverlayManager.
        /// </summary>
        private void Open_Sensitivity(object sender, RoutedEventArgs e) => OverlayManager.ShowWindow<RudderFlightCalibrationOverlay>();
        
        /// <summary>
        /// Sends 1 and 0 in turn on each click.
        /// </summary>
        private void Swap_Axis_Brakes(object sender, RoutedEventArgs e)
        {
            if(toebrake == 0)
            {
                toebrake = 1; 
                CommandBridge.SwapToeBrakesSend(toebrake);
            } else
            {
                toebrake = 0;
                CommandBridge.SwapToeBrakesSend(toebrake);
            }
            
            System.Windows.MessageBox.Show("Swapped Brakes.", "Swap", MessageBoxButton.OK, MessageBoxImage.Information);
        }


        /// <summary>
        /// Switches ToeSwap between 0 and 1; any nonzero value becomes 0.
        /// </summary>
        private void SwapButton_Click(object sender, RoutedEventArgs e)
        {
            RenneRia.Properties.Settings.Default.ToeSwap = RenneRia.Properties.Settings.Default.ToeSwap == 0 ? 1 : 0;
            RenneRia.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Starts the pop and fade-out storyboards together; the next action runs when the fade-out
        /// completes. The handler removes itself, so repeated calls never stack old continuations
        /// on the shared storyboard. Turning off hit-testing keeps the overlay from blocking
        /// clicks.
        /// </summary>
        private void ShowSuccessOverlay(Action afterAction)
        {
            SuccessOverlay.IsHitTestVisible = false;
            ((Storyboard)Resources["SuccessPop"]).Begin(this);
            var fadeOut = (Storyboard)Resources["SuccessFadeOut"];
            EventHandler handler = null;
            handler = (s, e) =>
            {
                fadeOut.Completed -= handler;
                SuccessOverlay.Opacity = 0; 
                afterAction?.Invoke();
            };
            fadeOut.Completed += handler;
            fadeOut.Begin(this);
        }

        /// <summary>
        /// Acts only at Idle; during a step the wizard button is disabled and steps advance through
        /// the poll logic.
        /// </summary>
        private void WizardActionButton_Click(object sender, RoutedEventArgs e)
        {
            if (_step == CalibStep.Idle)
            {
                AdvanceStep();
            }
        }

        /// <summary>
        /// When the DeviceMenu setting equals 1, it only closes; otherwise it opens
        /// ParkingBrakeOverlay before closing.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (RenneRia.Properties.Settings.Default.DeviceMenu == 1)
            {
                Close();
                return;
            }

            var prevWindow = new ParkingBrakeOverlay();
            prevWindow.Show();
            Close();
        }

        /// <summary>
        /// When the DeviceMenu setting equals 1, it only closes; otherwise it opens
        /// FuelTankSelectOverlay before closing.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (RenneRia.Properties.Settings.Default.DeviceMenu == 1)
            {
                Close();
                return;
            }

            var nextWindow = new FuelTankSelectOverlay();
            nextWindow.Show(); 
            Close();
        }

        private void SetNextButtonEnabled(bool done)
        {
            NextBtn.IsEnabled = true;
            if (done)
            {
                NextBtn.Background  = new LinearGradientBrush(Color.FromRgb(0x2E,0x7D,0x32), Color.FromRgb(0x1B,0x5E,0x20), 0);
                NextBtn.BorderBrush = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground  = new System.Windows.Media.SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
            else
            {
                NextBtn.Background  = new LinearGradientBrush(Color.FromRgb(0x15,0x65,0xC0), Color.FromRgb(0x0D,0x47,0xA1), 0);
                NextBtn.BorderBrush = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0x26, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground  = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0xB3, 0xFF, 0xFF, 0xFF));
            }
        }

        /// <summary>
        /// Besides stopping the storyboards, it puts the pedal scales, face offsets and instruction
        /// glow back to rest values, so no step's pose remains.
        /// </summary>
        private void StopAllAnims()
        {
            _sbYawL?.Stop(this);  _sbYawR?.Stop(this);
            _sbToeL?.Stop(this);  _sbToeR?.Stop(this);
            _sbPulse?.Stop(this);
            LeftPedalScale.ScaleY  = 1; LeftPedalScale.ScaleX  = 1;
            RightPedalScale.ScaleY = 1; RightPedalScale.ScaleX = 1;
            LeftFaceTY.Y  = 0;
            RightFaceTY.Y = 0;
            InstructionGlow.Opacity = 0;
        }

        private void SetBtnBlue()
        {
            WizardBtn.Background = new LinearGradientBrush(Color.FromRgb(0x15,0x65,0xC0), Color.FromRgb(0x0D,0x47,0xA1), 0);
            WizardBtn.IsEnabled  = true;
        }

        private void SetGlow(string hex)
        {
            GlowBrush.Color = (Color)ColorConverter.ConvertFromString(hex);
        }

        /// <summary>
        /// All dots share one fill brush and one stroke brush.
        /// </summary>
        private void ResetDots()
        {
            var inactive = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0x2B, 0xFF, 0xFF, 0xFF));
            Dot1.Fill = Dot2.Fill = Dot3.Fill = Dot4.Fill = DotDone.Fill = inactive;

            var stroke = new System.Windows.Media.SolidColorBrush(Color.FromArgb(0x44, 0xFF, 0xFF, 0xFF));
            Dot1.Stroke = Dot2.Stroke = Dot3.Stroke = Dot4.Stroke = DotDone.Stroke = stroke;
        }

        private static void SetDotActive(System.Windows.Shapes.Ellipse dot)
            => dot.Fill = new System.Windows.Media.SolidColorBrush(Color.FromRgb(0xFF, 0xC1, 0x07));

        private static void SetDotDone(System.Windows.Shapes.Ellipse dot)
        {
            var done = new System.Windows.Media.SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
            dot.Fill   = done;
            dot.Stroke = done;
        }

        /// <summary>
        /// Yaw between 47 and 53 empties both bars. Below 47 the low bar fills toward 0; above 53
        /// the high bar fills toward 100. Example: 23.5 → 100 − 23.5·100/47 = 50; 76.5 →
        /// 23.5·100/47 = 50.
        /// </summary>
        private void DriveSymmetricBars(double game, System.Windows.Controls.ProgressBar barLow, System.Windows.Controls.ProgressBar barHigh)
        {
            const double DZ_LOW = 47.0, DZ_HIGH = 53.0;
            if (game <= DZ_LOW)
            {
                barHigh.Value = 0;
                barLow.Value  = Clamp(Remap(game, 0, DZ_LOW, 100, 0));
            }
            else if (game >= DZ_HIGH)
            {
                barLow.Value  = 0;
                barHigh.Value = Clamp(Remap(game, DZ_HIGH, 100, 0, 100));
            }
            else
            {
                barLow.Value  = 0;
                barHigh.Value = 0;
            }
        }

        /// <summary>
        /// Values at or below UI_DZ show empty; larger values are clamped to 0–100.
        /// </summary>
        private void DriveUnipolarBar(double value, System.Windows.Controls.ProgressBar bar)
            => bar.Value = value <= UI_DZ ? 0.0 : Clamp(value);

        /// <summary>
        /// Lets the window be moved by dragging its surface.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) => DragMove();
        /// <summary>
        /// Close then raises OnClosed, so Cleanup runs twice on this path.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e) { Cleanup(); Close(); }
        protected override void OnClosed(System.EventArgs e) { Cleanup(); base.OnClosed(e); }

        /// <summary>
        /// Stops all three timers, unsubscribes from CommandBridge and resets animations. This must
        /// run before the window goes away so no handler keeps running.
        /// </summary>
        private void Cleanup()
        {
            _pollTimer?.Stop();
            _countdownTimer?.Stop();
            _renderTimer?.Stop();
            CommandBridge.RudderCalibrationValue -= OnCalibValue;
            CommandBridge.SkipPanelCheckBox       -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox       -= BackPanelBox;
            StopAllAnims();
        }

        /// <summary>
        /// Linear map from [i0,i1] to [o0,o1]; callers must keep i0 ≠ i1. Example: Remap(1024, 0,
        /// 4095, 0, 100) ≈ 25.006.
        /// </summary>
        private static double Remap(double v, double i0, double i1, double o0, double o1)
            => o0 + (v - i0) * (o1 - o0) / (i1 - i0);
        /// <summary>
        /// Limits a value to the 0–100 display range.
        /// </summary>
        private static double Clamp(double v)
            => v < 0 ? 0 : v > 100 ? 100 : v;
    }
}
