/*
 * Runs the ignition-panel step of a calibration sequence. A single handler is subscribed to
 * CommandBridge.BreakerCalibrationValue when the window is built, and each value it receives
 * flashes the central ring and dot green, labelled with the control id. Starting sends a start
 * message through CommandBridge, and Back, Next and Close each send the matching end message
 * before navigating. Next opens ParkingBrakeOverlay with this window as its previous overlay and
 * only hides itself, so it can be shown again later. The subscription is removed both by the Close
 * button and when the window closes.
 */
using System;
using System.Text.Json;
using RenneRia.Properties;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace RenneRia
{
    public partial class IgnitionPanelOverlay : Window
    {
        private readonly Window _previousOverlay;
        private const double DesignWidth = 340;
        private const double DesignHeight = 760;

        public IgnitionPanelOverlay() : this(null) { }

        private readonly Dictionary<string, int> _magnetosKeyMap = new Dictionary<string, int>
        {
            { "KEY1", 3 },
            { "KEY3", 1 },
            { "KEY4", 2 },
            { "KEY2", 0 },
            { "KEY5", 4 },
        };
        /// <summary>
        /// previousOverlay may be null, as the parameterless constructor passes; BackButton_Click
        /// then falls back to the intro panel instead of returning to another window.
        /// </summary>
        public IgnitionPanelOverlay(Window previousOverlay)
        {
            InitializeComponent();
            _previousOverlay = previousOverlay;
            SubscribeToEvents();
        }

        /// <summary>
        /// Called once, from the constructor; both CloseButton_Click and OnClosed undo it, and
        /// removing a handler that is no longer attached leaves the delegate unchanged, so the
        /// double removal is harmless.
        /// </summary>
        private void SubscribeToEvents()
        {
            CommandBridge.BreakerCalibrationValue   += OnControlActivated;
        }

        private void UnsubscribeFromEvents()
        {
            CommandBridge.BreakerCalibrationValue    -= OnControlActivated;
        }

       

        private void OnDeviceConnectionStatus(string deviceName, bool isConnected)
        {
        }

        private void OnBreakerToggled(string switchId, bool isOn)
        {
            Dispatcher.Invoke(() => ShowGreenPulse(switchId));
        }

        /// <summary>
        /// BeginInvoke queues the pulse on the UI thread without blocking the thread that raised
        /// the event; only controlId is shown, and value is not read.
        /// </summary>
        private void OnControlActivated(string controlId, int value)
        {
            Dispatcher.BeginInvoke(() => ShowGreenPulse(controlId));
        }
 

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The same factor goes on both axes so the design proportions are kept; a missing
            // FadeIn resource yields null and the ?. skips the fade.
            double scale = OverlayManager.GetScale();
            UiScaleTransform.ScaleX = scale;
            UiScaleTransform.ScaleY = scale;
            ((Storyboard)Resources["FadeIn"])?.Begin(this);
        }

        #region  Green signal reaction

        private void ShowGreenPulse(string controlId)
        {
            // Guards against the template parts not existing yet, for example if a value arrives
            // before the XAML elements are created.
            if (CentralRing == null || CentralDot == null) return;

            // Alpha 204 of 255 gives a roughly 80% opaque green border, and alpha 34 gives a
            // faint, roughly 13% fill behind it.
            CentralRing.BorderBrush = new SolidColorBrush(Color.FromArgb(204, 76, 175, 80));
            CentralRing.Background = new SolidColorBrush(Color.FromArgb(34, 76, 175, 80));
            CentralDot.Fill = new SolidColorBrush(Color.FromArgb(255, 76, 175, 80));

            if (CentralLabel != null)
            {
                CentralLabel.Text = controlId + " DETECTED";
                CentralLabel.Foreground = new SolidColorBrush(Color.FromArgb(255, 129, 199, 132));
            }

            // Each cycle fades from 1.0 to 0.3 in 150 ms and back, which is 300 ms; two repeats
            // flash twice in 600 ms and end held at 1.0.
            var pulse = new DoubleAnimation
            {
                From = 1.0,
                To = 0.3,
                Duration = TimeSpan.FromMilliseconds(150),
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(2),
                FillBehavior = FillBehavior.HoldEnd
            };

            // Puts the base opacity back to full once the flashes end, so the indicators are not
            // left dimmed.
            pulse.Completed += (_, _) =>
            {
                CentralDot.Opacity = 1;
                CentralRing.Opacity = 1;
            };

            CentralDot.BeginAnimation(OpacityProperty, pulse);
            CentralRing.BeginAnimation(OpacityProperty, pulse.Clone());

            // Any failure to play the system sound is swallowed so the visual signal still
            // completes.
            try { System.Media.SystemSounds.Beep.Play(); } catch { }
        }

        #endregion

        #region Button handlers

        /// <summary>
        /// Tells the other side calibration has begun, then swaps the intro for the main panel.
        /// </summary>
        private void IntroStart_Click(object sender, RoutedEventArgs e)
        {
            CommandBridge.BreakerCalibrationSend("IgnitionCalibrationHasStarted");
            IntroPanel.Visibility = Visibility.Collapsed;
            MainPanel.Visibility = Visibility.Visible;
            NextBtn.IsEnabled = true;
        }

        /// <summary>
        /// Closing only happens when there is a window to return to; otherwise the overlay stays
        /// open and goes back to its intro panel.
        /// </summary>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            CommandBridge.BreakerCalibrationSend("IgnitionCalibrationHasEnded");
            if (_previousOverlay != null)
            {
                _previousOverlay.Show();
                _previousOverlay.Activate();
                Close();
            }
            else
            {
                MainPanel.Visibility = Visibility.Collapsed;
                IntroPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hiding instead of closing keeps this instance and its subscription alive, so
        /// ParkingBrakeOverlay can show it again.
        /// </summary>
        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            CommandBridge.BreakerCalibrationSend("IgnitionCalibrationHasEnded");
            var nextPanel = new ParkingBrakeOverlay(this);
            nextPanel.Show();
            Hide();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CommandBridge.BreakerCalibrationSend("IgnitionCalibrationHasEnded");
            UnsubscribeFromEvents();
            Close();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "Ignition Panel Calibration\n\n" +
                "Toggle each ignition switch to register a signal.\n\n" +
                "The central indicator lights green when a signal is received.\n\n" +
                "Grey ring = waiting  •  Green ring = signal received",
                "Ignition Panel Help", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion

        /// <summary>
        /// Returns on the first IgnitionPanelOverlay found; Show is needed because Next leaves the
        /// window hidden. False tells the caller that none exists.
        /// </summary>
        public static bool BringToFrontIfOpen()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window is IgnitionPanelOverlay)
                {
                    window.Show();
                    window.Activate();
                    window.Focus();
                    return true;
                }
            }
            return false;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Runs on every close path, including Back and window-level closes, so the handler is
        /// always detached.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            UnsubscribeFromEvents();
            base.OnClosed(e);
        }
    }
}
