/*
 * Shows a password window that sets Authenticated to true and closes when the typed password
 * equals DevPassword. Pressing Enter in the box and clicking the Enter button both go through
 * TryAuthenticate, while Cancel closes with Authenticated false. On a wrong entry the box shakes,
 * is cleared and refocused, and its surrounding border flashes red for 800 ms. Callers read
 * Authenticated once the window has closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RenneRia
{ 
    public partial class DevPasswordPrompt : Window
    {
        /// <summary>
        /// Compared against the typed text with ordinal, case-sensitive string equality in
        /// TryAuthenticate.
        /// </summary>
        private const string DevPassword = "DEV_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Becomes true only on a matching password; closing the window any other way leaves it
        /// false.
        /// </summary>
        public bool Authenticated { get; private set; }

        public DevPasswordPrompt()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Plays the OpenAnimation storyboard from the window resources and focuses the box, then
        /// wires the hint toggle.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((Storyboard)Resources["OpenAnimation"]).Begin(this);
            PasswordInput.Focus();

            PasswordInput.PasswordChanged += (s, args) =>
            {
                // The hint is visible only while the box is empty, so it reappears after
                // TryAuthenticate clears a wrong entry.
                PasswordHint.Visibility = PasswordInput.Password.Length > 0
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            };
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so the window moves only during an
            // active press.
            if (e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

        private void PasswordInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                TryAuthenticate();
        }

        private void Enter_Click(object sender, RoutedEventArgs e)
        {
            TryAuthenticate();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Authenticated = false;
            Close();
        }

        /// <summary>
        /// Shared by the Enter key and Enter button paths, so both behave the same way.
        /// </summary>
        private void TryAuthenticate()
        {
            if (PasswordInput.Password == DevPassword)
            {
                Authenticated = true;
                Close();
            }
            else
            {
                // Wrong password — shake the input and reset
                var shake = new ThicknessAnimation
                {
                    From = new Thickness(-10, 0, 10, 0),
                    To = new Thickness(0, 0, 0, 0),
                    Duration = TimeSpan.FromMilliseconds(300),
                    AutoReverse = false,
                    EasingFunction = new ElasticEase { Oscillations = 3, EasingMode = EasingMode.EaseOut }
                };

                // Animates Margin from a 10-pixel sideways offset back to zero with an elastic
                // ease, which produces the shake.
                PasswordInput.BeginAnimation(MarginProperty, shake);
                PasswordInput.Clear();
                PasswordInput.Focus();

                // Flash the outer border red briefly
                var outerBorder = (PasswordInput.Parent as System.Windows.Controls.Grid)?.Parent as System.Windows.Controls.Border;
                // The flash needs the box to sit in a Grid whose parent is a Border; with any
                // other layout the cast gives null and only the shake runs.
                if (outerBorder != null)
                {
                    outerBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0xFF, 0x52, 0x52));

                    // Stopping inside Tick makes this a one-shot 800 ms delay, and each failed
                    // attempt creates its own timer.
                    var resetTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(800) };
                    resetTimer.Tick += (s, args) =>
                    {
                        outerBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(0x1E, 0x2A, 0x4A));
                        resetTimer.Stop();
                    };
                    resetTimer.Start();
                }
            }
        }
    }
}
