/*
 * A WPF window for capturing, storing and teleporting to aircraft positions. Simulator callbacks
 * keep fields updated with the latest position and attitude values. LocationSave1-3 copy those
 * values into three text-box slots; Reset1-3 clear a slot, and LocationLoad1-3 teleport back to
 * it. Save1-3 copy a slot into the fourth set of boxes, which AddtoFile validates and stores
 * through TeleportationCRUD. ImportJson reloads stored data and fills a chain of airport, category
 * and runway combo boxes, which loads the fifth set of boxes that LocationLoad4 teleports to.
 */
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenneRia.Utilities;

namespace RenneRia.DeviceProfile
{
    public partial class Teleport : Window
    {
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window is dragged by its body; this runs only from the left-button-down handler,
            // so DragMove is called while that button is pressed.
            DragMove();
        }
        // variables used to store values received from the simulator
        double Latitude; double Longitude;
        /// <summary>
        /// Each field holds the most recent value pushed by its callback and starts at 0 until the
        /// first update arrives.
        /// </summary>
        double LocalX; double LocalY; double LocalZ; double LocalVx; double LocalVy; double LocalVz;
        double Altitude; double Psi; double Phi; double Theta; double Heading;
        public Teleport()
        {
            InitializeComponent();

            // The callbacks are registered after InitializeComponent. The numeric IDs are passed
            // exactly as shown, and each one is tied to the callback that stores its field.
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Heading, HeadingFunction);
            CommandBridge.RegisterDatarefEvent(79, LatitudeFunction);
            CommandBridge.RegisterDatarefEvent(80, LongitudeFunction);
            CommandBridge.RegisterDatarefEvent(81, LocalXFunction);
            CommandBridge.RegisterDatarefEvent(82, LocalYFunction);
            CommandBridge.RegisterDatarefEvent(83, LocalZFunction);
            CommandBridge.RegisterDatarefEvent(84, LocalVxFunction);
            CommandBridge.RegisterDatarefEvent(85, LocalVyFunction);
            CommandBridge.RegisterDatarefEvent(86, LocalVzFunction);
            CommandBridge.RegisterDatarefEvent(87, AltitudeFunction);
            CommandBridge.RegisterDatarefEvent(88, PsiFunction);
            CommandBridge.RegisterDatarefEvent(89, PhiFunction);
            CommandBridge.RegisterDatarefEvent(90, ThetaFunction);
        }
        // These methods are used as callbacks to update and capture values from the simulator
        private void LatitudeFunction(double value)
        {
            Latitude = value; //update
        }
        private void LongitudeFunction(double value)
        {
            Longitude = value; //update
        }
        private void LocalXFunction(double value)
        {
            LocalX = value; //update
        }
        private void LocalYFunction(double value)
        {
            LocalY = value; //update
        }
        private void LocalZFunction(double value)
        {
            LocalZ = value; //update
        }
        private void LocalVxFunction(double value)
        {
            LocalVx = value; //update
        }
        private void LocalVyFunction(double value)
        {
            LocalVy = value; //update
        }

        /// <summary>
        /// Reads the name, the category toggle, the runway text and the sub-location, then checks
        /// the fourth set of coordinate boxes before anything is saved.
        /// </summary>
        private void AddtoFile(object sender, RoutedEventArgs e)
        {
            string location = LocationName.Text;
            // A null (indeterminate) toggle state counts as Ramp, because only an explicit true
            // selects Runway.
            string category = CategoryToggle.IsChecked == true ? "Runway" : "Ramp";
            string runway = RunwayName.Text;
            // The result is null when nothing is selected or the item is not a ComboBoxItem; in
            // Ramp mode that null is passed on to the save.
            string sublocation = (SubLocationComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString();

            // The category is always "Runway" or "Ramp", so its check never fails. The
            // sub-location is required only in Runway mode; in Ramp mode the combo box is disabled.
            if (string.IsNullOrWhiteSpace(location) || string.IsNullOrWhiteSpace(category) ||
                string.IsNullOrWhiteSpace(runway) || (category == "Runway" && string.IsNullOrWhiteSpace(sublocation)))
            {
                MessageBox.Show("Please fill all fields and select a sub-location.");
                return;
            }

            // The parse stops at the first box that fails, and then nothing is saved; parsing uses
            // the current culture, the same culture ToString uses when filling these boxes.
            if (!double.TryParse(Latitude4.Text, out double latitude) ||
                !double.TryParse(Longitude4.Text, out double longitude) ||
                !double.TryParse(Altitude4.Text, out double altitude) ||
                !double.TryParse(Psi4.Text, out double psi) ||
                !double.TryParse(Phi4.Text, out double phiValue) ||
                !double.TryParse(Theta4.Text, out double thetaValue))
            {
                MessageBox.Show("Invalid numeric input.");
                return;
            }

            TeleportationCRUD.SaveTeleport(location, category, runway, sublocation, latitude, longitude, altitude, psi, phiValue, thetaValue);
            // A null sub-location becomes empty text in the message. For example, KJFK, Ramp, R1
            // and no sub-location gives "Saved KJFK - Ramp - R1 -  successfully!".
            MessageBox.Show($"Saved {location.ToUpper()} - {category} - {runway} - {sublocation} successfully!");
        }
        private void LocalVzFunction(double value)
        {
            LocalVz = value; //update
        }
        private void LocationName_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed input of one or more ASCII letters is accepted; digits, spaces and accented
            // letters are marked handled and so never reach the box.
            e.Handled = !_lettersOnly.IsMatch(e.Text);
        }
        private void LocationName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // Replacing Text moves the caret, so its position is saved first and put back
                // afterwards; upper-casing keeps the length, so the saved index stays valid.
                int caret = tb.SelectionStart;
                tb.Text = tb.Text.ToUpper();
                tb.SelectionStart = caret; // keep the caret where it was
            }
        }
        private void CategoryToggle_Checked(object sender, RoutedEventArgs e)
        {
            CategoryToggle.Content = "Runway";
            // The null check covers this handler running before the combo box field has been
            // assigned, such as while InitializeComponent is loading the XAML.
            if (SubLocationComboBox != null) SubLocationComboBox.IsEnabled = true;
        }

        private void CategoryToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            CategoryToggle.Content = "Ramp";
            // Disabling the combo box goes with AddtoFile's rule that a sub-location is required
            // only in Runway mode.
            if (SubLocationComboBox != null) SubLocationComboBox.IsEnabled = false;
        }
        private void AltitudeFunction(double value)
        {
            Altitude = value; //update
        }
        //Location 1 Reset
        private void Reset1(object sender, RoutedEventArgs e)
        {
            // A slot with any blank box fails TryGetValues, so LocationLoad1 does nothing until
            // the slot is filled again.
            Longitude1.Text = "";
            Latitude1.Text = "";
            Altitude1.Text = "";
            Psi1.Text = "";
            Phi1.Text = "";
            Theta1.Text = "";
        }
        //Location 2 Reset
        private void Reset2(object sender, RoutedEventArgs e)
        {
            Longitude2.Text = "";
            Latitude2.Text = "";
            Altitude2.Text = "";
            Psi2.Text = "";
            Phi2.Text = "";
            Theta2.Text = "";
        }
        //Location 3 Reset
        private void Reset3(object sender, RoutedEventArgs e)
        {
            Longitude3.Text = "";
            Latitude3.Text = "";
            Altitude3.Text = "";
            Psi3.Text = "";
            Phi3.Text = "";
            Theta3.Text = "";
        }
        //Save Location 1
        private void Save1(object sender, RoutedEventArgs e)
        {
            // The text is copied as it stands with no parsing; AddtoFile validates it later.
            Longitude4.Text = Longitude1.Text;
            Latitude4.Text = Latitude1.Text;
            Altitude4.Text = Altitude1.Text;
            Psi4.Text = Psi1.Text;
            Phi4.Text = Phi1.Text;
            Theta4.Text = Theta1.Text;
        }
        private void Save2(object sender, RoutedEventArgs e)
        {
            Longitude4.Text = Longitude2.Text;
            Latitude4.Text = Latitude2.Text;
            Altitude4.Text = Altitude2.Text;
            Psi4.Text = Psi2.Text;
            Phi4.Text = Phi2.Text;
            Theta4.Text = Theta2.Text;
        }
        private void Save3(object sender, RoutedEventArgs e)
        {
            Longitude4.Text = Longitude3.Text;
            Latitude4.Text = Latitude3.Text;
            Altitude4.Text = Altitude3.Text;
            Psi4.Text = Psi3.Text;
            Phi4.Text = Phi3.Text;
            Theta4.Text = Theta3.Text;
        }
        private void ImportJson(object sender, RoutedEventArgs e)
        {
            // A failure in Reload or in the combo box refresh is reported in the error box, and
            // the previous selection state is kept.
            try
            {
                // Reload data from JSON
                TeleportationCRUD.Reload();

                // Refresh UI
                // Clear the dependent lists so no entry from before the reload stays selectable.
                // Selecting the first airport refills them through the SelectionChanged chain, but
                // only when the selected item actually changes.
                PositionComboBox1.ItemsSource = null;
                RunwayName1.ItemsSource = null;
                LoadAirportComboBox();

                MessageBox.Show("JSON data loaded successfully.", "Import", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to load JSON:\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void LoadAirportComboBox()
        {
            // Clearing ItemsSource first makes the combo box rebuild its items even if the same
            // collection instance is returned.
            LocationName1.ItemsSource = null; //clear binding
            LocationName1.ItemsSource = TeleportationCRUD.GetAirportNames();
            // Selecting index 0 raises LocationName1_SelectionChanged, which fills the category
            // list, which in turn fills the runway list and the fifth set of coordinate boxes.
            if (LocationName1.Items.Count > 0)
                LocationName1.SelectedIndex = 0;
        }

        private void LocationName1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing ItemsSource also raises this event with no selection, so that case is
            // ignored.
            if (LocationName1.SelectedItem == null) return;

            string selectedAirport = LocationName1.SelectedItem.ToString();

            // Load available categories for this airport
            var categories = TeleportationCRUD.GetAvailablePositions(selectedAirport);
            // Setting this to null raises PositionComboBox1_SelectionChanged with no selection,
            // which returns at once.
            PositionComboBox1.ItemsSource = null;
            PositionComboBox1.ItemsSource = categories;
            // The runway list is cleared so runways from the previous airport cannot stay
            // selectable while the new category is chosen.
            RunwayName1.ItemsSource = null;

            if (PositionComboBox1.Items.Count > 0)
                PositionComboBox1.SelectedIndex = 0;
        }

        // Runway name ComboBox selection changed
        private void RunwayName1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // All three selections are needed, because clearing any of the lists during the
            // cascade raises this event with a null selection.
            if (LocationName1.SelectedItem == null || PositionComboBox1.SelectedItem == null || RunwayName1.SelectedItem == null)
                return;

            string selectedAirport = LocationName1.SelectedItem.ToString();
            string selectedLocation = PositionComboBox1.SelectedItem.ToString();
            string selectedRunway = RunwayName1.SelectedItem.ToString();

            //Load coordinates for the current selection
            var teleportLocation = TeleportationCRUD.LoadTeleportBySelection(selectedAirport, selectedLocation, selectedRunway);
            // When no stored entry matches the selection, the fifth set of boxes keeps its
            // previous values.
            if (teleportLocation == null) return;

            // Populate textboxes
            Longitude5.Text = teleportLocation.Longitude.ToString();
            // The values are written with the current culture, which matches the parsing used by
            // TryGetValues and float.Parse in LocationLoad4.
            Latitude5.Text = teleportLocation.Latitude.ToString();
            Altitude5.Text = teleportLocation.Altitude.ToString();
            Theta5.Text = teleportLocation.Theta.ToString();
            Phi5.Text = teleportLocation.Phi.ToString();
            Psi5.Text = teleportLocation.Psi.ToString();
        }

        // Location category ComboBox selection changed
        private void PositionComboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both the airport and the category must be selected; a null selection here comes from
            // a list being cleared during the cascade.
            if (LocationName1.SelectedItem == null || PositionComboBox1.SelectedItem == null)
                return;

            string selectedAirport = LocationName1.SelectedItem.ToString();
            string selectedCategory = PositionComboBox1.SelectedItem.ToString();

            // Load runway names for this category
            var items = TeleportationCRUD.GetItemNamesByPosition(selectedAirport, selectedCategory);
            // Assigning a new list clears the runway selection; selecting index 0 below then loads
            // the coordinates for the first runway.
            RunwayName1.ItemsSource = null;
            RunwayName1.ItemsSource = items;

            if (RunwayName1.Items.Count > 0)
                RunwayName1.SelectedIndex = 0;
        }
        /// <summary>
        /// Teleports to the values in the fifth set of boxes, which are filled from the imported
        /// selection rather than from a capture slot.
        /// </summary>
        private async void LocationLoad4(object sender, RoutedEventArgs e)
        {
            // The outputs are discarded; this call only makes sure all six boxes hold numbers
            // before the teleport is sent.
            if (!TryGetValues(Latitude5.Text, Longitude5.Text, Altitude5.Text, Psi5.Text, Phi5.Text, Theta5.Text, out float lat, out float lon, out float alt, out float psi, out float phi, out float theta))
                return;

            // Enable heading override
            // Heading override is switched on before the teleport is sent so the simulator accepts
            // the psi sent with it; it is switched back off after the delay below.
            SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 1f);

            //Send teleport command
            CommandBridge.SendTeleport(float.Parse(Latitude5.Text), float.Parse(Longitude5.Text), float.Parse(Altitude5.Text), float.Parse(Psi5.Text), float.Parse(Phi5.Text), float.Parse(Theta5.Text));

            // Wait for 2 seconds
            await System.Threading.Tasks.Task.Delay(2000);

            // Disable heading override
            SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 0f);
        }
        private void PsiFunction(double value)
        {
            Psi = value; //update 
        }
        private void PhiFunction(double value)
        {
            Phi = value; //update
        }
        private void ThetaFunction(double value)
        {
            Theta = value; //update
        }
        /// <summary>
        /// Holds the value registered under DataRefLibrary.Heading; the Save and Load handlers do
        /// not read it.
        /// </summary>
        private void HeadingFunction(double value)
        {
            Heading = value; //update
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //Location 1 Save
        private void LocationSave1(object sender, RoutedEventArgs e)
        {
            // Copies the latest simulator values into slot 1. Before any callback has fired, every
            // box gets "0".
            Longitude1.Text = Longitude.ToString();
            Latitude1.Text = Latitude.ToString();
            Altitude1.Text = Altitude.ToString();
            Psi1.Text = Psi.ToString();
            Phi1.Text = Phi.ToString();
            Theta1.Text = Theta.ToString();
        }
        //Location 2 Save
        private void LocationSave2(object sender, RoutedEventArgs e)
        {
            Longitude2.Text = Longitude.ToString();
            Latitude2.Text = Latitude.ToString();
            Altitude2.Text = Altitude.ToString();
            Psi2.Text = Psi.ToString();
            Phi2.Text = Phi.ToString();
            Theta2.Text = Theta.ToString();
        }
        //Location 3 Save
        private void LocationSave3(object sender, RoutedEventArgs e)
        {
            Longitude3.Text = Longitude.ToString();
            Latitude3.Text = Latitude.ToString();
            Altitude3.Text = Altitude.ToString();
            Psi3.Text = Psi.ToString();
            Phi3.Text = Phi.ToString();
            Theta3.Text = Theta.ToString();
        }
        //Location 1 Load
        private async void LocationLoad1(object sender, RoutedEventArgs e)
        {
            // Both the override switch and the send happen only after all six slot-1 boxes parse.
            // The handler is async void, so the two-second wait does not block the UI thread.
            if (!TryGetValues(Latitude1.Text, Longitude1.Text, Altitude1.Text, Psi1.Text, Phi1.Text, Theta1.Text, out float lat, out float lon, out float alt, out float psi, out float phi, out float theta))
                return;

            // Enable heading override
            SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 1f);

            //Send teleport command
            CommandBridge.SendTeleport(float.Parse(Latitude1.Text), float.Parse(Longitude1.Text), float.Parse(Altitude1.Text), float.Parse(Psi1.Text), float.Parse(Phi1.Text), float.Parse(Theta1.Text));

            // Wait for 2 seconds
            await System.Threading.Tasks.Task.Delay(2000);

            // Disable heading override
            SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 0f);
        }
        //Location 2 Load
        private async void LocationLoad2(object sender, RoutedEventArgs e)
        {

            // Same steps as LocationLoad1, using the slot-2 boxes.
            if (!TryGetValues(Latitude2.Text, Longitude2.Text, Altitude2.Text, Psi2.Text, Phi2.Text, Theta2.Text, out float lat, out float lon, out float alt, out float psi, out float phi, out float theta))
                return;

            // Enable heading override
            SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 1f);

            //Send teleport command
            CommandBridge.SendTeleport(float.Parse(Latitude2.Text), float.Parse(Longitude2.Text), float.Parse(Altitude2.Text), float.Parse(Psi2.Text), float.Parse(Phi2.Text), float.Parse(Theta2.Text));

            // Wait for 2 seconds
            await System.Threading.Tasks.Task.Delay(2000);

            // Disable heading override
            SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 0f);
        }
        //Location 3 Load
        private async void LocationLoad3(object sender, RoutedEventArgs e)
        {

            // Same steps as LocationLoad1, using the slot-3 boxes.
            if (!TryGetValues(Latitude3.Text, Longitude3.Text, Altitude3.Text, Psi3.Text, Phi3.Text, Theta3.Text, out float lat, out float lon, out float alt, out float psi, out float phi, out float theta))
                return;

            // Enable heading override
            SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 1f);

            //Send teleport command
            CommandBridge.SendTeleport(float.Parse(Latitude3.Text), float.Parse(Longitude3.Text), float.Parse(Altitude3.Text), float.Parse(Psi3.Text), float.Parse(Phi3.Text), float.Parse(Theta3.Text));

            // Wait for 2 seconds
            await System.Threading.Tasks.Task.Delay(2000);

            // Disable heading override
            SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 0f);
        }
        /// <summary>
        /// Returns true only when all six strings are non-blank and parse as float in the current
        /// culture.
        /// </summary>
        private bool TryGetValues(string latStr, string lonStr, string altStr, string psiStr, string phiStr, string thetaStr,
                          out float lat, out float lon, out float alt, out float psi, out float phi, out float theta)
        {
            // Every out parameter is set before the early return, as C# requires; if a parse
            // fails, the later outputs stay 0.
            lat = lon = alt = psi = phi = theta = 0f;

            // Blank or whitespace-only input is rejected before any parse is tried; for example, "
            // " returns false at this point.
            if (string.IsNullOrWhiteSpace(latStr) || string.IsNullOrWhiteSpace(lonStr) ||
                string.IsNullOrWhiteSpace(altStr) || string.IsNullOrWhiteSpace(psiStr) ||
                string.IsNullOrWhiteSpace(phiStr) || string.IsNullOrWhiteSpace(thetaStr))
                return false;

            // The && chain short-circuits, so the parsing stops at the first value that fails and
            // false is returned.
            return float.TryParse(latStr, out lat) && float.TryParse(lonStr, out lon) &&
                   float.TryParse(altStr, out alt) && float.TryParse(psiStr, out psi) &&
                   float.TryParse(phiStr, out phi) && float.TryParse(thetaStr, out theta);
        }
        /// <summary>
        /// The anchors and + require the whole chunk of input to be one or more ASCII letters; for
        /// example, "K" passes while "K1" and "" fail.
        /// </summary>
        private static readonly Regex _lettersOnly = new Regex("^[A-Za-z]+$");
    }
}
