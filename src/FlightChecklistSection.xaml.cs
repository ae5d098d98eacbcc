/*
 * A window that lists the C172 checklist sections. Each section click sets the saved settings
 * FlightChecklistIsOpen and Checklist to 1, saves them, and asks OverlayManager to show that
 * section's overlay while this window stays open. The Back control returns to the main window and
 * closes this one. OnClosed resets both settings to 0 and saves them, so the flags are cleared
 * however the window is closed.
 */
using RenneRia.ClassSettings;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RenneRia
{
    /// <summary>
    /// Interaction logic for FlightChecklistSection.xaml
    /// </summary>
    public partial class FlightChecklistSection : Window
    {
        public FlightChecklistSection()
        {
            InitializeComponent();
        }
        #region Back_Button
        private void FlightChecklist_Back(object sender, MouseButtonEventArgs e)
        {
            // Back clears only the open flag itself; closing at the end runs OnClosed, which also
            // clears Checklist.
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 0;
            RenneRia.Properties.Settings.Default.Save();
            // Reuses an already open MainWindow so a second one isn't created; Activate brings it
            // to the front. A new MainWindow is built only when none is open.
            var mainWindow = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (mainWindow != null)
            {
                mainWindow.Show();
                mainWindow.Activate();
            }
            else
            {
                mainWindow = new MainWindow();
                mainWindow.Show();
            }
            // Closing comes last, after the main window is showing.
            this.Close();
        }
        #endregion
        #region Searching_Buttons
        private void PreFlightInspection_Click(object sender, MouseButtonEventArgs e)
        {
            // The nine section handlers are identical except for the overlay type passed to
            // ShowWindow.
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 1;
            RenneRia.Properties.Settings.Default.Checklist = 1;
            // Save persists the user settings at once, before the overlay is requested.
            RenneRia.Properties.Settings.Default.Save();
            OverlayManager.ShowWindow<C172CockpitPreflightOverlay>();
        }
        private void BeforeStartingEngine_Click(object sender, MouseButtonEventArgs e)
        {
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 1;
            RenneRia.Properties.Settings.Default.Checklist = 1;
            RenneRia.Properties.Settings.Default.Save();
            OverlayManager.ShowWindow<C172BeforeStartingEngineOverlay>();
        }
        private void StartingEngine_Click(object sender, MouseButtonEventArgs e)
        {
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 1;
            RenneRia.Properties.Settings.Default.Checklist = 1;
            RenneRia.Properties.Settings.Default.Save();
            OverlayManager.ShowWindow<C172StartingEngineOverlay>();
        }
        private void BeforeTakeoff_Click(object sender, MouseButtonEventArgs e)
        {
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 1;
            RenneRia.Properties.Settings.Default.Checklist = 1;
            RenneRia.Properties.Settings.Default.Save();
            OverlayManager.ShowWindow<C172BeforeTakeoffOverlay>();
        }
        private void NormalTakeoff_Click(object sender, MouseButtonEventArgs e)
        {
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 1;
            RenneRia.Properties.Settings.Default.Checklist = 1;
            RenneRia.Properties.Settings.Default.Save();
            OverlayManager.ShowWindow<C172NormalTakeoffOverlay>();
        }
        private void EnrouteClimb_Click(object sender, MouseButtonEventArgs e)
        {
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 1;
            RenneRia.Properties.Settings.Default.Checklist = 1;
            RenneRia.Properties.Settings.Default.Save();
            OverlayManager.ShowWindow<C172EnrouteClimbCruiseOverlay>();
        }
        private void BeforeLanding_Click(object sender, MouseButtonEventArgs e)
        {
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 1;
            RenneRia.Properties.Settings.Default.Checklist = 1;
            RenneRia.Properties.Settings.Default.Save();
            OverlayManager.ShowWindow<C172BeforeLandingOverlay>();
        }
        private void NormalLanding_Click(object sender, MouseButtonEventArgs e)
        {
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 1;
            RenneRia.Properties.Settings.Default.Checklist = 1;
            RenneRia.Properties.Settings.Default.Save();
            OverlayManager.ShowWindow<C172NormalLandingOverlay>();
        }
        private void AfterLanding_Click(object sender, MouseButtonEventArgs e)
        {
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 1;
            RenneRia.Properties.Settings.Default.Checklist = 1;
            RenneRia.Properties.Settings.Default.Save();
            OverlayManager.ShowWindow<C172AfterLandingSecuringOverlay>();
        }
        protected override void OnClosed(EventArgs e)
        {
            // Runs for Back and for any other way of closing, such as the title bar, and resets
            // both flags. base.OnClosed is called after the settings are saved.
            RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 0;
            RenneRia.Properties.Settings.Default.Checklist = 0;
            RenneRia.Properties.Settings.Default.Save();
            base.OnClosed(e);
        }
        #endregion
    }
}
