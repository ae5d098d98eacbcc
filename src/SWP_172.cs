/*
 * Bridges a serial switch panel and the simulator in both directions. ProcessMessage parses each
 * JSON line from the port: the four analog axes go to dimmer datarefs, and button name/state pairs
 * go through Handle to simulator commands and checklist flags. The device's connect and disconnect
 * events subscribe or drop the CommandBridge feeds, and those feeds push light levels and
 * annunciator state back out to the panel. Handle and the three count helpers share the boolean
 * switch fields. CrashValue and inputSuspended, set from the feeds, decide whether incoming input
 * is processed at all.
 */
using RenneRia.DeviceSettings;
using RenneRia.Utilities;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenneRia
{
    public class SWP_172 : BaseSerialHandler
    {
        private Device _device;
        private DeviceManager DeviceManager;
        private MainWindow _mainWindow;
        Device devices;
        float dimvalue;
        string Comport;
        float gameTime;
        /// <summary>
        /// Holds the last LED_BUTTON dataref value; it stays null until the first update arrives.
        /// </summary>
        float? LED_BUTTON;

        string projectRootPath;
        string baseFolderPath;
        string filePath;
        string csvContent;
        string[] csvLines;
        string[] headers;
        string[] values;
        /// <summary>
        /// Set by CrashBatchUpdate; while it equals exactly 1, ProcessMessage drops every incoming
        /// message.
        /// </summary>
        float CrashValue = 0;

        /// <summary>
        /// Last known on/off state of each light or load switch, written by Handle;
        /// UpdateAllLightsChecklist counts the false ones among the first eight.
        /// </summary>
        bool _beaconOn;
        bool _landingOn;
        bool _taxiOn;
        bool _navOn;
        bool _strobeOn;
        bool _fuelPumpOn;
        bool _pitotHeatOn;
        bool _power12vOn;
        /// <summary>
        /// Avionics bus and master switch flags, counted by UpdateAvionicsBus and
        /// UpdateMasterSwitch.
        /// </summary>
        bool _avnBus1;
        bool _avnBus2;
        bool _batOn;
        bool _altOn;
        /// <summary>
        /// Any nonzero value received through ReceiveCommand makes ProcessMessage skip parsing
        /// entirely; zero resumes normal handling.
        /// </summary>
        int inputSuspended = 0;
        float GamePaused = 0;

        string[] Button_Name = new string[2];
        string[] Button_State= new string[6];
        bool[]boolArray = new bool[5];
        /// <summary>
        /// Indices 0 to 13 record the last state of each button, in the order the branches of
        /// Handle check them.
        /// </summary>
        string[] Button_Value = new string[14];
        /// <summary>
        /// For each axis array, index 0 is the raw reading from the panel and index 1 is the
        /// rescaled value that AllLights compares.
        /// </summary>
        float[] XValue = new float[3];
        float[] YValue = new float[3];
        float[] WValue = new float[3];
        float[] ZValue = new float[3];
        float[] sliderValue = new float[5];

        /// <summary>
        /// Subscribes to the device's connection events first, then runs the matching handler
        /// immediately, so the handler starts in the right state whether or not a COM port is
        /// already assigned.
        /// </summary>
        public SWP_172(Device device, MainWindow mainWindow)
            : base(device.COMPort)
        {
            _device = device;
            _mainWindow = mainWindow;
            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;
            if (!String.IsNullOrEmpty(device.COMPort))
            { OnDeviceConnected(device.COMPort);}
            else 
            {OnDeviceDisconnected();}
        }


        void OnDeviceConnected(string comPort)
        {
            // The port is reopened before any feeds are registered, so the writes that follow go
            // to the new port.
            ReinitializePort(comPort);
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.LED_BUTTON, AnnunciationButton);
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.CrashValue, CrashBatchUpdate);
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GamePaused, GamePauseUpdate);
            CommandBridge.PanelLightLevel += MaxLights;
            CommandBridge.CommandReceived34 += ReceiveCommand;
            CommandBridge.AcquireControllerState += SendCommandToPort;
            // Zeroes the warning light and flip-switch outputs before the saved levels are sent
            // again below.
            SendToPort(new { WarningLight = 0 }, "SWP");
            SendToPort(new { flipsw = 0 }, "SWP");

            // The simulator's standby battery is forced off on connect, matching what Handle does
            // for an "Off" LED_Button.
            CommandsManager.Instance.SendCommand("Battery2Off");
            Task.Delay(1000);
            SendCommandToPort("Acquire");
            Task.Delay(200);
            // The four saved slider settings are passed to mapValue with a 0–4095 source range and
            // a 0–100 target. Note the crossed order: setting 4 feeds position "1", setting 2
            // feeds "2", setting 1 feeds "3" and setting 3 feeds "4".
            sliderValue[0] = mapValue(Properties.Settings.Default.sliderValue4, 0, 4095, 0, 100);
            sliderValue[1] = mapValue(Properties.Settings.Default.sliderValue2, 0, 4095, 0, 100);
            sliderValue[2] = mapValue(Properties.Settings.Default.sliderValue1, 0, 4095, 0, 100);
            sliderValue[3] = mapValue(Properties.Settings.Default.sliderValue3, 0, 4095, 0, 100);
            MaxLights("1", sliderValue[0]);
            Task.Delay(200);
            MaxLights("2", sliderValue[1]);
            Task.Delay(200);
            MaxLights("3", sliderValue[2]);
            Task.Delay(200);
            MaxLights("4", sliderValue[3]);
            Task.Delay(200);
            // A second "Acquire" follows the light-level writes.
            SendCommandToPort("Acquire");
            DeviceStateManager.Update("SWP", State.Connected);
        }

        void OnDeviceDisconnected()
        {
            // Detaches exactly the handlers that OnDeviceConnected attached. The constructor also
            // calls this when no COM port is set, before anything has been attached.
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.LED_BUTTON, AnnunciationButton);
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.CrashValue, CrashBatchUpdate);
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GamePaused, GamePauseUpdate);
            CommandBridge.PanelLightLevel -= MaxLights;
            CommandBridge.CommandReceived34 -= ReceiveCommand;
            CommandBridge.AcquireControllerState -= SendCommandToPort;
            // The annunciator board is switched off before the state is marked disconnected and
            // the port closes, so this write still has an open port.
            SendToPort(new { AnnunciatorBoard = 0 }, "SWP");
            DeviceStateManager.Update("SWP", State.Disconnected);
            ClosePort();
        }

        /// <summary>
        /// Stores the number as the suspension flag read by ProcessMessage; zero allows input and
        /// anything else blocks it.
        /// </summary>
        private void ReceiveCommand( int number)
        {
            try
            {
                inputSuspended = number;
            }
            catch (Exception ex)
            {
                CommandBridge.LogMessageSend("Error", "Error saving igp settings: " + ex.Message);
            }
        }

        protected override void ProcessMessage(string message)
        {
            // Blank lines are ignored before the crash and suspension checks.
            if (string.IsNullOrWhiteSpace(message)) return;

            if (CrashValue == 1)
            {
                return;
            }

            try
            {
                

                if (inputSuspended == 0)
                {
          
                    // Parse the JSON message
                    JObject json = JObject.Parse(message);
                    // Index 1 of Button_Name and indices 1 to 5 of Button_State hold the latest
                    // fields. A missing key leaves null in its slot.
                    Button_Name[1] = json["ButtonName"]?.ToString();
                    Button_State[5] = json["ButtonState"]?.ToString();
                    Button_State[1] = json["X"]?.ToString();
                    Button_State[2] = json["Y"]?.ToString();
                    Button_State[3] = json["Z"]?.ToString();
                    Button_State[4] = json["W"]?.ToString();

                    // Each axis handler runs only when its key is present. Handle below runs on
                    // every message, even when ButtonName is absent and the name is null.
                    if (json["X"] != null) {Handle_X_Axis(Button_State[1]);}
                    if (json["Y"] != null) {Handle_Y_Axis(Button_State[2]);}
                    if (json["Z"] != null) {Handle_Z_Axis(Button_State[3]);}
                    if (json["W"] != null) {Handle_W_Axis(Button_State[4]);}
                    Handle(Button_Name[1], Button_State[5]);
                }
            }
            catch (JsonReaderException)
            {
            }
        }

        /// <summary>
        /// Sends the number of the eight tracked switches that are off. For example, with only
        /// beacon and nav on, 6 is sent.
        /// </summary>
        private void UpdateAllLightsChecklist()
        {
            CommandBridge.SendLightsOffCount(
                (!_beaconOn ? 1 : 0) +
                (!_landingOn ? 1 : 0) +
                (!_taxiOn ? 1 : 0) +
                (!_navOn ? 1 : 0) +
                (!_strobeOn ? 1 : 0) +
                (!_fuelPumpOn ? 1 : 0) +
                (!_pitotHeatOn ? 1 : 0) +
                (!_power12vOn ? 1 : 0)
            );
        }
        /// <summary>
        /// Sends how many of the two avionics buses are off, from 0 to 2.
        /// </summary>
        private void UpdateAvionicsBus()
        {
            CommandBridge.SendAvionicsBusOffCount(
                (!_avnBus1 ? 1 : 0) +
                (!_avnBus2 ? 1 : 0)
            );
        }
        /// <summary>
        /// Sends how many of battery and alternator are on, from 0 to 2.
        /// </summary>
        private void UpdateMasterSwitch()
        {
            CommandBridge.SendMasterSwitchOnCount(
                (_batOn != false ? 1 : 0) +
                (_altOn != false ? 1 : 0)
            );
        }

        private void CrashBatchUpdate(double value)
        {
            CrashValue = (float)value;
        }

        /// <summary>
        /// Routes a level to one of four output keys on the panel by position string; any position
        /// other than "1" to "4" sends nothing. PanelLightLevel events also arrive here.
        /// </summary>
        public void MaxLights(string position, float command)
        {
            if (position == "1"){SendToPort(new { WarningLight = command }, "SWP");}
            else if(position == "2"){ SendToPort(new { Annunciator = command }, "SWP");}
            else if(position == "3"){ SendToPort(new { Dimmer = command }, "SWP");}
            else if(position == "4"){SendToPort(new { flipsw = command }, "SWP");}
        }

        /// <summary>
        /// Sends the four stored levels 200 ms apart on a pool thread and then requests the
        /// controller state. The whole sequence takes about one second.
        /// </summary>
        private async Task RunMaxLightsAsync()
        {
            await Task.Run(async () =>
            {
                await Task.Delay(200);
                MaxLights("1", sliderValue[0]);
                await Task.Delay(200);
                MaxLights("2", sliderValue[1]);
                await Task.Delay(200);
                MaxLights("3", sliderValue[2]);
                await Task.Delay(200);
                MaxLights("4", sliderValue[3]);
                await Task.Delay(200);
                SendCommandToPort("Acquire");
            });
        }

        /// <summary>
        /// Every timer update whose value falls strictly between 2 and 2.3 resets the standby
        /// battery, requests state and resends the light levels. Several ticks inside that window
        /// each trigger the sequence again.
        /// </summary>
        private async void TimeUpdate(double value)
        {
            gameTime = (float)value;
            if (gameTime > 2 && gameTime < 2.3)
            {
                CommandsManager.Instance.SendCommand("Battery2Off");
                SendCommandToPort("Acquire"); 
                await RunMaxLightsAsync();
            }
        }

        private void GamePauseUpdate(double value)
        {
            GamePaused = (float)value;
        }

        /// <summary>
        /// Only a value of exactly 1 lights the annunciator board; any other value, including 0.5,
        /// switches it off.
        /// </summary>
        private void AnnunciationButton(double value)
        {
            LED_BUTTON = (float)value;

            if (LED_BUTTON == 1)
            {
                SendToPort(new { AnnunciatorBoard = 1 }, "SWP"); 
            }
            else
            {
                SendToPort(new { AnnunciatorBoard = 0 }, "SWP"); 
            }
        }

        /// <summary>
        /// Passes the stored pedestal value (0–1) to mapValue with a target range of -1 to 100, and
        /// keeps the result in dimvalue.
        /// </summary>
        public float SendDimlight()
        {
            dimvalue = mapValue(XValue[1], 0 , 1, -1 , 100);
            return dimvalue;
        }

        void Handle_X_Axis(string direction)
        {
            XValue[0] = (float)Convert.ToDouble(direction);
            // The raw reading is passed to mapValue with a 0–4095 source range and a 0–1 target
            // before it is written to the dataref.
            XValue[1] = mapValue(XValue[0], 0, 4095, 0, 1);
            SetDataRefManager.Instance.SetDataRefValue("Pedestal", (float)XValue[1]);
            DeviceData.Instance.PedestalRawValue = XValue[1];
            AllLights();
        }

        void Handle_Y_Axis(string direction)
        {
            YValue[0] = (float)Convert.ToDouble(direction);
            YValue[1] = mapValue(YValue[0], 0, 4095, 0, 1);
            SetDataRefManager.Instance.SetDataRefValue("Avionics", (float)YValue[1]);
            DeviceData.Instance.AvionicsRawValue = YValue[1];
            AllLights();

        }
        void Handle_Z_Axis(string direction)
        {
            ZValue[0] = (float)Convert.ToDouble(direction);
            ZValue[1] = mapValue(ZValue[0], 0 , 4095, 0, 1);
            SetDataRefManager.Instance.SetDataRefValue("STBY", (float)ZValue[1]);
            DeviceData.Instance.StandbyRawValue = ZValue[1];
            AllLights();
        }

        void Handle_W_Axis(string direction)
        {
            WValue[0] = (float)Convert.ToDouble(direction);
            WValue[1] = mapValue(WValue[0], 0, 4095, 0, 1);
            SetDataRefManager.Instance.SetDataRefValue("SwBc", (float)WValue[1]);
            DeviceData.Instance.SWCBRawValue = WValue[1];
            AllLights();
        }
        /// <summary>
        /// Sets the "All Lights" checklist item only when all four rescaled axes are at or below
        /// 0.01. Axes that have not reported yet keep their initial 0. For example, X at 0.5 with
        /// the others at 0 unsets the item.
        /// </summary>
        void AllLights()
        {
            if (XValue[1] <= 0.01f && YValue[1] <= 0.01f && ZValue[1] <= 0.01f && WValue[1] <= 0.01f)
            {
                CommandBridge.ChecklistCommandSend("CHECKLIST:SET:All Lights");
            }
            else
            {
                CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:All Lights");
            }
        }

        public void Handle(string buttonName, string buttonState)
        {
            // Every message, including one with an unknown or null name, forwards its name and
            // state for calibration before any button matching.
            CommandBridge.SWPCalibrationValueSend(buttonName, buttonState);
            if (buttonName == "LED_Button")
            {
                Button_Value[0] = buttonState;
                if (buttonState == "On")
                {
                    // The standby battery checklist item is set when the battery is off and unset
                    // when it is on.
                    CommandsManager.Instance.SendCommand("Battery2On");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:STBY BATT Switch");
                }
                if (buttonState == "Off")
                {
                    CommandsManager.Instance.SendCommand("Battery2Off");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:SET:STBY BATT Switch");
                }
            }
            if (buttonName == "SB_Button")
            {
                Button_Value[1] = buttonState;
                if (buttonState == "On")
                {
                    // "On" lights the board and also sends the Annunciators command; "Off" only
                    // darkens the board.
                    SendToPort(new { AnnunciatorBoard = 1 }, "SWP");
                    CommandsManager.Instance.SendCommand("Annunciators");
                }
                if (buttonState == "Off") { SendToPort(new { AnnunciatorBoard = 0 }, "SWP"); }
            }
            if (buttonName == "MB_Button")
            {
                // This button reports inverted: "Off" from the panel means the function is on. The
                // flag becomes true, "On" is recorded and GeneratorOn is sent. The AG, AV1 and AV2
                // branches below follow the same inversion.
                _altOn = buttonState == "Off";

                if (buttonState == "Off")
                {
                    Button_Value[2] = "On";
                    CommandsManager.Instance.SendCommand("GeneratorOn");
                    
                }
                if (buttonState == "On")
                {
                    Button_Value[2] = "Off";
                    CommandsManager.Instance.SendCommand("GeneratorOff");
                }
                UpdateMasterSwitch();
            }
            if (buttonName == "AG_Button")
            {
                _batOn = buttonState == "Off";
                if (buttonState == "Off")
                {
                    Button_Value[3] = "On";
                    CommandsManager.Instance.SendCommand("Battery1On");
                }
                if (buttonState == "On")
                {
                    Button_Value[3] = "Off";
                    CommandsManager.Instance.SendCommand("Battery1Off");
                }
                UpdateMasterSwitch();
            }
            if (buttonName == "AV1_Button")
            {
                // Each bus keeps its ON and OFF checklist items opposite: one is set and the other
                // unset. Both buses send the same AvionicsOn and AvionicsOff commands.
                _avnBus1 = buttonState == "Off";
                if (buttonState == "Off")
                {
                    Button_Value[4] = "On";
                    CommandsManager.Instance.SendCommand("AvionicsOn");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:SET:Avionics BUS1 ON");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Avionics BUS1 OFF");
                }
                if (buttonState == "On")
                {
                    Button_Value[4] = "Off";
                    CommandsManager.Instance.SendCommand("AvionicsOff");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Avionics BUS1 ON");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:SET:Avionics BUS1 OFF");
                }
                UpdateAvionicsBus();
            }
            if (buttonName == "AV2_Button")
            {
                _avnBus2 = buttonState == "Off";
                if (buttonState == "Off")
                {
                    Button_Value[5] = "On";
                    CommandsManager.Instance.SendCommand("AvionicsOn");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:SET:Avionics BUS2 ON");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Avionics BUS2 OFF");
                }
                if (buttonState == "On")
                {
                    Button_Value[5] = "Off";
                    CommandsManager.Instance.SendCommand("AvionicsOff");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Avionics BUS2 ON");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:SET:Avionics BUS2 OFF");
                }
                UpdateAvionicsBus();
            }
            if (buttonName == "B0")
            {
                // The B0 to B7 buttons report directly: "On" sets the flag true and sends the On
                // command. Any other state text sets the flag false but sends no command.
                _beaconOn = buttonState == "On";
                Button_Value[6] = buttonState;
                if (buttonState == "On") {CommandsManager.Instance.SendCommand("BeaconOn");}
                if (buttonState == "Off") {CommandsManager.Instance.SendCommand("BeaconOff");}
                UpdateAllLightsChecklist();
            }
            if (buttonName == "B1")
            {
                _landingOn = buttonState == "On";
                Button_Value[7] = buttonState;
                if (buttonState == "On") {CommandsManager.Instance.SendCommand("LandingOn");}
                if (buttonState == "Off") {CommandsManager.Instance.SendCommand("LandingOff");}
                UpdateAllLightsChecklist();
            }
            if (buttonName == "B2")
            {
                _taxiOn = buttonState == "On";
                Button_Value[8] = buttonState;
                if (buttonState == "On") {CommandsManager.Instance.SendCommand("TaxiOn");}
                if (buttonState == "Off") {CommandsManager.Instance.SendCommand("TaxiOff");}
                UpdateAllLightsChecklist();
            }
            if (buttonName == "B3")
            {
                _navOn = buttonState == "On";
                Button_Value[9] = buttonState;
                if (buttonState == "On") {CommandsManager.Instance.SendCommand("NavOn");}
                if (buttonState == "Off") {CommandsManager.Instance.SendCommand("NavOff");}
                UpdateAllLightsChecklist();
            }
            if (buttonName == "B4")
            {
                _strobeOn = buttonState == "On";
                Button_Value[10] = buttonState;
                if (buttonState == "On") {CommandsManager.Instance.SendCommand("StrobeOn");}
                if (buttonState == "Off") {CommandsManager.Instance.SendCommand("StrobeOff");}
                UpdateAllLightsChecklist();
            }
            if (buttonName == "B5")
            {
                _fuelPumpOn = buttonState == "On";
                Button_Value[11] = buttonState;
                if (buttonState == "On") { CommandsManager.Instance.SendCommand("FuelOn"); }
                if (buttonState == "Off") { CommandsManager.Instance.SendCommand("FuelOff"); }
                UpdateAllLightsChecklist();
            }
            if (buttonName == "B6")
            {
                _pitotHeatOn = buttonState == "On";
                Button_Value[12] = buttonState;
                if (buttonState == "On")
                {
                    // Pitot heat switches two heaters at once and updates the "Pitot Heat OFF"
                    // item.
                    CommandsManager.Instance.SendCommand("Pitot0On");
                    CommandsManager.Instance.SendCommand("Pitot2On");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Pitot Heat OFF");
                }
                if (buttonState == "Off")
                {
                    CommandsManager.Instance.SendCommand("Pitot0Off");
                    CommandsManager.Instance.SendCommand("Pitot2Off");
                    CommandBridge.ChecklistCommandSend("CHECKLIST:SET:Pitot Heat OFF");
                }
                UpdateAllLightsChecklist();
            }
            if (buttonName == "B7")
            {
                // B7 sends no simulator command; it only records its state and updates the
                // lights-off count.
                Button_Value[13] = buttonState;
                _power12vOn = buttonState == "On";
                UpdateAllLightsChecklist();
            }
        }
    }
}
