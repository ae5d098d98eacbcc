/*
 * Drives a trim wheel device over a serial port. JSON messages from the device can step the
 * elevator trim, change the step size, or start a walk back to zero, and each trim change is
 * written to the simulator's ElevatorTrim dataref. Trim values reported by the simulator (dataref
 * 72 and TrimIndicator) overwrite the local trim and are converted into a servo position that is
 * sent back to the device. Device connect and disconnect events attach and detach the command
 * bridge handlers as a pair. The step size is stored in application settings, so it carries over
 * between runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using RenneRia.Utilities;
using System.Threading;

namespace RenneRia
{
    /// <summary>
    /// The trim position lives in trimWheelValue. HandleDirection clamps it to -1..1, while
    /// simulator updates assign it directly.
    /// </summary>
    public class TRW_IND : BaseSerialHandler
    {
        private float[] XValue = new float[2];
        private readonly Device _device;
        private readonly MainWindow _mainWindow;

        private String _currentDirection;
        private String _currentSensitivity;

        private float trimWheelValue;
        /// <summary>
        /// The constructor replaces this with the value for level 20 (0.0084), so the literal here
        /// lasts only until then.
        /// </summary>
        private float sensitivityValue = 0.005f; // Sensitivity factor
        /// <summary>
        /// HandleSensitivity keeps this within 5..50, and it is reloaded from the
        /// CurrentSensitivity setting on connect.
        /// </summary>
        private int currentSensitivityLevel = 20; // Tracks sensitivity level (5-50)

        private float apModeCheck;
        private float trwValue;
        private float mappedValue;
        private float SensitivityLock;
        private float Trimvalue;
        private float middleValue;
        private float OffsetValue;
        private float Game;
        private int Counter;
        private int TrimUI;

        /// <summary>
        /// One-shot 500 ms timer that each parsed message restarts. When it fires, ResetState
        /// clears the last direction and sensitivity strings, so they hold a value only while
        /// messages keep arriving.
        /// </summary>
        private System.Timers.Timer _resetTimer;

        private readonly TrimwheelController _trimController = new TrimwheelController();

        public TRW_IND(Device device, MainWindow mainWindow) : base(device.COMPort)
        {
            _device = device;
            _mainWindow = mainWindow;

            // Initialize sensitivity
            sensitivityValue = (float)MapSensitivityToElevator(currentSensitivityLevel);

            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;

            // An empty port name takes the disconnect path, which marks the device Disconnected
            // and leaves no bridge handlers attached until DeviceConnected fires.
            if (!string.IsNullOrEmpty(device.COMPort))
            {
                OnDeviceConnected(device.COMPort);
            }
            else
            {
                OnDeviceDisconnected();
            }

            _resetTimer = new System.Timers.Timer(500);
            _resetTimer.Elapsed += ResetState;
            _resetTimer.AutoReset = false;
        }

        /// <summary>
        /// Subscribes the bridge handlers, opens the port, and reloads the stored sensitivity level
        /// and center offset. OnDeviceDisconnected removes the same handlers, so each connect has
        /// to be matched by a disconnect, or every bridge event reaches this object twice.
        /// </summary>
        private void OnDeviceConnected(string comPort)
        {
            RenneRia.Utilities.DeviceStateManager.Update("TRW", State.Connected);
            CommandBridge.CommandReceived5 += ReceiveCommand;
            CommandBridge.CommandReceived8 += ReceiveCommand;            
            CommandBridge.CommandReceived15 += ReceiveCommand2;
            CommandBridge.CommandReceived23 += ReceiveCommand3;
            CommandBridge.CommandReceived6 += ReceiveCommand6;
            CommandBridge.TrimUI += TrimUIFunction;
            ReinitializePort(comPort);
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            CommandBridge.RegisterDatarefEvent(72, HandleBatchUpdate);
            CommandBridge.TrimIndicator += HandleBatchUpdate;

            currentSensitivityLevel = RenneRia.Properties.Settings.Default.CurrentSensitivity;
            sensitivityValue = (float)MapSensitivityToElevator(currentSensitivityLevel);

            // SendtoServo recomputes OffsetValue from TrimCenterValue on every call, so this
            // stored value matters only until the first servo update.
            OffsetValue = RenneRia.Properties.Settings.Default.TRWCenterValue;
        }

        private void OnDeviceDisconnected()
        {
            CommandBridge.CommandReceived5 -= ReceiveCommand;
            CommandBridge.CommandReceived8 -= ReceiveCommand;
            CommandBridge.CommandReceived15 -= ReceiveCommand2;
            CommandBridge.CommandReceived6 -= ReceiveCommand6;
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            CommandBridge.UnregisterDatarefEvent(72, HandleBatchUpdate);
            CommandBridge.TrimIndicator -= HandleBatchUpdate;
            CommandBridge.CommandReceived23 -= ReceiveCommand3;
            CommandBridge.TrimUI -= TrimUIFunction;
            RenneRia.Utilities.DeviceStateManager.Update("TRW", State.Disconnected);
            ClosePort();
        }

        /// <summary>
        /// A game timer value strictly between 2 and 2.3 sends Acquire. Every update that lands in
        /// that window sends it again, so the device may receive it more than once.
        /// </summary>
        private void TimeUpdate(double value)
        {
            Game = (float)value;

            if (Game > 2 && Game < 2.3)
            {
                SendCommandToPort("Acquire");
            }
        }

        /// <summary>
        /// Up and Down step mappedValue by 3, then the current trimWheelValue is resent to the
        /// servo. Any other direction only resends.
        /// </summary>
        public void ReceiveCommand(string direction)
        {
            if (direction == "Up")
            {
                mappedValue += 3;
            }
            else if (direction == "Down")
            {
                mappedValue -= 3;
            }

            SendtoServo(trimWheelValue);
        }

        public void ReceiveCommand2(float direction)
        {
            SensitivityLock = direction;
        }

        public void ReceiveCommand3(float direction)
        {

        }

        public void ReceiveCommand6(int direction)
        {
            
        }

        /// <summary>
        /// Only the first key found, in the order Direction, Sensitivity, Action=Reset, is handled.
        /// The reset timer restarts after any message that parses, even one with none of these
        /// keys. Malformed JSON is logged and skipped without restarting the timer.
        /// </summary>
        protected override async void ProcessMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return;

            try
            {
                JObject json = JObject.Parse(message);

                if (json.ContainsKey("Direction"))
                {
                    _currentDirection = json["Direction"].ToString();
                    HandleDirection(_currentDirection);
                }
                else if (json.ContainsKey("Sensitivity"))
                {
                    _currentSensitivity = json["Sensitivity"].ToString();
                    HandleSensitivity(_currentSensitivity);
                }
                else if (json.ContainsKey("Action") && json["Action"].ToString() == "Reset")
                {
                    // This call is awaited, so the timer restart for this message waits until the
                    // trim has reached zero. HandleDirection and HandleSensitivity are async void
                    // and are not awaited.
                    await HandleReset();
                }
                _resetTimer.Stop();
                _resetTimer.Start();
            }
            catch (JsonReaderException ex)
            {
                ErrorLogs("Failed to parse JSON:  " + ex.Message);
            }
        }

        private void TrimUIFunction(int value)
        {
            TrimUI = value;
        }

        /// <summary>
        /// Simulator trim reports overwrite the local value. The next Up or Down step from the
        /// device therefore starts from the simulator's trim, not from the last locally stepped
        /// value.
        /// </summary>
        private void HandleBatchUpdate(double value)
        {
            trimWheelValue = (float)value;
            SendtoServo(trimWheelValue);
        }

        public async Task TrimwheelValueAsync(string value)
        {
            int targetValue = 100;
            int delayMs = 50;

            for (int i = 0; i <= targetValue; i++)
            {
                DeviceSettings.DeviceData.Instance.TrimValue = i;
                await Task.Delay(delayMs);
            }
        }

        /// <summary>
        /// Each step moves the trim by the current sensitivityValue. With TrimSwapValue 0, Down
        /// adds and Up subtracts; any other value swaps the signs. Example: at level 20 the step is
        /// 0.0084, and 119 × 0.0084 = 0.9996, so starting from 0 the 120th Down press passes 1.0
        /// and is clamped to 1.0. This method writes only to the simulator and does not drive the
        /// servo itself.
        /// </summary>
        private async void HandleDirection(String direction)
        {
            if (apModeCheck == 1)
                return;

            // The raw direction string goes to the bridge before the swap setting is applied.
            CommandBridge.TrimActionValueSend(direction);

            // Handle Trimwheel Value Adjustments
            if (RenneRia.Properties.Settings.Default.TrimSwapValue == 0)
            {
                if (direction == "Down")
                {
                    trimWheelValue += sensitivityValue;
                    DeviceSettings.DeviceData.Instance.TrimValueangle = 1f;
                }
                else if (direction == "Up")
                {
                    trimWheelValue -= sensitivityValue;
                    DeviceSettings.DeviceData.Instance.TrimValueangle = -90f;
                }
            }
            else
            {
                if (direction == "Up")
                {
                    trimWheelValue += sensitivityValue;
                    DeviceSettings.DeviceData.Instance.TrimValueangle = 1f;
                }
                else if (direction == "Down")
                {
                    trimWheelValue -= sensitivityValue;
                    DeviceSettings.DeviceData.Instance.TrimValueangle = -90f;
                }
            }

            // Clamping after the step keeps the dataref within -1..1, even when a simulator update
            // left trimWheelValue outside that range.
            if (trimWheelValue > 1.0f)
                trimWheelValue = 1.0f;
            if (trimWheelValue < -1.0f)
                trimWheelValue = -1.0f;

            SetDataRefManager.Instance.SetDataRefValue("ElevatorTrim", trimWheelValue);
        }

        /// <summary>
        /// Does nothing unless TrimSensitivityLock is 0. High and Low move the level by one within
        /// 5..50. The step size is then recomputed, the UI percentage updated and the level saved
        /// to settings. Example: level 50 plus High stays at 50 because of Math.Min.
        /// </summary>
        private async void HandleSensitivity(String sensitivity)
        {
            if (DeviceSettings.DeviceData.Instance.TrimSensitivityLock == 0f)
            {
                await Task.Run(async () =>
                {
                    if (sensitivity == "High" ) 
                    {
                        currentSensitivityLevel = Math.Min(50, currentSensitivityLevel + 1);
                    }
                    else if (sensitivity == "Low") 
                    {
                        currentSensitivityLevel = Math.Max(5, currentSensitivityLevel - 1);
                    }


                    // Mapping sensitivity values to range
                    sensitivityValue = (float)MapSensitivityToElevator(currentSensitivityLevel);
                    // The percentage uses the same 0.0076..0.01 bounds that
                    // MapSensitivityToElevator produces, so level 5 pairs with the 0 end and level
                    // 50 with the 100 end.
                    DeviceSettings.DeviceData.Instance.TrimSensitivity = mapValue(sensitivityValue, 0.0076f, 0.01f, 0f, 100f);



                    RenneRia.Properties.Settings.Default.CurrentSensitivity = currentSensitivityLevel;
                    RenneRia.Properties.Settings.Default.Save();

                    await Task.Delay(100);
                });
            }
        }

        /// <summary>
        /// Level 5 gives 0.0076, level 50 gives 0.01, and level 20 gives 0.0076 + (15/45) × 0.0024
        /// = 0.0084. Levels outside 5..50 extrapolate past these ends.
        /// </summary>
        private double MapSensitivityToElevator(int sensitivity)
        {
            // Maps sensitivity level (5-50) to elevator range (0.0076-0.01)
            return 0.0076 + ((sensitivity - 5) / 45.0) * (0.01 - 0.0076);
        }

        /// <summary>
        /// Walks the trim to zero in steps of 0.01, one every 10 ms, sending each step to both the
        /// simulator and the servo. A value within 0.01 of zero snaps to exactly 0, and that snap
        /// is what ends the loop, because it stops only at exact zero. Example: from 0.035 it sends
        /// 0.025, then 0.015, then 0, since 0.005 is below 0.01. From full trim the walk takes
        /// about 100 steps.
        /// </summary>
        private async Task HandleReset()
        {
            if (apModeCheck == 1)
                return;

            await Task.Run(async () =>
            {
                while (trimWheelValue != 0)
                {
                    if (trimWheelValue > 0)
                    {
                        trimWheelValue -= 0.01f;

                        if (trimWheelValue < 0.01f)
                        {
                            trimWheelValue = 0;
                        }
                        await Task.Delay(10);
                        SetDataRefManager.Instance.SetDataRefValue("ElevatorTrim", trimWheelValue);
                        SendtoServo(trimWheelValue);
                    }
                    else if (trimWheelValue < 0)
                    {
                        trimWheelValue += 0.01f;
                        await Task.Delay(10);
                        if (trimWheelValue > -0.01f)
                        {
                            trimWheelValue = 0;
                        }
                        SetDataRefManager.Instance.SetDataRefValue("ElevatorTrim", trimWheelValue);
                        SendtoServo(trimWheelValue);
                    }
                }
            });
        }

        /// <summary>
        /// The center offset comes from TrimCenterValue, passed with -100..100 source bounds and
        /// -1..1 target bounds, and it shifts both ends of the servo span. Negative trim is placed
        /// between 600 + 225 × offset and the middle value; non-negative trim between the middle
        /// and 1110 + 255 × offset. With offset 0 the ends are 600 and 1110; with offset 1 they are
        /// 825 and 1365.
        /// </summary>
        private async void SendtoServo(float trim)
        {
            OffsetValue = mapValue(DeviceSettings.DeviceData.Instance.TrimCenterValue, -100, 100, -1, 1);

            middleValue = mapValue(OffsetValue, -1, 1, 600, 1110);

            if (trim < 0)
            {
                Trimvalue = mapValue(trim, -1, 0, 600 + 225 * OffsetValue, middleValue);
            }
            else
            {
                Trimvalue = mapValue(trim, 0, 1, middleValue, 1110 + 255 * OffsetValue);
            }
            SendToPort(Trimvalue, "TRW");
        }

        private float MapTrimWheelToPortValue(float trimValue)
        {
            return (int)(((trimValue + 1.0f) / 2.0f) * (1110 - 600) + 600);
        }

        /// <summary>
        /// Runs on a thread-pool thread, since the timer has no SynchronizingObject, 500 ms after
        /// the last parsed message.
        /// </summary>
        private void ResetState(object sender, ElapsedEventArgs e)
        {
            _currentDirection = null;
            _currentSensitivity = null;
        }

        /// <summary>
        /// Detaches only the device's connect and disconnect events and closes the port. Bridge
        /// handlers stay attached unless OnDeviceDisconnected ran first.
        /// </summary>
        public void Cleanup()
        {
            _device.DeviceConnected -= OnDeviceConnected;
            _device.DeviceDisconnected -= OnDeviceDisconnected;
            ClosePort();
        }
    }
}
