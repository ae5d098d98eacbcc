/*
 * Runs a calibration window that counts distinct hardware control events until seven have been
 * seen. CommandBridge events are queued to the UI thread with Dispatcher.BeginInvoke.
 * OnControlActivated then marks each known id once in _activated, raises _activatedCount, lights
 * the matching magneto slot or system indicator, and calls OnAllActivated once the count reaches
 * TOTAL. Window_Loaded fills the slot arrays and system indicators before subscribing, and
 * OnClosed unsubscribes. The navigation buttons send end messages through CommandBridge and move
 * to another window depending on DeviceMenu and _previousOverlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using RenneRia.ClassSettings;

namespace RenneRia
{
    public partial class BreakerPanelCalibrationOverlay : Window
    {
        // Navigation
        private readonly Window? _previousOverlay;

        // Calibration state
        private int _activatedCount = 0;
        /// <summary>
        /// Equals the number of entries in _activated; since each id counts once, the count reaches
        /// 7 only after every entry has been seen.
        /// </summary>
        private const int TOTAL = 7; // 5 key positions + 2 system indicators

        /// <summary>
        /// Gates the writes of the last event into DebugOutput.
        /// </summary>
        private bool _showDebug = false;
        /// <summary>
        /// Holds the source for the running flash so that a newer activation can cancel the older
        /// flash's pending colour restore.
        /// </summary>
        private CancellationTokenSource? _flashToken = null;

        // ─── Magneto key event → slot mapping ─────────────────────────────────────
        // Slot order on the panel: [0]=OFF, [1]=RIGHT, [2]=LEFT, [3]=BOTH, [4]=START
        private readonly Dictionary<string, int> _magnetosKeyMap = new()
        {
            { "KEY1", 3 },
            { "KEY3", 1 },
            { "KEY4", 2 },
            { "KEY2", 0 },
            { "KEY5", 4 },
        };

        /// <summary>
        /// Indexed by the slot number from _magnetosKeyMap; for example, KEY1 maps to 3, which is
        /// "BOTH".
        /// </summary>
        private readonly string[] _positionNames = { "OFF", "R", "L", "BOTH", "START" };
        /// <summary>
        /// Horizontal offset of the key graphic per slot, so START (slot 4) slides the key 240
        /// units right of OFF.
        /// </summary>
        private readonly double[] _positionXOffsets = { 0, 60, 120, 180, 240 };

        // Visual indicators
        private readonly Border[] _magnetosSlots = new Border[5];
        /// <summary>
        /// Filled in InitializeMagnetosUI; entries stay null until Window_Loaded runs.
        /// </summary>
        private readonly Ellipse[] _magnetosSlotDots = new Ellipse[5];
        /// <summary>
        /// Per-id "seen" flags whose keys are also the set of ids that count toward progress; ids
        /// missing here still flash and show on Lbl_BUTTON but never count.
        /// </summary>
        private readonly Dictionary<string, bool> _activated = new()
        {
            { "KEY1",     false },
            { "KEY2",     false },
            { "KEY3",     false },
            { "KEY4",     false },
            { "KEY5",     false },
            { "SW3",      false },
            { "ALT_STAT", false }
        };

        // System breaker indicators — built in code-behind
        private readonly Dictionary<string, Ellipse> _systemDots = new();
        /// <summary>
        /// Filled by BuildIndicator; an id whose container lookup fails gets no entry here, so
        /// lighting and resetting simply skip it.
        /// </summary>
        private readonly Dictionary<string, TextBlock> _systemLabels = new();

        // ─── Constructor ──────────────────────────────────────────────────────────

        public BreakerPanelCalibrationOverlay()
            : this(null) { }

        /// <summary>
        /// previousOverlay may be null; in that case BackButton_Click opens a yoke calibration
        /// overlay instead of returning to a previous window.
        /// </summary>
        public BreakerPanelCalibrationOverlay(Window? previousOverlay)
        {
            InitializeComponent();
            _previousOverlay = previousOverlay;
        }

        // ─── Window loaded ────────────────────────────────────────────────────────

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Scale the overlay
            double scale = OverlayManager.GetScale();
            // The same factor on both axes keeps the layout's proportions.
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;

            NextBtn.IsEnabled = true;

            // Fire up panel glow
            ((Storyboard)Resources["PulseGlow"]).Begin(this);

            // Must run before the subscriptions below, because the activation handler indexes
            // these slot arrays and system dictionaries.
            InitializeMagnetosUI();
            BuildSystemIndicators();

            // Hook into CommandBridge events — dispatched to UI thread below.
            CommandBridge.BreakerCalibrationValue += OnControlActivated;
            // Both handlers are removed in OnClosed; a window that is only hidden stays subscribed
            // and keeps reacting to events.
            CommandBridge.BreakerCalibration      += OnCalibrationCommand;
        }

        private void InitializeMagnetosUI()
        {
            _magnetosSlots[0] = MagnetosPos0;
            _magnetosSlots[1] = MagnetosPos1;
            _magnetosSlots[2] = MagnetosPos2;
            _magnetosSlots[3] = MagnetosPos3;
            _magnetosSlots[4] = MagnetosPos4;

            _magnetosSlotDots[0] = MagnetosDot0;
            _magnetosSlotDots[1] = MagnetosDot1;
            _magnetosSlotDots[2] = MagnetosDot2;
            _magnetosSlotDots[3] = MagnetosDot3;
            _magnetosSlotDots[4] = MagnetosDot4;
        }

        /// <summary>
        /// Queues an empty action, so the command string is accepted and nothing on screen changes.
        /// </summary>
        private void OnCalibrationCommand(string command) =>
            Dispatcher.BeginInvoke(() =>
            {
            });

        // ─── Breaker indicator builder ────────────────────────────────────────────

        private void BuildSystemIndicators()
        {
            // The ids match keys in _activated, which is how OnControlActivated later finds these
            // dots and labels to light.
            BuildIndicator("SW3",      "ALT FIELD",   "Ind_SW3");
            BuildIndicator("ALT_STAT", "ALT STATIC",  "Ind_ALT_STAT");
        }

        private void BuildIndicator(string id, string label, string panelName)
        {
            // Locate the container — LoadComponent-based name lookup
            if (FindName(panelName) is not StackPanel container) return;

            // Reached only if FindName returned a StackPanel; otherwise the method has already
            // returned without registering a dot or label.
            container.Orientation = Orientation.Vertical;
            container.HorizontalAlignment = HorizontalAlignment.Center;
            container.Margin = new Thickness(2, 2, 2, 4);

            // Indicator ring
            var ring = new Border
            {
                Width = 60,
                Height = 60,
                CornerRadius = new CornerRadius(30),
                BorderThickness = new Thickness(2),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x44, 255, 255, 255)),
                Background = new SolidColorBrush(Color.FromArgb(0x18, 255, 255, 255)),
                HorizontalAlignment = HorizontalAlignment.Center
            };

            var dot = new Ellipse
            {
                Width = 18,
                Height = 18,
                Fill = new SolidColorBrush(Color.FromArgb(0x55, 255, 255, 255)),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            // The dot sits in a Grid inside the ring Border. LightUpSystemIndicator and
            // ResetIndicators walk dot.Parent and then its Parent to recolour the ring, so this
            // nesting must be kept.
            var ringContent = new Grid { Width = 60, Height = 60 };
            ringContent.Children.Add(dot);
            ring.Child = ringContent;

            // Label
            var lbl = new TextBlock
            {
                Text = label,
                FontFamily = new FontFamily("Montserrat"),
                FontSize = 9,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromArgb(0x88, 255, 255, 255)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                Width = 80
            };

            // Clearing first replaces any existing children, so a second build does not stack
            // extra rings.
            container.Children.Clear();
            container.Children.Add(ring);
            container.Children.Add(lbl);

            // Indexer assignment overwrites an earlier entry for the same id instead of throwing.
            _systemDots[id] = dot;
            _systemLabels[id] = lbl;
        }

        // ─── Control activation handler ───────────────────────────────────────────

        private void OnControlActivated(string controlId, int value)
        {
            // Ignore empty/whitespace events.
            if (string.IsNullOrWhiteSpace(controlId)) return;

            // Everything inside touches UI elements, so the work is queued on the dispatcher;
            // value is used only in the debug text.
            Dispatcher.BeginInvoke(() =>
            {
                if (_showDebug)
                {
                    DebugOutput.Text = $"Last: {controlId} = {value}";
                }

                // Every non-blank event flashes and tints Lbl_BUTTON, including repeats and ids
                // that never count.
                FlashControl();
                Lbl_BUTTON.Foreground = new SolidColorBrush(Color.FromArgb(255, 129, 199, 132));

                // A magneto key counts only on its first event. For example, KEY3 maps to 1: slot
                // 1 lights, the key slides to 60, and the status reads "✓ R position detected".
                // Repeats change nothing here.
                if (_magnetosKeyMap.TryGetValue(controlId, out int magnetosPos))
                {
                    if (!_activated[controlId])
                    {
                        _activated[controlId] = true;
                        _activatedCount++;

                        LightUpMagnetosSlot(magnetosPos);
                        SlideKeyToPosition(magnetosPos);

                        MagnetosStatus.Text = $"✓ {_positionNames[magnetosPos]} position detected";
                        MagnetosStatus.Foreground = new SolidColorBrush(Color.FromArgb(255, 129, 199, 132));

                        // The key indicator is hidden after a reset, and the first detected
                        // position reveals it.
                        if (KeyIndicator.Opacity == 0)
                            KeyIndicator.Opacity = 1;
                    }
                }
                else
                {
                    // Non-magneto events show their raw id on the button label.
                    Lbl_BUTTON.Text = controlId;

                    // TryGetValue keeps unknown ids from counting: "SW3" counts once, while an id
                    // outside _activated only updates the label.
                    if (_activated.TryGetValue(controlId, out bool seen) && !seen)
                    {
                        _activated[controlId] = true;
                        _activatedCount++;
                        LightUpSystemIndicator(controlId);
                    }

                    if (_showDebug)
                    {
                        DebugOutput.Text = $"Last command: {controlId}";
                    }
                }

                // Progress is refreshed on every event, so repeats just rewrite the same values.
                OverallProgress.Value = _activatedCount;
                ProgressLabel.Text = $"{_activatedCount} / {TOTAL}";

                // The check runs on every event, so any event that arrives after completion
                // replays OnAllActivated.
                if (_activatedCount >= TOTAL)
                    OnAllActivated();
            });
        }

        // ─── Indicator lighting / flash ───────────────────────────────────────────

        private async void FlashControl()
        {
            // Cancelling the earlier flash stops its delayed restore from overwriting the colours
            // of this newer flash.
            _flashToken?.Cancel();
            _flashToken = new CancellationTokenSource();
            var token = _flashToken.Token;

            // The highlight is queued rather than applied inline, so it runs after the current
            // dispatcher work finishes.
            Dispatcher.BeginInvoke(() =>
            {
                IndicatorDotBrush.Color = Color.FromArgb(0xFF, 0x4C, 0xAF, 0x50);
                IndicatorRing.BorderBrush = new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xAF, 0x50));
                IndicatorBackground.Color = Color.FromArgb(0x22, 0x4C, 0xAF, 0x50);
            });

            try
            {
                // After 80 ms the neutral colours come back. If a newer flash cancels this one,
                // the exception is swallowed and the newer flash handles the restore.
                await Task.Delay(80, token);
                Dispatcher.BeginInvoke(() =>
                {
                    IndicatorDotBrush.Color = (Color)ColorConverter.ConvertFromString("#55FFFFFF");
                    IndicatorRing.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#44FFFFFF"));
                    IndicatorBackground.Color = (Color)ColorConverter.ConvertFromString("#1AFFFFFF");
                });
            }
            catch (TaskCanceledException) { }
        }

        private void LightUpMagnetosSlot(int position)
        {
            // Guards against indices outside the five slots; every value in _magnetosKeyMap is
            // within 0–4.
            if (position < 0 || position >= _magnetosSlots.Length) return;

            Border slot = _magnetosSlots[position];
            Ellipse dot = _magnetosSlotDots[position];

            slot.BorderBrush = new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xAF, 0x50));
            slot.Background = new SolidColorBrush(Color.FromArgb(0x22, 0x4C, 0xAF, 0x50));

            // The dot can be null if InitializeMagnetosUI has not filled the arrays yet.
            if (dot != null)
                dot.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0x4C, 0xAF, 0x50));
        }

        private void SlideKeyToPosition(int position)
        {
            // Slide horizontally to the detected position.
            // Y is NOT animated — the key translate only has an X offset in XAML,
            // so no vertical movement is needed and no Y transform conflict occurs.
            var anim = new DoubleAnimation(_positionXOffsets[position], new Duration(TimeSpan.FromSeconds(0.3)))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
            // BeginAnimation replaces any running X animation, so quick successive detections
            // glide from the current position to the newest target.
            KeyTransform.BeginAnimation(TranslateTransform.XProperty, anim);

            // Flash: briefly fade the key indicator out and back in
            var fade = new DoubleAnimation(1.0, 0.3, new Duration(TimeSpan.FromSeconds(0.2)))
            {
                AutoReverse = true
            };
            // The opacity fades to 0.3 over 0.2 s and AutoReverse brings it back, 0.4 s in total.
            KeyIndicator.BeginAnimation(UIElement.OpacityProperty, fade);
        }

        private void LightUpSystemIndicator(string controlId)
        {
            if (_systemDots.TryGetValue(controlId, out var dot))
            {
                dot.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0x4C, 0xAF, 0x50));
                // Follows the Grid-in-Border nesting built by BuildIndicator to reach the ring.
                if (dot.Parent is Grid g && g.Parent is Border ring)
                {
                    ring.BorderBrush = new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xAF, 0x50));
                    ring.Background = new SolidColorBrush(Color.FromArgb(0x22, 0x4C, 0xAF, 0x50));
                }
            }

            if (_systemLabels.TryGetValue(controlId, out var lbl))
                lbl.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x81, 0xC7, 0x84));
        }

        // ─── All activated ────────────────────────────────────────────────────────

        private void OnAllActivated()
        {
            // Called from OnControlActivated on the UI thread once _activatedCount reaches TOTAL.
            InstructionTitle.Text = "ALL CONTROLS CONFIRMED";
            InstructionBody.Text = "All magnetos positions, ALT FIELD, and ALT STATIC AIR have been detected.\nPress NEXT to continue.";
            InstructionBody.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x81, 0xC7, 0x84));

            var glow = (Storyboard)Resources["PulseGlow"];
            // Tints the glow brush green before PulseGlow restarts, so the same storyboard now
            // pulses in the success colour.
            GlowBrush.Color = Color.FromArgb(0x22, 0x4C, 0xAF, 0x50);
            glow.Begin(this);

            NextBtn.IsEnabled = true;

            var pop = (Storyboard)Resources["SuccessPop"];
            // The success overlay accepts clicks while it is visible. Its fade starts 2.5 s later
            // and lasts 0.8 s, and Completed turns hit testing off again about 3.3 s after the
            // start, so it stops blocking the controls underneath.
            SuccessOverlay.IsHitTestVisible = true;
            pop.Begin(this);

            var fadeAnim = new DoubleAnimation(1.0, 0.0, new Duration(TimeSpan.FromSeconds(0.8)))
            {
                BeginTime = TimeSpan.FromSeconds(2.5)
            };
            fadeAnim.Completed += (_, _) => SuccessOverlay.IsHitTestVisible = false;
            SuccessOverlay.BeginAnimation(OpacityProperty, fadeAnim);
        }

        // ─── Button handlers ──────────────────────────────────────────────────────

        // IntroStart_Click is no longer in a UI reachable state — kept for compatibility.
        private void IntroStart_Click(object sender, RoutedEventArgs e)
        {
            // Tells the other side of CommandBridge that calibration has begun before the main
            // panel is revealed.
            CommandBridge.BreakerCalibrationSend("CalibrationHasStarted");
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;
            NextBtn.IsEnabled = true;
            ((Storyboard)Resources["PulseGlow"]).Begin(this);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Sent before any branch, so the end message goes out even if the user cancels the
            // checklist dialog below.
            CommandBridge.BreakerCalibrationSend("CalibrationHasEnded");

            // Checklist mode: just close.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                // Only the OK result closes the window; Cancel leaves it open but the end message
                // has already been sent.
                if (MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished",
                                    MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                    Close();
                return;
            }

            // Returns to the window passed to the constructor and brings it to the front before
            // this one closes.
            if (_previousOverlay != null)
            {
                _previousOverlay.Show();
                _previousOverlay.Activate();
                Close();
            }
            else
            {
                // Clears progress and visuals before opening the yoke overlay and closing this
                // window.
                ResetIndicators();
                var settings = new YokeInFlightCalibrationOverlay();
                settings.Show();
                Close();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // In checklist mode this path returns without sending the end message, unlike
            // BackButton_Click.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished",
                                    MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                    Close();
                return;
            }

            CommandBridge.BreakerCalibrationSend("CalibrationHasEnded");
            // Passing this lets the next overlay come back here. Hide rather than Close keeps this
            // window, its progress and its CommandBridge subscriptions alive, because OnClosed
            // does not run.
            var nextOverlay = new ParkingBrakeOverlay(this);
            nextOverlay.Show();
            Hide();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Close runs OnClosed, which removes both CommandBridge handlers.
            CommandBridge.BreakerCalibrationSend("CalibrationHasEnded");
            Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Press START to begin the Hobbs meter calibration.\n\n" +
                "The calibration reads the engine-on signal from the HBM-STD device " +
                "and synchronizes runtime counters. No physical input is required.",
                "Hobbs Meter Calibration Help",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be pressed, which is why it is called from this
            // handler.
            DragMove();
        }

        // ─── Reset ────────────────────────────────────────────────────────────────

        private void ResetIndicators()
        {
            // Returns the window to its starting state: zero progress, neutral colours, and the
            // key hidden at OFF.
            _activatedCount = 0;
            OverallProgress.Value = 0;
            ProgressLabel.Text = $"0 / {TOTAL}";
            NextBtn.IsEnabled = true;

            InstructionTitle.Text = "ACTIVATE EACH CONTROL";
            InstructionBody.Text = "1. Rotate magnetos key through all 5 positions\n   (OFF → RIGHT → LEFT → BOTH → START)\n2. Toggle ALT FIELD breaker\n3. Toggle ALT STATIC AIR switch";
            InstructionBody.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xAA, 0xAA, 0xAA));

            // The keys are copied to an array first, so values are rewritten while looping over
            // the copy rather than the live dictionary.
            foreach (var key in _activated.Keys.ToArray())
                _activated[key] = false;

            for (int i = 0; i < _magnetosSlots.Length; i++)
            {
                // Null checks cover a reset made before InitializeMagnetosUI has filled the
                // arrays.
                if (_magnetosSlots[i] != null)
                {
                    _magnetosSlots[i].BorderBrush = new SolidColorBrush(Color.FromArgb(0x44, 255, 255, 255));
                    _magnetosSlots[i].Background = new SolidColorBrush(Color.FromArgb(0x18, 255, 255, 255));
                }
                if (_magnetosSlotDots[i] != null)
                    _magnetosSlotDots[i].Fill = new SolidColorBrush(Color.FromArgb(0x55, 255, 255, 255));
            }

            // Reset key position to OFF
            KeyTransform.X = 0;
            // Hidden until the next magneto event, which makes it visible again in
            // OnControlActivated.
            KeyIndicator.Opacity = 0;
            MagnetosStatus.Text = "Waiting for key rotation...";
            MagnetosStatus.Foreground = new SolidColorBrush(Color.FromArgb(0x55, 255, 255, 255));

            // Reset system indicators
            foreach (var (_, dot) in _systemDots)
            {
                dot.Fill = new SolidColorBrush(Color.FromArgb(0x55, 255, 255, 255));
                // Uses the same parent walk as LightUpSystemIndicator to reach each ring.
                if (dot.Parent is Grid g && g.Parent is Border ring)
                {
                    ring.BorderBrush = new SolidColorBrush(Color.FromArgb(0x44, 255, 255, 255));
                    ring.Background = new SolidColorBrush(Color.FromArgb(0x18, 255, 255, 255));
                }
            }
            foreach (var lbl in _systemLabels.Values)
                lbl.Foreground = new SolidColorBrush(Color.FromArgb(0x88, 255, 255, 255));
        }

        // ─── Cleanup ──────────────────────────────────────────────────────────────

        protected override void OnClosed(EventArgs e)
        {
            // Without removing the handlers, the events would keep this closed window alive and
            // keep running its code.
            CommandBridge.BreakerCalibrationValue -= OnControlActivated;
            CommandBridge.BreakerCalibration      -= OnCalibrationCommand;
            base.OnClosed(e);
        }

        // ─── Ignition panel mode ──────────────────────────────────────────────────

        private void CircuitBreakerModeButton_Click(object sender, RoutedEventArgs e)
        {
            // The mode is stored as 0 or 1 and saved at once. The button for the active mode is
            // disabled so only the other mode can be chosen.
            Properties.Settings.Default.IGPMode = 0;
            Properties.Settings.Default.Save();
            // The click already runs on the UI thread, so Invoke executes the toggling
            // synchronously.
            Dispatcher.Invoke(() =>
            {
                CircuitBreakerModeBtn.IsEnabled = false;
                IgnitionPanelModeBtn.IsEnabled = true;
            });
        }

        private void IgnitionPanelModeButton_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors CircuitBreakerModeButton_Click with the value 1 and the button states
            // swapped.
            Properties.Settings.Default.IGPMode = 1;
            Properties.Settings.Default.Save();
            Dispatcher.Invoke(() =>
            {
                CircuitBreakerModeBtn.IsEnabled = true;
                IgnitionPanelModeBtn.IsEnabled = false;
            });
        }

        // ─── Failure Notification Overlay ─────────────────────────────────────────

        private void FailureOverlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new, untracked failure notification window.
            var failureOverlay = new FailureNotificationOverlay();
            failureOverlay.Show();
        }
    }
}
