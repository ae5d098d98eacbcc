/*
 * Hosts the airspeed, attitude and altimeter displays in one movable grid whose position, rotation
 * and visibility follow CommandBridge events and are kept in application settings. The constructor
 * builds the instrument objects from named XAML elements, restores the saved grid position and
 * rotation, and subscribes the move, toggle and rotate handlers; InitializeInstruments also
 * registers the brightness handler. The toggle and brightness handlers reach the UI through
 * Dispatcher.Invoke. OnClosed undoes each subscription and releases the instruments, so any
 * subscription added in the constructor needs a matching removal there.
 */
using RenneRia;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace RenneRia
{
    public partial class MIP : Window
    {
        private NamedPipeServerStream _pipeServer;
        private bool _keepListening = true;
        /// <summary>
        /// Starts true to match the grids being shown at load; ToggleGridVisibility flips it and
        /// applies it to all four grids.
        /// </summary>
        private bool _isVisible = true;
        //this is where we refrence the c# classes for each instrument
        private Airspeed airspeed;
        private AttitudeIndicator attitudeIndicator;
        private BaseAltimeter.Altimeter altimeter;

        /// <summary>
        /// Records the last applied angle, whether it came from RotateInstruments or from settings
        /// in LoadSavedRotation.
        /// </summary>
        int currentRotation = 0;

        /// <summary>
        /// Each move command shifts the grid by this many canvas units.
        /// </summary>
        private const double MoveStep = 1;
        /// <summary>
        /// Whole-number copies of the position, because the settings store GridTop and GridLeft as
        /// ints.
        /// </summary>
        private int savedTop = 0;
        private int savedLeft = 0;
        private double top;
        private double left;

        public MIP()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the instruments are handed named
            // transforms and images that exist only once the XAML is loaded.
            InitializeInstruments();

            // Subscribe to the MoveGrid event
            CommandBridge.MoveGrid += MoveGrid;
            Canvas.SetTop(MovableGrid, Properties.Settings.Default.GridTop);
            Canvas.SetLeft(MovableGrid, Properties.Settings.Default.GridLeft);

            CommandBridge.MIPInstrumentsToggle += HandleMessage;
            CommandBridge.RotateGrid += RotateInstruments;
            // Runs after InitializeComponent for the same reason: it writes the named rotation
            // transforms.
            LoadSavedRotation();
        }

        //This will create a new instance for the rendering of each instrument and then the subscription manager will handle the dataref requests
        private void InitializeInstruments()
        {
            // This creates our Subscription Manager Instance that handles all subscriptions and disbursement of datapoints
            DataRefSubscriptionManager manager = DataRefSubscriptionManager.Instance;

            // The window is passed in as the owner; SPI passes null for the same parameter.
            airspeed = new Airspeed(ASNRotation, ASCRotation, this);

            attitudeIndicator = new AttitudeIndicator(AIRotation, HorizonPosition, HoopPosition, AIOff, this);

            altimeter = new BaseAltimeter.Altimeter(AltNeedle100, AltNeedle1000, AltDisc, BarometerCard, this);

            // Subscribe to the brightness change event
            CommandBridge.RegisterDatarefEvent(70, BrightnessHandler);
        }

        private void HandleMIPButton()
        {

        }

        private async Task StartListeningForMessagesAsync()
        {
            while (_keepListening)
            {
                try
                {
                    _pipeServer?.Dispose();
                    _pipeServer = new NamedPipeServerStream(
                        "SkyViewPipe",
                        PipeDirection.In,
                        1,
                        PipeTransmissionMode.Message,
                        PipeOptions.Asynchronous);

                    await _pipeServer.WaitForConnectionAsync();

                    using StreamReader reader = new StreamReader(_pipeServer);
                    while (_pipeServer.IsConnected)
                    {
                        string message = await reader.ReadLineAsync();
                        if (!string.IsNullOrEmpty(message))
                        {
                            await Dispatcher.InvokeAsync(() =>
                            {
                            });
                        }
                    }
                }
                catch (IOException)
                {
                    await Dispatcher.InvokeAsync(() =>
                    {
                    });
                }
                catch (Exception)
                {
                    await Dispatcher.InvokeAsync(() =>
                    {
                    });
                }
            }
        }

        private void HandleMessage(float value)
        {
            // The float argument is ignored, so every event flips visibility once. Invoke runs the
            // toggle on the window's thread and blocks the caller until it finishes.
            Dispatcher.Invoke(() => { ToggleGridVisibility(); });
        }

        /// <summary>
        /// One flag drives all four elements, so they always show or hide together. Collapsed also
        /// removes them from layout.
        /// </summary>
        private void ToggleGridVisibility()
        {
            // Toggle visibility of all 4 grids
            _isVisible = !_isVisible;

            AirspeedGrid.Visibility = _isVisible ? Visibility.Visible : Visibility.Collapsed;
            AttitudeIndicator.Visibility = _isVisible ? Visibility.Visible : Visibility.Collapsed;
            AttitudeHoopGrid.Visibility = _isVisible ? Visibility.Visible : Visibility.Collapsed;
            AltimeterGrid.Visibility = _isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Unsubscribe from each instance
            airspeed?.Unsubscribe();
            attitudeIndicator?.Unsubscribe();
            altimeter?.Unsubscribe();

            // Clear instances to avoid memory leaks
            airspeed = null;
            attitudeIndicator = null;
            altimeter = null;

            // Stop the listening loop
            _keepListening = false;

            // Safely dispose of the NamedPipeServerStream
            if (_pipeServer != null)
            {
                try
                {
                    // Disconnect is only called on a live connection. Any exception from it or
                    // from Dispose is swallowed.
                    if (_pipeServer.IsConnected)
                    {
                        _pipeServer.Disconnect();
                    }
                    _pipeServer.Dispose();
                }
                catch (Exception)
                {
                    // Cleanup errors are ignored
                }
                finally
                {
                    // Runs even when Dispose throws, so the field never keeps a disposed stream.
                    _pipeServer = null;
                }
            }

            // Unsubscribe from the brightness change event
            CommandBridge.UnregisterDatarefEvent(70, BrightnessHandler);

            // Unsubscribe from the move, toggle and rotate events
            CommandBridge.MoveGrid -= MoveGrid;
            // These removals must mirror the += in the constructor; otherwise the bridge would
            // keep calling into the closed window.
            CommandBridge.MIPInstrumentsToggle -= HandleMessage;
            CommandBridge.RotateGrid -= RotateInstruments;
        }

        private void BrightnessHandler(Double bright)
        {

            // The overlays darken as brightness falls: brightness 1 gives opacity 0 (no dimming),
            // and 0.25 gives 0.75.
            float brightness = (float)bright;
            float mappedBrightness = 1.0f - brightness;

            Dispatcher.Invoke(() =>
            {
                ASDark.Opacity = mappedBrightness;
                ATTDark.Opacity = mappedBrightness;
                ALTDark.Opacity = mappedBrightness;


            });

        }

        /// <summary>
        /// ToLower makes the match case-insensitive ("Up" works). An unrecognised direction leaves
        /// the position unchanged, but it is still written back to settings.
        /// </summary>
        private void MoveGrid(string direction)
        {
            top = Canvas.GetTop(MovableGrid);
            left = Canvas.GetLeft(MovableGrid);

            // Update the position based on the direction
            switch (direction.ToLower())
            {
                case "up":
                    top -= MoveStep;
                    Canvas.SetTop(MovableGrid, top);
                    break;
                case "down":
                    top += MoveStep;
                    Canvas.SetTop(MovableGrid, top);
                    break;
                case "left":
                    left -= MoveStep;
                    Canvas.SetLeft(MovableGrid, left);
                    break;
                case "right":
                    left += MoveStep;
                    Canvas.SetLeft(MovableGrid, left);
                    break;
            }
            // The cast truncates toward zero, so 10.7 would be stored as 10. Since the position
            // starts from int settings and moves by 1, it normally stays whole.
            savedTop = (int)top;
            savedLeft = (int)left;

            Properties.Settings.Default.GridTop = savedTop;
            Properties.Settings.Default.GridLeft = savedLeft;
            // Settings are saved on every step, so the position survives a restart without an
            // explicit save elsewhere.
            Properties.Settings.Default.Save();
        }

        private void RotateInstruments(string rotationAngle)
        {

            // Only numeric strings take effect: "90" sets all four transforms to 90 and saves it,
            // while "abc" changes and saves nothing.
            if (int.TryParse(rotationAngle, out int newRotation))
            {
                Circle1Rotation.Angle = newRotation;
                Circle2Rotation.Angle = newRotation;
                Circle2HoopRotation.Angle = newRotation;
                Circle3Rotation.Angle = newRotation;

                currentRotation = newRotation;
                Properties.Settings.Default.MIPRotation = newRotation;
                Properties.Settings.Default.Save();
            }
        }

        private void LoadSavedRotation()
        {
            int savedRotation = Properties.Settings.Default.MIPRotation;

            // A saved 0 leaves the transforms at their XAML angles and currentRotation at 0.
            if (savedRotation != 0)
            {
                Circle1Rotation.Angle = savedRotation;
                Circle2Rotation.Angle = savedRotation;
                Circle2HoopRotation.Angle = savedRotation;
                Circle3Rotation.Angle = savedRotation;

                currentRotation = savedRotation;
            }
        }
    }


}
