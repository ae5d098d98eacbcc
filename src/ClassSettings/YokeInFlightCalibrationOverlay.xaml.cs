/*
 * Runs a guided yoke calibration wizard for the roll and pitch axes and saves the captured ranges
 * to application settings. Raw samples in the 0–4095 range arrive through
 * CommandBridge.YokeCalibrationValue and are queued onto the UI thread, where they are kept as the
 * latest raw value per axis and turned into 0–100 targets. A 16 ms render timer eases the bound
 * display values toward those targets and tracks session extremes. Each wizard step uses a 100 ms
 * poll timer to wait for movement and then for stillness, after which a 3-second countdown records
 * the latest raw value and moves to the next step. At Done, first-time pass 1 snapshots its values
 * and starts pass 2; any other finish averages centers where a pass 1 exists and writes everything
 * to Settings. The event subscriptions made in the constructor are removed again by Cleanup.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using RenneRia.DeviceSettings;
using RenneRia.Properties;

namespace RenneRia.ClassSettings
{
    public partial class YokeInFlightCalibrationOverlay : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// AdvanceStep walks these states in declared order, and Done stays Done. Reaching Done
        /// makes ApplyStepUI call HandleDone.
        /// </summary>
        private enum CalibStep { Idle, Center, RollLeft, RollRight, PitchForward, PitchBack, Done }
        private CalibStep _step = CalibStep.Idle;

        /// <summary>
        /// When true, the run is two-pass: pass 1 hides live stats and pass 2 shows them.
        /// _currentPass is only ever 1 or 2.
        /// </summary>
        private bool _isFirstTime = true;
        /// <summary>
        /// Set only by HandleDone at the end of pass 1. The final save checks it before averaging
        /// centers.
        /// </summary>
        private bool _pass1Complete = false;
        private int _currentPass = 1;

        /// <summary>
        /// Center values come from the Center step. The extreme steps use them as the reference
        /// that the MOVE_THRESHOLD distance is measured from.
        /// </summary>
        private int _centerRollRaw, _centerPitchRaw;
        /// <summary>
        /// Raw readings captured by RecordAndAdvance for the current pass. SaveValues reads them at
        /// the end.
        /// </summary>
        private int _rollLeftValue, _rollRightValue;
        private int _pitchForwardValue, _pitchBackValue;
        /// <summary>
        /// Snapshot of pass 1 taken in HandleDone. Only the pass 1 centers feed into the final
        /// result, by averaging.
        /// </summary>
        private int _p1RollLeft, _p1RollRight, _p1PitchFwd, _p1PitchBack;
        private int _p1CenterRoll, _p1CenterPitch;

        // ── Live streaming raw values (0–4095) ───────────
        private int _lastRollRaw = 0;
        /// <summary>
        /// Written by OnCalibValue for every sample. The poll timer and RecordAndAdvance read them,
        /// so the recorded value is whichever sample arrived last before the countdown ended.
        /// </summary>
        private int _lastPitchRaw = 0;

        /// <summary>
        /// True at the start of every step, until the first qualifying movement is seen.
        /// </summary>
        private bool _waitingForMove = true;
        /// <summary>
        /// Raw distance from the captured center that counts as having left center in the extreme
        /// steps.
        /// </summary>
        private const int MOVE_THRESHOLD = 150;
        /// <summary>
        /// Largest tick-to-tick raw change that still counts as holding still.
        /// </summary>
        private const int STILL_SPREAD = 20;
        /// <summary>
        /// At the 100 ms poll interval, 30 still ticks come to about 3 seconds of holding before
        /// the countdown starts.
        /// </summary>
        private const int STILL_TICKS = 30;
        private int _prevRaw = 0;
        /// <summary>
        /// _prevRaw is the previous poll sample used for the spread check. _stillCount holds the
        /// consecutive still ticks.
        /// </summary>
        private int _stillCount = 0;

        private bool _countingDown = false;
        /// <summary>
        /// Holds the last whole-second value shown. CountdownTimer_Tick only updates the UI when
        /// the remaining whole seconds change.
        /// </summary>
        private int _countdownSeconds = COUNTDOWN_SECS;
        /// <summary>
        /// Wall-clock start of the countdown. Remaining time is derived from it rather than from
        /// counting timer ticks.
        /// </summary>
        private DateTime _countdownStart;
        private const int COUNTDOWN_SECS = 3;

        /// <summary>
        /// The poll timer is started only by ApplyStepUI for active steps. The countdown timer is
        /// started only by StartCountdown.
        /// </summary>
        private readonly DispatcherTimer _pollTimer;
        private readonly DispatcherTimer _countdownTimer;

        /// <summary>
        /// Backing fields for the bound 0–100 values. Each property setter raises PropertyChanged
        /// so the XAML bindings refresh.
        /// </summary>
        private double _rollCur, _rollMin, _rollMax;
        private double _pitchCur, _pitchMin, _pitchMax;
        public double RollCurrentValue { get => _rollCur; set { _rollCur = value; OnPropertyChanged(); } }
        public double RollMinValue { get => _rollMin; set { _rollMin = value; OnPropertyChanged(); } }
        public double RollMaxValue { get => _rollMax; set { _rollMax = value; OnPropertyChanged(); } }
        public double PitchCurrentValue { get => _pitchCur; set { _pitchCur = value; OnPropertyChanged(); } }
        public double PitchMinValue { get => _pitchMin; set { _pitchMin = value; OnPropertyChanged(); } }
        public double PitchMaxValue { get => _pitchMax; set { _pitchMax = value; OnPropertyChanged(); } }

        /// <summary>
        /// Running extremes of the smoothed values. They start at opposite limits so the first
        /// render tick sets both, and EnterMainPanel resets them.
        /// </summary>
        private double _rHi = double.MinValue, _rLo = double.MaxValue;
        private double _pHi = double.MinValue, _pLo = double.MaxValue;

        private const double UI_DZ = 3.0;
        private const double CLAMP = 5.0;
        /// <summary>
        /// Each 16 ms render tick moves the shown value 18% of the remaining gap. For example, from
        /// 50 toward a target of 100 the first tick gives 59, and after 11 ticks about 11% of the
        /// gap remains, roughly 180 ms.
        /// </summary>
        private const double EMA_ALPHA = 0.18;
        /// <summary>
        /// Smoothed values and their targets start at 50, the center, so both direction bars start
        /// empty.
        /// </summary>
        private double _smoothRoll = 50.0, _smoothPitch = 50.0;
        private double _pendingRollCalib = 50.0, _pendingPitchCalib = 50.0;
        private readonly DispatcherTimer _renderTimer;

        /// <summary>
        /// These are looked up in Window_Loaded and stay null until then, which is why every use
        /// goes through ?.
        /// </summary>
        private Storyboard _sbRollL, _sbRollR, _sbPitchFwd, _sbPitchBack;
        private Storyboard _sbPulse;

        private bool _invertRoll = false, _invertPitch = false;

        /// <summary>
        /// The CommandBridge handlers attached here are detached in Cleanup. The render timer
        /// starts immediately and runs regardless of the wizard step, so live values move even at
        /// Idle.
        /// </summary>
        public YokeInFlightCalibrationOverlay()
        {
            InitializeComponent();
            DataContext = this;
            CommandBridge.YokeCalibrationValue += OnCalibValue;
            CommandBridge.SkipPanelCheckBox += SkipPanelBox;
            CommandBridge.BackPanelCheckBox += BackPanelBox;

            // Poll and countdown timers share the 100 ms interval but are only started when a step
            // or countdown needs them.
            _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _pollTimer.Tick += PollTimer_Tick;
            _countdownTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _countdownTimer.Tick += CountdownTimer_Tick;

            _renderTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
            _renderTimer.Tick += RenderTimer_Tick;
            _renderTimer.Start();
        }

        /// <summary>
        /// Applies the overlay scale, notifies the device side with YokeUISet(1), starts the
        /// fade-in and resolves the storyboards before any step can use them.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;

            CommandBridge.YokeUISet(1);

            ((Storyboard)Resources["FadeIn"]).Begin(this);

            _sbRollL = (Storyboard)Resources["AnimRollLeft"];
            _sbRollR = (Storyboard)Resources["AnimRollRight"];
            _sbPitchFwd = (Storyboard)Resources["AnimPitchForward"];
            _sbPitchBack = (Storyboard)Resources["AnimPitchBack"];
            _sbPulse = (Storyboard)Resources["PulseGlow"];

            // Only the branch for a calibrated device with no pending first-time run enters the
            // main panel directly. The other two branches only set the pass flags.
            var s = Settings.Default;
            if (!s.HasCalibrated)
            {
                _isFirstTime = true;
            }
            else if (s.IsFirstTimeCalib)
            {
                _isFirstTime = true;
                _currentPass = 1;
                _pass1Complete = false;
            }
            else
            {
                _isFirstTime = false;
                _currentPass = 1;
                _pass1Complete = false;
                EnterMainPanel();
            }
        }

        /// <summary>
        /// Shows the intro question with wording that depends on whether a calibration has ever
        /// been saved. In this code it is reached only from HelpButton_Click.
        /// </summary>
        private void ShowIntroPanel()
        {
            IntroPanel.Visibility = Visibility.Visible;
            MainPanel.Visibility = Visibility.Collapsed;
            if (!Settings.Default.HasCalibrated)
            {
                IntroQuestionText.Text = "Is this your first time calibrating your yoke?";
                IntroSubText.Text = "First-time calibration runs a guided 2-pass setup to ensure accurate axis ranges.";
            }
            else
            {
                IntroQuestionText.Text = "Would you like to run a first-time 2-pass calibration,\nor a standard recalibrate?";
                IntroSubText.Text = "2-pass runs blind first, then shows live data to verify accuracy.";
            }
        }

        /// <summary>
        /// Persists the two-pass choice before starting, so the setting survives a reload, then
        /// enters the main panel at pass 1.
        /// </summary>
        private void IntroYes_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.IsFirstTimeCalib = true; Settings.Default.Save();
            _isFirstTime = true; _currentPass = 1; _pass1Complete = false;
            EnterMainPanel();
        }

        /// <summary>
        /// Persists the single-pass choice and enters the main panel. SkipPanelBox also calls it
        /// when the intro is showing.
        /// </summary>
        private void IntroNo_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.IsFirstTimeCalib = false; Settings.Default.Save();
            _isFirstTime = false; _currentPass = 1; _pass1Complete = false;
            EnterMainPanel();
        }

        /// <summary>
        /// Switches to the main panel and returns the wizard to Idle. Live stats are hidden only
        /// for first-time pass 1.
        /// </summary>
        private void EnterMainPanel()
        {
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;
            WizardBtn.Content = _isFirstTime ? "▶   CALIBRATE" : "▶   CALIBRATE";

            bool showLive = !_isFirstTime || _currentPass == 2;
            SetStatsVisibility(showLive);
            PassIndicator.Visibility = _isFirstTime ? Visibility.Visible : Visibility.Collapsed;
            if (_isFirstTime) UpdatePassPills();

            _step = CalibStep.Idle;
            // Clearing the extremes makes min/max reflect only movements from this panel session
            // onward.
            _rHi = double.MinValue; _rLo = double.MaxValue;
            _pHi = double.MinValue; _pLo = double.MaxValue;
            // Smoothing restarts from center so stale targets from before do not carry into the
            // new run.
            _smoothRoll = 50.0; _pendingRollCalib = 50.0;
            _smoothPitch = 50.0; _pendingPitchCalib = 50.0;
            ApplyStepUI();                     // sets button to BLUE
        }

        private void SetStatsVisibility(bool visible)
        {
            var v = visible ? Visibility.Visible : Visibility.Collapsed;
            StatsHeaderRow.Visibility = v;
            RollRow.Visibility = v;
            PitchRow.Visibility = v;
            StatsDivider.Visibility = v;
        }

        /// <summary>
        /// In pass 1, pill 1 is blue and the pass 2 label is dimmed. In pass 2, pill 1 turns green
        /// and pill 2 takes the blue.
        /// </summary>
        private void UpdatePassPills()
        {
            if (_currentPass == 1)
            {
                Pass1Bg.Color = (Color)ColorConverter.ConvertFromString("#441565C0");
                Pass2Bg.Color = (Color)ColorConverter.ConvertFromString("#22FFFFFF");
                Pass2Label.Foreground = new SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0xFF, 0xFF));
            }
            else
            {
                Pass1Bg.Color = (Color)ColorConverter.ConvertFromString("#444CAF50");
                Pass2Bg.Color = (Color)ColorConverter.ConvertFromString("#441565C0");
                Pass2Label.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
        }

       

        /// <summary>
        /// Aborts any running step, including its countdown and animations, and returns to the
        /// intro. Values captured so far stay in the fields until a new run overwrites them.
        /// </summary>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            _pollTimer.Stop(); _countdownTimer.Stop();
            StopAllAnims(resetTransforms: true);
            HideCountdownUI();
            _step = CalibStep.Idle;
            _currentPass = 1; _pass1Complete = false;
            ShowIntroPanel();
        }

        // ════════════════════════════════════════════════════════
        //  YOKE: Live streaming input → UI render
        // ════════════════════════════════════════════════════════
        private void OnCalibValue(string control, int raw)
        {
            // The event may be raised off the UI thread, so the work is queued onto the
            // dispatcher. game is a linear 0–100 fallback; raw 2048 gives about 50.01. Control
            // names other than the two handled are ignored.
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                int mapped = (int)Remap(raw, 0, 4095, 100, 0);
                double game = Remap(raw, 0, 4095, 0, 100);

                switch (control)
                {
                    case "rollValue":
                        _lastRollRaw = raw;
                        UpdateRollDisplay(mapped, game);
                        break;

                    case "pitchValue":
                        _lastPitchRaw = raw;
                        UpdatePitchDisplay(mapped, game);
                        break;
                }
            });
        }

        /// <summary>
        /// With a saved range, the axis is split at the saved center. Below center,
        /// SmallestRoll..CenterRoll maps to 0..50; above it, CenterRoll..LargestRoll maps to
        /// 50..100. For example, with 500, 2000 and 3600, raw 1250 gives 25 and raw 2800 gives 75.
        /// </summary>
        private void UpdateRollDisplay(int mapped, double game)
        {
            var s = Settings.Default;

            double target;

            // A range is used only when Largest exceeds Smallest. Otherwise, for example before
            // any calibration, the linear value is used.
            if (s.LargestRoll > s.SmallestRoll)
            {
                int c = s.CenterRoll;
                double raw = _lastRollRaw;
                target = raw <= c
                    ? Clamp(Remap(raw, s.SmallestRoll, c, 0, 50))
                    : Clamp(Remap(raw, c, s.LargestRoll, 50, 100));
            }
            else
            {
                target = Clamp(game);
            }

            // Only the target is stored here. RenderTimer_Tick eases toward it and draws it.
            _pendingRollCalib = target;
        }

        /// <summary>
        /// Same piecewise mapping as roll, using the saved pitch bounds and CenterPitch.
        /// </summary>
        private void UpdatePitchDisplay(int mapped, double game)
        {
            var s = Settings.Default;

            double target;

            if (s.LargestPitch > s.SmallestPitch)
            {
                int c = s.CenterPitch;
                double raw = _lastPitchRaw;
                target = raw <= c
                    ? Clamp(Remap(raw, s.SmallestPitch, c, 0, 50))
                    : Clamp(Remap(raw, c, s.LargestPitch, 50, 100));
            }
            else
            {
                target = Clamp(game);
            }

            _pendingPitchCalib = target;
        }

        /// <summary>
        /// Applies one smoothing step per axis, publishes rounded values, and extends min/max from
        /// the unrounded smoothed values. It then drives the two-sided bars.
        /// </summary>
        private void RenderTimer_Tick(object? sender, EventArgs e)
        {
            _smoothRoll += EMA_ALPHA * (_pendingRollCalib - _smoothRoll);
            _smoothPitch += EMA_ALPHA * (_pendingPitchCalib - _smoothPitch);

            double displayRoll = Math.Round(_smoothRoll);
            double displayPitch = Math.Round(_smoothPitch);

            RollCurrentValue = displayRoll;
            PitchCurrentValue = displayPitch;

            // Extremes only ever widen during a session. They shrink only when EnterMainPanel
            // resets them.
            if (_smoothRoll < _rLo) { _rLo = _smoothRoll; RollMinValue = Math.Round(_rLo); }
            if (_smoothRoll > _rHi) { _rHi = _smoothRoll; RollMaxValue = Math.Round(_rHi); }
            if (_smoothPitch < _pLo) { _pLo = _smoothPitch; PitchMinValue = Math.Round(_pLo); }
            if (_smoothPitch > _pHi) { _pHi = _smoothPitch; PitchMaxValue = Math.Round(_pHi); }

            DriveSymmetricBars(_smoothRoll, RollLeftBar, RollRightBar);
            DriveSymmetricBars(_smoothPitch, PitchForwardBar, PitchBackBar);
        }

        // ════════════════════════════════════════════════════════
        //  POLL TIMER
        // ════════════════════════════════════════════════════════
        private void PollTimer_Tick(object? sender, EventArgs e)
        {
            // Roll steps read the roll axis. Every other step, including Center, reads pitch.
            int raw = CurrentStepRaw();

            // The Center step has no center to measure from yet. It waits for any tick-to-tick
            // change above STILL_SPREAD, then requires stillness.
            if (_step == CalibStep.Center)
            {
                bool isMoving = Math.Abs(raw - _prevRaw) > STILL_SPREAD;
                _prevRaw = raw;

                if (!_waitingForMove)
                {
                    if (isMoving)
                    {
                        // Moving during a countdown cancels it and resets the shown second, so
                        // holding still again must rebuild all 30 ticks.
                        if (_countingDown)
                        {
                            _countdownTimer.Stop(); _countingDown = false; _countdownSeconds = COUNTDOWN_SECS;
                            HideCountdownUI();
                        }
                        _stillCount = 0;
                        ShowStatusOnly("Return to center and hold still…");
                    }
                    else
                    {
                        // While counting down, further still ticks are ignored so the countdown is
                        // not restarted.
                        if (_countingDown) return;
                        _stillCount++;
                        if (_stillCount >= STILL_TICKS) StartCountdown();
                    }
                }
                else
                {
                    if (isMoving)
                    {
                        _waitingForMove = false;
                        _stillCount = 0;
                        ShowStatusOnly("Return to center and hold still…");
                    }
                }
                return;
            }

            // For an extreme step, the reading must first get more than 150 raw away from the
            // captured center. With center 2000, that means below 1850 or above 2150, in either
            // direction.
            if (_waitingForMove)
            {
                int center = CurrentStepCenter();
                if (Math.Abs(raw - center) > MOVE_THRESHOLD)
                {
                    _waitingForMove = false;
                    // Seeding _prevRaw with the current sample makes the next spread check compare
                    // two real readings.
                    _prevRaw = raw;
                    _stillCount = 0;
                    ShowStatusOnly("Hold still…");
                }
                return;
            }

            // Stillness detection works the same as in the Center step, now against the
            // pushed-over position.
            bool isMovingL = Math.Abs(raw - _prevRaw) > STILL_SPREAD;
            _prevRaw = raw;

            if (isMovingL)
            {
                // StartCountdown stopped the guidance animation and froze the yoke pose. When a
                // countdown is cancelled, that step's animation is restarted, and pitch steps
                // straighten the wheel first.
                if (_countingDown)
                {
                    _countdownTimer.Stop(); _countingDown = false; _countdownSeconds = COUNTDOWN_SECS;
                    HideCountdownUI();
                    switch (_step)
                    {
                        case CalibStep.RollLeft: _sbRollL?.Begin(this, true); break;
                        case CalibStep.RollRight: _sbRollR?.Begin(this, true); break;
                        case CalibStep.PitchForward: YokeWheelRotate.Angle = 0; _sbPitchFwd?.Begin(this, true); break;
                        case CalibStep.PitchBack: YokeWheelRotate.Angle = 0; _sbPitchBack?.Begin(this, true); break;
                    }
                }
                _stillCount = 0;
                ShowStatusOnly("Hold still…");
            }
            else
            {
                if (_countingDown) return;
                _stillCount++;
                if (_stillCount >= STILL_TICKS) StartCountdown();
            }
        }

        /// <summary>
        /// Chooses which axis's latest raw value the poll timer watches for the current step.
        /// </summary>
        private int CurrentStepRaw()
            => (_step == CalibStep.RollLeft || _step == CalibStep.RollRight) ? _lastRollRaw : _lastPitchRaw;

        /// <summary>
        /// Chooses the center captured in the Center step that matches the axis being watched.
        /// </summary>
        private int CurrentStepCenter()
            => (_step == CalibStep.RollLeft || _step == CalibStep.RollRight) ? _centerRollRaw : _centerPitchRaw;

        /// <summary>
        /// Freezes the yoke image at the step's target pose while counting. Roll steps rotate it to
        /// ±90 degrees; pitch steps scale it to 0.65 forward or 1.45 back.
        /// </summary>
        private void StartCountdown()
        {
            _countingDown = true;
            _countdownSeconds = COUNTDOWN_SECS;
            _countdownStart = DateTime.Now;

            switch (_step)
            {
                case CalibStep.RollLeft:
                    _sbRollL?.Stop(this); YokeWheelRotate.Angle = -90; break;
                case CalibStep.RollRight:
                    _sbRollR?.Stop(this); YokeWheelRotate.Angle = +90; break;
                case CalibStep.PitchForward:
                    _sbPitchFwd?.Stop(this); YokeWheelRotate.Angle = 0;
                    YokeImageScale.ScaleX = 0.65; YokeImageScale.ScaleY = 0.65; break;
                case CalibStep.PitchBack:
                    _sbPitchBack?.Stop(this); YokeWheelRotate.Angle = 0;
                    YokeImageScale.ScaleX = 1.45; YokeImageScale.ScaleY = 1.45; break;
            }

            ShowCountdownUI(COUNTDOWN_SECS);
            _countdownTimer.Start();
        }

        private void CountdownTimer_Tick(object? sender, EventArgs e)
        {
            // Remaining whole seconds come from elapsed wall time. For example, at 1.3 s elapsed,
            // floor gives 1 and remaining is 2, so late ticks cannot stretch the countdown.
            var elapsed = (DateTime.Now - _countdownStart).TotalSeconds;
            int remaining = (int)Math.Max(0, COUNTDOWN_SECS - Math.Floor(elapsed));
            // During the first second remaining equals 3, which StartCountdown already displayed,
            // so nothing changes.
            if (remaining == _countdownSeconds) return;
            _countdownSeconds = remaining;

            if (remaining > 0)
            {
                ShowCountdownUI(remaining);
            }
            else
            {
                // At zero, the timer is stopped before recording so the tick cannot record twice.
                _countdownTimer.Stop();
                _countingDown = false;
                RecordAndAdvance();
            }
        }

        /// <summary>
        /// Records the latest raw sample for the current step and advances. The Center step
        /// captures both axes. SkipPanelBox also calls this mid-step, recording immediately without
        /// a countdown.
        /// </summary>
        private void RecordAndAdvance()
        {
            switch (_step)
            {
                case CalibStep.Center:
                    _centerRollRaw = _lastRollRaw;
                    _centerPitchRaw = _lastPitchRaw;
                    break;

                case CalibStep.RollLeft:
                    _rollLeftValue = _lastRollRaw;
                    RollCheck.Visibility = Visibility.Visible;
                    break;

                case CalibStep.RollRight:
                    _rollRightValue = _lastRollRaw;
                    break;

                case CalibStep.PitchForward:
                    _pitchForwardValue = _lastPitchRaw;
                    // After pitch forward is recorded, the image returns to neutral pose and the
                    // pitch check mark appears.
                    YokeImageScale.ScaleX = 1.0; YokeImageScale.ScaleY = 1.0;
                    YokeWheelRotate.Angle = 0;
                    PitchCheck.Visibility = Visibility.Visible;
                    break;

                case CalibStep.PitchBack:
                    _pitchBackValue = _lastPitchRaw;
                    YokeImageScale.ScaleX = 1.0; YokeImageScale.ScaleY = 1.0;
                    YokeWheelRotate.Angle = 0;
                    break;
            }
            AdvanceStep();
        }

        private void AdvanceStep()
        {
            // Transforms are not reset here. Roll steps leave the pose as StartCountdown set it,
            // and the next step's animation takes over.
            _pollTimer.Stop(); _countdownTimer.Stop();
            StopAllAnims(resetTransforms: false);
            HideCountdownUI();
            _countingDown = false;
            // Every step starts in the waiting-for-movement phase with a fresh still count.
            _waitingForMove = true; _stillCount = 0; _prevRaw = 0;

            _step = _step switch
            {
                CalibStep.Idle => CalibStep.Center,
                CalibStep.Center => CalibStep.RollLeft,
                CalibStep.RollLeft => CalibStep.RollRight,
                CalibStep.RollRight => CalibStep.PitchForward,
                CalibStep.PitchForward => CalibStep.PitchBack,
                CalibStep.PitchBack => CalibStep.Done,
                _ => CalibStep.Done
            };

            // Pitch steps clear the +90° roll rotation left over from RollRight, along with any
            // scale.
            if (_step == CalibStep.PitchForward || _step == CalibStep.PitchBack)
            {
                YokeWheelRotate.Angle = 0;
                YokeImageScale.ScaleX = 1.0; YokeImageScale.ScaleY = 1.0;
            }

            // ApplyStepUI restarts the poll timer for the new step, since it was stopped above.
            ApplyStepUI();
        }

        // ════════════════════════════════════════════════════════
        //  ApplyStepUI  — BUTTON COLOR LOGIC
        //  Green  only when  _step == CalibStep.Done
        //  Blue   for EVERYTHING else (including CalibStep.Idle)
        // ════════════════════════════════════════════════════════
        private void ApplyStepUI()
        {
            // Reset direction arrows
            PitchForwardArrow.Visibility = Visibility.Collapsed;
            // All direction arrows are hidden first. Each step case below shows only its own
            // arrow.
            PitchBackArrow.Visibility = Visibility.Collapsed;
            RollLeftArrow.Visibility = Visibility.Collapsed;
            RollRightArrow.Visibility = Visibility.Collapsed;

            // ✅ CORE RULE — green ONLY at Done, blue for every other state
            SetNextButtonEnabled(_step == CalibStep.Done);

            // Every active step sets its texts, disables the wizard button, marks its progress
            // dot, starts its guidance animations and starts polling. Idle resets the whole
            // display instead.
            switch (_step)
            {
                case CalibStep.Idle:
                    InstructionTitle.Text = "CALIBRATION WIZARD";
                    // The Idle text depends on whether this is pass 1 or pass 2 of a first-time
                    // run, or a standard run.
                    if (_isFirstTime && _currentPass == 1)
                        InstructionBody.Text = "Pass 1 of 2 — Blind calibration.\nPress START and follow the steps.\nLive data is hidden for this pass.";
                    else if (_isFirstTime && _currentPass == 2)
                        InstructionBody.Text = "Pass 2 of 2 — Verification.\nRepeat the same motions.\nLive data is now visible.";
                    else
                        InstructionBody.Text = "Press CALIBRATE to begin.\nFollow each step to set the full axis range.";

                    WizardBtn.Content = _isFirstTime
                        ? (_currentPass == 1 ? "▶   CALIBRATE — PASS 1" : "▶   CALIBRATE — PASS 2")
                        : "▶   CALIBRATE";
                    // SetBtnBlue also enables the button, so the Idle state is clickable again
                    // after a finished run.
                    WizardBtn.IsEnabled = true;
                    SetBtnBlue();                      // ← BLUE at idle

                    ResetDots();
                    RollCheck.Visibility = Visibility.Collapsed;
                    PitchCheck.Visibility = Visibility.Collapsed;

                    // Idle fully resets animations and the yoke pose, and hides the countdown.
                    StopAllAnims(resetTransforms: true);
                    HideCountdownUI();
                    break;

                case CalibStep.Center:
                    InstructionTitle.Text = "WARM UP — MOVE YOKE";
                    InstructionBody.Text = "Move the yoke in any direction,\nthen return to center and hold still.";
                    WizardBtn.Content = "Waiting for movement…";
                    WizardBtn.IsEnabled = false;
                    SetGlow("#1564B5F6");          // blue glow
                    ShowStatusOnly("Move yoke freely, then return to center…");
                    // The poll timer drives the move, hold and countdown sequence for this step.
                    _pollTimer.Start();
                    break;

                case CalibStep.RollLeft:
                    InstructionTitle.Text = "STEP 1 — ROLL LEFT";
                    InstructionBody.Text = "Push yoke FULL LEFT, then hold still.";
                    WizardBtn.Content = "Waiting…";
                    WizardBtn.IsEnabled = false;
                    SetDotActive(Dot1);
                    RollLeftArrow.Visibility = Visibility.Visible;
                    SetGlow("#1564B5F6");
                    _sbRollL?.Begin(this, true);
                    _sbPulse?.Begin(this, true);
                    ShowStatusOnly("Push FULL LEFT then hold still…");
                    _pollTimer.Start();
                    break;

                case CalibStep.RollRight:
                    InstructionTitle.Text = "STEP 2 — ROLL RIGHT";
                    InstructionBody.Text = "Push yoke FULL RIGHT, then hold still.";
                    WizardBtn.Content = "Waiting…";
                    WizardBtn.IsEnabled = false;
                    SetDotDone(Dot1); SetDotActive(Dot2);
                    RollRightArrow.Visibility = Visibility.Visible;
                    SetGlow("#1564B5F6");
                    _sbRollR?.Begin(this, true);
                    _sbPulse?.Begin(this, true);
                    ShowStatusOnly("Push FULL RIGHT then hold still…");
                    _pollTimer.Start();
                    break;

                case CalibStep.PitchForward:
                    InstructionTitle.Text = "STEP 3 — PITCH FORWARD";
                    InstructionBody.Text = "Push yoke FULL FORWARD, then hold still.";
                    WizardBtn.Content = "Waiting…";
                    WizardBtn.IsEnabled = false;
                    SetDotDone(Dot2); SetDotActive(Dot3);
                    // Shows the roll check once both roll extremes are recorded.
                    RollCheck.Visibility = Visibility.Visible;
                    SetGlow("#15FFB74D");
                    _sbPitchFwd?.Begin(this, true);
                    _sbPulse?.Begin(this, true);
                    ShowStatusOnly("Push FULL FORWARD then hold still…");
                    _pollTimer.Start();
                    break;

                case CalibStep.PitchBack:
                    InstructionTitle.Text = "STEP 4 — PITCH BACK";
                    InstructionBody.Text = "Pull yoke FULL BACK, then hold still.";
                    WizardBtn.Content = "Waiting…";
                    WizardBtn.IsEnabled = false;
                    SetDotDone(Dot3); SetDotActive(Dot4);
                    SetGlow("#15FFB74D");
                    _sbPitchBack?.Begin(this, true);
                    _sbPulse?.Begin(this, true);
                    ShowStatusOnly("Pull FULL BACK then hold still…");
                    _pollTimer.Start();
                    break;

                // The success overlay's callback leaves Done, through StartPass2 or ResetToIdle,
                // because AdvanceStep keeps Done as Done.
                case CalibStep.Done:
                    SetDotDone(Dot4);
                    SetDotDone(DotDone);
                    DotDone.Fill = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
                    // Green already applied at the top of ApplyStepUI
                    HandleDone();
                    break;
            }
        }

        // ════════════════════════════════════════════════════════
        //  HandleDone
        // ════════════════════════════════════════════════════════
        private void HandleDone()
        {
            // Pass 1 of a first-time run is not saved. Its values are snapshotted, and pass 2
            // starts once the success animation finishes.
            if (_isFirstTime && _currentPass == 1)
            {
                _p1RollLeft = _rollLeftValue; _p1RollRight = _rollRightValue;
                _p1PitchFwd = _pitchForwardValue; _p1PitchBack = _pitchBackValue;
                _p1CenterRoll = _centerRollRaw; _p1CenterPitch = _centerPitchRaw;
                _pass1Complete = true;
                SuccessTitle.Text = "PASS 1 COMPLETE";
                SuccessBody.Text = "Great! Now repeat the same motions\nwith live data visible.";
                // StartPass2 runs from the fade-out's Completed handler, not immediately.
                ShowSuccessOverlay(() => StartPass2());
            }
            else
            {
                if (_isFirstTime && _pass1Complete)
                {
                    // Centers are integer-averaged with pass 1; for example, 2010 and 2031 give
                    // 2020. Extremes come from pass 2 only.
                    _centerRollRaw = (_centerRollRaw + _p1CenterRoll) / 2;
                    _centerPitchRaw = (_centerPitchRaw + _p1CenterPitch) / 2;
                }
                // Persists the captured values, then marks calibration as done so the next load
                // skips the intro.
                SaveValues();
                Settings.Default.HasCalibrated = true;
                Settings.Default.IsFirstTimeCalib = false;
                Settings.Default.Save();
                SuccessTitle.Text = "CALIBRATION COMPLETE";
                SuccessBody.Text = "Roll and Pitch axes registered.";
                ShowSuccessOverlay(() => ResetToIdle());
            }
        }

        /// <summary>
        /// Starts pass 2 from Idle with live stats visible. The pass 1 snapshot is kept for the
        /// final average.
        /// </summary>
        private void StartPass2()
        {
            _currentPass = 2; _step = CalibStep.Idle;
            _waitingForMove = true; _stillCount = 0; _prevRaw = 0;
            RollCheck.Visibility = Visibility.Collapsed;
            PitchCheck.Visibility = Visibility.Collapsed;
            ResetDots();
            StopAllAnims(resetTransforms: true);

            SetStatsVisibility(true);
            UpdatePassPills();
            ApplyStepUI();
        }

        /// <summary>
        /// After any completed run, _isFirstTime is cleared. Later runs from Idle are single-pass
        /// until the intro's Yes is chosen.
        /// </summary>
        private void ResetToIdle()
        {
            _step = CalibStep.Idle; _currentPass = 1;
            _pass1Complete = false;
            _isFirstTime = false;
            SetStatsVisibility(true);
            if (PassIndicator != null) PassIndicator.Visibility = Visibility.Collapsed;
            ApplyStepUI();                     // <— this triggers SetBtnBlue because step is Idle
        }

        /// <summary>
        /// Reuses the countdown container as a plain status line by hiding its bar, ring and digit.
        /// </summary>
        private void ShowStatusOnly(string message)
        {
            CountdownContainer.Visibility = Visibility.Visible;
            CountdownText.Text = message;
            CountdownBar.Visibility = Visibility.Collapsed;
            CountdownRing.Visibility = Visibility.Collapsed;
            CountdownDigit.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The countdown is amber above one second and turns green at 1.
        /// </summary>
        private void ShowCountdownUI(int seconds)
        {
            CountdownContainer.Visibility = Visibility.Visible;
            CountdownDigit.Text = seconds.ToString();
            CountdownText.Text = $"Recording in {seconds}…";
            CountdownBar.Value = seconds;
            CountdownBar.Visibility = Visibility.Visible;
            CountdownRing.Visibility = Visibility.Visible;
            CountdownDigit.Visibility = Visibility.Visible;

            var color = seconds <= 1
                ? Color.FromRgb(0x4C, 0xAF, 0x50)
                : Color.FromRgb(0xFF, 0xC1, 0x07);

            CountdownRing.BorderBrush = new SolidColorBrush(color);
            CountdownDigit.Foreground = new SolidColorBrush(color);
            CountdownBar.Foreground = new SolidColorBrush(color);
        }

        private void HideCountdownUI() =>
            CountdownContainer.Visibility = Visibility.Collapsed;

        /// <summary>
        /// Stops every guidance storyboard. resetTransforms also returns the yoke image to neutral.
        /// </summary>
        private void StopAllAnims(bool resetTransforms)
        {
            _sbRollL?.Stop(this); _sbRollR?.Stop(this);
            _sbPitchFwd?.Stop(this); _sbPitchBack?.Stop(this);
            _sbPulse?.Stop(this);

            if (resetTransforms)
            {
                YokeWheelRotate.Angle = 0;
                YokeImageScale.ScaleX = 1.0; YokeImageScale.ScaleY = 1.0;
            }

            // Zeroes the opacities the storyboards animate so the arrows and glow do not stay lit
            // after stopping.
            PitchForwardArrowOpacity.Opacity = 0;
            PitchBackArrowOpacity.Opacity = 0;
            InstructionGlow.Opacity = 0;
        }

        /// <summary>
        /// Writes raw captures and the derived ordered bounds to Settings. The Update*Display
        /// methods read Settings on every sample, so the new range applies to the live display
        /// right away.
        /// </summary>
        private void SaveValues()
        {
            var s = Settings.Default;

            s.RollLeftRaw = _rollLeftValue;
            s.RollRightRaw = _rollRightValue;
            s.CenterRoll = _centerRollRaw;
            s.PitchForwardRaw = _pitchForwardValue;
            s.PitchBackRaw = _pitchBackValue;
            s.CenterPitch = _centerPitchRaw;

            // Bounds are ordered whatever the push direction gave. For example, left 3900 and
            // right 200 give Smallest 200 and Largest 3900.
            s.SmallestRoll = (int)MinValue(_rollLeftValue, _rollRightValue);
            s.LargestRoll = (int)MaxValue(_rollLeftValue, _rollRightValue);
            s.SmallestPitch = (int)MinValue(_pitchForwardValue, _pitchBackValue);
            s.LargestPitch = (int)MaxValue(_pitchForwardValue, _pitchBackValue);

            Settings.Default.RollLeftRaw = _rollLeftValue;
            Settings.Default.RollRightRaw = _rollRightValue;
            Settings.Default.CenterRoll = _centerRollRaw;
            Settings.Default.PitchForwardRaw = _pitchForwardValue;
            Settings.Default.PitchBackRaw = _pitchBackValue;
            Settings.Default.CenterPitch = _centerPitchRaw;
            Settings.Default.SmallestRoll = (int)MinValue(_rollLeftValue, _rollRightValue);
            Settings.Default.LargestRoll = (int)MaxValue(_rollLeftValue, _rollRightValue);
            Settings.Default.SmallestPitch = (int)MinValue(_pitchForwardValue, _pitchBackValue);
            Settings.Default.LargestPitch = (int)MaxValue(_pitchForwardValue, _pitchBackValue);

            // Stores the pitch center as a rounded percentage. With SwapInputPitch 0, raw 2048
            // gives 50 and raw 1024 gives 75.
            s.PitchCenter = RoundValue(RawToXValue2(_centerPitchRaw));
            Settings.Default.PitchCenter = RoundValue(RawToXValue2(_centerPitchRaw));


            // Each slider is its raw capture as a linear 0–100 percentage; raw 4095 gives 100.
            Settings.Default.RollSliderB = (float)Remap(_rollRightValue, 0, 4095, 0, 100);
            Settings.Default.RollSliderA = (float)Remap(_rollLeftValue, 0, 4095, 0, 100);
            Settings.Default.RollC = (float)Remap(_centerRollRaw, 0, 4095, 0, 100);
            Settings.Default.PitchSliderA = (float)Remap(_pitchForwardValue, 0, 4095, 0, 100);
            Settings.Default.PitchSliderB = (float)Remap(_pitchBackValue, 0, 4095, 0, 100);
            Settings.Default.PitchC = (float)Remap(_centerPitchRaw, 0, 4095, 0, 100);

            Settings.Default.Save();


            // Logs each saved percentage through CommandBridge.
            CommandBridge.LogMessageSend("Error", $"RollSliderA {Settings.Default.RollSliderA}");
            CommandBridge.LogMessageSend("Error", $"RollSliderB {Settings.Default.RollSliderB}");
            CommandBridge.LogMessageSend("Error", $"RollC {Settings.Default.RollC}");
            CommandBridge.LogMessageSend("Error", $"PitchSliderA {Settings.Default.PitchSliderA}");
            CommandBridge.LogMessageSend("Error", $"PitchSliderB {Settings.Default.PitchSliderB}");
            CommandBridge.LogMessageSend("Error", $"PitchC {Settings.Default.PitchC}");
        }

        private double MinValue(double a, double b) => a < b ? a : b;
        private double MaxValue(double a, double b) => a > b ? a : b;

        /// <summary>
        /// Rounds half away from zero: 2.5 gives 3 and -2.5 gives -3.
        /// </summary>
        private int RoundValue(double value) => value >= 0
            ? (int)(value + 0.5)
            : (int)(value - 0.5);

        /// <summary>
        /// Plays the pop and fade-out, then runs afterAction once the fade ends. The handler
        /// detaches itself so repeated calls do not stack callbacks.
        /// </summary>
        private void ShowSuccessOverlay(Action afterAction)
        {
            // Disabling hit testing keeps the overlay from blocking clicks on the panel
            // underneath.
            SuccessOverlay.IsHitTestVisible = false;
            ((Storyboard)Resources["SuccessPop"]).Begin(this);
            var fadeOut = (Storyboard)Resources["SuccessFadeOut"];
            EventHandler? h = null;
            h = (s, e) => { fadeOut.Completed -= h; SuccessOverlay.Opacity = 0; afterAction?.Invoke(); };
            fadeOut.Completed += h;
            fadeOut.Begin(this);
        }

        // ════════════════════════════════════════════════════════
        //  WIZARD CLICK — starts the calibration from idle
        // ════════════════════════════════════════════════════════
        private void WizardActionButton_Click(object sender, RoutedEventArgs e)
        {
            // Only starts a run from Idle. During steps the button is disabled, and at Done it
            // does nothing.
            if (_step == CalibStep.Idle)
            {
                AdvanceStep();
            }
        }

        private void Swap_Roll(object sender, RoutedEventArgs e)
        {
            // _invertRoll is taken as the opposite of the stored RollReverse, so each press
            // toggles the saved direction.
            _invertRoll = Settings.Default.RollReverse == 0;
            // The new direction is pushed to DeviceData and saved to Settings.
            // YokeCalibrationSaveSend then signals the save.
            DeviceData.Instance.InvertedRoll = _invertRoll ? 1 : 0;
            Settings.Default.RollReverse = DeviceData.Instance.InvertedRoll;
            Settings.Default.Save();
            MessageBox.Show("Swapped Roll.", "Swap", MessageBoxButton.OK, MessageBoxImage.Information);
            CommandBridge.YokeCalibrationSaveSend(1);
        }

        private void Swap_Pitch(object sender, RoutedEventArgs e)
        {
            // Same toggle as Swap_Roll, applied to pitch via PitchReverse.
            _invertPitch = Settings.Default.PitchReverse == 0;
            DeviceData.Instance.InvertedPitch = _invertPitch ? 1 : 0;
            Settings.Default.PitchReverse = DeviceData.Instance.InvertedPitch;
            Settings.Default.Save();
            MessageBox.Show("Swapped Pitch.", "Swap", MessageBoxButton.OK, MessageBoxImage.Information);
            CommandBridge.YokeCalibrationSaveSend(1);
        }

        private void Drift_Reset(object sender, RoutedEventArgs e)
        {
            // Sets both percentage centers to 50. The raw CenterRoll and CenterPitch used by the
            // live display are not changed.
            Settings.Default.PitchCenter = 50f;
            Settings.Default.RollCenter = 50f;
            Settings.Default.Save();
            MessageBox.Show("Button Pressed.", "Drift Reset", MessageBoxButton.OK, MessageBoxImage.Information);
            CommandBridge.YokeCalibrationSaveSend(1);
        }

        private void Open_Legacy(object sender, RoutedEventArgs e)
        {
            // Asks the device-calibration UI for the "YOK" device through CommandBridge.
            CommandBridge.DeviceCalibrationUISend("YOK", 1);
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            CommandBridge.YokeCalibrationSaveSend(1);
        }

        private void Open_Sensitivity(object sender, RoutedEventArgs e)
        {
            OverlayManager.ShowWindow<YokeFlightCalibrationOverlay>();
        }

        private void SwapButton_Click(object sender, RoutedEventArgs e)
        {
            // Flips the stored roll/pitch swap flag and persists it immediately.
            Settings.Default.RollPitchSwap = !Settings.Default.RollPitchSwap;
            Settings.Default.Save();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // With DeviceMenu 1 the window just closes. Otherwise the switch panel overlay opens
            // first.
            if (Settings.Default.DeviceMenu == 1) { Close(); return; }
            var p = new SwitchPanelCalibrationOverlay(); p.Show(); Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // With DeviceMenu 1 the window just closes. Otherwise the breaker panel overlay opens
            // before this one closes.
            if (Settings.Default.DeviceMenu == 1) { Close(); return; }
            var p = new BreakerPanelCalibrationOverlay(); p.Show(); Close();
        }

        /// <summary>
        /// Handles only "Skip". At the intro it acts as No, at Done it moves to the next panel, and
        /// at Idle it starts a run. Mid-step it records the current raw value at once.
        /// Dispatcher.Invoke runs this synchronously on the UI thread.
        /// </summary>
        private void SkipPanelBox(string command)
        {
            if (command != "Skip") return;
            Dispatcher.Invoke(() =>
            {
                if (IntroPanel.Visibility == Visibility.Visible) { IntroNo_Click(null, null); return; }
                if (_step == CalibStep.Done) NextButton_Click(null, null);
                else if (_step == CalibStep.Idle) AdvanceStep();
                else RecordAndAdvance();
            });
        }

        private void BackPanelBox(string command)
        {
            // Handles only "Back", running the Back button logic on the UI thread.
            if (command != "Back") return;
            Dispatcher.Invoke(() => BackButton_Click(null, null));
        }

        // ════════════════════════════════════════════════════════
        //  BUTTON STATE HELPERS
        // ════════════════════════════════════════════════════════
        private void SetNextButtonEnabled(bool done)
        {
            // The Next button is always enabled. The flag only picks the colours: green at Done,
            // blue otherwise.
            NextBtn.IsEnabled = true;
            if (done)
            {
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(0x2E, 0x7D, 0x32), Color.FromRgb(0x1B, 0x5E, 0x20), 0.0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
            else
            {
                NextBtn.Background = new LinearGradientBrush(
                    Color.FromRgb(0x15, 0x65, 0xC0), Color.FromRgb(0x0D, 0x47, 0xA1), 0.0);
                NextBtn.BorderBrush = new SolidColorBrush(Color.FromArgb(0x26, 0xFF, 0xFF, 0xFF));
                NextBtn.Foreground = new SolidColorBrush(Color.FromArgb(0xB3, 0xFF, 0xFF, 0xFF));
            }
        }

        private void SetBtnBlue()
        {
            // Blue gradient for the wizard button. It also re-enables the button.
            WizardBtn.Background = new LinearGradientBrush(
                Color.FromRgb(0x15, 0x65, 0xC0), Color.FromRgb(0x0D, 0x47, 0xA1), 0.0);
            WizardBtn.IsEnabled = true;
        }

        /// <summary>
        /// Parses an ARGB hex string into the instruction glow colour.
        /// </summary>
        private void SetGlow(string hex) =>
            GlowBrush.Color = (Color)ColorConverter.ConvertFromString(hex);

        /// <summary>
        /// Returns all five progress dots to dim fill and stroke before a new run.
        /// </summary>
        private void ResetDots()
        {
            var a = new SolidColorBrush(Color.FromArgb(0x2B, 0xFF, 0xFF, 0xFF));
            var b = new SolidColorBrush(Color.FromArgb(0x44, 0xFF, 0xFF, 0xFF));
            Dot1.Fill = Dot2.Fill = Dot3.Fill = Dot4.Fill = DotDone.Fill = a;
            Dot1.Stroke = Dot2.Stroke = Dot3.Stroke = Dot4.Stroke = DotDone.Stroke = b;
        }

        /// <summary>
        /// Amber fill marks the step in progress.
        /// </summary>
        private static void SetDotActive(Ellipse dot) =>
            dot.Fill = new SolidColorBrush(Color.FromRgb(0xFF, 0xC1, 0x07));

        /// <summary>
        /// Green fill and stroke mark a finished step.
        /// </summary>
        private static void SetDotDone(Ellipse dot)
        {
            dot.Fill = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
            dot.Stroke = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50));
        }

        // ════════════════════════════════════════════════════════
        //  CONVERSION & UTILITY
        // ════════════════════════════════════════════════════════
        private static double RawToXValue2(int raw)
        {
            // Divides by 4096, so the top raw value 4095 reaches about 99.98, not 100.
            // SwapInputPitch picks the direction.
            if (Settings.Default.SwapInputPitch != 0)
                return (raw * 100.0) / 4096;
            else
                return ((4096 - raw) * 100.0) / 4096;
        }

        /// <summary>
        /// Values between 47 and 53 leave both bars empty. Below 47 the low bar fills toward 0, and
        /// above 53 the high bar fills toward 100. For example, 23.5 gives a low bar of 50, and
        /// 76.5 gives a high bar of 50.
        /// </summary>
        private void DriveSymmetricBars(double game, ProgressBar barLow, ProgressBar barHigh)
        {
            const double DZ_LOW = 47.0;
            const double DZ_HIGH = 53.0;
            if (game <= DZ_LOW)
            {
                barHigh.Value = 0;
                barLow.Value = Clamp(Remap(game, 0, DZ_LOW, 100, 0));
            }
            else if (game >= DZ_HIGH)
            {
                barLow.Value = 0;
                barHigh.Value = Clamp(Remap(game, DZ_HIGH, 100, 0, 100));
            }
            else
            {
                barLow.Value = 0; barHigh.Value = 0;
            }
        }

        /// <summary>
        /// Linear map from [i0,i1] to [o0,o1] without clamping, so inputs outside the range
        /// extrapolate. For example, Remap(1024,0,4095,0,100) is about 25.
        /// </summary>
        private static double Remap(double v, double i0, double i1, double o0, double o1)
            => o0 + (v - i0) * (o1 - o0) / (i1 - i0);

        /// <summary>
        /// Limits a percentage to 0..100.
        /// </summary>
        private static double Clamp(double v) => v < 0 ? 0 : v > 100 ? 100 : v;

        /// <summary>
        /// Lets the borderless window be dragged by any left-button press on it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        /// <summary>
        /// Cleanup may run again from OnClosed. Stopping a timer or removing an absent handler a
        /// second time has no effect.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e) { Cleanup(); Close(); }

        protected override void OnClosed(EventArgs e) { Cleanup(); base.OnClosed(e); }

        /// <summary>
        /// Stops all three timers and detaches the CommandBridge handlers so the closed window
        /// stops receiving samples and commands.
        /// </summary>
        private void Cleanup()
        {
            _pollTimer?.Stop(); _countdownTimer?.Stop(); _renderTimer?.Stop();
            CommandBridge.YokeCalibrationValue -= OnCalibValue;
            CommandBridge.SkipPanelCheckBox -= SkipPanelBox;
            CommandBridge.BackPanelCheckBox -= BackPanelBox;
            StopAllAnims(resetTransforms: true);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters above need no
        /// string argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
