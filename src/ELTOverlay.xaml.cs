/*
 * Drives a draggable WPF status panel for an ELT beacon. Opening the intro shows the main panel
 * and starts a 1200 ms dispatcher timer that stands in for the device handshake, after which the
 * panel enters the armed state. The ARM and ACTIVATE buttons, and UpdateELTState and
 * UpdateCrashState, which outside code calls with simulator values, change the shared _isArmed and
 * _isActive flags through SetArmed and SetActive; these repaint the indicator, status text and
 * glow. CommandBridge.ELTCalibrationValue separately relabels the indicator and flashes it green.
 * BACK and NEXT stop the animations, then offer to close or open the flaps or Hobbs meter panel.
 */
using RenneRia.Properties;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;

namespace RenneRia
{
    public partial class ELTOverlay : Window
    {
        // ── State ──────────────────────────────────────────────
        private readonly Window _previousOverlay;
        /// <summary>
        /// Armed is recorded even while transmitting, so that SetActive(false) can fall back to the
        /// armed or disarmed view by calling SetArmed(_isArmed).
        /// </summary>
        private bool _isArmed;
        /// <summary>
        /// While true, SetArmed only records its flag and leaves the indicator, text and glow
        /// showing the transmitting view.
        /// </summary>
        private bool _isActive;
        private bool _isCrashed;
        private bool _lightOn;
        private bool _alertDismissed;
        private bool _connected;
        /// <summary>
        /// Set by any ARM or ACTIVATE press, a crash, or an ELT value while armed; UpdateELTState
        /// enables NEXT from it.
        /// </summary>
        private bool _actionTaken;

        /// <summary>
        /// A new timer is created by each BeginConnectSequence; StopAllTimers stops whichever one
        /// is current.
        /// </summary>
        private DispatcherTimer? _connectTimer;
        /// <summary>
        /// Cancelling this source makes the pending Task.Delay of the previous flash throw, so that
        /// flash skips its restore step.
        /// </summary>
        private CancellationTokenSource? _indicatorFlashToken;

        // ── Constructor ────────────────────────────────────────
        public ELTOverlay() : this(null) { }

        /// <summary>
        /// Holds the last value passed to UpdateFlightSim and starts as a dash.
        /// </summary>
        private string _flightSim = "—";



        /// <summary>
        /// The parameterless constructor passes null for the overlay reference.
        /// </summary>
        public ELTOverlay(Window previousOverlay)
        {
            InitializeComponent();

            CommandBridge.ELTCalibrationValue += OnControlActivated;
            // Removing the handler on Closed stops the bridge event from reaching this window
            // after it closes.
            Closed += (s, e) => CommandBridge.ELTCalibrationValue -= OnControlActivated;

            _previousOverlay = previousOverlay;
        }

        /// <summary>
        /// Posts the label change through the dispatcher so the bridge can raise the event from any
        /// thread.
        /// </summary>
        private void OnControlActivated(string controlId)
        {
            // Blank or whitespace ids cause no label change and no flash.
            if (string.IsNullOrWhiteSpace(controlId))
                return;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Matching is exact and case-sensitive: only "On" and "Armed" get coloured states,
                // and any other id, such as "on" or "Off", becomes the label text verbatim in dim
                // white.
                switch (controlId)
                {
                    case "On":
                        SetIndicatorState("ON", Color.FromArgb(255, 76, 175, 80), Color.FromArgb(204, 76, 175, 80), Color.FromArgb(34, 76, 175, 80));
                        break;

                    case "Armed":
                        SetIndicatorState("ARMED", Color.FromArgb(255, 255, 193, 7), Color.FromArgb(204, 255, 193, 7), Color.FromArgb(34, 255, 193, 7));
                        break;

                    default:
                        SetIndicatorState(controlId, (Color)ColorConverter.ConvertFromString("#55FFFFFF"),
                                          (Color)ColorConverter.ConvertFromString("#44FFFFFF"),
                                          (Color)ColorConverter.ConvertFromString("#18FFFFFF"));
                        break;
                }
            }));

            // Called outside the BeginInvoke above, so the flash is queued right after the label
            // update. The flash briefly overwrites the dot and ring colours that the switch just
            // set, and about 80 ms later it restores them to the state that was selected.
            FlashIndicator();
        }

        /// <summary>
        /// Turns the indicator green with a check badge, then after 80 ms puts back the dot and
        /// ring brushes that were present when the flash began and hides the badge.
        /// </summary>
        private async void FlashIndicator()
        {
            _indicatorFlashToken?.Cancel();
            _indicatorFlashToken = new CancellationTokenSource();
            var token = _indicatorFlashToken.Token;
            // Filled inside the first dispatcher callback; the restore callback is queued later on
            // the same dispatcher, so they are set before they are read.
            Brush? dotFill = null, ringStroke = null, ringFill = null;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                dotFill = IndicatorDot.Fill; ringStroke = IndicatorRing.Stroke; ringFill = IndicatorRing.Fill;
                // Flash ON
                IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(255, 76, 175, 80));
                IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(204, 76, 175, 80));
                IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(34, 76, 175, 80));
                BadgeBrush.Color = Color.FromArgb(255, 76, 175, 80);
                BadgeIcon.Text = "✓";
                StatusBadge.Opacity = 1.0;
            }));

            try
            {
                await Task.Delay(80, token);

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Restore the selected state colours and the idle badge
                    IndicatorDot.Fill = dotFill;
                    IndicatorRing.Stroke = ringStroke;
                    IndicatorRing.Fill = ringFill;
                    // The badge always returns to dim grey and hidden, whatever it showed before
                    // the flash, for example the red "!" of the transmitting state.
                    BadgeBrush.Color = (Color)ColorConverter.ConvertFromString("#55FFFFFF");
                    BadgeIcon.Text = "—";
                    StatusBadge.Opacity = 0.0;
                }));
            }
            catch (TaskCanceledException)
            { }
        }

        /// <summary>
        /// Overload used by the bridge path: it sets the label text and the three brushes but,
        /// unlike the enum overload, leaves the label colour, badge and alert pulse unchanged.
        /// </summary>
        private void SetIndicatorState(string text, Color dot, Color ringStroke, Color ringFill)
        {
            IndicatorLabel.Text = text;

            IndicatorDot.Fill = new SolidColorBrush(dot);
            IndicatorRing.Stroke = new SolidColorBrush(ringStroke);
            IndicatorRing.Fill = new SolidColorBrush(ringFill);
        }

        // ── Lifecycle ─────────────────────────────────────────
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Apply scale transform first
            var scale = OverlayManager.GetScale();
            // The same OverlayManager scale is applied to both axes, keeping the panel's
            // proportions.
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;

            NextBtn.IsEnabled = true;

            // Begin ambient glow pulse
            var pulse = (Storyboard)Resources["PulseGlow"];
            pulse.Begin(this);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by pressing the left button on any part that does not
            // handle the press itself.
            DragMove();
        }

        // ── Intro / Main Panel Switching ──────────────────────

        private void IntroOpen_Click(object sender, RoutedEventArgs e)
        {
            // The main panel is made visible first so the spinner and CONNECTING text started next
            // appear on it.
            ShowMainPanel();
            BeginConnectSequence();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Stopping the connect timer first keeps a pending tick from running OnDeviceLinked
            // after Close.
            StopAllTimers();
            Close();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            // A DeviceMenu value of 1 turns BACK into a close prompt; choosing Cancel leaves the
            // panel open but with its animations already stopped.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information);

                if (result == MessageBoxResult.OK)
                    Close();
            }
            else
            {
                // BACK opens a newly created flaps panel and this window closes.
                var flapsOverlay = new FlapsOverlay();
                flapsOverlay.Show();
                Close();
            }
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
                    Close();
            }
            else
            { 
                // Hides instead of closing, so this window and its bridge subscription stay alive
                // while the Hobbs meter panel, which receives this window, is shown.
                var HobbsMeterCalibrationOverlay = new HobbsMeterCalibrationOverlay(this);
                HobbsMeterCalibrationOverlay.Show();
                Hide();
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "ELT-STD Status Panel\n\n" +
                "ARM  — places the ELT in armed standby. The beacon will transmit automatically on crash detection.\n\n" +
                "ACTIVATE — manually triggers the distress beacon (use only in an actual emergency).\n\n" +
                "BACK — Returns to the previous panel.\n\n" +
                "NEXT — Proceeds to the next step (requires ARM or ACTIVATE action).\n\n" +
                "The CRASH indicator turns red when the simulator reports a crash event and the ELT fires automatically.",
                "ELT Panel Help",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        // ── Button Handlers ───────────────────────────────────

        private void ArmButton_Click(object sender, RoutedEventArgs e)
        {
            // While transmitting, ARM stops transmission and arms; otherwise it toggles. For
            // example, armed and idle, one press gives DISARMED and a second press gives ARMED
            // again.
            if (_isActive)
            {
                // SetActive(false) first repaints through SetArmed with the old flag, then
                // SetArmed(true) repaints as armed.
                SetActive(false);
                SetArmed(true);
            }
            else if (_isArmed)
            {
                SetArmed(false);
            }
            else
            {
                SetArmed(true);
            }

            // Any press counts as an action, disarming included.
            _actionTaken = true;
            NextBtn.IsEnabled = true;
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            // When already transmitting, ACTIVATE falls back to armed, not to whatever armed state
            // held before activation.
            if (_isActive)
            {
                SetActive(false);
                SetArmed(true);
            }
            else
            {
                // _isArmed is left as it was, so a later SetActive(false) from UpdateELTState
                // restores that earlier state.
                SetActive(true);
            }

            _actionTaken = true;
            NextBtn.IsEnabled = true;
        }

        private void AlertDismiss_Click(object sender, RoutedEventArgs e)
        {
            // Cleared again by SetActive(false) and by ResetUI.
            _alertDismissed = true;
        }

        // ── Panel Switch ──────────────────────────────────────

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

        // ── Connection Sequence ───────────────────────────────

        private void BeginConnectSequence()
        {
            // ResetUI clears every flag and shows the idle indicator before the spinner starts, so
            // the handshake begins from OFFLINE.
            ResetUI();
            StartSpinner();
            SetStatusText("CONNECTING", "Establishing link to ELT-STD device.\nWaiting for beacon state...");

            // Simulate handshake delay
            _connectTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(1200)
            };
            // The timer stops itself on its first tick, so OnDeviceLinked runs once per sequence,
            // 1200 ms after the start.
            _connectTimer.Tick += (s, e) =>
            {
                _connectTimer.Stop();
                OnDeviceLinked();
            };
            _connectTimer.Start();
        }

        private void OnDeviceLinked()
        {
            // Puts the panel in its default ready state: armed, no crash, light off, NEXT enabled.
            _connected = true;
            StopSpinner();

            // Default state: ARMED (device ready)
            SetArmed(true, skipGlow: true);   // skip the glow animation on first load
            SetCrash(false);
            SetLight(false);
            NextBtn.IsEnabled = true;

            AnimateBadgePop();
            // The glow is set here instead of in SetArmed, in the same hue SetActive uses while
            // transmitting but at a lower alpha (0x15 against 0x22).
            AnimateGlow(Color.FromArgb(0x15, 0xEF, 0x53, 0x50));
        }

        // ── Indicator Update ──────────────────────────────────

        /// <summary>Call externally to drive indicator state from sim variables.</summary>
        public void UpdateELTState(int eltValue)
        {
            // Invoke blocks the caller until the UI thread has applied the change. Only 1 means
            // active; any other value, e.g. 0 or 2, calls SetActive(false), which restores the
            // armed or disarmed view.
            Dispatcher.Invoke(() =>
            {
                bool isActive = eltValue == 1;
                SetActive(isActive);
                if (isActive || _isArmed)
                    _actionTaken = true;
                // NEXT follows _actionTaken here. For example, a 0 during the connecting phase,
                // after ResetUI has cleared both flags, disables NEXT.
                NextBtn.IsEnabled = _actionTaken;
            });
        }

        public void UpdateCrashState(int crashValue)
        {
            Dispatcher.Invoke(() => {
                // Any non-zero value counts as a crash, unlike the ELT and light values where only
                // 1 counts; a crash forces the beacon active, while a 0 only clears the crash flag
                // and leaves the beacon as it is.
                bool crashed = crashValue != 0;
                SetCrash(crashed);
                if (crashed)
                {
                    SetActive(true);
                    _actionTaken = true;
                    NextBtn.IsEnabled = true;
                }
            });
        }

        public void UpdateLightState(int lightValue)
        {
            Dispatcher.Invoke(() => SetLight(lightValue == 1));
        }

        // ── Flight Status State ──────────────────────────────

        public void UpdateFlightSim(string simVersion)
        {
            Dispatcher.Invoke(() => _flightSim = simVersion);
        }

        // ── State Helpers ─────────────────────────────────────

        private void SetArmed(bool armed, bool skipGlow = false)
        {
            // The flag is stored even while transmitting, but the display changes only when not
            // active, so the transmitting view stays in place.
            _isArmed = armed;

            if (!_isActive)
            {
                SetIndicatorState(armed ? IndicatorState.Armed : IndicatorState.Idle);
                SetStatusText(
                    armed ? "ARMED — STANDBY" : "DISARMED",
                    armed ? "ELT is armed and monitoring for crash events.\nBeacon will activate automatically on impact." : "ELT is disarmed. No automatic activation will occur.");

                // skipGlow is passed on link-up, where OnDeviceLinked sets its own glow
                // afterwards.
                if (!skipGlow)
                    AnimateGlow(armed
                        ? Color.FromArgb(0x15, 0x64, 0xB5, 0xF6)
                        : Color.FromArgb(0x08, 0xFF, 0xFF, 0xFF));
            }
        }

        private void SetActive(bool active)
        {
            _isActive = active;

            if (active)
            {
                SetIndicatorState(IndicatorState.Transmitting);
                SetStatusText(
                    "BEACON TRANSMITTING",
                    "ELT distress signal is ACTIVE.\nTransmitting on 406 MHz / 121.5 MHz.\nClick NEXT to continue.");
                AnimateGlow(Color.FromArgb(0x22, 0xEF, 0x53, 0x50));
            }
            else
            {
                // Leaving transmission clears the dismissed alert and hands the display back to
                // SetArmed with the current armed flag.
                _alertDismissed = false;
                SetArmed(_isArmed);     // restore armed indicator
            }
        }

        private void SetCrash(bool crashed)
        {
            _isCrashed = crashed;
        }

        private void SetLight(bool on)
        {
            _lightOn = on;
        }

        // ── Indicator Rendering ───────────────────────────────

        private enum IndicatorState { Idle, Armed, Transmitting }

        /// <summary>
        /// Stopping the pulse and hiding AlertRing first means that only Transmitting, which
        /// restarts the pulse, shows the ring; the empty catch lets the repaint go on if AlertPulse
        /// cannot be found or stopped.
        /// </summary>
        private void SetIndicatorState(IndicatorState state)
        {
            // Stop any ongoing alert pulse
            try { ((Storyboard)FindResource("AlertPulse")).Stop(this); } catch { }
            AlertRing.Opacity = 0;

            // No case sets IndicatorDot, so the dot keeps whatever fill the bridge overload or the
            // flash last gave it.
            switch (state)
            {
                case IndicatorState.Idle:
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(0x44, 0xFF, 0xFF, 0xFF));
                    IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(0x18, 0xFF, 0xFF, 0xFF));
                    BadgeBrush.Color = Color.FromArgb(0x55, 0xFF, 0xFF, 0xFF);
                    BadgeIcon.Text = "—";
                    // The Idle state labels itself OFFLINE in grey, whether it comes from ResetUI
                    // or from disarming.
                    IndicatorLabel.Text = "OFFLINE";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
                    break;

                case IndicatorState.Armed:
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(0x80, 0x64, 0xB5, 0xF6));
                    IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(0x18, 0x64, 0xB5, 0xF6));
                    BadgeBrush.Color = Color.FromArgb(0xA0, 0x64, 0xB5, 0xF6);
                    BadgeIcon.Text = "A";
                    IndicatorLabel.Text = "ARMED";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(0x64, 0xB5, 0xF6));
                    break;

                case IndicatorState.Transmitting:
                    IndicatorRing.Stroke = new SolidColorBrush(Color.FromArgb(0xB0, 0xEF, 0x53, 0x50));
                    IndicatorRing.Fill = new SolidColorBrush(Color.FromArgb(0x18, 0xEF, 0x53, 0x50));
                    BadgeBrush.Color = Color.FromRgb(0xEF, 0x53, 0x50);
                    BadgeIcon.Text = "!";
                    IndicatorLabel.Text = "TRANSMITTING";
                    IndicatorLabel.Foreground = new SolidColorBrush(Color.FromRgb(0xEF, 0x53, 0x50));

                    // Start the alert pulse
                    ((Storyboard)FindResource("AlertPulse")).Begin(this);
                    break;
            }
        }

        // ── Spinner ───────────────────────────────────────────

        private void StartSpinner()
        {
            SpinnerCanvas.Visibility = Visibility.Visible;
            var sb = (Storyboard)FindResource("SpinnerRotate");
            sb.Begin(this);
        }

        private void StopSpinner()
        {
            var sb = (Storyboard)FindResource("SpinnerRotate");
            // The storyboard is stopped before the canvas is collapsed.
            sb.Stop(this);
            SpinnerCanvas.Visibility = Visibility.Collapsed;
        }

        // ── Status Text Update ────────────────────────────────

        private void SetStatusText(string title, string body)
        {
            StatusTitle.Text = title;
            StatusBody.Text = body;
        }

        // ── Animations ────────────────────────────────────────

        private void AnimateGlow(Color targetColor)
        {
            // Both animations run for 0.4 s from the values currently showing, so repeated calls
            // blend from the present colour; StatusGlow fades up to full opacity from the 0 that
            // ResetUI set.
            GlowBrush.BeginAnimation(
                SolidColorBrush.ColorProperty,
                new ColorAnimation(targetColor, TimeSpan.FromSeconds(0.4)));

            StatusGlow.BeginAnimation(
                UIElement.OpacityProperty,
                new DoubleAnimation(1, TimeSpan.FromSeconds(0.4)));

            // PulseGlow is restarted, and any failure to find or start it is ignored.
            try { ((Storyboard)FindResource("PulseGlow")).Begin(this); } catch { }
        }

        private void AnimateBadgePop()
        {
            // The badge is set hidden before StatusPop begins.
            StatusBadge.Opacity = 0;
            ((Storyboard)FindResource("StatusPop")).Begin(this);
        }

        // ── Reset ─────────────────────────────────────────────

        private void ResetUI()
        {
            // Flags are cleared directly rather than through SetArmed and SetActive, so no status
            // text or glow is produced; only the Idle indicator is drawn and the glow is hidden.
            _connected = false;
            _isArmed = false;
            _isActive = false;
            _isCrashed = false;
            _lightOn = false;
            _alertDismissed = false;
            _actionTaken = false;

            SetIndicatorState(IndicatorState.Idle);

            StatusGlow.Opacity = 0;

            NextBtn.IsEnabled = true;  // <-- Never gate on action
            BackBtn.IsEnabled = true;  // <-- BACK should always be usable
        }

        private void StopAllTimers()
        {
            // Each storyboard stop is wrapped on its own, so a missing resource does not keep the
            // others from being stopped.
            _connectTimer?.Stop();
            try { ((Storyboard)FindResource("SpinnerRotate")).Stop(this); } catch { }
            try { ((Storyboard)FindResource("PulseGlow")).Stop(this); } catch { }
            try { ((Storyboard)FindResource("AlertPulse")).Stop(this); } catch { }
        }

        private void Test(object sender, RoutedEventArgs e)
        {

        }
    }
}
