/*
 * Runs a draggable, scaled overlay window that steps through a staged device connection sequence
 * and then shows fuel tank selections. Clicking the intro button swaps to the main panel and
 * chains three stages on the UI thread: a one-shot delay timer, a ticking progress bar, and a
 * three-step storyboard countdown. Each stage starts the next when it finishes. Tank buttons and
 * the public UpdateFuelTankSelection record the current selection. The bridge event, subscribed in
 * Window_Loaded and removed in OnClosed, relabels and briefly flashes the status indicator. Back
 * and Next stop the running timers and storyboards, then either close after confirmation or open
 * the following overlay, depending on a saved setting.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ColorAnimation = System.Windows.Media.Animation.ColorAnimation;
using DoubleAnimation = System.Windows.Media.Animation.DoubleAnimation;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace RenneRia
{
    public partial class FuelTankSelectOverlay : Window
    {
        private readonly Window _previousOverlay;

        private DispatcherTimer _connectTimer;
        private DispatcherTimer _progressTimer;
        private DispatcherTimer _countdownTimer;
        private double _progressValue = 0;
        private int _countdownValue = 3;
        private bool _connected = false;

        /// <summary>
        /// Each progress tick adds 1.4 percent, so reaching 100 takes 72 ticks: 71 ticks give about
        /// 99.4, and the 72nd gives about 100.8, which the tick handler clamps to 100.
        /// </summary>
        private const double PROGRESS_STEP     = 1.4;
        /// <summary>
        /// Milliseconds between progress ticks; 72 ticks at 40 ms fill the bar in roughly 2.9
        /// seconds, counted after the connect delay below.
        /// </summary>
        private const double PROGRESS_INTERVAL = 40;
        /// <summary>
        /// One-shot wait in milliseconds before the scanning state and the progress bar start.
        /// </summary>
        private const double CONNECT_DELAY_MS  = 900;
        /// <summary>
        /// Width of ProgressFill at 100 percent; the tick handler scales it linearly, so 50 percent
        /// gives a width of 135.
        /// </summary>
        private const double PROGRESS_BAR_MAX  = 270;

        private bool _selectionMade = false;

        /// <summary>
        /// Last value passed to UpdateFlightSim; the dash default matches what SimLabel shows for
        /// an empty version.
        /// </summary>
        private string  _flightSim = "—";
        /// <summary>
        /// Set by SetTankSelection and read by the selection title and subtitle lookups; ResetUI
        /// returns it to Unknown.
        /// </summary>
        private TankSelection _currentSelection = TankSelection.Unknown;

        /// <summary>
        /// Visual states applied by SetIndicatorState; each value picks a colour set for the dot
        /// and ring and a label text and colour.
        /// </summary>
        private enum IndicatorState
        {
            Idle,
            Scanning,
            SignalFound,
            Ready,
            LeftSelected,
            RightSelected,
            BothSelected,
            OffSelected
        }

        /// <summary>
        /// Tank choice held in _currentSelection; Unknown is the starting value and also what
        /// UpdateFuelTankSelection maps unrecognized names to.
        /// </summary>
        public enum TankSelection
        {
            Unknown,
            Left,
            Right,
            Both,
            Off
        }

        /// <summary>
        /// Chains to the other constructor with null, so _previousOverlay is null for windows built
        /// this way.
        /// </summary>
        public FuelTankSelectOverlay() : this(null) { }

        /// <summary>
        /// InitializeComponent runs first so the named XAML elements exist before anything else
        /// touches them.
        /// </summary>
        public FuelTankSelectOverlay(Window previousOverlay)
        {
            InitializeComponent();
            _previousOverlay = previousOverlay;
        }

        /// <summary>
        /// Applies the shared UI scale to both axes so the layout keeps its proportions, subscribes
        /// to the bridge event, and starts the PulseGlow storyboard with this window as its
        /// containing object.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;

            // The bridge event holds a reference to this handler; OnClosed removes it so a closed
            // overlay stops receiving updates.
            CommandBridge.FuelTankCalibrationValue += OnControlActivated;

            NextBtn.IsEnabled = true;

            ((Storyboard)Resources["PulseGlow"]).Begin(this);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Must match the subscription in Window_Loaded exactly; otherwise the bridge would
            // keep calling into a closed window.
            CommandBridge.FuelTankCalibrationValue -= OnControlActivated;
            base.OnClosed(e);
        }
        
        /// <summary>
        /// Cancellation source for the current FlashIndicator delay; replacing it on each flash
        /// lets a newer flash cancel the older one's pending restore.
        /// </summary>
        private CancellationTokenSource _indicatorFlashToken;

        /// <summary>
        /// Handles bridge notifications: blank or whitespace ids are ignored, and any other id
        /// colours the indicator active, flashes it and sets the label.
        /// </summary>
        private void OnControlActivated(string controlId)
        {
            if (string.IsNullOrWhiteSpace(controlId))
                return;

            // Queued onto the window's dispatcher so brush and text changes happen on the UI
            // thread, whatever thread raises the event; the lambda contains no await, so it runs
            // straight through once dequeued.
            Dispatcher.BeginInvoke(async () =>
            {
                IndicatorDot.Fill    = new SolidColorBrush(Color.FromArgb(255, 76, 175, 80));
                IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(204, 76, 175, 80));
                IndicatorRing.Fill   = new SolidColorBrush(Color.FromArgb(34,  76, 175, 80));

                // FlashIndicator queues its own copy of these brushes and, after 80 ms, queues the
                // dim look, so the active colour shows only briefly while the label set below
                // stays.
                FlashIndicator();

                // Known ids map to upper-case labels; any other id, such as "Test" from the Test
                // handler, is shown verbatim.
                switch (controlId)
                {
                    case "Left":
                        IndicatorLabel.Text = "LEFT";
                        break;
                    case "Right":
                        IndicatorLabel.Text = "RIGHT";
                        break;
                    case "Both":
                        IndicatorLabel.Text = "BOTH";
                        break;
                    case "Off":
                        IndicatorLabel.Text = "OFF";
                        break;
                    case "On":
                        IndicatorLabel.Text = "ON";
                        break;
                    default:
                        IndicatorLabel.Text = controlId;
                        break;
                }
            });
        }

        /// <summary>
        /// Shows the active colour, waits 80 ms, then restores dim white brushes whose alphas 0x55,
        /// 0x44 and 0x18 equal the 85, 68 and 24 used by the Idle indicator state. The label text
        /// is not touched.
        /// </summary>
        private async void FlashIndicator()
        {
            // Cancelling the previous source makes its pending delay throw. For example, events at
            // 0 ms and 50 ms produce a single restore at about 130 ms, instead of an extra one at
            // 80 ms that would cut the second flash short.
            _indicatorFlashToken?.Cancel();
            _indicatorFlashToken = new CancellationTokenSource();
            var token = _indicatorFlashToken.Token;

            Dispatcher.BeginInvoke(() =>
            {
                IndicatorDot.Fill    = new SolidColorBrush(Color.FromArgb(255, 76, 175, 80));
                IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(204, 76, 175, 80));
                IndicatorRing.Fill   = new SolidColorBrush(Color.FromArgb(34,  76, 175, 80));
            });

            try
            {
                // The token lets a later call end this wait early; the resulting
                // TaskCanceledException is swallowed below, so a cancelled flash simply skips its
                // restore.
                await Task.Delay(80, token);

                Dispatcher.BeginInvoke(() =>
                {
                    IndicatorDot.Fill    = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#55FFFFFF"));
                    IndicatorRing.Stroke = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#44FFFFFF"));
                    IndicatorRing.Fill   = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#18FFFFFF"));
                });
            }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// Lets the window be dragged by pressing the left mouse button on it; DragMove requires
        /// the left button to be down, which this event guarantees.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Swaps the intro panel for the main panel, then starts the delay, progress and countdown
        /// chain.
        /// </summary>
        private void IntroOpen_Click(object sender, RoutedEventArgs e)
        {
            ShowMainPanel();
            StartConnectionSequence();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Timers and storyboards are stopped first so no pending tick touches controls after
            // Close.
            StopAllTimers();
            Close();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Stopped before any prompt, so cancelling the prompt leaves the connection sequence
            // halted where it was.
            StopAllTimers();

            // A saved DeviceMenu of 1 treats this overlay as the end of the sequence and only
            // offers to close. Any other value opens the rudder calibration overlay and then
            // closes this one.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    Close();
                }
            }
            else
            {
                ClassSettings.RudderInFlightCalibrationOverlay newwin = new ClassSettings.RudderInFlightCalibrationOverlay();
                newwin.Show();
                Close();
            }


        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();

            // Same DeviceMenu rule as the Back button; any value other than 1 continues to the
            // trim wheel overlay.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    Close();
                }
            }
            else
            {
                new TrimWheelOverlay().Show();
                Close();
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Fixed help text; nothing in it depends on the current selection or connection state.
            MessageBox.Show(
                "Fuel Tank Selector Panel\n\n" +
                "LEFT — Selects the left fuel tank.\n\n" +
                "RIGHT — Selects the right fuel tank.\n\n" +
                "BOTH — Draws fuel from both tanks simultaneously.\n\n" +
                "OFF — Shuts off fuel flow (use with caution).\n\n" +
                "BACK — Returns to the previous panel.\n\n" +
                "NEXT — Proceeds to the next step (requires a tank selection).\n\n" +
                "Ensure the FTS-STD device is connected before use.",
                "Fuel Tank Selector Help",
                MessageBoxButton.OK,
                MessageBoxImage.Information
            );
        }

        /// <summary>
        /// Each tank button records its choice through SetTankSelection, passes the matching
        /// upper-case name to SendTankCommand, sets the selection flag and enables Next.
        /// </summary>
        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            SetTankSelection(TankSelection.Left);
            SendTankCommand("LEFT");
            _selectionMade = true;
            NextBtn.IsEnabled = true;
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            SetTankSelection(TankSelection.Right);
            SendTankCommand("RIGHT");
            _selectionMade = true;
            NextBtn.IsEnabled = true;
        }

        private void BothButton_Click(object sender, RoutedEventArgs e)
        {
            SetTankSelection(TankSelection.Both);
            SendTankCommand("BOTH");
            _selectionMade = true;
            NextBtn.IsEnabled = true;
        }

        private void OffButton_Click(object sender, RoutedEventArgs e)
        {
            SetTankSelection(TankSelection.Off);
            SendTankCommand("OFF");
            _selectionMade = true;
            NextBtn.IsEnabled = true;
        }

        private void DismissButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides the success overlay and stops it catching clicks; an element at zero opacity
            // still takes hit tests in WPF, so opacity alone would leave the invisible layer
            // blocking the controls beneath.
            SuccessOverlay.Opacity          = 0;
            SuccessOverlay.IsHitTestVisible = false;
        }

        /// <summary>
        /// Maps the current selection to a heading; Unknown falls through to the generic default,
        /// as it does in the subtitle lookup below.
        /// </summary>
        private string GetSelectionTitle()
        {
            switch (_currentSelection)
            {
                case TankSelection.Left:  return "LEFT TANK SELECTED";
                case TankSelection.Right: return "RIGHT TANK SELECTED";
                case TankSelection.Both:  return "BOTH TANKS SELECTED";
                case TankSelection.Off:   return "FUEL OFF";
                default:                  return "FUEL TANK SELECTED";
            }
        }

        private string GetSelectionSubtitle()
        {
            switch (_currentSelection)
            {
                case TankSelection.Left:  return "Left tank is now active.";
                case TankSelection.Right: return "Right tank is now active.";
                case TankSelection.Both:  return "Both tanks are now active.";
                case TankSelection.Off:   return "Fuel flow has been shut off.";
                default:                  return "Tank selection complete.";
            }
        }

        private void ShowIntroPanel()
        {
            IntroPanel.Visibility    = Visibility.Visible;
            MainPanel.Visibility     = Visibility.Collapsed;
            SuccessOverlay.Opacity   = 0;
            SuccessOverlay.IsHitTestVisible = false;
        }

        private void ShowMainPanel()
        {
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility  = Visibility.Visible;
        }

        /// <summary>
        /// First stage of the chain: clears state, starts the spinner, then after CONNECT_DELAY_MS
        /// switches to scanning and starts the progress timer.
        /// </summary>
        private void StartConnectionSequence()
        {
            ResetUI();
            StartSpinner();
            SetInstructionText(
                "READING DEVICE",
                "Initializing fuel tank selector connection.\nPlease wait while calibration begins..."
            );

            // A fresh timer is created for each run; its Tick handler stops it first, so it fires
            // only once.
            _connectTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(CONNECT_DELAY_MS) };
            _connectTimer.Tick += (s, e) =>
            {
                _connectTimer.Stop();
                SetIndicatorState(IndicatorState.Scanning);
                SetInstructionText("DETECTING SIGNAL", "Scanning for FTS-STD device signal...");
                ShowProgressBar();
                StartProgressBar();
            };
            _connectTimer.Start();
        }

        /// <summary>
        /// Returns counters, flags, selection, indicator and progress visuals to their starting
        /// values, so a run begins at 0 percent with a countdown of 3.
        /// </summary>
        private void ResetUI()
        {
            _progressValue    = 0;
            _countdownValue   = 3;
            _connected        = false;
            _selectionMade    = false;
            _currentSelection = TankSelection.Unknown;

            SetIndicatorState(IndicatorState.Idle);

            ProgressStack.Visibility      = Visibility.Collapsed;
            CountdownStack.Visibility     = Visibility.Collapsed;
            ProgressFill.Width            = 0;
            ProgressLabel.Text            = "0%";
            InstructionGlow.Opacity       = 0;
            // This is the same colour AnimateGlow later targets, so on connection the visible
            // change comes from the glow opacity rising from 0 rather than from a colour shift.
            GlowBrush.Color               = Color.FromArgb(21, 255, 167, 38);

            ResetButtonStyles();

            NextBtn.IsEnabled = true;
            BackBtn.IsEnabled = true;
        }

        private void ResetButtonStyles()
        {
        }

        private void ShowProgressBar()
        {
            ProgressStack.Visibility = Visibility.Visible;
        }

        private void StartProgressBar()
        {
            // DispatcherTimer raises Tick on the UI dispatcher, so the handler can set widths and
            // text directly.
            _progressTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(PROGRESS_INTERVAL) };
            _progressTimer.Tick += ProgressTimer_Tick;
            _progressTimer.Start();
        }

        /// <summary>
        /// Advances and clamps the progress, draws it, and hands over to OnConnectionComplete once
        /// the value reaches 100.
        /// </summary>
        private void ProgressTimer_Tick(object sender, EventArgs e)
        {
            _progressValue += PROGRESS_STEP;
            // The clamp keeps the bar at PROGRESS_BAR_MAX and the label at 100% when the last step
            // overshoots.
            if (_progressValue >= 100) _progressValue = 100;

            double barWidth = (_progressValue / 100.0) * PROGRESS_BAR_MAX;
            ProgressFill.Width  = barWidth;
            // The cast truncates, so 99.4 shows as 99% and only the clamped final value shows
            // 100%.
            ProgressLabel.Text  = $"{(int)_progressValue}%";

            if (_progressValue >= 100)
            {
                // Stopping the timer before OnConnectionComplete means no later tick can re-enter
                // the completion path.
                _progressTimer.Stop();
                ProgressStack.Visibility = Visibility.Collapsed;
                StopSpinner();
                OnConnectionComplete();
            }
        }

        /// <summary>
        /// Third stage: marks the connection, shows the signal-found state and the glow, and starts
        /// the countdown at 3.
        /// </summary>
        private void OnConnectionComplete()
        {
            _connected = true;
            SetIndicatorState(IndicatorState.SignalFound);
            SetInstructionText(
                "DEVICE READY",
                "FTS-STD connected successfully.\nUse the buttons below to select fuel tank."
            );
            AnimateGlow(Color.FromArgb(21, 255, 167, 38));
            NextBtn.IsEnabled = true;
            CountdownStack.Visibility = Visibility.Visible;
            _countdownValue = 3;
            ShowCountdownNumber(_countdownValue);
        }

        /// <summary>
        /// Shows one number and plays the pop animation. Each storyboard's Completed handler
        /// decrements the shared counter and calls this method again, so a start of 3 shows 3, 2
        /// and 1, then switches to the Ready state when the counter reaches 0.
        /// </summary>
        private void ShowCountdownNumber(int number)
        {
            CountdownNumber.Text = number.ToString();
            // Cloning gives each number its own storyboard, so each Completed handler belongs to a
            // single run instead of piling up on the shared resource and firing repeatedly.
            var popStoryboard = ((Storyboard)FindResource("CountdownPop")).Clone();
            popStoryboard.Completed += (s, e) =>
            {
                _countdownValue--;
                if (_countdownValue > 0)
                    ShowCountdownNumber(_countdownValue);
                else
                {
                    CountdownStack.Visibility = Visibility.Collapsed;
                    SetIndicatorState(IndicatorState.Ready);
                    SetInstructionText(
                        "FUEL SELECTOR READY",
                        "Device is ready. Select a fuel tank using the buttons above.\nThen click NEXT to proceed."
                    );
                    EnableAllButtons(true);
                }
            };
            popStoryboard.Begin(this);
        }

        private void EnableAllButtons(bool enabled)
        {
         
        }

        /// <summary>
        /// Stores the choice only; the indicator is left alone and keeps reflecting bridge events
        /// and the connection stages.
        /// </summary>
        private void SetTankSelection(TankSelection selection)
        {
            _currentSelection = selection;
            ResetButtonStyles();
        }

        private void SendTankCommand(string tank)
        {
        }

        private void ShowSuccessOverlay(string title, string subtitle)
        {
            SuccessTitle.Text   = title;
            SuccessSubtitle.Text = subtitle;
            SuccessOverlay.IsHitTestVisible = true;

            ((Storyboard)FindResource("SuccessPop")).Begin(this);

            var dismissTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.5) };
            dismissTimer.Tick += (s, e) =>
            {
                dismissTimer.Stop();
                if (SuccessOverlay.Opacity > 0)
                {
                    SuccessOverlay.Opacity          = 0;
                    SuccessOverlay.IsHitTestVisible = false;
                }
            };
            dismissTimer.Start();
        }

        /// <summary>
        /// Public entry for selection changes from outside the window. Dispatcher.Invoke runs the
        /// switch on the UI thread and blocks the caller until it finishes. Matching goes through
        /// ToUpper, so "left" selects Left; a null tank throws inside the delegate, and that
        /// exception reaches the caller. Unrecognized names reset the selection to Unknown but
        /// leave an earlier selection flag and the Next button untouched.
        /// </summary>
        public void UpdateFuelTankSelection(string tank)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                switch (tank.ToUpper())
                {
                    case "LEFT":
                        SetTankSelection(TankSelection.Left);
                        _selectionMade    = true;
                        NextBtn.IsEnabled = true;
                        break;
                    case "RIGHT":
                        SetTankSelection(TankSelection.Right);
                        _selectionMade    = true;
                        NextBtn.IsEnabled = true;
                        break;
                    case "BOTH":
                        SetTankSelection(TankSelection.Both);
                        _selectionMade    = true;
                        NextBtn.IsEnabled = true;
                        break;
                    case "OFF":
                        SetTankSelection(TankSelection.Off);
                        _selectionMade    = true;
                        NextBtn.IsEnabled = true;
                        break;
                    default:
                        SetTankSelection(TankSelection.Unknown);
                        break;
                }
            }));
        }

        /// <summary>
        /// Stores the value and updates SimLabel synchronously on the UI thread; null or empty
        /// shows a dash, and anything else is shown after a fixed prefix.
        /// </summary>
        public void UpdateFlightSim(string simVersion)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                _flightSim    = simVersion;
                SimLabel.Text = string.IsNullOrEmpty(simVersion) ? "—" : "MSFS " + simVersion;
            }));
        }

        /// <summary>
        /// Rebuilds the dot, ring and label brushes for the given state. Idle and Scanning share
        /// the dim white look and differ only in label text, while the three tank states share one
        /// colour set and differ in label.
        /// </summary>
        private void SetIndicatorState(IndicatorState state)
        {
            switch (state)
            {
                case IndicatorState.Idle:
                    IndicatorDot.Fill    = new SolidColorBrush(Color.FromArgb(85,  255, 255, 255));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(68,  255, 255, 255));
                    IndicatorRing.Fill   = new SolidColorBrush(Color.FromArgb(24,  255, 255, 255));
                    IndicatorLabel.Text       = "UNKNOWN";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136));
                    break;
                case IndicatorState.Scanning:
                    IndicatorDot.Fill    = new SolidColorBrush(Color.FromArgb(85,  255, 255, 255));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(68,  255, 255, 255));
                    IndicatorRing.Fill   = new SolidColorBrush(Color.FromArgb(24,  255, 255, 255));
                    IndicatorLabel.Text       = "SCANNING...";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(136, 136, 136));
                    break;
                case IndicatorState.SignalFound:
                    IndicatorDot.Fill    = new SolidColorBrush(Color.FromArgb(176, 255, 167, 38));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(128, 255, 167, 38));
                    IndicatorRing.Fill   = new SolidColorBrush(Color.FromArgb(24,  255, 167, 38));
                    IndicatorLabel.Text       = "SIGNAL FOUND";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(255, 167, 38));
                    break;
                case IndicatorState.Ready:
                    IndicatorDot.Fill    = new SolidColorBrush(Color.FromArgb(176, 100, 181, 246));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(128, 100, 181, 246));
                    IndicatorRing.Fill   = new SolidColorBrush(Color.FromArgb(24,  100, 181, 246));
                    IndicatorLabel.Text       = "READY";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(100, 181, 246));
                    break;
                case IndicatorState.LeftSelected:
                    IndicatorDot.Fill    = new SolidColorBrush(Color.FromRgb(255, 167, 38));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(176, 255, 167, 38));
                    IndicatorRing.Fill   = new SolidColorBrush(Color.FromArgb(24,  255, 167, 38));
                    IndicatorLabel.Text       = "LEFT TANK";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(255, 167, 38));
                    break;
                case IndicatorState.RightSelected:
                    IndicatorDot.Fill    = new SolidColorBrush(Color.FromRgb(255, 167, 38));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(176, 255, 167, 38));
                    IndicatorRing.Fill   = new SolidColorBrush(Color.FromArgb(24,  255, 167, 38));
                    IndicatorLabel.Text       = "RIGHT TANK";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(255, 167, 38));
                    break;
                case IndicatorState.BothSelected:
                    IndicatorDot.Fill    = new SolidColorBrush(Color.FromRgb(255, 167, 38));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(176, 255, 167, 38));
                    IndicatorRing.Fill   = new SolidColorBrush(Color.FromArgb(24,  255, 167, 38));
                    IndicatorLabel.Text       = "BOTH TANKS";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(255, 167, 38));
                    break;
                case IndicatorState.OffSelected:
                    IndicatorDot.Fill    = new SolidColorBrush(Color.FromRgb(239, 83, 80));
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(176, 239, 83, 80));
                    IndicatorRing.Fill   = new SolidColorBrush(Color.FromArgb(24,  239, 83, 80));
                    IndicatorLabel.Text       = "FUEL OFF";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(239, 83, 80));
                    break;
            }
        }

        /// <summary>
        /// Makes the spinner canvas visible before starting its rotation; StopSpinner reverses both
        /// steps in the opposite order.
        /// </summary>
        private void StartSpinner()
        {
            SpinnerCanvas.Visibility = Visibility.Visible;
            ((Storyboard)FindResource("SpinnerRotate")).Begin(this);
        }

        private void StopSpinner()
        {
            ((Storyboard)FindResource("SpinnerRotate")).Stop(this);
            SpinnerCanvas.Visibility = Visibility.Collapsed;
        }

        private void SetInstructionText(string title, string body)
        {
            InstructionTitle.Text = title;
            InstructionBody.Text  = body;
        }

        /// <summary>
        /// Animates the glow brush to the target colour and InstructionGlow's opacity to 1, each
        /// over 0.4 s and each from its current value, then restarts PulseGlow.
        /// </summary>
        private void AnimateGlow(Color targetColor)
        {
            var colorAnim = new ColorAnimation(targetColor, TimeSpan.FromSeconds(0.4));
            GlowBrush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnim);

            var opacityAnim = new DoubleAnimation(1, TimeSpan.FromSeconds(0.4));
            InstructionGlow.BeginAnimation(OpacityProperty, opacityAnim);

            ((Storyboard)FindResource("PulseGlow")).Begin(this);
        }
        /// <summary>
        /// Stops each timer that exists; the null checks cover a Back, Next or Close that comes
        /// before the intro button has created them.
        /// </summary>
        private void StopAllTimers()
        {
            _connectTimer?.Stop();
            _progressTimer?.Stop();
            _countdownTimer?.Stop();

            // Any exception from FindResource or Stop is swallowed, so the Back, Next and Close
            // handlers still go on to navigate or close.
            try { ((Storyboard)FindResource("SpinnerRotate")).Stop(this); } catch { }
            try { ((Storyboard)FindResource("PulseGlow")).Stop(this); } catch { }
        }
        /// <summary>
        /// Sends a fixed "Test" id through OnControlActivated, which falls to the default branch
        /// and shows the id as the label.
        /// </summary>
        private void Test(object sender, RoutedEventArgs e)
        {
            OnControlActivated("Test");
        }
    }
}
