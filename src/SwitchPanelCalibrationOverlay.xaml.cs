/*
 * Walks the user through confirming each light switch on a physical switch panel, and lets them
 * set four panel-light levels. On load the window scales itself, builds a circle-and-label
 * indicator for each of the seven entries in AllControls, and subscribes to
 * CommandBridge.SWPCalibrationValue. Each incoming control ID is queued onto the UI thread, where
 * it flashes the central indicator, shows the control's name and turns that control's indicator
 * green. The Start, Back, Next and Close buttons tell the device through SWPCalibrationSend that
 * calibration started or ended. Next also saves the four light levels scaled to 0–4095, then
 * either closes or opens the yoke in-flight overlay. The slider handlers stream level changes, and
 * OnClosed unsubscribes and sends PauseOff.
 */
using RenneRia.ClassSettings;
using RenneRia.DeviceSettings;
using RenneRia.Properties;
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

namespace RenneRia
{
    public partial class SwitchPanelCalibrationOverlay : Window
    {
        // ── Control IDs as sent by the firmware ───────────────────────────────
        private static readonly (string id, string name, string gridName)[] AllControls =
        {
            ("B0", "BEACON", "Ind_B0"),
            ("B1", "LANDING", "Ind_B1"),
            ("B2", "TAXI", "Ind_B2"),
            ("B3", "NAV", "Ind_B3"),
            ("B4", "STROBE", "Ind_B4"),
            ("B5", "FUEL PMP", "Ind_B5"),
            ("B6", "PITOT HT", "Ind_B6"),
        };

        /// <summary>
        /// Keyed by control ID. The constructor seeds every AllControls ID with false, and
        /// ResetIndicators overwrites each value.
        /// </summary>
        private readonly Dictionary<string, bool> _activated = new();
        /// <summary>
        /// Filled by BuildIndicators only for controls whose cell was found. Lookups for any other
        /// ID simply miss.
        /// </summary>
        private readonly Dictionary<string, Ellipse> _dots = new();
        private readonly Dictionary<string, TextBlock> _labels = new();

        private int _activatedCount = 0;
        private const int TOTAL = 7;
        /// <summary>
        /// Kept between pulses so that a new pulse can cancel the pending restore of the previous
        /// one.
        /// </summary>
        private CancellationTokenSource? _centralPulseToken;

        // ── Constructor ───────────────────────────────────────────────────────
        public SwitchPanelCalibrationOverlay()
        {
            InitializeComponent();
            // XAML bindings resolve against the DeviceData singleton. NextButton_Click reads the
            // light values from this same instance.
            DataContext = DeviceSettings.DeviceData.Instance;

            foreach (var (id, _, _) in AllControls)
            {
                _activated[id] = false;
            }
        }

        // ── Window setup ───────────────────────────────────────────────────────
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The same factor is applied to both axes, so the layout keeps its proportions at any
            // scale.
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;

            NextBtn.IsEnabled = true;
            ((Storyboard)Resources["PulseGlow"]).Begin(this);
            // Indicators are built before subscribing, so any event handled afterwards finds _dots
            // and _labels already filled.
            BuildIndicators();
            CommandBridge.SWPCalibrationValue += OnControlActivated;
        }

        // ── Build per‑switch indicators ────────────────────────────────────────
        private void BuildIndicators()
        {
            foreach (var (id, name, gridName) in AllControls)
            {
                // A missing cell, or one that is not a StackPanel, is skipped. That control then
                // gets no indicator, and its activations only change the central label.
                if (FindName(gridName) is not StackPanel cell) continue;

                cell.Orientation = Orientation.Vertical;
                cell.HorizontalAlignment = HorizontalAlignment.Center;
                cell.Margin = new Thickness(2, 2, 2, 4);

                var circle = new Border
                {
                    Width = 36,
                    Height = 36,
                    CornerRadius = new CornerRadius(18),
                    BorderThickness = new Thickness(2),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(0x44, 0xFF, 0xFF, 0xFF)),
                    Background = new SolidColorBrush(Color.FromArgb(0x18, 0xFF, 0xFF, 0xFF)),
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                var dot = new Ellipse
                {
                    Width = 14,
                    Height = 14,
                    Fill = new SolidColorBrush(Color.FromArgb(0x55, 0xFF, 0xFF, 0xFF)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                // The dot sits in a Grid inside the Border. OnControlActivated and ResetIndicators
                // reach the Border through dot.Parent and then its Parent, so this nesting must
                // stay as it is.
                var dotHost = new Grid { Width = 36, Height = 36 };
                dotHost.Children.Add(dot);
                circle.Child = dotHost;

                var lbl = new TextBlock
                {
                    Text = name,
                    FontFamily = new FontFamily("Montserrat"),
                    FontSize = 7.5,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0xFF, 0xFF)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 3, 0, 0),
                    TextWrapping = TextWrapping.Wrap,
                    Width = 52
                };

                // Clearing first leaves the cell with only the generated circle and label. If this
                // runs again, the dictionaries are overwritten by ID rather than duplicated.
                cell.Children.Clear();
                cell.Children.Add(circle);
                cell.Children.Add(lbl);

                _dots[id] = dot;
                _labels[id] = lbl;
            }
        }

        // ── Event handler: control activated ──────────────────────────────────
        private void OnControlActivated(string controlId, string controlId2)
        {
            // Only require controlId, controlId2 can be empty (that's fine)
            if (string.IsNullOrWhiteSpace(controlId))
            {
                // Null, empty or whitespace IDs are dropped before anything is queued. controlId2
                // is not read anywhere in this handler.
                return;
            }

            // Map the switch IDs to human-readable names
            var switchNames = new Dictionary<string, string>
            {
                { "B0", "BEACON" },
                { "B1", "LAND" },
                { "B2", "TAXI" },
                { "B3", "NAV" },
                { "B4", "STROBE" },
                { "B5", "FUEL PUMP" },
                { "B6", "PITOT HEAT" },
                { "B7", "CABIN PWR 12V" },
                { "AV1_Button", "AV1 BUTTON" },
                { "AV2_Button", "AV2 BUTTON" },
                { "AG_Button", "AG BUTTON" },
                { "MB_Button", "MB BUTTON" },
                { "LED_Button", "LED BUTTON" },
                { "SB_Button", "SB BUTTON" }
            };

            // WPF elements may only be touched on their owning thread, so every update is queued
            // to this window's Dispatcher. The central names can differ from the indicator labels:
            // B1 shows "LAND" here while its indicator reads "LANDING".
            Dispatcher.BeginInvoke(() =>
            {
                PulseCentral();

                // Update the central label with the human-readable name
                if (switchNames.TryGetValue(controlId, out string? name))
                {
                    CentralLabel.Text = name;
                }
                else
                {
                    // An ID with no entry in the table, such as "X9", is shown exactly as
                    // received.
                    CentralLabel.Text = controlId;  // Fallback to raw ID
                }

                // Update the corresponding indicator
                if (_labels.TryGetValue(controlId, out var lbl))
                {
                    lbl.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x81, 0xC7, 0x84));
                }

                // IDs that have a name but no indicator, such as "B7" or "AV1_Button", change only
                // the central label.
                if (_dots.TryGetValue(controlId, out var dot))
                {
                    dot.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0x4C, 0xAF, 0x50));
                    // These pattern checks follow the Grid and Border nesting created in
                    // BuildIndicators; if that nesting changes, the ring colors are silently left
                    // alone.
                    if (dot.Parent is Grid g && g.Parent is Border b)
                    {
                        b.BorderBrush = new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xAF, 0x50));
                        b.Background = new SolidColorBrush(Color.FromArgb(0x22, 0x4C, 0xAF, 0x50));
                    }
                }
            });
        }

        // ── Central indicator pulse ───────────────────────────────────────────
        private async void PulseCentral()
        {
            // If two activations arrive within 80 ms, the first pulse's delay is cancelled and
            // skips its restore. Only the latest pulse returns the ring to idle.
            _centralPulseToken?.Cancel();
            _centralPulseToken = new CancellationTokenSource();
            CancellationToken token = _centralPulseToken.Token;

            Dispatcher.BeginInvoke(() =>
            {
                CentralDot.Fill = new SolidColorBrush(Color.FromArgb(0xFF, 0x4C, 0xAF, 0x50));
                CentralRing.BorderBrush = new SolidColorBrush(Color.FromArgb(0xCC, 0x4C, 0xAF, 0x50));
                CentralRing.Background = new SolidColorBrush(Color.FromArgb(0x22, 0x4C, 0xAF, 0x50));
            });

            try
            {
                // The activated colors last 80 ms. Cancelling throws TaskCanceledException, which
                // is caught below, so the restore step is skipped.
                await Task.Delay(80, token);
                Dispatcher.BeginInvoke(() =>
                {
                    // Puts the central dot and ring back to their idle look.
                    CentralDot.Fill = (Brush)new BrushConverter().ConvertFrom("#55FFFFFF")!;
                    CentralRing.BorderBrush = (Brush)new BrushConverter().ConvertFrom("#44FFFFFF")!;
                    CentralRing.Background = (Brush)new BrushConverter().ConvertFrom("#1AFFFFFF")!;
                });
            }
            catch (TaskCanceledException)
            { }
        }

        // ── All activated callback ────────────────────────────────────────────
        private void OnAllActivated()
        {
            // Replaces the instruction text and turns the body text green for the completed state.
            InstructionTitle.Text = "ALL SWITCHES CONFIRMED";
            InstructionBody.Text = "Every light switch has been detected.\nPress NEXT to continue.";
            InstructionBody.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x81, 0xC7, 0x84));

            var glow = (Storyboard)Resources["PulseGlow"];
            // The glow color is set before PulseGlow restarts, so the restarted animation uses the
            // green tint.
            GlowBrush.Color = Color.FromArgb(0x22, 0x4C, 0xAF, 0x50);
            glow.Begin(this);
            NextBtn.IsEnabled = true;

            var pop = (Storyboard)Resources["SuccessPop"];
            // The overlay accepts hit tests while it is showing. The fade starts after 2.5 s and
            // runs 0.8 s, so at about 3.3 s it is transparent and Completed turns hit testing back
            // off, letting clicks pass through.
            SuccessOverlay.IsHitTestVisible = true;
            pop.Begin(this);

            var fade = new System.Windows.Media.Animation.DoubleAnimation(
                fromValue: 1, toValue: 0,
                duration: new Duration(TimeSpan.FromSeconds(0.8)))
            {
                BeginTime = TimeSpan.FromSeconds(2.5)
            };
            fade.Completed += (_, _) =>
            {
                SuccessOverlay.IsHitTestVisible = false;
            };
            SuccessOverlay.BeginAnimation(OpacityProperty, fade);
        }

        // ── Button handlers ────────────────────────────────────────────────────
        private void IntroStart_Click(object sender, RoutedEventArgs e)
        {
            // The device is told calibration has started before the main panel is shown.
            CommandBridge.SWPCalibrationSend("SWPCalibrationHasStarted");

            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;

            NextBtn.IsEnabled = true;
            ((Storyboard)Resources["PulseGlow"]).Begin(this);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // With DeviceMenu 1 this only offers to close and then returns. It sends no end
            // command and resets nothing here, and Cancel leaves the window open.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information);
                if (result == MessageBoxResult.OK)
                    this.Close();
                return;
            }

            // Otherwise calibration is ended, the intro panel is restored, the indicators are
            // reset and the window closes.
            CommandBridge.SWPCalibrationSend("SWPCalibrationHasEnded");

            MainPanel.Visibility = Visibility.Collapsed;
            IntroPanel.Visibility = Visibility.Visible;
            ResetIndicators();
            Close();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Each 0–100 light value is scaled to the unit's 0–4095 range. For example, 25 gives
            // 25 × 4095 / 100 = 1023.75.
            Properties.Settings.Default.sliderValue1 = mapValue(DeviceData.Instance.PedestalLightValue, 0, 100, 0, 4095); // Range settings for unit: 0 - 4095
            Properties.Settings.Default.sliderValue2 = mapValue(DeviceData.Instance.StandbyLightValue, 0, 100, 0, 4095); // Range settings for unit: 0 - 4095
            Properties.Settings.Default.sliderValue3 = mapValue(DeviceData.Instance.AvionicsLightValue, 0, 100, 0, 4095); // Range settings for unit: 0 - 4095
            Properties.Settings.Default.sliderValue4 = mapValue(DeviceData.Instance.SWCBLightValue, 0, 100, 0, 4095); // Range settings for unit: 0 - 4095
            // Settings are persisted before the device is told calibration has ended.
            Properties.Settings.Default.Save();

            CommandBridge.SWPCalibrationSend("SWPCalibrationHasEnded");

            // Unlike Back, this path has already saved settings and sent the end command before
            // asking.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Information);
                if (result == MessageBoxResult.OK)
                    this.Close();
                return;
            }
            // Hide keeps this window alive, so OnClosed does not run yet and the
            // SWPCalibrationValue subscription remains until it is closed.
            YokeInFlightCalibrationOverlay overlay = new YokeInFlightCalibrationOverlay();
            overlay.Show();
            Hide();
        }

        /// <summary>
        /// Linear rescale with no clamping. A value of 150 on 0–100 → 0–4095 gives 6142.5. inMin
        /// must differ from inMax, or the float division yields infinity or NaN.
        /// </summary>
        public float mapValue(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return (value - inMin) * (outMax - outMin) / (inMax - inMin) + outMin;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // PauseOff is sent before calibration is ended. OnClosed sends PauseOff again when
            // Close runs.
            CommandsManager.Instance.SendCommand("PauseOff");
            CommandBridge.SWPCalibrationSend("SWPCalibrationHasEnded");
            Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Toggle each physical light switch at least once.\n\n" +
                "• BEACON\n• LANDING\n• TAXI\n• NAV\n• STROBE\n• FUEL PMP\n• PITOT HT\n\n" +
                "Grey ring = waiting for signal\nGreen ring = signal received\n\n" +
                "The NEXT button unlocks once all 7 switches are confirmed.",
                "Help", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be down, which holds inside this
            // MouseLeftButtonDown handler.
            DragMove();
        }

        // ── Reset for "Back" button ───────────────────────────────────────────────
        private void ResetIndicators()
        {
            // Restores the starting instruction text and returns every indicator to the idle
            // brushes used in BuildIndicators.
            _activatedCount = 0;
            NextBtn.IsEnabled = true;
            InstructionTitle.Text = "TOGGLE EACH LIGHT SWITCH";
            InstructionBody.Text = "Toggle each light switch (On/Off).\nGrey = waiting  •  Green = signal received";
            InstructionBody.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xAA, 0xAA, 0xAA));

            foreach (var key in _activated.Keys.ToArray())
            {
                _activated[key] = true;
            }

            foreach (var (id, dot) in _dots)
            {
                dot.Fill = new SolidColorBrush(Color.FromArgb(0x55, 0xFF, 0xFF, 0xFF));
                if (dot.Parent is Grid g && g.Parent is Border b)
                {
                    b.BorderBrush = new SolidColorBrush(Color.FromArgb(0x44, 0xFF, 0xFF, 0xFF));
                    b.Background = new SolidColorBrush(Color.FromArgb(0x18, 0xFF, 0xFF, 0xFF));
                }
            }
            foreach (var lbl in _labels.Values)
            {
                lbl.Foreground = new SolidColorBrush(Color.FromArgb(0x88, 0xFF, 0xFF, 0xFF));
            }
        }

        // ── OnClosed ───────────────────────────────────────────────────────────
        protected override void OnClosed(EventArgs e)
        {
            // OnClosed runs on every close path, including Back, the Close button and the
            // DeviceMenu prompt, so PauseOff is sent on each of them.
            CommandsManager.Instance.SendCommand("PauseOff");
            // The event is reached through the CommandBridge type and outlives this window.
            // Without unsubscribing, it would keep calling into a closed window.
            CommandBridge.SWPCalibrationValue -= OnControlActivated;
            base.OnClosed(e);
        }

        private void SWCBValueChange(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Channel numbers differ from the saved slider order: SWCB sends "1" here but is
            // stored as sliderValue4 in NextButton_Click, while Pedestal sends "3" and is stored
            // as sliderValue1.
            CommandBridge.PanelLightLevelSend("1", (float)e.NewValue);
        }
        private void STBYValueChange(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CommandBridge.PanelLightLevelSend("2", (float)e.NewValue);
        }
        private void PedestalValueChange(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CommandBridge.PanelLightLevelSend("3", (float)e.NewValue);
        }
        private void AvionicsValueChange(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            CommandBridge.PanelLightLevelSend("4", (float)e.NewValue);
        }
    }
}
