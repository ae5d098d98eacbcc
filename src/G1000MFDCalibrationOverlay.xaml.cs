/*
 * A WPF overlay window for calibrating a G1000 MFD controller. It shows each control id raised by
 * CommandBridge.G1000CalibrationValue and flashes an indicator when one arrives. Its buttons write
 * display and source choices to DeviceSettings.DeviceData and Properties.Settings, saving each
 * change straight away. The event handler is attached in Window_Loaded and removed in OnClosed.
 * Back and Next either close the window or open another overlay, depending on the DeviceMenu
 * setting.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RenneRia
{
    public partial class G1000MFDCalibrationOverlay : Window
    {
        /// <summary>
        /// Window handed in by the caller; it is null when the parameterless constructor is used.
        /// </summary>
        private readonly Window _previousOverlay;
        private bool _signalReceived = false;
        /// <summary>
        /// When true, the soft key handler also writes the last control id to DebugOutput.
        /// </summary>
        private bool _showDebug = false;
        /// <summary>
        /// Starts true, so the first Map click after opening writes 0.
        /// </summary>
        private bool _switchPFD = true;
        /// <summary>
        /// Source for the pulse now running; each new pulse cancels the previous one, so an older
        /// delayed restore cannot overwrite a newer flash.
        /// </summary>
        private CancellationTokenSource? _indicatorPulseToken;
        /// <summary>
        /// Starts false on every open and is not read from settings, so the first Weather click
        /// writes 1 whatever value was stored before.
        /// </summary>
        private bool _calibrationButton = false;
        /// <summary>
        /// Chains to the main constructor with no previous overlay.
        /// </summary>
        public G1000MFDCalibrationOverlay() : this(null)
        {
        }

        public G1000MFDCalibrationOverlay(Window previousOverlay)
        {
            InitializeComponent();
            _previousOverlay = previousOverlay;
        }

        /// <summary>
        /// Applies the shared UI scale to both axes and starts the glow. It then subscribes to the
        /// calibration event; that handler stays attached until OnClosed removes it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;
            NextBtn.IsEnabled = true;
            ((Storyboard)Resources["PulseGlow"]).Begin(this);
            CommandBridge.G1000CalibrationValue += OnSoftKeyPressed;
            // The button for the saved choice is disabled and the other is enabled, the same
            // pattern that Plugin_Click and XplaneC_Click apply. For example, PluginState 0 leaves
            // only XplaneC clickable.
            Dispatcher.Invoke(() => {
                if (Properties.Settings.Default.PluginState == 0)
                {
                    Plugin.IsEnabled = false; XplaneC.IsEnabled = true;
                }
                else
                {
                    XplaneC.IsEnabled = false; Plugin.IsEnabled = true;
                }
            });
        }

        private void OnCalibrationCommand(string command)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
            }));
        }

        /// <summary>
        /// Queues all UI work through the Dispatcher, so the event can be raised from any thread.
        /// </summary>
        private void OnSoftKeyPressed(string controlId)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A null, empty or whitespace id is ignored and the display keeps its last state.
                if (string.IsNullOrWhiteSpace(controlId))
                    return;
                if (_showDebug)
                    DebugOutput.Text = $"Last command: {controlId}";
                IndicatorLabel.Text = controlId;
                // Only the dot and ring flash back to grey afterwards; the label and body text
                // keep their green colour until ResetIndicator runs.
                PulseIndicator();
                IndicatorLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 129, 199, 132));
                InstructionTitle.Text = "SOFT KEY INPUT";
                InstructionBody.Text = $"Last signal: {controlId}";
                InstructionBody.Foreground = new SolidColorBrush(Color.FromArgb(255, 129, 199, 132));
                NextBtn.IsEnabled = true;
                Storyboard pulse = (Storyboard)Resources["PulseGlow"];
                // Tints the glow green before PulseGlow restarts, so the restarted animation uses
                // the success colour.
                GlowBrush.Color = Color.FromArgb(34, 76, 175, 80);
                pulse.Begin(this);
                Storyboard successPop = (Storyboard)Resources["SuccessPop"];
                successPop.Begin(this);
            }));
        }

        /// <summary>
        /// Sets the indicator green, then restores it to grey after 80 ms. If a new key arrives
        /// within that delay, the cancelled Delay throws TaskCanceledException, which is swallowed,
        /// and only the newest pulse restores. For example, presses at 0 ms and 50 ms give one
        /// restore, at about 130 ms.
        /// </summary>
        private async void PulseIndicator()
        {
            _indicatorPulseToken?.Cancel();
            _indicatorPulseToken = new CancellationTokenSource();
            CancellationToken token = _indicatorPulseToken.Token;
            // Runs on the UI thread already here; BeginInvoke queues the brush change rather than
            // running it inline.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(255, 76, 175, 80));
                IndicatorRing.BorderBrush = new SolidColorBrush(Color.FromArgb(204, 76, 175, 80));
                IndicatorRing.Background = new SolidColorBrush(Color.FromArgb(34, 76, 175, 80));
            }));
            try
            {
                await System.Threading.Tasks.Task.Delay(80, token);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // These hex values equal the alphas in ResetIndicator (0x55 = 85, 0x44 = 68,
                    // 0x18 = 24 on white), so a finished pulse returns to the waiting look.
                    IndicatorDot.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#55FFFFFF"));
                    IndicatorRing.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#44FFFFFF"));
                    IndicatorRing.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#18FFFFFF"));
                }));
            }
            catch (System.Threading.Tasks.TaskCanceledException) { }
        }

        /// <summary>
        /// Flips the local flag, mirrors it into DeviceData as 1 or 0, and saves that value as
        /// XFDRole. For example, the first click turns true into false, so 0 is stored.
        /// </summary>
        private void MapModeButton_Click(object sender, RoutedEventArgs e)
        {
            _switchPFD = !_switchPFD;
            DeviceSettings.DeviceData.Instance.SwitchPFDMode = _switchPFD ? 1 : 0;
            Properties.Settings.Default.XFDRole = (int)DeviceSettings.DeviceData.Instance.SwitchPFDMode;
            Properties.Settings.Default.Save();
            MessageBox.Show(
                "Saved.",
                "Save",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Stores 0 in SixPacks and disables this button so it cannot be chosen again;
        /// TrafficModeButton_Click does the reverse with 1.
        /// </summary>
        private void TerrainModeButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.SixPacks = 0;
            Properties.Settings.Default.Save();
            Dispatcher.Invoke(() =>
            {
                TrafficModeBtn.IsEnabled = true; TerrainModeBtn.IsEnabled = false;
            });
            MessageBox.Show(
                "Saved.",
                "Save",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Flips the local flag into DeviceData.CalibrationMode and saves it as XFDVersion. Two
        /// clicks therefore write 1 and then 0.
        /// </summary>
        private void WeatherModeButton_Click(object sender, RoutedEventArgs e)
        {
            _calibrationButton = !_calibrationButton;
            DeviceSettings.DeviceData.Instance.CalibrationMode = _calibrationButton ? 1 : 0;
            Properties.Settings.Default.XFDVersion = (int)DeviceSettings.DeviceData.Instance.CalibrationMode;
            Properties.Settings.Default.Save();
            MessageBox.Show(
                "Saved.",
                "Save",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Stores 1 in SixPacks, and disables itself while enabling Terrain.
        /// </summary>
        private void TrafficModeButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.SixPacks = 1;
            Properties.Settings.Default.Save();
            Dispatcher.Invoke(() =>
            {
                TrafficModeBtn.IsEnabled = false; TerrainModeBtn.IsEnabled = true;
            });
            MessageBox.Show(
                "Saved.",
                "Save",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Hides the intro and shows the main panel, restarting the glow so the newly shown panel
        /// animates.
        /// </summary>
        private void IntroStart_Click(object sender, RoutedEventArgs e)
        {
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;
            NextBtn.IsEnabled = true;
            ((Storyboard)Resources["PulseGlow"]).Begin(this);
        }

        /// <summary>
        /// With DeviceMenu equal to 1, the window closes only when the user answers Yes. Any other
        /// value opens ELTOverlay and closes this window, then resets the indicator.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);
                if (result == MessageBoxResult.Yes)
                {
                    Close();
                }
            }
            else
            {
                var nextOverlay = new ELTOverlay();
                nextOverlay.Show();
                this.Close();
                ResetIndicator();
            }
        }

        /// <summary>
        /// With DeviceMenu equal to 1, asks before closing. Any other value opens
        /// AudioPanelCalibrationOverlay with this window as its previous overlay, then closes this
        /// one.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {

            if (Properties.Settings.Default.DeviceMenu == 1)
            {
                // show a prompt before closing
                var result = MessageBox.Show(
                    "Checklist is complete. Close this panel?",
                    "Checklist Finished",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Information);
                var nextOverlay = new G1000CalibrationOverlay();
                nextOverlay.Show();
                if (result == MessageBoxResult.Yes)
                {
                    Close();
                }

            }
            else
            {
                var nextOverlay = new AudioPanelCalibrationOverlay(this);
                nextOverlay.Show();
                this.Close();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {

            MessageBox.Show(
                    "G1000 MFD Controller Calibration\n\n" +
                    "SOFT KEY SIGNAL — Press any soft key on your G1000 MFD controller\n\n" +
                    "MAP MODE — Switch to Map display mode\n\n" +
                    "TERRAIN MODE — Switch to Terrain display mode\n\n" +
                    "WEATHER MODE — Switch to Weather (NEXRAD) display mode\n\n" +
                    "TRAFFIC MODE — Switch to Traffic (TCAS/TIS) display mode\n\n" +
                    "Grey ring = waiting for signal\nGreen ring = signal received",
                    "Help",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
        }

        /// <summary>
        /// DragMove lets the window be moved by any part of it; it needs the left button held down,
        /// and this event guarantees that.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Returns the indicator and instruction text to the waiting state and disables Next until
        /// input is seen again.
        /// </summary>
        private void ResetIndicator()
        {
            _signalReceived = false;
            NextBtn.IsEnabled = false;
            IndicatorDot.Fill = new SolidColorBrush(Color.FromArgb(85, 255, 255, 255));
            IndicatorRing.BorderBrush = new SolidColorBrush(Color.FromArgb(68, 255, 255, 255));
            IndicatorRing.Background = new SolidColorBrush(Color.FromArgb(24, 255, 255, 255));
            IndicatorLabel.Text = "NO SIGNAL";
            InstructionTitle.Text = "PRESS ANY SOFT KEY";
            InstructionBody.Text = "Press any soft key on your G1000 MFD controller.\nThe indicator will turn green when detected.";
            InstructionBody.Foreground = new SolidColorBrush(Color.FromArgb(255, 170, 170, 170));
        }

        /// <summary>
        /// Unsubscribes before base cleanup, so later events no longer reach a closed window's
        /// controls.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            CommandBridge.G1000CalibrationValue -= OnSoftKeyPressed;
            base.OnClosed(e);
        }

        /// <summary>
        /// Stores 0 in PluginState; the button for the choice just made becomes disabled, which
        /// matches the state Window_Loaded sets on the next open.
        /// </summary>
        private void Plugin_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.PluginState = 0;
            Properties.Settings.Default.Save();
            Dispatcher.Invoke(() =>
            {
                XplaneC.IsEnabled = true; Plugin.IsEnabled = false;
            });
            MessageBox.Show(
                "Saved.",
                "Save",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Stores 1 in PluginState and disables XplaneC, the opposite of Plugin_Click.
        /// </summary>
        private void XplaneC_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.PluginState = 1;
            Properties.Settings.Default.Save();
            Dispatcher.Invoke(() =>
            {
                Plugin.IsEnabled = true; XplaneC.IsEnabled = false;
            });
            MessageBox.Show(
                "Saved.",
                "Save",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
    }
}
