/*
 * Opens the serial port and sends "Acquire" when the device connects, closes it on disconnect, and
 * parses each incoming message as JSON. A "Status" value is stored in Button_State and passed to
 * HandleDirection. A "Product" value is stored in the same field. Messages that are blank or not
 * valid JSON are dropped.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenneRia
{
    public class SRS_STD : BaseSerialHandler
    {
        private readonly Device _device;
        private readonly MainWindow _mainWindow;

        private string Button_Name;
        private string Button_State;
        private float CrashValue;
        private float RadioValue;

        /// <summary>
        /// Opens the port at once when the device already has one; otherwise it starts
        /// disconnected.
        /// </summary>
        public SRS_STD(Device device, MainWindow mainWindow) : base(device.COMPort)
        {
            _device = device;
            _mainWindow = mainWindow;

            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;

            if (!string.IsNullOrEmpty(device.COMPort))
            {
                OnDeviceConnected(device.COMPort);
            }
            else
            {
                OnDeviceDisconnected();
            }
        }

        private void OnDeviceConnected(string comPort)
        {

            ReinitializePort(comPort);
            SendCommandToPort("Acquire");

        }

        private void OnDeviceDisconnected()
        {
            ClosePort();
        }


        protected override void ProcessMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            try
            {
                JObject data = JObject.Parse(message);

                // Status is checked first, so a message carrying both keys is handled as a status.
                if (data.ContainsKey("Status"))
                {
                    Button_State = data["Status"].ToString();
                    HandleDirection(Button_State);

                }
                else if (data.ContainsKey("Product"))
                {
                    Button_State = data["Product"].ToString();
                }
            }
            catch (JsonReaderException)
            {
            }
        }

        private void HandleDirection(string direction)
        {
        }
    }
}
