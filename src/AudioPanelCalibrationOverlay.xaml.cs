/*
 * Runs the audio-panel calibration step as a draggable window that waits for the PILOT and COPILOT
 * buttons. When the window loads, it subscribes to CommandBridge events. Each control ID that
 * arrives flashes the central indicator. If the ID is a known control that is not yet confirmed,
 * it is marked confirmed and the progress count goes up, and reaching TOTAL shows the success
 * state. The confirmation map and counter are only written on the dispatcher thread. The footer
 * buttons send "CalibrationHasStarted" or "CalibrationHasEnded" and then either close the window
 * or hand off to another calibration overlay, and the bridge handlers are detached in OnClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RenneRia
{
    public partial class AudioPanelCalibrationOverlay : Window
    {
        private readonly Window? _previousOverlay;
        private int _activatedCount = 0;
        /// <summary>
        /// Matches the number of entries in AllControls, so the progress label reads "2 / 2"
        /// exactly when every known control is confirmed.
        /// </summary>
        private const int TOTAL = 2;
        private bool _showDebug = false;
        private const double DesignWidth = 340.0;
        private const double DesignHeight = 760.0;

        /// <summary>
        /// SourceId is the key compared against IDs arriving from CommandBridge, and DotName is the
        /// XAML name of that control's indicator StackPanel, which the constructor looks up.
        /// </summary>
        private static readonly (string SourceId, string DisplayName, string DotName)[] AllControls = new[]
        {
            ("PILOT_SW",   "PILOT",   "Ind_PILOT"),
            ("COPILOT_SW", "COPILOT", "Ind_COPILOT"),
        };

        private readonly Dictionary<string, System.Windows.Controls.Border>       _rings     = new();
        /// <summary>
        /// Holds one entry per SourceId; _activatedCount should always equal the number of true
        /// values here, and ResetIndicators clears both together.
        /// </summary>
        private readonly Dictionary<string, bool>                                  _activated = new();
        private readonly Dictionary<string, System.Windows.Shapes.Ellipse>         _dots      = new();
        private readonly Dictionary<string, System.Windows.Controls.TextBlock>     _labels    = new();
        /// <summary>
        /// Only the most recent flash keeps a live token, so when presses come in quickly only the
        /// last one's 80 ms reset runs.
        /// </summary>
        private CancellationTokenSource? _flashToken;

        public AudioPanelCalibrationOverlay() : this(null) { }

        public AudioPanelCalibrationOverlay(Window? previousOverlay)
        {
            InitializeComponent();
            _previousOverlay = previousOverlay;

            // Every SourceId starts unconfirmed. The key set is fixed here and only values change
            // later. Each indicator StackPanel holds its ring Border (Border > Grid > Ellipse)
            // and then its label.
            foreach (var (srcId, _, dotName) in AllControls)
            {
                _activated[srcId] = false;
                // The casts depend on the XAML tree exactly as described above; a missing name or
                // a different child order throws here, during construction.
                var indicator = (System.Windows.Controls.StackPanel)FindName(dotName);
                _rings[srcId] = (System.Windows.Controls.Border)indicator.Children[0];
                _dots[srcId] = (System.Windows.Shapes.Ellipse)((System.Windows.Controls.Grid)_rings[srcId].Child).Children[0];
                _labels[srcId] = (System.Windows.Controls.TextBlock)indicator.Children[1];
            }
            NextBtn.IsEnabled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;
            CentralLabel.Text = "PILOT & COPILOT";
            // These subscriptions are made on Load and removed only in OnClosed, so they stay
            // active while the window is hidden by NextButton_Click.
            CommandBridge.AudioPanelCalibrationValue += OnControlActivated;
            CommandBridge.AudioPanelCalibration += OnCalibrationCommand;
            NextBtn.IsEnabled = true;
            ((System.Windows.Media.Animation.Storyboard)Resources["PulseGlow"]).Begin(this);
        }

        private void OnCalibrationCommand(string command)
        {
            Dispatcher.BeginInvoke(() =>
            {
            });
        }

        /// <summary>
        /// CommandBridge may raise this off the UI thread, which is why every UI and state change
        /// goes through the dispatcher.
        /// </summary>
        private void OnControlActivated(string controlId)
        {
            if (string.IsNullOrWhiteSpace(controlId)) return;
            FlashControl(controlId);
            Dispatcher.BeginInvoke(() =>
            {
                // Unknown IDs fail TryGetValue and repeated IDs read done as true, so neither
                // changes the count. For example, PILOT_SW raises it to 1 and shows "1 / 2", while
                // a second PILOT_SW is ignored, although it still flashes.
                if (_activated.TryGetValue(controlId, out var done) && !done)
                {
                    _activated[controlId] = true;
                    _activatedCount++;
                    OverallProgress.Value = _activatedCount;
                    ProgressLabel.Text = $"{_activatedCount} / {TOTAL}";
                    if (_activatedCount == TOTAL) OnAllActivated();
                }
            });
        }

        /// <summary>
        /// Every incoming ID turns the central ring green, and a known ID also turns its own ring
        /// green. After 80 ms only the central ring goes back to grey, so a confirmed control's
        /// ring stays green until ResetIndicators runs.
        /// </summary>
        private async void FlashControl(string controlId)
        {
            // Cancelling the earlier delay ends that flash in the empty catch below, which keeps a
            // stale reset from turning the centre grey during a newer flash.
            _flashToken?.Cancel();
            _flashToken = new CancellationTokenSource();
            var token = _flashToken.Token;
            Dispatcher.BeginInvoke(() =>
            {
                CentralDot.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 76, 175, 80));
                CentralRing.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(204, 76, 175, 80));
                CentralRing.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(34, 76, 175, 80));
                // The centre shows the raw incoming ID, including IDs that are not in AllControls.
                CentralLabel.Text = controlId;

                if (_dots.TryGetValue(controlId, out var dot))
                {
                    dot.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 76, 175, 80));
                    var grid = dot.Parent as System.Windows.Controls.Grid;
                    if (grid != null && grid.Parent is System.Windows.Controls.Border border)
                    {
                        border.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(204, 76, 175, 80));
                        border.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(34, 76, 175, 80));
                    }
                }
            });
            try
            {
                await Task.Delay(80, token);
                Dispatcher.BeginInvoke(() =>
                {
                    CentralDot.Fill = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#55FFFFFF")!);
                    CentralRing.BorderBrush = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#44FFFFFF")!);
                    CentralRing.Background = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1AFFFFFF")!);
                });
            }
            catch (TaskCanceledException) { }
        }

        private void OnAllActivated()
        {
            InstructionTitle.Text = "ALL BUTTONS CONFIRMED";
            InstructionBody.Text = "Both Pilot and Copilot buttons have been detected.\nPress FINISH to complete calibration.";
            InstructionBody.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 129, 199, 132));
            var glowStoryboard = (System.Windows.Media.Animation.Storyboard)Resources["PulseGlow"];
            GlowBrush.Color = System.Windows.Media.Color.FromArgb(34, 76, 175, 80);
            glowStoryboard.Begin(this);
            NextBtn.IsEnabled = true;

            var popStoryboard = (System.Windows.Media.Animation.Storyboard)Resources["SuccessPop"];
            SuccessOverlay.IsHitTestVisible = true;
            popStoryboard.Begin(this);

            // The overlay stays fully visible for 2.5 s and then fades out over 0.8 s.
            var fadeOut = new System.Windows.Media.Animation.DoubleAnimation(1.0, 0.0, new System.Windows.Duration(TimeSpan.FromSeconds(0.8)))
            {
                BeginTime = TimeSpan.FromSeconds(2.5)
            };
            // Opacity reaching zero does not stop the overlay from taking clicks, so hit testing
            // is turned off again once the fade ends. This keeps the buttons underneath usable.
            fadeOut.Completed += (_, _) =>
            {
                SuccessOverlay.IsHitTestVisible = false;
            };
            SuccessOverlay.BeginAnimation(OpacityProperty, fadeOut);
        }
        private void IntroStart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // This tells the other side that calibration has begun before the indicator panel is
            // shown.
            CommandBridge.AudioPanelCalibrationSend("CalibrationHasStarted");
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;
            NextBtn.IsEnabled = true;

            var glowStoryboard = (System.Windows.Media.Animation.Storyboard)Resources["PulseGlow"];
            glowStoryboard.Begin(this);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // When DeviceMenu is 1, the user is only asked whether to close, and no
            // "CalibrationHasEnded" message is sent in that case.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    Close();
                return;
            }

            CommandBridge.AudioPanelCalibrationSend("CalibrationHasEnded");

            // Open the G1000 MFD Calibration overlay
            var mfdOverlay = new G1000MFDCalibrationOverlay();
            mfdOverlay.Show();
            Close();
            ResetIndicators();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // This uses the same DeviceMenu check as BackButton_Click, so Next does not move on to
            // the G1000 step in that mode.
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                if (MessageBox.Show("Checklist is complete. Close this panel?", "Checklist Finished", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    Close();
                return;
            }

            CommandBridge.AudioPanelCalibrationSend("CalibrationHasEnded");

            // Open the G1000 Calibration overlay, keeping this one alive so
            // Back on the G1000 page returns here instead of closing everything
            var g1000Overlay = new G1000CalibrationOverlay(this);
            g1000Overlay.Show();
            // Hide keeps the window and its CommandBridge subscriptions alive, because OnClosed
            // only runs on Close.
            Hide();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CommandBridge.AudioPanelCalibrationSend("CalibrationHasEnded");
            Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Press the PILOT and COPILOT buttons on your audio panel.\n\n• Grey ring = waiting for signal\n• Green ring = signal received\n\nThe FINISH button unlocks once both buttons are confirmed.\n\nPress Ctrl+Shift+D to show debug output.", "Help", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Restores the waiting state: the counter and every confirmation flag are cleared, and the
        /// per-control rings, dots and labels go back to the grey "waiting" colours that the help
        /// text describes.
        /// </summary>
        private void ResetIndicators()
        {
            _activatedCount = 0;
            OverallProgress.Value = 0;
            ProgressLabel.Text = "0 / 2";
            InstructionTitle.Text = "PRESS PILOT & COPILOT BUTTONS";
            InstructionBody.Text = "Press the PILOT and COPILOT buttons on your audio panel.\nGrey = waiting  •  Green = signal received";
            InstructionBody.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 170, 170, 170));
            // The keys are copied first so the dictionary is not being enumerated while its values
            // are written.
            foreach (var k in _activated.Keys.ToArray()) _activated[k] = false;
            foreach (var kv in _dots)
            {
                var dot = kv.Value;
                dot.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(85, 255, 255, 255));
                var grid = dot.Parent as System.Windows.Controls.Grid;
                if (grid != null && grid.Parent is System.Windows.Controls.Border border)
                {
                    border.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(68, 255, 255, 255));
                    border.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(24, 255, 255, 255));
                }
            }
            foreach (var label in _labels.Values)
                label.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(136, 255, 255, 255));
        }

        /// <summary>
        /// Unsubscribing here stops the static bridge events from calling into a closed window and
        /// keeps them from holding a reference to it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            CommandBridge.AudioPanelCalibrationValue -= OnControlActivated;
            CommandBridge.AudioPanelCalibration -= OnCalibrationCommand;
            base.OnClosed(e);
        }

        private void Test(object sender, RoutedEventArgs e)
        {
            // "Test" is not a key in the confirmation map, so this only runs the flash and puts
            // "Test" in the central label; progress does not change.
            OnControlActivated("Test");
        }

    }
}
