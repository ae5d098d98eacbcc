/*
 * Runs one calibration step: the window waits for a soft-key value from CommandBridge and turns
 * its indicator green when one arrives. Scaling is based on the working area of the screen that
 * holds the window, and the window is placed at the top-right corner with a 14-unit margin.
 * LocationChanged rescales only when the window lands on a different screen. Window_Loaded
 * subscribes to the two CommandBridge events and OnClosed unsubscribes, and the handlers route UI
 * changes through the dispatcher. Back and Next open the neighbouring step's overlay, or offer to
 * close when the DeviceMenu setting is 1.
 */
using RenneRia.Properties;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
namespace RenneRia
{
    public partial class G1000CalibrationOverlay : Window
    {
        /// <summary>
        /// Window handed in by the caller; it is null when the parameterless constructor is used.
        /// </summary>
        private readonly Window _previousOverlay;
        private bool _signalReceived = false;
        /// <summary>
        /// When true, OnSoftKeyPressed also writes the received id to DebugOutput. It starts false.
        /// </summary>
        private bool _showDebug = false;
        /// <summary>
        /// Screen the current scale was computed for. ScalingUI compares against it so that moves
        /// within one screen do not resize the window.
        /// </summary>
        private System.Windows.Forms.Screen _currentScreen;

        public G1000CalibrationOverlay() : this(null) { }

        public G1000CalibrationOverlay(Window previousOverlay)
        {
            InitializeComponent();
            this.LocationChanged += ScalingUI;
            _previousOverlay = previousOverlay;
            // Positions using the unscaled XAML width. The first call also fixes _targetScreen,
            // which later PositionOverlay calls reuse.
            PositionOverlay();
        }

        private void ScalingUI(object sender, EventArgs e)
        {
            // Screen.FromHandle picks the screen holding the largest part of the window, so a
            // half-dragged window switches screens only past the midpoint.
            var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);

            if (_currentScreen == null || !_currentScreen.Equals(screen))
            {
                _currentScreen = screen;
                ApplyDynamicScaling();
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            _currentScreen = screen;
            // Scaling runs before positioning because PositionOverlay subtracts the scaled Width
            // from the right edge.
            ApplyDynamicScaling();
            PositionOverlay();
        }

        private void ApplyDynamicScaling()
        {
            var screen = System.Windows.Forms.Screen.FromHandle(
                new WindowInteropHelper(this).Handle);

            // Width and Height of this working area drive the scale factor.
            var work = OverlayManager.WorkingAreaInDips(this, screen);

            double baseW = 340;   // width of your design
            double baseH = 760;   // height of your design

            double scaleX = work.Width / 1920.0;
            double scaleY = work.Height / 1080.0;
            // Takes the smaller axis ratio so the design fits both ways. For example, a 1280x1024
            // area gives 0.667 and 0.948, so the factor is 0.667.
            double scale = Math.Min(scaleX, scaleY);

            // Clamps the factor to 0.75..10. The 0.667 from above becomes 0.75, giving a 255x570
            // window. A 3840x2160 area gives 2, giving 680x1520.
            scale = Math.Max(0.75, Math.Min(scale, 10));

            // Apply scaled size
            Width = baseW * scale;
            Height = baseH * scale;

            // Apply transform
            UiScaleTransform.ScaleX = scale;
            // Scales the content by the same factor so the layout designed at 340x760 fills the
            // resized window.
            UiScaleTransform.ScaleY = scale;
        }

        /// <summary>
        /// Screen that PositionOverlay places the window on. It is set on the first PositionOverlay
        /// call and reassigned in Window_Loaded.
        /// </summary>
        private System.Windows.Forms.Screen _targetScreen; // 🔥 STORE TARGET SCREEN

        private void PositionOverlay()
        {
            // Get target screen
            if (_targetScreen == null)
            {
                _targetScreen = System.Windows.Forms.Screen.FromHandle(
                    new WindowInteropHelper(this).Handle);
            }

            var screen = _targetScreen; // 🔥 ALWAYS SAME SCREEN
            var work = OverlayManager.WorkingAreaInDips(this, screen);

            double margin = 14;

            // Position top-right
            double left = work.Right - this.Width - margin;
            // For a working area whose right edge is 1920 and a Width of 340, Left is 1920-340-14
            // = 1566, and Top sits 14 below the area's top.
            double top = work.Top + margin;

            Left = left;
            Top = top;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Positions with the current Width and then rescales. After that, _targetScreen is
            // refreshed from the window's handle for later calls.
            PositionOverlay();          // apply correct size + position once the window exists
            ApplyDynamicScaling();
            _targetScreen = System.Windows.Forms.Screen.FromHandle(
                new WindowInteropHelper(this).Handle);
            // Next is enabled on load, so the user can advance before any signal arrives.
            NextBtn.IsEnabled = true;
            var glow = (Storyboard)Resources["PulseGlow"];
            glow.Begin(this);

            // Subscribe to G1000 soft key values
            CommandBridge.G1000CalibrationValue += OnSoftKeyPressed;

            // Subscribe to G1000 calibration commands
            CommandBridge.G1000Calibration += OnCalibrationCommand;
        }

        private void OnCalibrationCommand(string command)
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
            }));
        }

        private void OnSoftKeyPressed(string controlId)
        {
            // Null or blank ids are dropped without touching the UI.
            if (string.IsNullOrWhiteSpace(controlId)) return;

            // The UI changes are queued on the window's dispatcher, whatever thread raises the
            // event.
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (_showDebug)
                {
                    DebugOutput.Text = "Last command: " + controlId;
                }

                // Update indicator
                IndicatorLabel.Text = controlId;

                PulseIndicator();

                // The label turns opaque green to mark a received signal.
                IndicatorLabel.Foreground = new System.Windows.Media.SolidColorBrush(
                    Color.FromArgb(255, 129, 199, 132));

                NextBtn.IsEnabled = true;

                PulseGreenOnce();

                // Stop and restart the pop animation
                var pop = (Storyboard)Resources["SuccessPop"];
                pop.Stop(this);
                // Starting the storyboard as controllable lets the Stop above halt it, so each key
                // press replays the pop from the start.
                pop.Begin(this, true);
            }));
        }

        /// <summary>
        /// Held so that a newer pulse can cancel the pending revert of an older one.
        /// </summary>
        private CancellationTokenSource _indicatorPulseToken;

        /// <summary>
        /// Shows the green dot and ring immediately, then reverts them to translucent white after
        /// 80 ms. Rapid presses cancel the earlier delay, and only the latest pulse performs the
        /// revert.
        /// </summary>
        private async void PulseIndicator()
        {
            _indicatorPulseToken?.Cancel();
            _indicatorPulseToken = new CancellationTokenSource();
            var token = _indicatorPulseToken.Token;

            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(255, 76, 175, 80));
                IndicatorRing.BorderBrush = new SolidColorBrush(Color.FromArgb(204, 76, 175, 80));
                IndicatorRing.Background = new SolidColorBrush(Color.FromArgb(34, 76, 175, 80));
            }));

            try
            {
                // When the token is cancelled, Task.Delay throws TaskCanceledException. The catch
                // below absorbs it and skips that revert.
                await Task.Delay(80, token);

                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    IndicatorDot.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#55FFFFFF"));
                    IndicatorRing.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#44FFFFFF"));
                    IndicatorRing.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#18FFFFFF"));
                }));
            }
            catch (TaskCanceledException) { }
        }

        private void PulseGreenOnce()
        {
            var glow = (Storyboard)Resources["PulseGlow"];

            glow.Stop(this);

            // Tints the glow translucent green before restarting the PulseGlow storyboard.
            GlowBrush.Color = Color.FromArgb(34, 76, 175, 80);

            glow.Begin(this, true);
        }

        private void IntroStart_Click(object sender, RoutedEventArgs e)
        {
            // Swaps the intro panel for the main panel and starts the glow.
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;
            NextBtn.IsEnabled = true;

            var glow = (Storyboard)Resources["PulseGlow"];
            glow.Begin(this);
        }

        // ── Navigation ─────────────────────────────────────────────────

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // A DeviceMenu value of 1 is treated as the end of the checklist. The user is asked to
            // close, and there is no navigation.
            if (RenneRia.Properties.Settings.Default.DeviceMenu == 1)
            {
                var msgBoxResult = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);

                if (msgBoxResult == MessageBoxResult.Yes)
                {
                    this.Close();
                }
                return;
            }

            // The previous step's overlay is shown before this one closes.
            var audioPanelOverlay = new AudioPanelCalibrationOverlay();
            audioPanelOverlay.Show();
            this.Close();

            ResetIndicator();
        }
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (RenneRia.Properties.Settings.Default.DeviceMenu == 1)
            {
                var msgBoxResult = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);

                if (msgBoxResult == MessageBoxResult.Yes)
                {
                    this.Close();
                }
                return;
            }

            // The next step's overlay is shown before this one closes.
            var compassOverlay = new CompassOverlay();
            compassOverlay.Show();
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Press any soft key on your G1000 controller.\n\n" +
                "• Grey ring = waiting for signal\n" +
                "• Green ring = signal received\n\n" +
                "Press Ctrl+Shift+D to show debug output.",
                "Help",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Lets the user drag the window by its body. The move raises LocationChanged, which may
        /// rescale it for a new screen.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        // ── Reset (for re-running the calibration) ─────────────────────

        private void ResetIndicator()
        {
            // Restores the waiting state and disables Next. The alphas 85, 68 and 24 match the
            // #55, #44 and #18 white that PulseIndicator reverts to.
            _signalReceived = false;
            NextBtn.IsEnabled = false;
            IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(85, 255, 255, 255));
            IndicatorRing.BorderBrush = new SolidColorBrush(Color.FromArgb(68, 255, 255, 255));
            IndicatorRing.Background = new SolidColorBrush(Color.FromArgb(24, 255, 255, 255));
            IndicatorLabel.Text = "NO SIGNAL";
            IndicatorLabel.Foreground = new SolidColorBrush(Color.FromArgb(136, 136, 136, 136));
            InstructionTitle.Text = "PRESS ANY SOFT KEY";
            InstructionBody.Text = "Press any soft key on your G1000 controller.\nThe indicator will turn green when detected.";
            InstructionBody.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0xAA, 0xAA, 0xAA));
        }

        // ── Cleanup ────────────────────────────────────────────────────

        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribes before base.OnClosed so no later event reaches this window.
            CommandBridge.G1000CalibrationValue -= OnSoftKeyPressed;
            CommandBridge.G1000Calibration -= OnCalibrationCommand;
            base.OnClosed(e);
        }

        private void Test(object sender, RoutedEventArgs e)
        {
            // Sends the fixed id "Test" through the same path as a real soft key.
            OnSoftKeyPressed("Test");
        }
    }
}
