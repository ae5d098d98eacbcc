/*
 * Drives a serial-connected compass display from simulator heading data. Connecting opens the
 * port, subscribes to the dataref callbacks and nudge commands, and records the CMP device as
 * connected; disconnecting undoes each of these steps and closes the port. Each heading update is
 * turned into a display position through one of two calibrated tables, chosen by turn direction,
 * and is sent only when the position changes. Calibration sends a start message and then waits for
 * the first message the device sends back before zeroing it, so it relies on ProcessMessage
 * raising DataReceived.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using RenneRia.DeviceSettings;
using RenneRia.Utilities;

namespace RenneRia.X_Plane
{
    internal class CMP_STD : BaseSerialHandler
    {
        private readonly Device _device;
        private readonly MainWindow _mainWindow;

        public event Action<string> DataReceived;

        // === CALIBRATED 360° COMPASS MAPPING TABLES ===
        private static readonly (int Angle, int TargetValue)[] CompassMapCW = new[]
        {
            (0, 0), (5, 8), (10, 14), (15, 22), (20, 29), (25, 36), (30, 44), (35, 51), (40, 58),
            (45, 65), (50, 71), (55, 78), (60, 88), (65, 93), (70, 98), (75, 107), (80, 115),
            (85, 121), (90, 129), (95, 136), (100, 143), (105, 151), (110, 158), (115, 165),
            (120, 172), (125, 180), (130, 187), (135, 194), (140, 201), (145, 208), (150, 215),
            (155, 222), (160, 228), (165, 235), (170, 243), (175, 251), (180, 259), (185, 267),
            (190, 272), (195, 279), (200, 285), (205, 292), (210, 300), (215, 307), (220, 314),
            (225, 320), (230, 326), (235, 333), (240, 342), (245, 349), (250, 355), (255, 363),
            (260, 370), (265, 376), (270, 382), (275, 390), (280, 397), (285, 405), (290, 412),
            (295, 418), (300, 426), (305, 434), (310, 440), (315, 448), (320, 456), (325, 461),
            (330, 472), (335, 476), (340, 481), (345, 489), (350, 495), (355, 504), (360, 510)
        };

        /// <summary>
        /// The counter-clockwise table runs slightly higher than the clockwise one at the same
        /// angle (for example, 180° maps to 261 instead of 259), so the position sent depends on
        /// which way the heading moved.
        /// </summary>
        private static readonly (int Angle, int TargetValue)[] CompassMapCCW = new[]
        {
            (0, 0),   (5, 8),   (10, 15),  (15, 23),  (20, 30),  (25, 37),  (30, 45),  (35, 52),  (40, 58),
            (45, 66), (50, 71), (55, 79),  (60, 88),  (65, 93),  (70, 100), (75, 108), (80, 115), (85, 122),
            (90, 130), (95, 137), (100, 143), (105, 150), (110, 159), (115, 167), (120, 174), (125, 183),
            (130, 189), (135, 197), (140, 204), (145, 211), (150, 218), (155, 226), (160, 232), (165, 238),
            (170, 246), (175, 254), (180, 261), (185, 268), (190, 275), (195, 283), (200, 289), (205, 296),
            (210, 304), (215, 310), (220, 317), (225, 324), (230, 330), (235, 338), (240, 344), (245, 352),
            (250, 359), (255, 366), (260, 373), (265, 379), (270, 386), (275, 393), (280, 401), (285, 407),
            (290, 414), (295, 420), (300, 429), (305, 437), (310, 442), (315, 451), (320, 457), (325, 464),
            (330, 470), (335, 479), (340, 484), (345, 491), (350, 500), (355, 508), (360, 515)
        };

        private string[] Button_State = new string[2];
        /// <summary>
        /// Starts at -1 so that the first mapped heading, which is never negative with these
        /// tables, is always sent.
        /// </summary>
        private double _previousCompassValue = -1;

        /// <summary>
        /// Applies the current port state at once: a non-empty COM port runs the connect path, and
        /// otherwise the disconnect path runs, which also records the device as disconnected.
        /// </summary>
        public CMP_STD(Device device, MainWindow mainWindow) : base(device.COMPort)
        {
            _device = device;
            _mainWindow = mainWindow;

            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;

            if (!string.IsNullOrEmpty(device.COMPort))
                OnDeviceConnected(device.COMPort);
            else
                OnDeviceDisconnected();
        }

        private void OnDeviceConnected(string comPort)
        {
            ReinitializePort(comPort);
            // Each of these subscriptions is removed again in OnDeviceDisconnected.
            CommandBridge.CompassNudge += ReceiveCommand;

            CommandBridge.RegisterDatarefEvent(36, CompassBatchUpdate); // Compass_Value2
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.CrashValue, CrashBatchUpdate);   // CrashValue
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);         // Game

            DeviceStateManager.Update("CMP", State.Connected);
        }

        private void OnDeviceDisconnected()
        {
            CommandBridge.CompassNudge -= ReceiveCommand;

            CommandBridge.UnregisterDatarefEvent(36, CompassBatchUpdate); // Compass_Value2
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.CrashValue, CrashBatchUpdate);   // CrashValue
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);         // Game

            DeviceStateManager.Update("CMP", State.Disconnected);
            ClosePort();
        }

        private async void CrashBatchUpdate(double value)
        {
            CrashValue = (float)value;
            // Sends position 0 whenever a crash value is reported, whatever that value is.
            SendToPort(new { value = 0 }, "CMP");
            await Task.Delay(10000);
        }

        private async void TimeUpdate(double value)
        {
            Game = (float)value;

            // Resets the display to 0 only while the game timer lies between 2.0 and 2.2, a narrow
            // window that only a few updates fall into.
            if (Game > 2.0f && Game < 2.2f)
            {
                SendToPort(new { value = 0 }, "CMP");
                await Task.Delay(10000);
            }
            await Task.Delay(1);
        }

        private float Compass_Value;
        private int Compass_Value2;
        private float Avionics;
        private float dimvalue2;
        private float CrashValue;
        private float Game;
        private int intValue;
        private int _previousDegrees = 0;
        private int Value;

        /// <summary>
        /// Maps heading from 0-360 to TV display value using calibrated lists.
        /// </summary>
        private int ConvertDegreesToTV(int degrees, bool turningRight)
        {
            var map = turningRight ? CompassMapCW : CompassMapCCW;

            // Angles at or below 0 clamp to 0, and angles at or above 360 clamp to the last entry
            // (510 clockwise, 515 counter-clockwise).
            if (degrees <= map[0].Angle) return map[0].TargetValue;
            if (degrees >= map[map.Length - 1].Angle) return map[map.Length - 1].TargetValue;

            // Interpolate between closest mapped points
            for (int i = 0; i < map.Length - 1; i++)
            {
                var (lowerAngle, lowerVal) = map[i];
                var (upperAngle, upperVal) = map[i + 1];

                if (degrees >= lowerAngle && degrees <= upperAngle)
                {
                    int range = upperAngle - lowerAngle;
                    int valRange = upperVal - lowerVal;
                    int offset = degrees - lowerAngle;

                    // Integer division truncates: 92° clockwise lies between (90,129) and
                    // (95,136), so the result is 129 + (2 × 7) / 5 = 129 + 2 = 131.
                    return lowerVal + (offset * valRange) / range;
                }
            }

            return map[map.Length - 1].TargetValue; // Fallback
        }

        public void CompassBatchUpdate(double Compass_Value2)
        {
            // Convert.ToInt32 rounds to the nearest integer and sends halves to the even number,
            // so 359.6 becomes 360.
            int currentDegrees = Convert.ToInt32(Compass_Value2);
                                    
            // Calculate turn direction
            int rawDelta = currentDegrees - _previousDegrees;
            // Wraps the difference into -180..180 so that crossing north counts as a short turn:
            // going from 350° to 10° gives -340 + 360 = 20, which counts as turning right.
            if (rawDelta > 180) rawDelta -= 360;
            else if (rawDelta < -180) rawDelta += 360;

            // A zero delta, meaning no movement, selects the counter-clockwise table.
            bool turningRight = rawDelta > 0;
            
            // Map to TV value with turn compensation
            int targetValue = ConvertDegreesToTV(currentDegrees, turningRight);
            this.Compass_Value2 = targetValue;

            // Identical positions are not resent, which keeps serial traffic down while the
            // heading holds steady.
            if (_previousCompassValue != targetValue)
            {
                _previousCompassValue = targetValue;
                SendToPort(new { value = targetValue }, "CMP");
            }

            // Stored after mapping so that the next update measures turn direction from this
            // heading.
            _previousDegrees = currentDegrees;
        }
                        
        protected override async void ProcessMessage(string message)
        {                   
            DataReceived?.Invoke(message);
        }

        public async void ReceiveCommand(string command)
        {
            if (command == "Left")
            {
                // Both directions send the command text itself to the device, repeated according
                // to the configured multiplier.
                MoveRepeat(DeviceData.Instance.CompassMultiplier, command, 20);
            }
            else if (command == "Right")
            {
                MoveRepeat(DeviceData.Instance.CompassMultiplier, command, 20);
            }
            else
            {
                // Any command other than Left or Right starts calibration, with a 10-second
                // setting.
                await SetTrueNorth(10);
            }
        }

        public void MoveRepeat(int times, string command, int delayMs = 20)
        {
            // Runs on a thread-pool task and returns at once; with a multiplier of 3 it sends 30
            // messages 20 ms apart, which takes about 0.6 s.
            Task.Run(async () =>
            {
                // 1 = 1 step, anything else = times * 10 steps.
                int actualTimes = (times == 1) ? 1 : times * 10;

                for (int i = 0; i < actualTimes; i++)
                {
                    SendToPort(new { command }, "CMP");
                    await Task.Delay(delayMs);
                }
            });
        }

        public void Lights(float command)
        {
            SendToPort(new { lights = command }, "CMP");
        }

        public async Task SetTrueNorth(int delayInSeconds)
        {
            var tcs = new TaskCompletionSource<string>();
            // Completes the task with the first message received and then unsubscribes itself, so
            // only one reply is consumed.
            void handler(string data)
            {
                tcs.TrySetResult(data);
                DataReceived -= handler;
            }
            // Subscribes before the start message goes out, so a fast reply cannot be missed.
            DataReceived += handler;

            await Task.Run(async () =>
            {
                // Show blocks until the user dismisses the dialog, so the heading override starts
                // only after OK is clicked; DefaultDesktopOnly lets the dialog open from this
                // background thread.
                MessageBox.Show("Calibrating Compass", "Compass Calibration", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 1.0f);
                SetDataRefManager.Instance.SetDataRefValue("Compass_Heading", 0.0f); //Set x-plane to 0
                SendToPort(new { mode = "Start" }, "CMP");               // Command indicating that True heading is working correctly
                // Waits with no timeout for the device's reply; until one arrives, the heading
                // override stays at 1.
                await tcs.Task;
                SendToPort(new { value = 0 }, "CMP"); // Setting Ardunio to 0
                SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 0.0f);
                MessageBox.Show("Calibrating Done", "Done Calibration", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                // Waits half of delayInSeconds, so the 10 passed by ReceiveCommand gives a 5000 ms
                // pause.
                await Task.Delay(delayInSeconds * 1000 / 2);

                // Sends the Compass_Value2 field, the value mapped from the last heading received
                // by CompassBatchUpdate.
                SendToPort(new { value = Compass_Value2 }, "CMP");             
            });
        }

        /// <summary>
        /// Sends any value straight to the device, bypassing the mapping tables and the change
        /// check.
        /// </summary>
        public async Task Display(float value)
        {
            await Task.Run(async () =>
            {
                SendToPort(new { value }, "CMP");
                await Task.Delay(3);
            });
        }

        public async Task Display2(string value)
        {
            await Task.Run(async () =>
            {
            });
        }

        /// <summary>
        /// Unlike SetTrueNorth, this sequence shows no dialogs and waits for no reply from the
        /// device; its delays add up to about three seconds.
        /// </summary>
        public async Task SetTrueNorth2(int delayInSeconds)
        {
            var tcs = new TaskCompletionSource<string>();
            
            await Task.Run(async () =>
            {
                SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 1.0f);
                SetDataRefManager.Instance.SetDataRefValue("Compass_Heading", 0.0f); //Set x-plane to 0

                SendToPort(new { mode = "Start" }, "CMP");               // Command indicating that True heading is working correctly
                await Task.Delay(1000);
                SendToPort(new { mode = "Start" }, "CMP");               // Command indicating that True heading is working correctly

                SendToPort(new { command = "Left" }, "CMP");
                await Task.Delay(500);
                SendToPort(new { command = "Left" }, "CMP");
                await Task.Delay(500);
                SendToPort(new { command = "Left" }, "CMP");
                await Task.Delay(500);
                SendToPort(new { command = "Left" }, "CMP");
                await Task.Delay(500);

                SetDataRefManager.Instance.SetDataRefValue("Override_Heading", 0.0f);
            });
        }
    }
}
