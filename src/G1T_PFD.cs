using System.IO.Ports;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenneRia
{
    /// <summary>
    /// Serial handler for the primary display panel. Every command it sends carries the "N1-"
    /// prefix, which keeps it apart from the "N3-" panel that shares the same button names.
    /// </summary>
    public class G1T_PFD : BaseSerialHandler
    {
        private readonly Device _device;
        private readonly MainWindow _mainWindow;
        private int Encoder_Counter = 0;
        private StringBuilder _serialDataBuffer = new StringBuilder();
        private string[] Button_State = new string[3];
        private string[] Button_Name = new string[3];

        public G1T_PFD(Device device, MainWindow mainWindow) : base(device.COMPort)
        {
            _device = device;
            _mainWindow = mainWindow;

            // Subscribe to device connection events
            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;

            // An empty port name means no device at start, so the port is closed. Connect and
            // disconnect events later reuse these same paths.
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
            // Reopens on every connect event, so a change of COM port is picked up.
            ReinitializePort(comPort);
        }

        private void OnDeviceDisconnected()
        {
            ClosePort();
        }

        protected override void ProcessMessage(string message)
        {
            // Blank lines are dropped before parsing, so empty reads send nothing.
            if (string.IsNullOrWhiteSpace(message)) return;
            try
            {
                // Invalid JSON throws JsonReaderException and is silently ignored below. Valid
                // JSON that is not an object raises a different exception and is not caught here.
                JObject jsonMessage = JObject.Parse(message);
                // Missing keys give null, and no branch in Handle matches null, so the message
                // sends nothing.
                Button_Name[1] = jsonMessage["ButtonName"]?.ToString();
                Button_State[1] = jsonMessage["ButtonState"]?.ToString();

                // Each message is handled on its own. Only slot 1 of the name and state arrays is
                // written, and it is overwritten on every message.
                Handle(Button_Name[1], Button_State[1]);
            }
            catch (JsonReaderException)
            {

            }
        }
        /// <summary>
        /// Maps one event to an "N1-" command. Names are compared exactly and case-sensitively, and
        /// every branch is checked with no else. Knob branches need the state to be exactly "Right"
        /// or "Left". Button branches ignore the state, so each press or release event that arrives
        /// sends the command again.
        /// </summary>
        public void Handle(string direction1, string direction2)
        {


            if (direction1 == "NAV_VOL_EN")
            {
                CommandsManager.Instance.SendCommand("N1-nvol");
            }

            // Unlike the "N3-" panel, COM is handled early here. Its position does not change
            // behavior, because the names are distinct and each event matches at most one branch.
            if (direction1 == "COM")
            {
                CommandsManager.Instance.SendCommand("N1-comff");
            }

            if (direction1 == "NAV_VOL")
            {
                // One shared counter serves NAV_VOL and COM_VOL here, so only every second event
                // from either knob sends a command. For example, one NAV_VOL event followed by one
                // COM_VOL event sends cvolup or cvoldn.
                Encoder_Counter += 1;
                if (Encoder_Counter == 2)
                {
                    if (direction2 == "Right")
                    {
                        CommandsManager.Instance.SendCommand("N1-nvolup");
                    }
                    if (direction2 == "Left")
                    {
                        CommandsManager.Instance.SendCommand("N1-nvoldn");
                    }
                    // The reset only runs when the count reaches 2, so the counter stays at 0 or 1
                    // between events.
                    Encoder_Counter = 0;
                }
            }

            if (direction1 == "NAV")
            {
                CommandsManager.Instance.SendCommand("N1-navff");
            }

            if (direction1 == "NAV_EN")
            {
                CommandsManager.Instance.SendCommand("N1-nav12");
            }

            // On this panel HDG is not halved by the counter. Each detent sends one HDGup or
            // HDGdn.
            if (direction1 == "HDG")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-HDGup");
                }
                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-HDGdn");
                }
            }

            // NAV1 drives the outer nav ring and NAV2 the inner nav ring.
            if (direction1 == "NAV1")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-navupouter");
                }
                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-navdnouter");
                }
            }

            if (direction1 == "HDG_EN")
            {
                CommandsManager.Instance.SendCommand("N1-HDGSync");
            }

            // NAV2 is the inner nav ring, with one command per detent.
            if (direction1 == "NAV2")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-navupinner");
                }
                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-navdninner");
                }
            }

            // ALT2 is the inner ring and ALT the outer ring, with one command per detent.
            if (direction1 == "ALT2")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-AltInnerup");
                }

                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-AltInnerdn");
                }
            }

            if (direction1 == "ALT")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-AltOuterup");
                }

                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-AltOuterdn");
                }
            }

            if (direction1 == "COM_VOL_EN")
            {
                CommandsManager.Instance.SendCommand("N1-cvol");
            }

            // COM_VOL shares the counter with NAV_VOL, so two events from either knob trigger one
            // command.
            if (direction1 == "COM_VOL")
            {
                Encoder_Counter += 1;
                if (Encoder_Counter == 2)
                {
                    if (direction2 == "Right")
                    {
                        CommandsManager.Instance.SendCommand("N1-cvolup");
                    }
                    if (direction2 == "Left")
                    {
                        CommandsManager.Instance.SendCommand("N1-cvoldn");
                    }
                    Encoder_Counter = 0;
                }
            }

            if (direction1 == "COM_EN")
            {
                CommandsManager.Instance.SendCommand("N1-com12");
            }

            // COM2 is the inner ring and COM1 the outer ring.
            if (direction1 == "COM2")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-comupinner");
                }
                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-comdninner");
                }
            }

            if (direction1 == "COM1")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-comupouter");
                }
                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-comdnouter");
                }
            }

            if (direction1 == "CRS_BARO_EN")
            {
                CommandsManager.Instance.SendCommand("N1-CRSsync");
            }

            // The CRS_BARO2 ring sends course commands and the CRS_BARO ring sends baro commands.
            if (direction1 == "CRS_BARO2")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-CRSup");
                }

                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-CRSdn");
                }
            }

            if (direction1 == "CRS_BARO")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-Baroup");
                }

                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-Barodn");
                }
            }

            if (direction1 == "PAN_SW")
            {
                CommandsManager.Instance.SendCommand("N1-PanPush");
            }

            // The pan directions map C to right, A to left, D to up and B to down.
            if (direction1 == "PAN_DIR_C")
            {
                CommandsManager.Instance.SendCommand("N1-PanRight");
            }

            if (direction1 == "PAN_DIR_A")
            {
                CommandsManager.Instance.SendCommand("N1-PanLeft");
            }

            if (direction1 == "PAN_DIR_D")
            {
                CommandsManager.Instance.SendCommand("N1-PanUp");
            }

            if (direction1 == "PAN_DIR_B")
            {
                CommandsManager.Instance.SendCommand("N1-PanDown");
            }

            if (direction1 == "PAN_ENC")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-RangeUp");
                }
                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-RangeDn");
                }
            }

            if (direction1 == "FMS_EN")
            {
                CommandsManager.Instance.SendCommand("N1-Cursor");
            }

            // FMS2 is the inner ring and FMS the outer ring. FMS_EN moves the cursor.
            if (direction1 == "FMS2")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-fmsupinner");
                }
                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-fmsdninner");
                }
            }

            if (direction1 == "FMS")
            {
                if (direction2 == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-fmsupouter");
                }
                if (direction2 == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-fmsdnouter");
                }
            }

            if (direction1 == "AP")
            {
                CommandsManager.Instance.SendCommand("N1-APButton");
            }

            if (direction1 == "AP_HDG")
            {
                CommandsManager.Instance.SendCommand("N1-HDGButton");
            }

            if (direction1 == "AP_NAV")
            {
                CommandsManager.Instance.SendCommand("N1-NAVButton");
            }

            if (direction1 == "APR")
            {
                CommandsManager.Instance.SendCommand("N1-APRButton");
            }

            if (direction1 == "VS")
            {
                CommandsManager.Instance.SendCommand("N1-VSButton");
            }

            if (direction1 == "FLC")
            {
                CommandsManager.Instance.SendCommand("N1-FLCButton");
            }

            if (direction1 == "FD")
            {
                CommandsManager.Instance.SendCommand("N1-FDButton");
            }

            if (direction1 == "AP_ALT")
            {
                CommandsManager.Instance.SendCommand("N1-ALTButton");
            }

            if (direction1 == "VNV")
            {
                CommandsManager.Instance.SendCommand("N1-VNVButton");
            }

            if (direction1 == "BC")
            {
                CommandsManager.Instance.SendCommand("N1-BCButton");
            }

            if (direction1 == "NOSE_UP")
            {
                CommandsManager.Instance.SendCommand("N1-NoseUpButton");
            }

            if (direction1 == "NOSE_DN")
            {
                CommandsManager.Instance.SendCommand("N1-NoseDnButton");
            }

            if (direction1 == "DIRECTTO")
            {
                CommandsManager.Instance.SendCommand("N1-DirectButton");
            }

            if (direction1 == "FPL")
            {
                CommandsManager.Instance.SendCommand("N1-FPLButton");
            }

            if (direction1 == "CLR")
            {
                CommandsManager.Instance.SendCommand("N1-CLRButton");
            }

            if (direction1 == "MENU")
            {
                CommandsManager.Instance.SendCommand("N1-MenuButton");
            }

            if (direction1 == "PROC")
            {
                CommandsManager.Instance.SendCommand("N1-ProcButton");
            }

            if (direction1 == "ENT")
            {
                CommandsManager.Instance.SendCommand("N1-ENTButton");
            }

            // KEY1 to KEY12 map one-to-one onto the soft key commands with the same number.
            if (direction1 == "KEY1")
            {
                CommandsManager.Instance.SendCommand("N1-key1Button");
            }

            if (direction1 == "KEY2")
            {
                CommandsManager.Instance.SendCommand("N1-key2Button");
            }

            if (direction1 == "KEY3")
            {
                CommandsManager.Instance.SendCommand("N1-key3Button");
            }

            if (direction1 == "KEY4")
            {
                CommandsManager.Instance.SendCommand("N1-key4Button");
            }

            if (direction1 == "KEY5")
            {
                CommandsManager.Instance.SendCommand("N1-key5Button");
            }

            if (direction1 == "KEY6")
            {
                CommandsManager.Instance.SendCommand("N1-key6Button");
            }

            if (direction1 == "KEY7")
            {
                CommandsManager.Instance.SendCommand("N1-key7Button");
            }

            if (direction1 == "KEY8")
            {
                CommandsManager.Instance.SendCommand("N1-key8Button");
            }

            if (direction1 == "KEY9")
            {
                CommandsManager.Instance.SendCommand("N1-key9Button");
            }

            if (direction1 == "KEY10")
            {
                CommandsManager.Instance.SendCommand("N1-key10Button");
            }

            if (direction1 == "KEY11")
            {
                CommandsManager.Instance.SendCommand("N1-key11Button");
            }

            if (direction1 == "KEY12")
            {
                CommandsManager.Instance.SendCommand("N1-key12Button");
            }
        }

    }
}
