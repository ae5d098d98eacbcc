/*
 * Turns JSON button events from a second serial-attached panel into simulator command strings that
 * start with N1-. It follows the same flow as the N3 handler: the constructor wires the device's
 * connect and disconnect events and opens or closes the port at once, and the base serial handler
 * passes each text message to ProcessMessage. ProcessMessage then calls Handle, which sends at
 * most one command through CommandsManager per call. Unlike that handler, only the two volume
 * encoders, NAV_VOL and COM_VOL, share the two-event counter; HDG sends a command on every Right
 * or Left event.
 */
using System.IO.Ports;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenneRia
{
    public class G1T_PFD : BaseSerialHandler
    {
        private readonly Device _device;
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Counts NAV_VOL and COM_VOL events between commands. Both knobs add to this one value, so
        /// an event from one can complete a pair started by the other.
        /// </summary>
        private int Encoder_Counter = 0;
        private StringBuilder _serialDataBuffer = new StringBuilder();
        /// <summary>
        /// Only slot 1 of this array and of Button_Name is written and read: each message
        /// overwrites it with its own state and name.
        /// </summary>
        private string[] Button_State = new string[3];
        private string[] Button_Name = new string[3];

        /// <summary>
        /// The port name goes to the base class at construction. Subscribing before the first open
        /// means later connects and disconnects reported by the device reopen or close this
        /// handler's port.
        /// </summary>
        public G1T_PFD(Device device, MainWindow mainWindow) : base(device.COMPort)
        {
            _device = device;
            _mainWindow = mainWindow;

            // Subscribe to device connection events
            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;

            // A non-empty port name opens the port immediately. A null or empty one closes it, so
            // no reads happen until DeviceConnected supplies a name.
            if (!string.IsNullOrEmpty(device.COMPort))
            {
                OnDeviceConnected(device.COMPort);
            }
            else
            {
                OnDeviceDisconnected();
            }
        }

        /// <summary>
        /// Runs on DeviceConnected and from the constructor, and hands the reported port name to
        /// the base class's ReinitializePort.
        /// </summary>
        private void OnDeviceConnected(string comPort)
        {
            ReinitializePort(comPort);
        }

        /// <summary>
        /// Runs on DeviceDisconnected and from the constructor when no port name exists, and
        /// releases the port through the base class.
        /// </summary>
        private void OnDeviceDisconnected()
        {
            ClosePort();
        }

        /// <summary>
        /// Takes one text message from the base serial handler, expected as a JSON object with
        /// ButtonName and ButtonState keys.
        /// </summary>
        protected override void ProcessMessage(string message)
        {
            // Blank or whitespace-only reads stop here and never reach the parser.
            if (string.IsNullOrWhiteSpace(message)) return;
            // Malformed JSON raises JsonReaderException, which is caught and dropped, so that
            // message sends no command. Other exceptions from parsing or from SendCommand still
            // leave this method.
            try
            {
                JObject jsonMessage = JObject.Parse(message);
                // A missing key yields null through ?. instead of an exception. A null name
                // matches no check in Handle, so nothing is sent.
                Button_Name[1] = jsonMessage["ButtonName"]?.ToString();
                Button_State[1] = jsonMessage["ButtonState"]?.ToString();

                Handle(Button_Name[1], Button_State[1]);
            }
            catch (JsonReaderException)
            {

            }
        }
        /// <summary>
        /// Each check is a separate if, but every name is distinct and compared with case-sensitive
        /// equality, so at most one command is sent per call. Unknown, differently cased or null
        /// names send nothing. Push-style names send their command whatever the state value.
        /// </summary>
        public void Handle(string buttonName, string buttonState)
        {


            if (buttonName == "NAV_VOL_EN")
            {
                CommandsManager.Instance.SendCommand("N1-nvol");
            }

            // COM sits near the top here rather than beside the other COM names. Every check is
            // independent, so its position does not change the result.
            if (buttonName == "COM")
            {
                CommandsManager.Instance.SendCommand("N1-comff");
            }

            if (buttonName == "NAV_VOL")
            {
                // Only every second NAV_VOL event sends a command, and the second event's state
                // chooses it. Example: from 0, Left makes the count 1 with no command; a following
                // Right makes it 2, sends nvolup, and resets the count to 0.
                Encoder_Counter += 1;
                if (Encoder_Counter == 2)
                {
                    if (buttonState == "Right")
                    {
                        CommandsManager.Instance.SendCommand("N1-nvolup");
                    }
                    if (buttonState == "Left")
                    {
                        CommandsManager.Instance.SendCommand("N1-nvoldn");
                    }
                    // The reset also runs when the second event's state is neither Right nor Left,
                    // so such a pair sends nothing.
                    Encoder_Counter = 0;
                }
            }

            if (buttonName == "NAV")
            {
                CommandsManager.Instance.SendCommand("N1-navff");
            }

            if (buttonName == "NAV_EN")
            {
                CommandsManager.Instance.SendCommand("N1-nav12");
            }

            // HDG has no counter in this class: every Right sends HDGup and every Left sends
            // HDGdn.
            if (buttonName == "HDG")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-HDGup");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-HDGdn");
                }
            }

            // NAV1 drives the outer nav ring and NAV2 the inner nav ring.
            if (buttonName == "NAV1")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-navupouter");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-navdnouter");
                }
            }

            // HDG_EN is the heading push and sends HDGSync whatever the state.
            if (buttonName == "HDG_EN")
            {
                CommandsManager.Instance.SendCommand("N1-HDGSync");
            }

            // NAV2 is the inner nav ring, with one command per detent.
            if (buttonName == "NAV2")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-navupinner");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-navdninner");
                }
            }

            // ALT2 and ALT step the inner and outer altitude rings, one command per Right or Left
            // event.
            if (buttonName == "ALT2")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-AltInnerup");
                }

                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-AltInnerdn");
                }
            }

            if (buttonName == "ALT")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-AltOuterup");
                }

                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-AltOuterdn");
                }
            }

            if (buttonName == "COM_VOL_EN")
            {
                CommandsManager.Instance.SendCommand("N1-cvol");
            }

            // Same two-event rule as NAV_VOL, counted in the shared Encoder_Counter. Example: a
            // leftover NAV_VOL event plus one COM_VOL Right event sends cvolup.
            if (buttonName == "COM_VOL")
            {
                Encoder_Counter += 1;
                if (Encoder_Counter == 2)
                {
                    if (buttonState == "Right")
                    {
                        CommandsManager.Instance.SendCommand("N1-cvolup");
                    }
                    if (buttonState == "Left")
                    {
                        CommandsManager.Instance.SendCommand("N1-cvoldn");
                    }
                    Encoder_Counter = 0;
                }
            }

            if (buttonName == "COM_EN")
            {
                CommandsManager.Instance.SendCommand("N1-com12");
            }

            // COM2 and COM1 send one inner or outer step per Right or Left event; other state
            // values are ignored.
            if (buttonName == "COM2")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-comupinner");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-comdninner");
                }
            }

            if (buttonName == "COM1")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-comupouter");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-comdnouter");
                }
            }

            // The push name sends CRSsync. The name ending in 2 steps the course, and the bare
            // CRS_BARO name steps the baro setting, one command per event.
            if (buttonName == "CRS_BARO_EN")
            {
                CommandsManager.Instance.SendCommand("N1-CRSsync");
            }

            if (buttonName == "CRS_BARO2")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-CRSup");
                }

                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-CRSdn");
                }
            }

            if (buttonName == "CRS_BARO")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-Baroup");
                }

                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-Barodn");
                }
            }

            // PAN_SW and each pan direction letter map to one fixed command with no state check: C
            // to Right, A to Left, D to Up, B to Down.
            if (buttonName == "PAN_SW")
            {
                CommandsManager.Instance.SendCommand("N1-PanPush");
            }

            if (buttonName == "PAN_DIR_C")
            {
                CommandsManager.Instance.SendCommand("N1-PanRight");
            }

            if (buttonName == "PAN_DIR_A")
            {
                CommandsManager.Instance.SendCommand("N1-PanLeft");
            }

            if (buttonName == "PAN_DIR_D")
            {
                CommandsManager.Instance.SendCommand("N1-PanUp");
            }

            if (buttonName == "PAN_DIR_B")
            {
                CommandsManager.Instance.SendCommand("N1-PanDown");
            }

            // PAN_ENC changes the range one step per Right or Left event.
            if (buttonName == "PAN_ENC")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-RangeUp");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-RangeDn");
                }
            }

            // FMS_EN sends Cursor, and FMS2 and FMS step the inner and outer rings one command per
            // Right or Left event.
            if (buttonName == "FMS_EN")
            {
                CommandsManager.Instance.SendCommand("N1-Cursor");
            }

            if (buttonName == "FMS2")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-fmsupinner");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-fmsdninner");
                }
            }

            if (buttonName == "FMS")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N1-fmsupouter");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N1-fmsdnouter");
                }
            }

            // The autopilot, menu and key names below send one fixed command for every message
            // that carries the name, so separate press and release messages would each send it.
            if (buttonName == "AP")
            {
                CommandsManager.Instance.SendCommand("N1-APButton");
            }

            if (buttonName == "AP_HDG")
            {
                CommandsManager.Instance.SendCommand("N1-HDGButton");
            }

            if (buttonName == "AP_NAV")
            {
                CommandsManager.Instance.SendCommand("N1-NAVButton");
            }

            if (buttonName == "APR")
            {
                CommandsManager.Instance.SendCommand("N1-APRButton");
            }

            if (buttonName == "VS")
            {
                CommandsManager.Instance.SendCommand("N1-VSButton");
            }

            if (buttonName == "FLC")
            {
                CommandsManager.Instance.SendCommand("N1-FLCButton");
            }

            if (buttonName == "FD")
            {
                CommandsManager.Instance.SendCommand("N1-FDButton");
            }

            if (buttonName == "AP_ALT")
            {
                CommandsManager.Instance.SendCommand("N1-ALTButton");
            }

            if (buttonName == "VNV")
            {
                CommandsManager.Instance.SendCommand("N1-VNVButton");
            }

            if (buttonName == "BC")
            {
                CommandsManager.Instance.SendCommand("N1-BCButton");
            }

            if (buttonName == "NOSE_UP")
            {
                CommandsManager.Instance.SendCommand("N1-NoseUpButton");
            }

            if (buttonName == "NOSE_DN")
            {
                CommandsManager.Instance.SendCommand("N1-NoseDnButton");
            }

            if (buttonName == "DIRECTTO")
            {
                CommandsManager.Instance.SendCommand("N1-DirectButton");
            }

            if (buttonName == "FPL")
            {
                CommandsManager.Instance.SendCommand("N1-FPLButton");
            }

            if (buttonName == "CLR")
            {
                CommandsManager.Instance.SendCommand("N1-CLRButton");
            }

            if (buttonName == "MENU")
            {
                CommandsManager.Instance.SendCommand("N1-MenuButton");
            }

            if (buttonName == "PROC")
            {
                CommandsManager.Instance.SendCommand("N1-ProcButton");
            }

            if (buttonName == "ENT")
            {
                CommandsManager.Instance.SendCommand("N1-ENTButton");
            }

            // KEY1 through KEY12 map by number to key1Button through key12Button.
            if (buttonName == "KEY1")
            {
                CommandsManager.Instance.SendCommand("N1-key1Button");
            }

            if (buttonName == "KEY2")
            {
                CommandsManager.Instance.SendCommand("N1-key2Button");
            }

            if (buttonName == "KEY3")
            {
                CommandsManager.Instance.SendCommand("N1-key3Button");
            }

            if (buttonName == "KEY4")
            {
                CommandsManager.Instance.SendCommand("N1-key4Button");
            }

            if (buttonName == "KEY5")
            {
                CommandsManager.Instance.SendCommand("N1-key5Button");
            }

            if (buttonName == "KEY6")
            {
                CommandsManager.Instance.SendCommand("N1-key6Button");
            }

            if (buttonName == "KEY7")
            {
                CommandsManager.Instance.SendCommand("N1-key7Button");
            }

            if (buttonName == "KEY8")
            {
                CommandsManager.Instance.SendCommand("N1-key8Button");
            }

            if (buttonName == "KEY9")
            {
                CommandsManager.Instance.SendCommand("N1-key9Button");
            }

            if (buttonName == "KEY10")
            {
                CommandsManager.Instance.SendCommand("N1-key10Button");
            }

            if (buttonName == "KEY11")
            {
                CommandsManager.Instance.SendCommand("N1-key11Button");
            }

            if (buttonName == "KEY12")
            {
                CommandsManager.Instance.SendCommand("N1-key12Button");
            }
        }

    }
}
