/*
 * Bridges a serial breaker panel and the simulator in both directions. Dataref callbacks
 * registered through CommandBridge report each breaker's state as 6 or 0, and SendCommand folds
 * those states into one unsigned bitmask held in number. After every change that mask is written
 * to the port as a padded binary string. Incoming port messages are JSON objects whose ButtonName
 * and ButtonState drive Handle, which mostly toggles simulator failure datarefs using the last
 * value the callbacks stored, and for a few switches toggles bits locally with the counter array.
 * Connecting registers everything and resends the starting mask, disconnecting unregisters, clears
 * the mask and closes the port, and a crash value of 1 forces every bit on.
 */
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;
using RenneRia.Utilities;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace RenneRia
{
    /// <summary>
    /// Serial handler for the breaker panel. The port name comes from the Device passed in, and
    /// panel state lives in the float fields mirrored from datarefs plus the number bitmask.
    /// </summary>
    public class BRK_172 : BaseSerialHandler
    {
        // Instance variables
        Device _device;
        private MainWindow _mainWindow;
        private float dimvalue;
        private float fFuelPump, fLandingLights, fBeaconLights, fNavLights, fTaxiLights, fStrobeLights;
        private float fPFD, fPFD2, fMFD, fFIS, fFlaps, fAHRS, fADC, fAHRS2, fADC2, fXPNDR;
        private float fAltField, fCabinLights, fPanelLights, fNav2, fNAV1ENG, fSTDBY_IND_LTS, fSTDBY_BATT;
        private float fNav1Eng1,fNav1Eng2, ffADFADC, fADF, fWarning, fCOMM1, fCOMM2, fPitotHeat;
        private float Game, CrashValue;
        private int inputSuspended;
        /// <summary>
        /// Current breaker bitmask sent to the panel. Bit n - 1 belongs to breaker position n, and
        /// the mask is 0 until the first SendCommand.
        /// </summary>
        private uint number;
        private string jsonString;
        private string[] Button_Name = new string[2];
        private string[] Button_State = new string[2];
        private float DatarefValue;

        private uint result;
        private uint mask;
        private string binary;

        /// <summary>
        /// Local toggle state for switches without a dataref: index 0 for SW30, 1 for SW14, 2 for
        /// SW8, 3 for SW13, 4 for SW23 and 5 for SW31. Each entry holds the state the next press
        /// will send and starts at 0.
        /// </summary>
        private int[] counter = new int[6];

        // Instance variables
        private List<string> switches = new List<string> { "SW1", "SW2", "SW3", "SW4", "SW5", "SW6", "SW7", "SW8", "SW9", "SW10", "SW11", "SW12", "SW13", "SW14", "SW15", "SW16",
    "SW17", "SW18", "SW19", "SW20", "SW21", "SW22", "SW23", "SW24", "SW25", "SW26", "SW27", "SW28", "SW29", "SW30","SW31","SW32","SW33"};

        /// <summary>
        /// The base class receives the COM port name. Both events are subscribed before the manual
        /// check, so a later connect or disconnect still reaches this instance.
        /// </summary>
        public BRK_172(Device device, MainWindow mainWindow) : base(device.COMPort)
        {
            _device = device;
            _mainWindow = mainWindow;

            // Subscribe to the DeviceConnected and DeviceDisconnected events
            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;

            // Check if the device is already connected and manually trigger the event if necessary
            if (!string.IsNullOrEmpty(device.COMPort))
            {
                // A device that already has a port does not raise DeviceConnected again, so the
                // connect path runs here directly.
                OnDeviceConnected(device.COMPort);
            }
            else
            {
                // With no port name the disconnect path runs, so the panel starts unregistered and
                // the port is closed.
                OnDeviceDisconnected();
            }
        }

        // Event handler for DeviceConnected
        private void OnDeviceConnected(string comPort)
        {
            // The port is reopened before anything is written, because the Acquire string and
            // every SendCommand below go out through it.
            ReinitializePort(comPort);
            SendCommandToPort("Acquire");
            // Initial Checks
            CommandBridge.RegisterDatarefEvent(0, ADC_AHRS2);
            CommandBridge.RegisterDatarefEvent(1, ADC_AHRS1);
            CommandBridge.RegisterDatarefEvent(2, ADC_AHRS22);
            CommandBridge.RegisterDatarefEvent(3, ADC_AHRS11);
            CommandBridge.RegisterDatarefEvent(14, ADFUpdate);
            CommandBridge.RegisterDatarefEvent(15, AltFieldUpdate);
            CommandBridge.RegisterDatarefEvent(16, BeaconLightsUpdate);
            CommandBridge.RegisterDatarefEvent(17, CabinLightsUpdate);
            CommandBridge.RegisterDatarefEvent(18, COMM1Update);
            CommandBridge.RegisterDatarefEvent(19, COMM2Update);
            CommandBridge.RegisterDatarefEvent(20, FISUpdate);
            CommandBridge.RegisterDatarefEvent(21, FlapsUpdate);
            CommandBridge.RegisterDatarefEvent(22, FuelPumpUpdate);
            CommandBridge.RegisterDatarefEvent(23, LandingLightsUpdate);
            CommandBridge.RegisterDatarefEvent(24, MFDUpdate);
            CommandBridge.RegisterDatarefEvent(25, NAV1ENGUpdate);
            CommandBridge.RegisterDatarefEvent(26, Nav2Update);
            CommandBridge.RegisterDatarefEvent(27, NavLightsUpdate);
            CommandBridge.RegisterDatarefEvent(28, PFDUpdate);
            CommandBridge.RegisterDatarefEvent(29, PFD2Update);
            CommandBridge.RegisterDatarefEvent(30, WarningpUpdate);
            CommandBridge.RegisterDatarefEvent(76, PitotHeatUpdate);
            CommandBridge.RegisterDatarefEvent(31, STDBY_BATTUpdate);
            CommandBridge.RegisterDatarefEvent(33, StrobeLightsUpdate);
            CommandBridge.RegisterDatarefEvent(34, TaxiLightsUpdate);
            CommandBridge.RegisterDatarefEvent(35, XPNDRUpdate);
            CommandBridge.RegisterDatarefEvent(32, STDBY_IND_LTSUpdate);
            // Crash state and the game timer are not breakers. Through CrashBatchUpdate and
            // TimeUpdate they reset the mask and request Acquire.
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.CrashValue, CrashBatchUpdate);
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            // CommandReceived34 only stores a value in inputSuspended. AcquireControllerState lets
            // other code send a string straight to this port.
            CommandBridge.CommandReceived34 += ReceiveCommand;
            CommandBridge.AcquireControllerState += SendCommandToPort;
            // State 3 matches neither set nor clear, so SendCommand produces 0 and wipes the whole
            // mask before the locally toggled positions are resent. If CrashValue is already 1,
            // all bits are forced on instead.
            SendCommand(0,3);

            // Positions 30, 8 and 14 resend their counter, which is the value the next press would
            // send. After one SW8 press counter[2] is 1, so a reconnect then sets position 8.
            // Positions 13, 23 and 31 are cleared here.
            SendCommand(30, counter[0]);
            SendCommand(8, counter[2]);
            SendCommand(13, 0);
            SendCommand(14, counter[1]);
            SendCommand(23, 0);
            SendCommand(31, 0);
            DeviceStateManager.Update("BRK", State.Connected);
        }

        /// <summary>
        /// Reverses OnDeviceConnected: it removes every handler registered there, clears the mask,
        /// reports Disconnected and closes the port. Any exception skips the remaining steps and is
        /// discarded.
        /// </summary>
        private void OnDeviceDisconnected()
        {
            try
            {
                // Unregister all dataref events and command events
                CommandBridge.UnregisterDatarefEvent(0, ADC_AHRS2);
                CommandBridge.UnregisterDatarefEvent(1, ADC_AHRS1);
                CommandBridge.UnregisterDatarefEvent(2, ADC_AHRS22);
                CommandBridge.UnregisterDatarefEvent(3, ADC_AHRS11);
                CommandBridge.UnregisterDatarefEvent(14, ADFUpdate);
                CommandBridge.UnregisterDatarefEvent(15, AltFieldUpdate);
                CommandBridge.UnregisterDatarefEvent(16, BeaconLightsUpdate);
                CommandBridge.UnregisterDatarefEvent(17, CabinLightsUpdate);
                CommandBridge.UnregisterDatarefEvent(18, COMM1Update);
                CommandBridge.UnregisterDatarefEvent(19, COMM2Update);
                CommandBridge.UnregisterDatarefEvent(20, FISUpdate);
                CommandBridge.UnregisterDatarefEvent(21, FlapsUpdate);
                CommandBridge.UnregisterDatarefEvent(22, FuelPumpUpdate);
                CommandBridge.UnregisterDatarefEvent(23, LandingLightsUpdate);
                CommandBridge.UnregisterDatarefEvent(24, MFDUpdate);
                CommandBridge.UnregisterDatarefEvent(25, NAV1ENGUpdate);
                CommandBridge.UnregisterDatarefEvent(26, Nav2Update);
                CommandBridge.UnregisterDatarefEvent(27, NavLightsUpdate);
                CommandBridge.UnregisterDatarefEvent(28, PFDUpdate);
                CommandBridge.UnregisterDatarefEvent(29, PFD2Update);
                CommandBridge.UnregisterDatarefEvent(30, WarningpUpdate);
                CommandBridge.UnregisterDatarefEvent(76, PitotHeatUpdate);
                CommandBridge.UnregisterDatarefEvent(31, STDBY_BATTUpdate);
                CommandBridge.UnregisterDatarefEvent(33, StrobeLightsUpdate);
                CommandBridge.UnregisterDatarefEvent(34, TaxiLightsUpdate);
                CommandBridge.UnregisterDatarefEvent(35, XPNDRUpdate);
                CommandBridge.UnregisterDatarefEvent(32, STDBY_IND_LTSUpdate);
                CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.CrashValue, CrashBatchUpdate);
                CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
                CommandBridge.CommandReceived34 -= ReceiveCommand;
                CommandBridge.AcquireControllerState -= SendCommandToPort;
                // The cleared mask is written while the port is still open, ahead of ClosePort.
                SendCommand(0, 3);
                DeviceStateManager.Update("BRK", State.Disconnected);
                ClosePort();
            }
            catch (Exception){}
        }

        private void ReceiveCommand(int number)
        {
            try { inputSuspended = number; }
            catch (Exception ex) { CommandBridge.LogMessageSend("Error", $"Error saving igp settings: {ex.Message}"); }
        }

        /// <summary>
        /// Override of the base class message hook. Blank input is dropped; otherwise the text is
        /// parsed as a JSON object, and its two fields are forwarded to Handle.
        /// </summary>
        protected override void ProcessMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;
            //switch board sends json object to r.pi
            try
            {
                JObject parsedInputs = JObject.Parse(message);
                // A missing key gives null through ?. instead of throwing. Handle then treats a
                // null state as off, and a null name matches no case.
                Button_Name[1] = parsedInputs["ButtonName"]?.ToString();
                Button_State[1] = parsedInputs["ButtonState"]?.ToString();

                Handle(Button_Name[1], Button_State[1]);
            }
            catch (JsonReaderException) { }
        }

        /// <summary>
        /// Updates one bit of number and sends the whole mask. position is 1-based, so position n
        /// maps to bit n - 1. State 1 sets that bit, state 0 clears it, and any other state
        /// replaces the mask with 0. Example: with number 0, SendCommand(4, 1) ORs in 1u &lt;&lt; 3
        /// = 8, giving 8; SendCommand(4, 0) then ANDs with ~8 and returns to 0.
        /// </summary>
        private void SendCommand(int position, int state)
        {
            // While the crash value is 1, every call ignores its arguments and sends all 32 bits
            // set. number keeps uint.MaxValue afterwards, so later set or clear calls start from
            // all ones until a state outside 0 and 1 resets it to 0. CrashBatchUpdate does that
            // reset when the value returns to 0.
            if (CrashValue == 1) result = uint.MaxValue;
            else
            {
                result = 0X0;
                if (state == 0)
                {
                    mask = ~(1u << (position - 1));
                    result = number & mask;
                }
                else if (state == 1)
                {
                    result = number | (1u << (position - 1));
                }
            }

            number = result;
            // The mask is formatted in base 2 and padded with leading zeros to 31 characters.
            // PadLeft never truncates, so a mask with bit 31 set (position 32, or a crash) yields
            // 32 characters. Example: number 8 becomes 27 zeros followed by 1000.
            binary = Convert.ToString((long)number, 2).PadLeft(31, '0');
            jsonString = JsonConvert.SerializeObject(binary);
            // The panel receives an object with a single binary property, tagged BRK.
            SendToPort(new { binary }, "BRK");

            // The same string also goes to CommandBridge only when the IGPMode setting is 0.
            if (Properties.Settings.Default.IGPMode == 0)
            {
                CommandBridge.BreakerToggledSet("BRK", binary);
            }
        }

        /// <summary>
        /// Reacts to the crash dataref: 1 turns every bit on, and 0 wipes the mask and requests
        /// Acquire. Any other value changes nothing but still reaches the delayed Acquire. As async
        /// void, it returns to its caller at the await.
        /// </summary>
        private async void CrashBatchUpdate(double value)
        {
            CrashValue = (float)value;
            // State 2 is simply a value outside 0 and 1; with CrashValue already 1, the result is
            // uint.MaxValue either way.
            if (CrashValue == 1) SendCommand(0, 2);
            else if (CrashValue == 0)
            {
                // CrashValue is 0 here, so state 3 clears every bit, including bits the breaker
                // datarefs had set.
                SendCommand(0, 3);
                SendCommandToPort("Acquire");
            }
            // After a 50 ms pause Acquire is sent again in every case, so a value of 0 leads to
            // two Acquire sends.
            await Task.Delay(50);
            SendCommandToPort("Acquire");
        }

        /// <summary>
        /// Sends Acquire whenever a game timer value falls strictly between 1 and 1.1. For example,
        /// 1.05 triggers it while 1.0 and 1.1 do not, and every update inside that window sends it
        /// again.
        /// </summary>
        private void TimeUpdate(double value)
        {
            Game = (float)value;
            if (Game > 1 && Game < 1.1f)
            {
                SendCommandToPort("Acquire");
            }
        }

        /// <summary>
        /// All the single-breaker handlers below follow one pattern. The value is stored as a float
        /// for Handle to read, exactly 6 sets the breaker's bit, exactly 0 clears it, and anything
        /// else (such as 3 or 5.9) leaves the bit unchanged. Here index 30 drives position 1.
        /// </summary>
        private void WarningpUpdate(double value)
        {
            fWarning = (float)value;
            if (fWarning == 6) SendCommand(1, 1);
            else if (fWarning == 0)
            {
                SendCommand(1, 0);
            }
        }

        /// <summary>
        /// Index 22, position 2.
        /// </summary>
        private void FuelPumpUpdate(double value)
        {
            fFuelPump = (float)value;
            if (fFuelPump == 6) SendCommand(2, 1);
            else if (fFuelPump == 0)
            {
                SendCommand(2, 0);
            }
        }

        /// <summary>
        /// Index 15, position 3.
        /// </summary>
        private void AltFieldUpdate(double value)
        {
            fAltField = (float)value;
            if (fAltField == 6) SendCommand(3, 1);
            else if (fAltField == 0)
            {
                SendCommand(3, 0);
            }
        }

        /// <summary>
        /// Index 16, position 4.
        /// </summary>
        private void BeaconLightsUpdate(double value)
        {
            fBeaconLights = (float)value;
            if (fBeaconLights == 6) SendCommand(4, 1);
            else if (fBeaconLights == 0)
            {
                SendCommand(4, 0);
            }
        }

        /// <summary>
        /// Index 23, position 5.
        /// </summary>
        private void LandingLightsUpdate(double value)
        {
            fLandingLights = (float)value;
            if (fLandingLights == 6) SendCommand(5, 1);
            else if (fLandingLights == 0)
            {
                SendCommand(5, 0);
            }
        }

        /// <summary>
        /// Index 17, position 6.
        /// </summary>
        private void CabinLightsUpdate(double value)
        {
            fCabinLights = (float)value;
            if (fCabinLights == 6) SendCommand(6, 1);
            else if (fCabinLights == 0)
            {
                SendCommand(6, 0);
            }
        }

        /// <summary>
        /// Index 21, position 7.
        /// </summary>
        private void FlapsUpdate(double value)
        {
            fFlaps = (float)value;
            if (fFlaps == 6) SendCommand(7, 1);
            else if (fFlaps == 0)
            {
                SendCommand(7, 0);
            }
        }

        /// <summary>
        /// Index 76 drives position 9. Position 8 belongs to the local SW8 toggle and has no
        /// dataref.
        /// </summary>
        private void PitotHeatUpdate(double value)
        {
            fPitotHeat = (float)value;
            if (fPitotHeat == 6) SendCommand(9, 1);
            else if (fPitotHeat == 0)
            {
                SendCommand(9, 0);
            }
        }

        /// <summary>
        /// Index 27, position 10.
        /// </summary>
        private void NavLightsUpdate(double value)
        {
            fNavLights = (float)value;
            if (fNavLights == 6) SendCommand(10, 1);
            else if (fNavLights == 0)
            {
                SendCommand(10, 0);
            }
        }

        /// <summary>
        /// Index 34, position 11.
        /// </summary>
        private void TaxiLightsUpdate(double value)
        {
            fTaxiLights = (float)value;
            if (fTaxiLights == 6) SendCommand(11, 1);
            else if (fTaxiLights == 0)
            {
                SendCommand(11, 0);
            }
        }

        /// <summary>
        /// Index 33, position 12.
        /// </summary>
        private void StrobeLightsUpdate(double value)
        {
            fStrobeLights = (float)value;
            if (fStrobeLights == 6) SendCommand(12, 1);
            else if (fStrobeLights == 0)
            {
                SendCommand(12, 0);
            }
        }

        /// <summary>
        /// Index 28, position 15.
        /// </summary>
        private void PFDUpdate(double value)
        {
            fPFD = (float)value;
            if (fPFD == 6) SendCommand(15, 1);
            else if (fPFD == 0)
            {
                SendCommand(15, 0);
            }
        }

        /// <summary>
        /// Index 1 stores the ADC value of the first pair. These four pair handlers catch and drop
        /// any exception from the shared evaluation.
        /// </summary>
        private void ADC_AHRS1(double value)
        {
            try
            {
                fADC = (float)value;
                ADC_AHRSfunction();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Index 0 stores the first pair's AHRS value.
        /// </summary>
        private void ADC_AHRS2(double value)
        {
            try
            {
                fAHRS = (float)value;
                ADC_AHRSfunction();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Index 3 stores the second pair's ADC value, which ADC_AHRS2function checks against
        /// fAHRS2.
        /// </summary>
        private void ADC_AHRS11(double value)
        {
            try
            {
                fADC2 = (float)value;
                ADC_AHRS2function();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Index 2 stores the second pair's AHRS value.
        /// </summary>
        private void ADC_AHRS22(double value)
        {
            try
            {
                fAHRS2 = (float)value;
                ADC_AHRS2function();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Position 16 follows both values together: it is set only when ADC and AHRS are both 6
        /// and cleared only when both are 0. A mixed pair such as 6 and 0 leaves the bit as the
        /// last agreeing pair put it.
        /// </summary>
        private void ADC_AHRSfunction()
        {
            if (fADC == 6 && fAHRS == 6) SendCommand(16, 1);
            else if (fADC == 0 && fAHRS == 0)
            {
                SendCommand(16, 0);
            }
        }

        /// <summary>
        /// Same rule for the second pair, on position 22.
        /// </summary>
        private void ADC_AHRS2function()
        {
            if (fADC2 == 6 && fAHRS2 == 6) SendCommand(22, 1);
            else if (fADC2 == 0 && fAHRS2 == 0)
            {
                SendCommand(22, 0);
            }
        }

        /// <summary>
        /// Index 18, position 18.
        /// </summary>
        private void COMM1Update(double value)
        {
            fCOMM1 = (float)value;
            if (fCOMM1 == 6) SendCommand(18, 1);
            else if (fCOMM1 == 0)
            {
                SendCommand(18, 0);
            }
        }

        /// <summary>
        /// Index 32, position 19.
        /// </summary>
        private void STDBY_IND_LTSUpdate(double value)
        {
            fSTDBY_IND_LTS = (float)value;
            if (fSTDBY_IND_LTS == 6) SendCommand(19, 1);
            else if (fSTDBY_IND_LTS == 0)
            {
                SendCommand(19, 0);
            }
        }

        /// <summary>
        /// Index 31, position 20.
        /// </summary>
        private void STDBY_BATTUpdate(double value)
        {
            fSTDBY_BATT = (float)value;
            if (fSTDBY_BATT == 6) SendCommand(20, 1);
            else if (fSTDBY_BATT == 0)
            {
                SendCommand(20, 0);
            }
        }
        /// <summary>
        /// Index 29, position 21.
        /// </summary>
        private void PFD2Update(double value)
        {
            fPFD2 = (float)value;
            if (fPFD2 == 6) SendCommand(21, 1);
            else if (fPFD2 == 0)
            {
                SendCommand(21, 0);
            }
        }

        /// <summary>
        /// Index 25, position 17.
        /// </summary>
        private void NAV1ENGUpdate(double value)
        {
            fNAV1ENG = (float)value;
            if (fNAV1ENG == 6) SendCommand(17, 1);
            else if (fNAV1ENG == 0)
            {
                SendCommand(17, 0);
            }
        }

        /// <summary>
        /// Index 20, position 24.
        /// </summary>
        private void FISUpdate(double value)
        {
            fFIS = (float)value;
            if (fFIS == 6) SendCommand(24, 1);
            else if (fFIS == 0)
            {
                SendCommand(24, 0);
            }
        }

        /// <summary>
        /// Index 14, position 25.
        /// </summary>
        private void ADFUpdate(double value)
        {
            fADF = (float)value;
            if (fADF == 6) SendCommand(25, 1);
            else if (fADF == 0)
            {
                SendCommand(25, 0);
            }
        }

        /// <summary>
        /// Index 24, position 26.
        /// </summary>
        private void MFDUpdate(double value)
        {
            fMFD = (float)value;
            if (fMFD == 6) SendCommand(26, 1);
            else if (fMFD == 0)
            {
                SendCommand(26, 0);
            }
        }

        /// <summary>
        /// Index 35, position 27.
        /// </summary>
        private void XPNDRUpdate(double value)
        {
            fXPNDR = (float)value;
            if (fXPNDR == 6) SendCommand(27, 1);
            else if (fXPNDR == 0)
            {
                SendCommand(27, 0);
            }
        }

        /// <summary>
        /// Index 26, position 28.
        /// </summary>
        private void Nav2Update(double value)
        {
            fNav2 = (float)value;
            if (fNav2 == 6) SendCommand(28, 1);
            else if (fNav2 == 0)
            {
                SendCommand(28, 0);
            }
        }

        /// <summary>
        /// Index 19, position 29.
        /// </summary>
        private void COMM2Update(double value)
        {
            fCOMM2 = (float)value;
            if (fCOMM2 == 6) SendCommand(29, 1);
            else if (fCOMM2 == 0)
            {
                SendCommand(29, 0);
            }
        }

        private void PanelLightsUpdate(double value)
        {
            fPanelLights = (float)value;
            if (fPanelLights == 6) SendCommand(13, 1);
            else if (fPanelLights == 0)
            {
                SendCommand(13, 0);
            }
        }

        private void FuelSelectBatchUpdate(double value)
        {
            DatarefValue = (float)value;
        }

        /// <summary>
        /// Handles one panel input. Every call first forwards the raw button name with 1 for the
        /// exact text On and 0 for anything else, null included. The switch then toggles a
        /// simulator failure dataref, sends an ignition command, or flips a local counter bit. A
        /// name that matches no case, such as SW32, produces only that first message.
        /// </summary>
        public void Handle(string buttonName, string buttonState)
        {
            if (buttonState == "On")
            {
                CommandBridge.BreakerCalibrationValueSend(buttonName, 1);
            }
            else 
            {
                CommandBridge.BreakerCalibrationValueSend(buttonName,0);
            }
            switch (buttonName)
            {
                // ALT_STAT is inverted: On writes 0 to AtlStatic and marks the checklist item set,
                // and any other state writes 1 and unsets it.
                case "ALT_STAT":
                    if (buttonState == "On")
                    {
                        SetDataRefManager.Instance.SetDataRefValue("AtlStatic", 0);
                        CommandBridge.ChecklistCommandSend("CHECKLIST:SET:Alt Static Air");
                    }
                    else
                    {
                        SetDataRefManager.Instance.SetDataRefValue("AtlStatic", 1);
                        CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Alt Static Air");
                    }
                    break;
                // Key positions send a simulator command whatever buttonState is. KEY2 is the only
                // key that marks the Magnetos checklist item set; the other keys unset it.
                case "KEY1":
                    CommandsManager.Instance.SendCommand("MagnetosBoth");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Magnetos");
                    break;
                case "KEY2":
                    CommandsManager.Instance.SendCommand("StopEngine");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:SET:Magnetos");
                    break;
                case "KEY3":
                    CommandsManager.Instance.SendCommand("MagnetosRight");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Magnetos");
                    break;
                case "KEY4":
                    CommandsManager.Instance.SendCommand("MagnetosLeft");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Magnetos");
                    break;
                case "KEY5":
                    CommandsManager.Instance.SendCommand("StartEngine");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Magnetos");
                    break;
                // Failure switches toggle against the last value the dataref handler stored: a
                // stored 6 writes 0, a stored 0 writes 6, and any other value writes nothing. The
                // press does not change the bit itself; the bit moves only when the handler later
                // receives the new value. Example: with fWarning 0, pressing SW1 sets StallWarning
                // to 6, and position 1 is set once 6 arrives through WarningpUpdate.
                case "SW1":
                    if (fWarning == 6) { SetDataRefManager.Instance.SetDataRefValue("StallWarning", 0); }
                    else if (fWarning == 0) { SetDataRefManager.Instance.SetDataRefValue("StallWarning", 6); }
                    break;
                case "SW2":
                    if (fFuelPump == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_FuelPump", 0); }
                    else if (fFuelPump == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_FuelPump", 6); }
                    break;
                case "SW3":
                    if (fAltField == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_AltField", 0); }
                    else if (fAltField == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_AltField", 6); }
                    break;
                case "SW4":
                    if (fBeaconLights == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_BeaconLights", 0); }
                    else if (fBeaconLights == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_BeaconLights", 6); }
                    break;
                case "SW5":
                    if (fLandingLights == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_LandingLights", 0); }
                    else if (fLandingLights == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_LandingLights", 6); }
                    break;
                case "SW6":
                    if (fCabinLights == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_FloodLights", 0); }
                    else if (fCabinLights == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_FloodLights", 6); }
                    break;
                case "SW7":
                    if (fFlaps == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_Flaps", 0); }
                    else if (fFlaps == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_Flaps", 6); }
                    break;
                case "SW8":
                    //ALT_POWER
                    if (counter[2] == 0)
                    {
                        // Local toggle with no dataref: the counter value is sent and then
                        // flipped, so presses send 0, 1, 0 and so on. At the first connect the bit
                        // is already cleared, so it first turns on at the second press.
                        SendCommand(8, counter[2]);
                        counter[2] = 1;
                    }
                    else if (counter[2] == 1)
                    {
                        SendCommand(8, counter[2]);
                        counter[2] = 0;
                    }
                    break;
                case "SW9":
                    if (fPitotHeat == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_PitotHeat", 0); }
                    else if (fPitotHeat == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_PitotHeat", 6); }
                    break;
                case "SW10":
                    if (fNavLights == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_NavLights", 0); }
                    else if (fNavLights == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_NavLights", 6); }
                    break;
                case "SW11":
                    if (fTaxiLights == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_TaxiLights", 0); }
                    else if (fTaxiLights == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_TaxiLights", 6); }
                    break;
                case "SW12":
                    if (fStrobeLights == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_StrobeLights", 0); }
                    else if (fStrobeLights == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_StrobeLights", 6); }
                    break;
                case "SW13":
                    // Same press sequence as SW8, 0 then 1 alternating, written with literal
                    // states instead of the counter.
                    if (counter[3] == 0)
                    {
                        SendCommand(13, 0);
                        counter[3] = 1;
                    }
                    else if (counter[3] == 1)
                    {
                        SendCommand(13, 1);
                        counter[3] = 0;
                    }
                    break;
                case "SW14":
                    // counter[1] toggles position 14 the same way as SW8.
                    if (counter[1] == 0)
                    {
                        SendCommand(14, counter[1]);
                        counter[1] = 1;
                    }
                    else if (counter[1] == 1)
                    {
                        SendCommand(14, counter[1]);
                        counter[1] = 0;
                    }
                    break;
                case "SW15":
                    if (fPFD == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_PFD", 0); }
                    else if (fPFD == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_PFD", 6); }
                    break;
                // Each half of the pair toggles on its own stored value. If they disagree, for
                // example ADC 6 and AHRS 0, the press writes 0 and 6, the two still disagree, and
                // position 16 does not move.
                case "SW16":
                    if (fADC == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_ADC", 0); }
                    else if (fADC == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_ADC", 6); }
                    if (fAHRS == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_AHRS", 0); }
                    else if (fAHRS == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_AHRS", 6); }
                    break;
                case "SW18":
                    if (fCOMM1 == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_COMM1", 0); }
                    else if (fCOMM1 == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_COMM1", 6); }
                    break;
                case "SW19":
                    if (fSTDBY_IND_LTS == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_STDBY_IND_LTS", 0); }
                    else if (fSTDBY_IND_LTS == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_STDBY_IND_LTS", 6); }
                    break;
                case "SW20":
                    if (fSTDBY_BATT == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_STDBY_BATT", 0); }
                    else if (fSTDBY_BATT == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_STDBY_BATT", 6); }
                    break;
                case "SW21":
                    if (fPFD2 == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_PFD2", 0); }
                    else if (fPFD2 == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_PFD2", 6); }
                    break;
                case "SW22":
                    // Second pair, same rule as SW16, behind position 22.
                    if (fADC2 == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_ADC2", 0); }
                    else if (fADC2 == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_ADC2", 6); }
                    if (fAHRS2 == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_AHRS2", 0); }
                    else if (fAHRS2 == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_AHRS2", 6); }
                    break;
                case "SW17":
                    if (fNAV1ENG == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_NAV1ENG", 0); }
                    else if (fNAV1ENG == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_NAV1ENG", 6); }
                    break;
                case "SW23":
                    // counter[4] toggles position 23 the same way as SW8.
                    if (counter[4] == 0)
                    {
                        SendCommand(23, counter[4]);
                        counter[4] = 1;
                    }
                    else if (counter[4] == 1)
                    {
                        SendCommand(23, counter[4]);
                        counter[4] = 0;
                    }
                    break;
                case "SW24":
                    if (fFIS == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_FIS", 0); }
                    else if (fFIS == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_FIS", 6); }
                    break;
                case "SW25":
                    if (fADF == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_ADF", 0); }
                    else if (fADF == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_ADF", 6); }
                    break;
                case "SW26":
                    if (fMFD == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_MFD", 0); }
                    else if (fMFD == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_MFD", 6); }
                    break;
                case "SW27":
                    if (fXPNDR == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_XPNDR", 0); }
                    else if (fXPNDR == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_XPNDR", 6); }
                    break;
                case "SW28":
                    if (fNav2 == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_Nav2", 0); }
                    else if (fNav2 == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_Nav2", 6); }
                    break;
                case "SW29":
                    if (fCOMM2 == 6) { SetDataRefManager.Instance.SetDataRefValue("Failure_COMM2", 0); }
                    else if (fCOMM2 == 0) { SetDataRefManager.Instance.SetDataRefValue("Failure_COMM2", 6); }
                    break;
                case "SW30":
                    // Besides setting the bit, the same 0 or 1 goes to CommandBridge.SendCommand30
                    // before the counter flips.
                    if (counter[0] == 0)
                    {
                        SendCommand(30, counter[0]);
                        CommandBridge.SendCommand30(counter[0]);
                        counter[0] = 1;
                    }
                    else if (counter[0] == 1)
                    {
                        SendCommand(30, counter[0]);
                        CommandBridge.SendCommand30(counter[0]);
                        counter[0] = 0;
                    }
                    break;
                case "SW31":
                    //ALT_AC
                    if (counter[5] == 0)
                    {
                        // SW31 drives position 32, which is bit 31, the top bit (1u << 31). While
                        // that bit is set, the binary string is 32 characters long.
                        SendCommand(32, counter[5]);
                        counter[5] = 1;
                    }
                    else if (counter[5] == 1)
                    {
                        SendCommand(32, counter[5]);
                        counter[5] = 0;
                    }
                    break;
            }
        }
    }
}
