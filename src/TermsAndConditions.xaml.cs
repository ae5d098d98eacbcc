/*
 * Code-behind for the terms window. It mirrors the don't-show-again checkbox into the FirstTimeTOC
 * setting and saves it, and it drives a reading-progress bar from the scroll position. Accept
 * reports acceptance and closes the window; decline shuts the application down.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace RenneRia
{
    public partial class TermsAndConditionsWindow : Window
    {
        public TermsAndConditionsWindow()
        {
            InitializeComponent();
            Topmost = true;
            Dispatcher.Invoke(() =>
            {
                // A stored value of 1 maps to checked; any other value maps to unchecked.
                if (Properties.Settings.Default.FirstTimeTOC == 1)
                {
                    ChkDontShowAgain.IsChecked = true;
                }
                else
                {
                    ChkDontShowAgain.IsChecked = false;
                }
            });
        }

        private void BtnAccept_Click(object sender, RoutedEventArgs e)
        {
            CommandBridge.TermsAcceptedSend(1);
            // The close and the optional flight-procedure dialog are queued on the dispatcher, so
            // they run after this click handler returns.
            Dispatcher.BeginInvoke(() =>
            {
                TermsAndConditionsWindow win = new TermsAndConditionsWindow();
                win.Close();
                this.Close();
                if (Properties.Settings.Default.ShowFlightSimProcedure)
                    FlightProcedureDialog.Show(owner: null);
            });
        }

        private void BtnDecline_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(
                "You must agree to the Terms and Conditions to use Daldatro XPLN.\n\nThe application will now close.",
                "Daldatro XPLN — Exit", MessageBoxButton.OK, MessageBoxImage.Information);
            Application.Current.Shutdown();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void MainScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scroller = sender as ScrollViewer;
            if (scroller == null || scroller.ScrollableHeight <= 0) return;

            // The ScrollableHeight check above rules out division by zero here.
            double fraction = scroller.VerticalOffset / scroller.ScrollableHeight;
            // Derive track width from the actual border around the fill element
            double trackWidth = ProgressFill.ActualWidth > 0
                ? ((FrameworkElement)ProgressFill.Parent).ActualWidth
                : 760; // fallback
            fraction = Math.Min(1.0, Math.Max(0, fraction));
            ProgressFill.Width = fraction * trackWidth;

            // Rounded percent, where 99 and above counts as fully read. Example: offset 495 of 500
            // gives 99 and the label "Fully read".
            int pct = (int)Math.Round(fraction * 100);
            ProgressLabel.Text = pct >= 99
                ? "Fully read"
                : $"{pct}% read";
        }
        private void TermsAndConditionBox(object sender, RoutedEventArgs e)
        {
            // Checking saves 1 immediately and unchecking saves 0, so the choice persists even if
            // the window closes without accepting.
            Properties.Settings.Default.FirstTimeTOC = 1;
            Properties.Settings.Default.Save();
        }

        private void TOCUnchecked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.FirstTimeTOC = 0;
            Properties.Settings.Default.Save();
        }
    }
}
