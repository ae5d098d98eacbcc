/*
 * Turns JSON button events from one serial-attached control panel into simulator command strings
 * that start with N3-. The constructor hooks the device's connect and disconnect events, then
 * opens or closes the port at once, depending on whether a COM port name is already known. The
 * base serial handler passes each received text message to ProcessMessage, which parses it, keeps
 * the name and state, and hands them to Handle. Handle compares the name against a fixed set of
 * control names and sends at most one command through the shared CommandsManager instance. Three
 * encoders (NAV_VOL, HDG and COM_VOL) are counted in pairs by one counter that persists across
 * calls.
 */
using System.IO.Ports;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenneRia
{
    public class G1T_MFD : BaseSerialHandler
    {
        private Device _device;
        private MainWindow _mainWindow;
        /// <summary>
        /// Counts encoder events between commands for NAV_VOL, HDG and COM_VOL. All three add to
        /// this single value, so a count of 1 left by one knob is completed by the next event from
        /// any of the three.
        /// </summary>
        private int Encoder_Counter = 0;
        private float IngameTime;
        private float dimvalue = 0;
        /// <summary>
        /// Only slot 1 of this array and of Button_State is used: it holds the latest message's
        /// name and state and is overwritten by the next message.
        /// </summary>
        private string[] Button_Name = new string[2];
        private string[] Button_State = new string[2];
        /// <summary>
        /// The port name goes to the base class at construction. The event handlers are attached
        /// before the first open, so later connect and disconnect notifications from the device
        /// reach this instance.
        /// </summary>
        public G1T_MFD(Device device, MainWindow mainWindow) : base(device.COMPort)
        {
            _device = device;
            _mainWindow = mainWindow;

            // Subscribe to device connection events
            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;

            // A non-empty port name means the device is already known, so the port is opened now
            // instead of waiting for DeviceConnected. A null or empty name closes the port, so the
            // handler starts disconnected.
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
        /// Runs on DeviceConnected with the newly reported port name, and from the constructor, and
        /// passes that name to the base class's ReinitializePort.
        /// </summary>
        private void OnDeviceConnected(string comPort)
        {
            ReinitializePort(comPort);
        }

        /// <summary>
        /// Runs on DeviceDisconnected, and from the constructor when no port name is set, and
        /// releases the port through the base class.
        /// </summary>
        private void OnDeviceDisconnected()
        {
            ClosePort();
        }

        /// <summary>
        /// Receives one text message from the base serial handler, expected as a JSON object such
        /// as {"ButtonName":"HDG","ButtonState":"Right"}.
        /// </summary>
        protected override void ProcessMessage(string message)
        {
            // Empty or whitespace-only reads return here, so they never reach the parser or
            // Handle.
            if (string.IsNullOrWhiteSpace(message)) return;

            // Only JsonReaderException is caught, so a malformed message is dropped with no
            // command sent. Any other exception raised while parsing or by a SendCommand call
            // leaves this method.
            try
            {
                JObject jsonMessage = JObject.Parse(message);
                // A missing key gives null through the ?. operator instead of throwing. Handle
                // then matches no branch and sends nothing.
                Button_Name[1] = jsonMessage["ButtonName"]?.ToString();
                Button_State[1] = jsonMessage["ButtonState"]?.ToString();

                Handle(Button_Name[1], Button_State[1]);
            }
            catch (JsonReaderException)
            {

            }
        }

        /// <summary>
        /// The checks are separate ifs, not an else-if chain. Every name is different and is
        /// compared with case-sensitive string equality, so at most one branch runs. An unknown
        /// name, a different letter case or a null name sends nothing. Names that take no direction
        /// send their command on every message, whatever the state value.
        /// </summary>
        public void Handle(string buttonName, string buttonState)
        {
            if (buttonName == "NAV_VOL_EN")
            {
                CommandsManager.Instance.SendCommand("N3-nvol");
            }

            if (buttonName == "NAV_VOL")
            {
                // Only every second NAV_VOL event sends a command, and the state of that second
                // event alone picks the direction. Example: from 0, a Right event makes the count
                // 1 and sends nothing; the next event makes it 2, sends nvolup for Right or nvoldn
                // for Left, and resets the count to 0.
                Encoder_Counter += 1;
                if (Encoder_Counter == 2)
                {
                    if (buttonState == "Right")
                    {
                        CommandsManager.Instance.SendCommand("N3-nvolup");
                    }
                    if (buttonState == "Left")
                    {
                        CommandsManager.Instance.SendCommand("N3-nvoldn");
                    }
                    // The reset also happens when the second event's state is neither Right nor
                    // Left, so that pair of events sends no command.
                    Encoder_Counter = 0;
                }
            }

            if (buttonName == "NAV")
            {
                CommandsManager.Instance.SendCommand("N3-navff");
            }

            if (buttonName == "NAV_EN")
            {
                CommandsManager.Instance.SendCommand("N3-nav12");
            }

            // NAV2 and NAV1 have no counter: each Right or Left event sends one command, and any
            // other state value is ignored.
            if (buttonName == "NAV2")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-navupinner");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-navdninner");
                }
            }

            if (buttonName == "NAV1")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-navupouter");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-navdnouter");
                }
            }

            // HDG_EN is the heading knob's push and sends a sync command, whatever the state.
            if (buttonName == "HDG_EN")
            {
                CommandsManager.Instance.SendCommand("N3-HDGSync");
            }

            // HDG uses the same counter as the volume knobs, so in this class a heading step needs
            // two events. Example: one leftover NAV_VOL event followed by one HDG Left event sends
            // HDGdn and resets the count.
            if (buttonName == "HDG")
            {
                Encoder_Counter += 1;
                if (Encoder_Counter == 2)
                {
                    if (buttonState == "Right")
                    {
                        CommandsManager.Instance.SendCommand("N3-HDGup");
                    }

                    if (buttonState == "Left")
                    {
                        CommandsManager.Instance.SendCommand("N3-HDGdn");
                    }
                    Encoder_Counter = 0;
                }
            }

            // The altitude names ALT2 and ALT send one inner or outer step per Right or Left
            // event, with no counter.
            if (buttonName == "ALT2")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-AltInnerup");
                }

                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-AltInnerdn");
                }
            }

            if (buttonName == "ALT")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-AltOuterup");
                }

                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-AltOuterdn");
                }
            }

            if (buttonName == "COM_VOL_EN")
            {
                CommandsManager.Instance.SendCommand("N3-cvol");
            }

            // Same two-event rule as NAV_VOL, counted in the shared Encoder_Counter.
            if (buttonName == "COM_VOL")
            {
                Encoder_Counter += 1;
                if (Encoder_Counter == 2)
                {
                    if (buttonState == "Right")
                    {
                        CommandsManager.Instance.SendCommand("N3-cvolup");
                    }
                    if (buttonState == "Left")
                    {
                        CommandsManager.Instance.SendCommand("N3-cvoldn");
                    }
                    Encoder_Counter = 0;
                }
            }

            if (buttonName == "COM")
            {
                CommandsManager.Instance.SendCommand("N3-comff");
            }

            if (buttonName == "COM_EN")
            {
                CommandsManager.Instance.SendCommand("N3-com12");
            }

            if (buttonName == "COM2")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-comupinner");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-comdninner");
                }
            }

            if (buttonName == "COM1")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-comupouter");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-comdnouter");
                }
            }

            // The push name sends CRSsync. The name ending in 2 steps the course, and the bare
            // CRS_BARO name steps the baro setting, one command per Right or Left event.
            if (buttonName == "CRS_BARO_EN")
            {
                CommandsManager.Instance.SendCommand("N3-CRSsync");
            }

            if (buttonName == "CRS_BARO2")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-CRSup");
                }

                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-CRSdn");
                }
            }

            if (buttonName == "CRS_BARO")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-Baroup");
                }

                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-Barodn");
                }
            }

            // PAN_SW and each pan direction letter map to one fixed command with no state check: C
            // to Right, A to Left, D to Up, B to Down.
            if (buttonName == "PAN_SW")
            {
                CommandsManager.Instance.SendCommand("N3-PanPush");
            }

            if (buttonName == "PAN_DIR_C")
            {
                CommandsManager.Instance.SendCommand("N3-PanRight");
            }

            if (buttonName == "PAN_DIR_A")
            {
                CommandsManager.Instance.SendCommand("N3-PanLeft");
            }

            if (buttonName == "PAN_DIR_D")
            {
                CommandsManager.Instance.SendCommand("N3-PanUp");
            }

            if (buttonName == "PAN_DIR_B")
            {
                CommandsManager.Instance.SendCommand("N3-PanDown");
            }

            // PAN_ENC changes the range by one step per Right or Left event, with no counter.
            if (buttonName == "PAN_ENC")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-RangeUp");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-RangeDn");
                }
            }

            // FMS_EN sends Cursor, and FMS2 and FMS step the inner and outer rings one command per
            // Right or Left event.
            if (buttonName == "FMS_EN")
            {
                CommandsManager.Instance.SendCommand("N3-Cursor");
            }

            if (buttonName == "FMS2")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-fmsupinner");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-fmsdninner");
                }
            }

            if (buttonName == "FMS")
            {
                if (buttonState == "Right")
                {
                    CommandsManager.Instance.SendCommand("N3-fmsupouter");
                }
                if (buttonState == "Left")
                {
                    CommandsManager.Instance.SendCommand("N3-fmsdnouter");
                }
            }

            // The autopilot, menu and soft-key names below send one fixed command for every
            // message that carries the name. If a device reports both a press and a release for a
            // key, the command is sent once for each message.
            if (buttonName == "AP")
            { 
                CommandsManager.Instance.SendCommand("N3-APButton");
            }

            if (buttonName == "AP_HDG")
            {
                CommandsManager.Instance.SendCommand("N3-HDGButton");
            }

            if (buttonName == "AP_NAV")
            {
                CommandsManager.Instance.SendCommand("N3-NAVButton");
            }

            if (buttonName == "APR")
            {
                CommandsManager.Instance.SendCommand("N3-APRButton");
            }
            
            if (buttonName == "VS")
            {
                CommandsManager.Instance.SendCommand("N3-VSButton");
            }

            if (buttonName == "FLC")
            {
                CommandsManager.Instance.SendCommand("N3-FLCButton");
            }

            if (buttonName == "FD")
            {
                CommandsManager.Instance.SendCommand("N3-FDButton");
            }

            if (buttonName == "AP_ALT")
            {
                CommandsManager.Instance.SendCommand("N3-ALTButton");
            }

            if (buttonName == "VNV")
            {
                CommandsManager.Instance.SendCommand("N3-VNVButton");
            }

            if (buttonName == "BC")
            {
                CommandsManager.Instance.SendCommand("N3-BCButton");
            }

            if (buttonName == "NOSE_UP")
            {
                CommandsManager.Instance.SendCommand("N3-NoseUpButton");
            }

            if (buttonName == "NOSE_DN")
            {
                CommandsManager.Instance.SendCommand("N3-NoseDnButton");
            }

            if (buttonName == "DIRECTTO")
            {
                CommandsManager.Instance.SendCommand("N3-DirectButton");
            }

            if (buttonName == "FPL")
            {
                CommandsManager.Instance.SendCommand("N3-FPLButton");
            }

            if (buttonName == "CLR")
            {
                CommandsManager.Instance.SendCommand("N3-CLRButton");
            }

            if (buttonName == "MENU")
            {
                CommandsManager.Instance.SendCommand("N3-MenuButton");
            }

            if (buttonName == "PROC")
            {
                CommandsManager.Instance.SendCommand("N3-ProcButton");
            }

            if (buttonName == "ENT")
            {
                CommandsManager.Instance.SendCommand("N3-ENTButton");
            }

            // KEY1 through KEY12 map by number to key1Button through key12Button.
            if (buttonName == "KEY1")
            {
                CommandsManager.Instance.SendCommand("N3-key1Button");
            }

            if (buttonName == "KEY2")
            {
                CommandsManager.Instance.SendCommand("N3-key2Button");
            }

            if (buttonName == "KEY3")
            {
                CommandsManager.Instance.SendCommand("N3-key3Button");
            }

            if (buttonName == "KEY4")
            {
                CommandsManager.Instance.SendCommand("N3-key4Button");
            }

            if (buttonName == "KEY5")
            {
                CommandsManager.Instance.SendCommand("N3-key5Button");
            }

            if (buttonName == "KEY6")
            {
                CommandsManager.Instance.SendCommand("N3-key6Button");
            }

            if (buttonName == "KEY7")
            {
                CommandsManager.Instance.SendCommand("N3-key7Button");
            }

            if (buttonName == "KEY8")
            {
                CommandsManager.Instance.SendCommand("N3-key8Button");
            }

            if (buttonName == "KEY9")
            {
                CommandsManager.Instance.SendCommand("N3-key9Button");
            }

            if (buttonName == "KEY10")
            {
                CommandsManager.Instance.SendCommand("N3-key10Button");
            }

            if (buttonName == "KEY11")
            {
                CommandsManager.Instance.SendCommand("N3-key11Button");
            }

            if (buttonName == "KEY12")
            {
                CommandsManager.Instance.SendCommand("N3-key12Button");
            }
        }
    }
}
