/*
 * A session stopwatch overlay that sits near the top-right corner of its screen's working area and
 * counts elapsed time on the UI thread. Loaded starts the slide-in animation, a pulsing storyboard
 * and the one-second ticker. Pausing also pauses the pulse, and resuming restarts both. Stopping,
 * pausing and closing write the elapsed hours, minutes and seconds to the application settings.
 * Laps are measured from the previous lap mark.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Window = System.Windows.Window;

namespace RenneRia
{
    public partial class TimeLapseOverlay : Window
    {
        private readonly DispatcherTimer _ticker;
        private TimeSpan _elapsed = TimeSpan.Zero;
        private TimeSpan _lapStart = TimeSpan.Zero;
        private int _lapCount = 0;
        private bool _paused = false;
        private Storyboard _pulseStoryboard;
        private Screen _targetScreen;

        public TimeLapseOverlay()
        {
            InitializeComponent();

            // Placement runs in the constructor, before the window has been shown.
            PositionOverlay();

            _ticker = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _ticker.Tick += Ticker_Tick;
        }

        private void PositionOverlay()
        {
            if (_targetScreen == null)
            {
                _targetScreen = Screen.FromHandle(
                    new System.Windows.Interop.WindowInteropHelper(this).Handle);
            }

            var bounds = OverlayManager.WorkingAreaInDips(this, _targetScreen);


            const double margin = 14;
            // The overlay is pinned 14 DIPs in from the right and top edges of the working area:
            // with a right edge of 1920 and a Width of 300, Left becomes 1606.
            double left = bounds.Right - Width - margin;
            double top = bounds.Top + margin;

            Left = left;
            Top = top;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The screen is taken again from the window's handle once the window has loaded; the
            // position is not recalculated here.
            _targetScreen = Screen.FromHandle(
                new System.Windows.Interop.WindowInteropHelper(this).Handle);

            _pulseStoryboard = (Storyboard)FindResource("PulseRec");
            // isControllable lets StartTimer and StopTimer later resume and pause this storyboard.
            _pulseStoryboard.Begin(this, isControllable: true);

            Storyboard slideIn = (Storyboard)FindResource("SlideIn");
            slideIn.Begin(this);

            StartTimer();
        }

        public void StartTimer()
        {
            _paused = false;
            _ticker.Start();
            _pulseStoryboard?.Resume(this);
            PauseBtn.Content = "⏸";
            StatusLabel.Text = "ELAPSED · FLIGHT SESSION";
        }

        public void StopTimer()
        {
            _ticker.Stop();
            SaveTimerToSettings();
            _paused = true;
            _pulseStoryboard?.Pause(this);
            PauseBtn.Content = "▶";
            StatusLabel.Text = "PAUSED";
        }

        public void ResetTimer()
        {
            // StopTimer saves the old elapsed time before it is zeroed; the zero value is stored
            // only at the next save.
            StopTimer();
            _elapsed = TimeSpan.Zero;
            _lapStart = TimeSpan.Zero;
            _lapCount = 0;
            UpdateDisplay();
            LapText.Text = "LAP —";
        }

        public void RecordLap()
        {
            _lapCount++;
            // With 5:00 elapsed and the last mark at 3:20, the lap is 1:40 and the mark moves to
            // 5:00.
            TimeSpan lapTime = _elapsed - _lapStart;
            _lapStart = _elapsed;
            LapText.Text = $"LAP {_lapCount}  {FormatTime(lapTime)}";
        }

        public TimeSpan Elapsed => _elapsed;

        public bool IsPaused => _paused;

        private void Ticker_Tick(object sender, EventArgs e)
        {
            // Each tick adds exactly one second, so the count follows ticks rather than wall-clock
            // time, and time spent paused is not counted.
            _elapsed = _elapsed.Add(TimeSpan.FromSeconds(1));
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            TimerText.Text = FormatTime(_elapsed);
        }

        /// <summary>
        /// Hours come from TotalHours, so they run past 24: 26 h 5 m 3 s shows as "26:05:03".
        /// </summary>
        private static string FormatTime(TimeSpan t) =>
            $"{(int)t.TotalHours:D2}:{t.Minutes:D2}:{t.Seconds:D2}";

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            if (_paused) StartTimer();
            else StopTimer();
            // The save runs after the toggle, so a pause saves twice: once in StopTimer and once
            // here.
            SaveTimerToSettings();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            _ticker.Stop();
            SaveTimerToSettings();
            Close();
        }

        private void SaveTimerToSettings()
        {
            // Only the Hours component, 0 to 23, is stored, so whole days are dropped: 26:05:03 is
            // saved as 2, 5 and 3.
            Properties.Settings.Default.TimerHours = _elapsed.Hours;
            Properties.Settings.Default.TimerMins = _elapsed.Minutes;
            Properties.Settings.Default.TimerSecs = _elapsed.Seconds;
            Properties.Settings.Default.Save();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
