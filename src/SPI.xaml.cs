using RenneRia;
using System;
using System.Windows;
using System.Windows.Input;


namespace RenneRia
{
    public partial class SPI : Window
    {

        //this is where we refrence the c# classes for each instrument
        private Airspeed airspeed;
        private AttitudeIndicator attitudeIndicator;
        private BaseAltimeter.Altimeter_SPI altimeter;
        private TurnAndSlipCoordinator turnAndSlipCoordinator;
        private DirectionalGyro directionalGyro;
        private Variometer variometer;

        public SPI()
        {
            InitializeComponent();

            // This creates our Subscription Manager Instance that handles all subscriptions and disbursement of datapoints
            DataRefSubscriptionManager manager = DataRefSubscriptionManager.Instance;

            InitializeInstruments();

        }

        // This initializes the instruments and passes along the gui elements that need to be used in the instrument calculations
        private void InitializeInstruments()
        {
            // No owner window is passed here, unlike in MIP.
            airspeed = new Airspeed(ASNRotation, ASCRotation, null);
            attitudeIndicator = new AttitudeIndicator(AIRotation, HorizonPosition, HoopPosition, AIOff, null);
            // The SPI uses its own altimeter variant, which takes no window argument.
            altimeter = new BaseAltimeter.Altimeter_SPI(AltNeedle100, AltNeedle1000, AltDisc, BarometerCard);
            turnAndSlipCoordinator = new TurnAndSlipCoordinator(Gyro, Slip, TSCBatteryOff);
            directionalGyro = new DirectionalGyro(DGCompass, DGHeadingBug, DGOff);
            variometer = new Variometer(VMNeedle);
        }

        /// <summary>
        /// Each instrument registers its own dataref and render handlers, so it must unsubscribe
        /// here or keep updating after the window closes.
        /// </summary>
        protected override void OnClosed(EventArgs e) // Ensures we cleanup after SPI
        {

            base.OnClosed(e);
            // Unsubscribe from each instance
            airspeed?.Unsubscribe();
            attitudeIndicator?.Unsubscribe();
            altimeter?.Unsubscribe();
            turnAndSlipCoordinator?.Unsubscribe();
            directionalGyro?.Unsubscribe();
            variometer?.Unsubscribe();

        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held down, so other buttons are
            // ignored.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed)
                DragMove();
        }

    }
}
