/*
 * Links four serial hardware panels to the flight simulator through CommandBridge events and calls
 * to SetDataRefManager and CommandsManager. Each handler class subscribes to its Device's connect
 * and disconnect events in its constructor, then runs one of those paths at once, depending on
 * whether a COM port is set. Connecting reopens the port, sends Acquire, registers dataref
 * callbacks and reports Connected to DeviceStateManager; disconnecting unregisters its dataref
 * callbacks, reports Disconnected and closes the port. Panel input arrives as JSON lines through
 * the ProcessMessage override, while dataref callbacks push lamp or switch state back through
 * SendToPort, with fields holding the last-seen values both directions rely on.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Diagnostics.Metrics;
using System.Collections.Concurrent;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Text.Json;
using System.Reflection.Metadata;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using System.Text.Json.Nodes;
using System.Numerics;
using System.IO;
using System.IO.Pipes;
using RenneRia.Utilities;


namespace RenneRia
{
    /// <summary>
    /// Pairs a running task with the CancellationTokenSource that controls it, so a caller can stop
    /// the work and wait for it to finish in one call.
    /// </summary>
    public class CommandTask
    {
        private readonly CancellationTokenSource _tokenSource;
        private readonly Task _task;

        public CommandTask(CancellationTokenSource tokenSource, Task task)
        {
            _tokenSource = tokenSource;
            _task = task;
        }

        /// <summary>
        /// Cancels first, then awaits the task, so by the time this returns the task has stopped. A
        /// cancellation exception from the task is swallowed; any other exception the task threw is
        /// rethrown to the caller.
        /// </summary>
        public async Task StopAsync()
        {
            _tokenSource.Cancel();
            try
            {
                await _task; // Wait for task to exit gracefully
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    /// <summary>
    /// Drives the panel's single Hobbs lamp. GamePaused and Engine arrive from dataref callbacks,
    /// and every change ends in Hobbs(), which picks the ButtonState to send on the "HBM" channel.
    /// </summary>
    public class HBM_STD : BaseSerialHandler
    {
        private readonly Device _device;
        private readonly MainWindow _mainWindow;
        private float Game;
        private bool Bat0;
        private bool Bat1;
        /// <summary>
        /// Flags combined by Hobbs(): GamePaused forces the lamp off, Engine turns it on, and hobbs
        /// is set while the Hobbs dataref keeps changing.
        /// </summary>
        private bool GamePaused;
        private bool hobbs;
        private bool Engine;
        /// <summary>
        /// Last Hobbs dataref value seen, stored as float, so the next update can tell whether the
        /// meter moved.
        /// </summary>
        private float _lastHobbsValue;
        /// <summary>
        /// Cancels the pending two-second timeout from the previous Hobbs update; replaced on every
        /// update.
        /// </summary>
        private CancellationTokenSource _hobbsCts;

        private float[] DatarefValue = new float[2];
        private bool HobbsMode = true; // Default to Hobbs mode on startup

        /// <summary>
        /// The base class gets the device's current COM port. If the port is empty, the
        /// disconnected path runs instead, so DeviceStateManager starts out showing Disconnected.
        /// </summary>
        public HBM_STD(Device device, MainWindow mainWindow) : base(device.COMPort)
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

        /// <summary>
        /// The port must be reinitialised before Acquire and the initial Off state are written,
        /// because both go out over it. Dataref 75 feeds HobbsFunctionAsync, pause feeds
        /// GamePauseUpdate, and engine running feeds EngineFunction.
        /// </summary>
        private void OnDeviceConnected(string comPort)
        {
            ReinitializePort(comPort);
            SendCommandToPort("Acquire");
            SendToPort(new { ButtonState = "Off" }, "HBM");
            CommandBridge.HobbsOff += ReceiveCommand;
            CommandBridge.CommandReceived35 += ReceiveCommand2;
            CommandBridge.RegisterDatarefEvent(75, HobbsFunctionAsync); //*Hobbs time
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GamePaused, GamePauseUpdate); //Game pause
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Engine, EngineFunction); //Engine running 
            CommandBridge.HobbsFunction += SetHobbsFunction;
            DeviceStateManager.Update("HBM", State.Connected);

                if (RenneRia.Properties.Settings.Default.HobbsSwitch == 1)
                {
                    HobbsMode = true;
                }
                else
                {
                    HobbsMode = true; 
                }
            HobbsMode = true; // Default to Hobbs
        }

        /// <summary>
        /// Sends Off before ClosePort so the lamp is left dark while the port can still be written.
        /// </summary>
        private void OnDeviceDisconnected()
        {
            CommandBridge.HobbsOff -= ReceiveCommand;
            CommandBridge.HobbsFunction -= SetHobbsFunction;
            CommandBridge.UnregisterDatarefEvent(75, HobbsFunctionAsync); //*Hobbs time
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GamePaused, GamePauseUpdate); //Game pause
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Engine, EngineFunction); //Engine running
            SendToPort(new { ButtonState = "Off" }, "HBM");
            DeviceStateManager.Update("HBM", State.Disconnected);
            ClosePort();
        }

        /// <summary>
        /// The int argument is ignored; the call only forces Hobbs mode and re-sends the lamp
        /// state.
        /// </summary>
        private void SetHobbsFunction(int value)
        {
            HobbsMode = true;
            Hobbs();
        }

        /// <summary>
        /// Only an exact 1 counts as running; any other value, such as 0.5, is treated as stopped.
        /// </summary>
        private void EngineFunction(double value)
        {
            if (value == 1)
            {
                Engine = true;
            }            
            else
            {
                Engine = false;
            }
            Hobbs();
        }

        /// <summary>
        /// Works as a debounce. Each update restarts a two-second wait, and the hobbs flag is
        /// cleared only if no further update arrives in that time. With updates every second the
        /// flag stays set; after the last one it clears two seconds later.
        /// </summary>
        private async void HobbsFunctionAsync(double value)
        {
            // Cancelling the earlier source makes that call's Task.Delay throw
            // TaskCanceledException, so only the newest update can clear the flag.
            _hobbsCts?.Cancel();
            _hobbsCts = new CancellationTokenSource();
            var token = _hobbsCts.Token;

            // Compares the double argument with the stored float, so values that differ only
            // beyond float precision count as unchanged.
            if (value != _lastHobbsValue)
            {
                hobbs = true;
                Hobbs();
            }

            _lastHobbsValue = (float)value;

            try
            {
                // The token ties this wait to this update. A later update cancels it, and the
                // catch below ends the call quietly.
                await Task.Delay(2000, token);
                hobbs = false;
                Hobbs();
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Sends Off when paused and On when resumed. Hobbs() then sends the final state, which on
        /// resume depends on Engine, so an On can be followed straight away by Off.
        /// </summary>
        private void GamePauseUpdate(double value)
        {
            if (value == 1)
            {
                GamePaused = true;
                SendToPort(new { ButtonState = "Off" }, "HBM");
            }
            else
            {
                GamePaused = false;
                SendToPort(new { ButtonState = "On" }, "HBM");
            }
            Hobbs();
        }

        /// <summary>
        /// HobbsMode is set to true on entry, so the lamp is On only when the game is not paused
        /// and Engine is true; otherwise Off. Example: resumed with the engine stopped gives Off.
        /// </summary>
        private void Hobbs()
        {
            HobbsMode = true;
            if (GamePaused)
            {
                SendToPort(new { ButtonState = "Off" }, "HBM");
            }
            else
            {
                if (HobbsMode)
                {
                    if (Engine)
                    {
                        SendToPort(new { ButtonState = "On" }, "HBM");
                    }
                    else
                    {
                        SendToPort(new { ButtonState = "Off" }, "HBM");
                    }
                }
                else if (hobbs)
                {
                    SendToPort(new { ButtonState = "On" }, "HBM");
                }
                else
                {
                    SendToPort(new { ButtonState = "Off" }, "HBM");
                }
            }
        }   

        /// <summary>
        /// Blank lines are skipped and malformed JSON is dropped by the JsonReaderException catch;
        /// other exceptions propagate to the base class.
        /// </summary>
        protected override void ProcessMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            try
            {
                var jsonObject = JObject.Parse(message);
                if (jsonObject.ContainsKey("Status"))
                {
                }
                else if (jsonObject.ContainsKey("Product"))
                {
                }
            }
            catch (JsonReaderException)
            {
            }
        }

        /// <summary>
        /// Fired by CommandBridge.HobbsOff; the direction argument is ignored and the lamp is
        /// forced Off, whatever the current state.
        /// </summary>
        public void ReceiveCommand(string direction)
        {
            SendToPort(new { ButtonState = "Off" }, "HBM");
        }
        /// <summary>
        /// Forwards a Hobbs value received from the bridge to the simulator's HobbsValue dataref
        /// unchanged.
        /// </summary>
        public void ReceiveCommand2(float value)
        {
            SetDataRefManager.Instance.SetDataRefValue("HobbsValue", value);
        }

    }
    /// <summary>
    /// Handles the switch panel. Button presses become simulator commands or dataref writes in
    /// Handle, and simulator state comes back as a bitmask of lit switches that SendCommand builds
    /// and sends as a binary string.
    /// </summary>
    public class IGP_152 : BaseSerialHandler
    {
        private Device _device;
        private MainWindow _mainWindow;
        private float dimvalue;
        private float fBeaconLights;
        private float fStrobeLights;
        private float fFlaps;
        private float fAltField;
        private float fCabinLights;
        private float fWarning;
        private float fElecBus1;
        private float fElecBus2;
        private float fCOMM1;
        private float fCOMM2;
        private float fPitotHeat;
        private float Game;
        private float CrashValue;
        private string jsonString;

        /// <summary>
        /// Two-element arrays of which only index 1 is written: it holds the last button name and
        /// state parsed from the panel.
        /// </summary>
        private string[] Button_Name = new string[2];
        private string[] Button_State = new string[2];
        private uint result;
        private uint mask;
        /// <summary>
        /// Toggle state for the INST, TURN_COORD and INST_LTS buttons (indexes 0, 1 and 2). Each
        /// holds the state to send on the next press.
        /// </summary>
        private int[] counter = new int[6];
        private string binary;
        /// <summary>
        /// Current switch bitmask, kept between calls so SendCommand can set or clear one bit
        /// without losing the others.
        /// </summary>
        private uint number; // Ensure uint type for bitwise operations
        private int inputSuspended;
        private float DatarefValue;


        public IGP_152(Device device, MainWindow mainWindow) : base(device.COMPort)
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
        /// <summary>
        /// Registers ten dataref callbacks by numeric id or DatarefType, and joins
        /// AcquireControllerState so other parts of the program can make the panel resend its
        /// state.
        /// </summary>
        private void OnDeviceConnected(string comPort)
        {
            ReinitializePort(comPort);
            SendCommandToPort("Acquire");

            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GameTimer,  TimeUpdate); // Game time
            CommandBridge.RegisterDatarefEvent(17,  CabinLightsUpdate); // cabinLight
            CommandBridge.RegisterDatarefEvent(21,  FlapsUpdate); // flap
            CommandBridge.RegisterDatarefEvent(30,  WarningpUpdate); // warning
            CommandBridge.RegisterDatarefEvent(33,  StrobeLightsUpdate); // StrobeLight
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.CrashValue,  CrashBatchUpdate); // CrashCheck
            CommandBridge.RegisterDatarefEvent(15,  AltFieldUpdate); // AltFiled
            CommandBridge.RegisterDatarefEvent(43,  FuelSelectBatchUpdate); // FuelSelectBatch
            CommandBridge.RegisterDatarefEvent(45,  ElectricalBus1Update); // ElectricalBus1
            CommandBridge.RegisterDatarefEvent(46,  ElectricalBus2Update); // ElectricalBus2
            CommandBridge.CommandReceived34 += ReceiveCommand;
            // SendCommandToPort is subscribed directly, so whatever string the bridge raises is
            // written to this panel.
            CommandBridge.AcquireControllerState += SendCommandToPort;
            DeviceStateManager.Update("IGP", State.Connected);
        }

        /// <summary>
        /// All steps share one try block, so an exception stops the sequence silently and the steps
        /// after it, including ClosePort, are not run.
        /// </summary>
        private void OnDeviceDisconnected()
        {
            try
            {
                CommandBridge.CommandReceived34 -= ReceiveCommand;
                CommandBridge.AcquireControllerState -= SendCommandToPort;
                CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GameTimer,  TimeUpdate); //  Game Time
                CommandBridge.UnregisterDatarefEvent(17,  CabinLightsUpdate); //Cabin LIghts
                CommandBridge.UnregisterDatarefEvent(21,  FlapsUpdate); //Flaps
                CommandBridge.UnregisterDatarefEvent(30,  WarningpUpdate); //Warning
                CommandBridge.UnregisterDatarefEvent(33,  StrobeLightsUpdate); //Strobe
                CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.CrashValue,  CrashBatchUpdate); //Crash
                CommandBridge.UnregisterDatarefEvent(15,  AltFieldUpdate); //?AL FIeld
                CommandBridge.UnregisterDatarefEvent(43,  FuelSelectBatchUpdate); //Fuel Select Batch
                CommandBridge.UnregisterDatarefEvent(45,  ElectricalBus1Update); // Electrical Bus 1
                CommandBridge.UnregisterDatarefEvent(46,  ElectricalBus2Update); // Electrical Bus 2

                DeviceStateManager.Update("IGP", State.Disconnected);
                ClosePort();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Expects lines such as {"ButtonName":"FLAP","ButtonState":"Off"}. A missing key gives
        /// null, which Handle then treats as a non-"On" state and an unmatched name.
        /// </summary>
        protected override void ProcessMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            try
            {
                var jsonObject = JObject.Parse(message);

                Button_Name[1] = jsonObject["ButtonName"]?.ToString();
                Button_State[1] = jsonObject["ButtonState"]?.ToString();

                Handle(Button_Name[1], Button_State[1]);


            }
            catch (JsonReaderException)
            {

            }
        }

        /// <summary>
        /// Re-acquires the panel twice, two seconds apart. Because this is async void, errors are
        /// caught here and reported through LogMessageSend rather than thrown.
        /// </summary>
        private async void ReceiveCommand(int number)
        {
            try
            {
                await Task.Delay(2000);
                SendCommandToPort("Acquire");
                await Task.Delay(2000);
                SendCommandToPort("Acquire");
            }
            catch (Exception ex)
            {
                CommandBridge.LogMessageSend("Error", "Error saving igp settings: " + ex.Message);
            }
        }

        /// <summary>
        /// Position is 1-based: position n maps to bit n-1. State 1 sets that bit in the stored
        /// mask and state 0 clears it. Any other state, or a crash, replaces the whole mask: all
        /// ones when crashed, zero otherwise. The result is stored in number, sent to the panel and
        /// reported to the bridge.
        /// </summary>
        private void SendCommand(int position, int state)
        {
            // A crash overrides the requested position and lights every bit, 0xFFFFFFFF, whatever
            // was asked for.
            if (CrashValue == 1)
            {
                result = 0xFFFFFFFF;
            }
            else
            {
                result = 0x00000000;

                // Position 0 is used only with states 2 and 3, so this shift is never reached with
                // a negative count.
                if (state == 0)
                {
                    // Example: number 7 (binary 111), position 2, state 0. The mask is ~2, so the
                    // result is 5 and "000000101" is sent.
                    mask = ~(1U << (position - 1));
                    result = number & mask;
                }
                else if (state == 1)
                {
                    result = number | (1U << (position - 1));
                }
            }

            number = result;
            // Padding to nine digits gives at least nine characters, but higher bits make the
            // string longer: position 12 alone gives "100000000000", and a crash gives 32 ones.
            binary = Convert.ToString(result, 2).PadLeft(9, '0');
            jsonString = JsonConvert.SerializeObject(binary);

            SendToPort(new { Switches = binary }, "IGP");
            // The bridge gets the JSON-serialized string, with quotes, while the panel gets the
            // bare binary string inside a Switches object.
            CommandBridge.BreakerToggledSet("IGP", jsonString);
        }

        /// <summary>
        /// A value of 1 lights every switch through state 2. A value of 0 uses state 3 to reset the
        /// stored mask to zero ("000000000"). Acquire is sent after either case, and the zero case
        /// sends it once more.
        /// </summary>
        private void CrashBatchUpdate(double value)
        {
            CrashValue = (float)value;
            if (CrashValue == 1)
            {
                SendCommand(0, 2);
            }
            else if (CrashValue == 0)
            {
                SendCommand(0, 3);
                SendCommandToPort("Acquire");
            }
            SendCommandToPort("Acquire");
        }
        /// <summary>
        /// Each game-timer update strictly between 2 and 2.3 sends Acquire, so more than one may be
        /// sent if several updates land in that window.
        /// </summary>
        private void TimeUpdate(double value)
        {
            Game = (float)value;
            if (Game > 2 && Game < 2.3f)
            {
                SendCommandToPort("Acquire");
            }
        }
        /// <summary>
        /// Same pattern as the other light and bus callbacks: 6 sets the switch bit, 0 clears it,
        /// and any other value is stored but changes no bit. Cabin lights use position 1.
        /// </summary>
        private void CabinLightsUpdate(double value)
        { // CAB LTS
            fCabinLights = (float)value;
            if (fCabinLights == 6)
            {
                SendCommand(1, 1);
            }
            else if (fCabinLights == 0)
            {
                SendCommand(1, 0);
            }
        }
        private void FlapsUpdate(double value)
        { //FLAP
            fFlaps = (float)value;
            if (fFlaps == 6)
            {
                SendCommand(2, 1);
            }
            else if (fFlaps == 0)
            {
                SendCommand(2, 0);
            }
        }
        private void ElectricalBus1Update(double value)
        { //AVN 1 BUS
            fElecBus1 = (float)value;
            if (fElecBus1 == 6)
            {
                SendCommand(4, 1);
            }
            else if (fElecBus1 == 0)
            {
                SendCommand(4, 0);
            }
        }
        private void ElectricalBus2Update(double value)
        { //AVN 2 BUS
            fElecBus2 = (float)value;
            if (fElecBus2 == 6)
            {
                SendCommand(5, 1);
            }
            else if (fElecBus2 == 0)
            {
                SendCommand(5, 0);
            }
        }
        /// <summary>
        /// Position 9 is bit 8, the highest bit that still fits in the nine padded digits.
        /// </summary>
        private void AltFieldUpdate(double value)
        { //ALT FLD
            fAltField = (float)value;
            if (fAltField == 6)
            {
                SendCommand(9, 1);
            }
            else if (fAltField == 0)
            {
                SendCommand(9, 0);
            }
        }
        private void WarningpUpdate(double value)
        { //WARN
            fWarning = (float)value;
            if (fWarning == 6)
            {
                SendCommand(8, 1);
            }
            else if (fWarning == 0)
            {
                SendCommand(8, 0);
            }
        }
        /// <summary>
        /// Position 12 is bit 11, beyond the nine padded digits, so any mask with this bit set
        /// produces a string longer than nine characters.
        /// </summary>
        private void StrobeLightsUpdate(double value)
        { // STRB
            fStrobeLights = (float)value;
            if (fStrobeLights == 6)
            {
                SendCommand(12, 1);
            }
            else if (fStrobeLights == 0)
            {
                SendCommand(12, 0);
            }
        }
        /// <summary>
        /// Only stores the value; nothing in this class reads DatarefValue.
        /// </summary>
        private void FuelSelectBatchUpdate(double value)
        { // FUEL PUMP
            DatarefValue = (float)value;
        }

        /// <summary>
        /// Reports the raw press to calibration first, then acts on the button. Note the two kinds
        /// of button: failure and toggle buttons act only on "Off", while command buttons act on
        /// "On" and "Off".
        /// </summary>
        public void Handle(string buttonName, string buttonState)
        {
            // Anything other than the exact string "On", including null, is reported as 0.
            if (buttonState == "On")
            {
                CommandBridge.BreakerCalibrationValueSend(buttonName, 1);
            }
            else
            {
                CommandBridge.BreakerCalibrationValueSend(buttonName, 0);
            }

            // A null or unknown button name matches no case, so only the calibration report above
            // happens.
            switch (buttonName)
            {
                case "CABIN_LTS":
                    // Flips the failure dataref to the opposite of the last value seen from the
                    // simulator: 6 writes 0 and 0 writes 6. Any other stored value writes nothing.
                    if (buttonState == "Off")
                    {
                        if (fCabinLights == 6)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("Failure_FloodLights", 0);
                        }
                        else if (fCabinLights == 0)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("Failure_FloodLights", 6);
                        }
                    }
                    break;
                case "FLAP":
                    if (buttonState == "Off")
                    {

                        if (fFlaps == 6)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("Failure_Flaps", 0);
                        }
                        else if (fFlaps == 0)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("Failure_Flaps", 6);
                        }
                    }
                    break;
                case "INST":
                    if (buttonState == "Off")
                    {
                        // Sends the saved state, then flips it, so presses alternate. The first
                        // press clears bit 2, the second sets it, the third clears it again.
                        if (counter[0] == 0)
                        {
                            SendCommand(3, counter[0]);
                            counter[0] = 1;
                        }
                        else
                        {
                            SendCommand(3, counter[0]);
                            counter[0] = 0;
                        }
                    }
                    break;
                case "AVN_BUS_1":
                    if (buttonState == "Off")
                    {
                        if (fElecBus1 == 6)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("ElecBus1", 0);
                        }
                        else if (fElecBus1 == 0)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("ElecBus1", 6);
                        }
                    }
                    break;
                case "AVN_BUS_2":
                    if (buttonState == "Off")
                    {
                        if (fElecBus2 == 6)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("ElecBus2", 0);
                        }
                        else if (fElecBus2 == 0)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("ElecBus2", 6);
                        }
                    }
                    break;
                case "TURN_COORD":
                    if (buttonState == "Off")
                    {
                        if (counter[1] == 0)
                        {
                            SendCommand(6, counter[1]);
                            counter[1] = 1;
                        }
                        else
                        {
                            SendCommand(6, counter[1]);
                            counter[1] = 0;
                        }
                    }
                    break;
                case "INST_LTS":
                    if (buttonState == "Off")
                    {
                        if (counter[2] == 0)
                        {
                            SendCommand(7, counter[2]);
                            counter[2] = 1;
                        }
                        else
                        {
                            SendCommand(7, counter[2]);
                            counter[2] = 0;
                        }
                    }
                    break;
                case "ALT_FLD":
                    if (buttonState == "Off")
                    {
                        if (fAltField == 6)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("Failure_AltField", 0);
                        }
                        else if (fAltField == 0)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("Failure_AltField", 6);
                        }
                    }
                    break;
                case "WARN":
                    if (buttonState == "Off")
                    {
                        if (fWarning == 6)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("StallWarning", 0);
                        }
                        else if (fWarning == 0)
                        {
                            SetDataRefManager.Instance.SetDataRefValue("StallWarning", 6);
                        }
                    }
                    break;
                // The remaining cases map "On" and "Off" directly to paired simulator commands,
                // without reading any stored state.
                case "FUEL_PUMP":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("FuelOn");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("FuelOff");
                    }
                    break;
                case "BCN":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("BeaconOn");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("BeaconOff");
                    }
                    break;
                case "LAND":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("LandingOn");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("LandingOff");
                    }
                    break;
                case "TAXI":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("TaxiOn");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("TaxiOff");
                    }
                    break;
                case "NAV":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("NavOn");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("NavOff");
                    }
                    break;
                case "STRB":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("StrobeOn");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("StrobeOff");
                    }
                    break;
                case "PITOT_HEAT":
                    // Pitot heat always sends two commands together, for indexes 0 and 2, so both
                    // stay in step.
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("Pitot0On");
                        CommandsManager.Instance.SendCommand("Pitot2On");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("Pitot0Off");
                        CommandsManager.Instance.SendCommand("Pitot2Off");
                    }
                    break;
                case "BUS_1":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("AvionicsOn");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("AvionicsOff");
                    }
                    break;
                case "BUS_2":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("CrossTieOn");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("CrossTieOff");
                    }
                    break;
                case "ALT":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("GeneratorOn");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("GeneratorOff");
                    }
                    break;
                case "BAT":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("Battery1On");
                    }
                    else if (buttonState == "Off")
                    {
                        CommandsManager.Instance.SendCommand("Battery1Off");
                    }
                    break;
                // Magneto and starter positions act only on "On", the switch moving into the
                // position; leaving a position sends nothing.
                case "BOTH":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("MagnetosBoth");
                    }
                    break;
                case "OFF":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("StopEngine");
                    }
                    break;
                case "RIGHT":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("MagnetosRight");
                    }
                    break;
                case "LEFT":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("MagnetosLeft");
                    }
                    break;
                case "START":
                    if (buttonState == "On")
                    {
                        CommandsManager.Instance.SendCommand("StartEngine");
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Handles rotary encoders and push buttons on the instrument panel. Encoder turns arrive as
    /// Left or Right and, per stored reverse settings, become airspeed-knob dataref writes or
    /// up/down commands.
    /// </summary>
    public class MIP_172 : BaseSerialHandler
    {
        private readonly Device _device;
        private readonly MainWindow _mainWindow;
        private float Knob;
        private string dataRefKnobAirSpeed;
        private float gameTime;

        private string[] Button_Name = new string[2];
        private string[] Button_State = new string[2];
        /// <summary>
        /// Holds the reverse setting read for ASEN, ATTEN and ALTEN (indexes 0, 1 and 2), reloaded
        /// on every turn so a change takes effect without reconnecting.
        /// </summary>
        private int[] Alteration = new int[3];

        public MIP_172(Device device, MainWindow mainWindow) : base(device.COMPort)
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
        /// <summary>
        /// The KnobTAS registration keeps Knob synced with the simulator, so encoder steps start
        /// from the value the simulator last reported.
        /// </summary>
        private void OnDeviceConnected(string comPort)
        {
            ReinitializePort(comPort);
            SendCommandToPort("Acquire");
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GameTimer,  TimeUpdate); // gameTime
            CommandBridge.RegisterDatarefEvent(DataRefPath.KnobTAS, KnobTasUpdate); // Airspeed
            DeviceStateManager.Update("MIP", State.Connected);
        }

        private void OnDeviceDisconnected()
        {
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate); // gameTime
            CommandBridge.UnregisterDatarefEvent(DataRefPath.KnobTAS, KnobTasUpdate); // Airspeed
            DeviceStateManager.Update("MIP", State.Disconnected);
            ClosePort();
        }

        private void TimeUpdate(double value) {
            gameTime = (float)value;
            if (gameTime > 2 && gameTime < 2.3f)
            {
                SendCommandToPort("Acquire");
            }
        }
        /// <summary>
        /// Overwrites the local knob position whenever the simulator reports it, so steps made in
        /// Handle build on the simulator's own value.
        /// </summary>
        private void KnobTasUpdate(double value) { Knob = (float)value; }

        /// <summary>
        /// Same JSON shape as the switch panel: ButtonName and ButtonState, with index 1 of the
        /// arrays holding the latest values.
        /// </summary>
        protected override void ProcessMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            try
            {
                var jsonObject = JObject.Parse(message);
                Button_Name[1] = jsonObject["ButtonName"]?.ToString();
                Button_State[1] = jsonObject["ButtonState"]?.ToString();

                Handle(Button_Name[1], Button_State[1]);
            }
            catch (JsonReaderException)
            {

            }
        }

        /// <summary>
        /// Opens an outbound named pipe on the local machine, writes one line and disposes the
        /// pipe. A connect timeout or write error is swallowed, so a caller cannot tell whether the
        /// message arrived.
        /// </summary>
        private async Task SendToSkyView(string message)
        {
            try
            {
                using var pipeClient = new NamedPipeClientStream(".", "SkyViewPipe", PipeDirection.Out, PipeOptions.Asynchronous);
                // Waits up to 2000 ms for the pipe server. If none appears, ConnectAsync throws
                // TimeoutException, which the catch absorbs.
                await pipeClient.ConnectAsync(2000); // Async connection with timeout
                using var writer = new StreamWriter(pipeClient) { AutoFlush = true };
                await writer.WriteLineAsync(message);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Each button name is tested by its own if, not else-if, but one name matches at most one
        /// block. States other than Left or Right change nothing for the encoders.
        /// </summary>
        public void Handle(string buttonName, string buttonState)
        {
            if (buttonName == "ASEN")
            {
                Alteration[0] = RenneRia.Properties.Settings.Default.AsenReverse;
                if (Alteration[0] == 0)
                {
                    if (buttonState == "Left")
                    {
                        // Each detent moves the knob by 0.01; with reverse set to 0, Left raises
                        // it and Right lowers it.
                        Knob = Knob + 0.01f;
                    }
                    if (buttonState == "Right")
                    {
                        Knob = Knob - 0.01f;
                    }
                }
                else
                {
                    if (buttonState == "Left")
                    {
                        Knob = Knob - 0.01f;
                    }
                    if (buttonState == "Right")
                    {
                        Knob = Knob + 0.01f;
                    }
                }

                // Keeps the value in -1 to 1. Example: Knob 0.995 plus one Left step gives 1.005,
                // which is clamped to 1 before writing.
                Knob = Math.Clamp(Knob, -1f, 1f);
                SetDataRefManager.Instance.SetDataRefValue("knobTAS", Knob);
            }

            // With reverse 0, Left sends RefDown and Right sends RefUp; any other setting value
            // swaps them.
            if (buttonName == "ATTEN")
            {
                Alteration[1] = RenneRia.Properties.Settings.Default.AttenReverse;
                if (Alteration[1] == 0)
                {
                    if (buttonState == "Left")
                    {
                        CommandsManager.Instance.SendCommand("RefDown");
                    }
                    if (buttonState == "Right")
                    {
                        CommandsManager.Instance.SendCommand("RefUp");
                    }
                }
                else
                {
                    if (buttonState == "Left")
                    {
                        CommandsManager.Instance.SendCommand("RefUp");
                    }
                    if (buttonState == "Right")
                    {
                        CommandsManager.Instance.SendCommand("RefDown");
                    }
                }
            }
            if (buttonName == "ALTEN")
            {
                Alteration[2] = RenneRia.Properties.Settings.Default.AltenReverse;
                if (Alteration[2] == 0)
                {
                    if (buttonState == "Left")
                    {
                        CommandsManager.Instance.SendCommand("BaroCoPilotUp");
                    }
                    if (buttonState == "Right")
                    {
                        CommandsManager.Instance.SendCommand("BaroCoPilotDn");
                    }
                }
                else
                {
                    if (buttonState == "Left")
                    {
                        CommandsManager.Instance.SendCommand("BaroCoPilotDn");
                    }
                    if (buttonState == "Right")
                    {
                        CommandsManager.Instance.SendCommand("BaroCoPilotUp");
                    }
                }
            }
            // Buttons from here on act on any state, so a press that sends both an On and an Off
            // line triggers the action twice.
            if (buttonName == "ALTR")
            {
                CommandsManager.Instance.SendCommand("Barometer_2992");
            }
            if (buttonName == "ATT")
            {
                CommandBridge.MIPInstrumentsToggleSend(1);
            }
            if (buttonName == "SPD")
            {
                CommandsManager.Instance.SendCommand("AutoBoard");

            }
        }
    }
    /// <summary>
    /// Reads the parking brake lever and mirrors it into the ParkingBrake dataref and checklist
    /// state.
    /// </summary>
    public class PBK_PUL : BaseSerialHandler
    {
        private readonly Device _device;
        private readonly MainWindow _mainWindow;
        private string Button_State;
        private float DatarefValue;
        private float gameTime;

        public PBK_PUL(Device device, MainWindow mainWindow) : base(device.COMPort)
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
            // The dataref 56 callback only stores the value; the lever position from the panel is
            // what drives the simulator.
            CommandBridge.RegisterDatarefEvent(56, ParkingBrakeBatchUpdate); // Parking Brake
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate); // gameTime
            CommandBridge.AcquireControllerState += SendCommandToPort;
            DeviceStateManager.Update("PBK", State.Connected);
        }

        private void OnDeviceDisconnected()
        {
            CommandBridge.UnregisterDatarefEvent(56, ParkingBrakeBatchUpdate); // Parking Brake
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate); // gameTime
            CommandBridge.AcquireControllerState -= SendCommandToPort;
            DeviceStateManager.Update("PBK", State.Disconnected);
            ClosePort();
        }

        private void TimeUpdate(double value) {
            gameTime = (float)value;
            if (gameTime > 2 && gameTime < 2.3f)
            {
                SendCommandToPort("Acquire");
            }
        }
        /// <summary>
        /// Stores the simulator's parking-brake value; nothing in this class reads it afterwards.
        /// </summary>
        private void ParkingBrakeBatchUpdate(double value) {
            DatarefValue = (float)value;
        }

        /// <summary>
        /// Expects a key with a space in it, such as {"Parking Brake":"On"}; lines without that key
        /// are parsed and ignored.
        /// </summary>
        protected override void ProcessMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            // Written before parsing, so every non-blank line sets OverrideGear to 1, even
            // malformed JSON or a line without the brake key.
            SetDataRefManager.Instance.SetDataRefValue("OverrideGear", 1);

            try
            {
                var jsonObject = JObject.Parse(message);

                // The key is checked before indexing, so reading the value cannot hit a missing
                // key, though a JSON null value would still throw on ToString.
                if (jsonObject.ContainsKey("Parking Brake"))
                {
                    Button_State = jsonObject["Parking Brake"].ToString();

                    HandleDirection(Button_State);
                }
            }
            catch (JsonReaderException)
            {
            }
        }

        /// <summary>
        /// Every direction goes to calibration. Only exact "On" and "Off" also set the ParkingBrake
        /// dataref (1 or 0) and send the matching checklist SET or UNSET command.
        /// </summary>
        private void HandleDirection(string direction)
        {
            CommandBridge.ParkingBrakeCalibrationValueSend(direction);
            if (direction == "Off")
            {
                SetDataRefManager.Instance.SetDataRefValue("ParkingBrake", 0);
                CommandBridge.ChecklistCommandSend("CHECKLIST:UNSET:Parking Brake");
            }
            else if (direction == "On")
            {
                SetDataRefManager.Instance.SetDataRefValue("ParkingBrake", 1);
                CommandBridge.ChecklistCommandSend("CHECKLIST:SET:Parking Brake");
            }
        }
    }
}
