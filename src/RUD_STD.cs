/*
 * Reads JSON samples for yaw and two toe-brake axes from a serial rudder device, smooths and
 * rescales each one, and writes the results as RudderHead, RudderLeft and RudderRight data-ref
 * values. The constructor hooks the device's connect and disconnect events. Connecting opens the
 * port, sends "Acquire", loads the yaw ranges from Settings and subscribes to CommandBridge
 * updates: game timer, parking brake, altitude, drift and setting commands. Disconnecting undoes
 * those subscriptions and closes the port. Each message goes from ProcessMessage to the three
 * Handle_*_Axis methods, which share RudderData, the min/max tracker, and the Altitude and isUIOn
 * state that the event handlers set.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneRia.ClassSettings;
using RenneRia.DeviceProfile;
using RenneRia.DeviceSettings;
using RenneRia.DeviceSettings.Devices;
using RenneRia.Properties;
using RenneRia.Utilities;

namespace RenneRia
{
    public class RUD_STD : BaseSerialHandler
    {
        private readonly Device _device;
        private readonly MainWindow _mainWindow;

        /// <summary>
        /// Keeps the highest and lowest 0–100 reading for each axis key ("Yaw", "Left", "Right")
        /// while the UI is on; RudderHC resets it.
        /// </summary>
        private readonly MaxMinMonitor MinMaxTracker = new MaxMinMonitor();
        /// <summary>
        /// Holds the hardware, scaled, final and min/max values that the three Handle methods fill
        /// in for each sample.
        /// </summary>
        private readonly RudderSetting RudderData = new RudderSetting();

        /// <summary>
        /// Last non-blank text for each axis from the JSON: index 1 holds "Z", index 2 holds "Y"
        /// and index 3 holds "X".
        /// </summary>
        private string[] Button_State = new string[4];
        /// <summary>
        /// Last game timer value; TimeUpdate uses it to resend "Acquire" shortly after the timer
        /// passes 2.
        /// </summary>
        private float gameTime;
        /// <summary>
        /// Set by RudderHeight. A value of 36 or more switches yaw to the second set of ranges
        /// (SettingValue[3..5]) and makes TrimClick save into YawCenter2 instead of YawCenter.
        /// </summary>
        private float Altitude;
        /// <summary>
        /// Copy of Settings.CenterYaw on the 0–100 indicator scale. middleValue2 is the same point
        /// on the -1..1 scale set by the YAW slider bounds, and it splits the yaw mapping into two
        /// halves.
        /// </summary>
        private float middleValue;
        private float middleValue2;
        private float deadZone;
        private float MinYaw; // Some Altitude based adjustments, so it becomes variable
        private float MaxYaw;
        private float CenterYaw;
        /// <summary>
        /// Latest value from data-ref event 58; it is stored as the yaw center when a TrimClick
        /// command arrives.
        /// </summary>
        private float DriftValue;
        private float ParkingBrakeValue;
        /// <summary>
        /// Set from the int status of RudderUI. Only a value of 1 lets the Handle methods update
        /// indicator texts, progress bars and min/max tracking.
        /// </summary>
        private float isUIOn;

        private float yawMidValue;
        private int calibratedYawValue;
        private int yawValue;
        private double yawMinGameValue;
        private double yawMaxGameValue;
        private double filtered;

        private float[] XValue = new float[2];
        /// <summary>
        /// YValue[1] holds the current yaw position on the -1..1 slider scale.
        /// </summary>
        private float[] YValue = new float[3];
        private float[] ZValue = new float[2];

        /// <summary>
        /// Starts from Settings.YawReverse; ReceiveCommand2 replaces it when a "YawReverse" command
        /// arrives.
        /// </summary>
        private float YawReverseValue = Settings.Default.YawReverse;

        /// <summary>
        /// Yaw ranges on a 0–100 scale. Slots 0–2 are min, max and center below altitude 36, and
        /// slots 3–5 are the same for 36 and above. OnDeviceConnected and every yaw sample reload
        /// all six from Settings, so these literals hold only until then.
        /// </summary>
        private float[] SettingValue = new float[]
        {
            -1.3f,
            1f,
            0f,
            -0.1f,
            0.198f,
            0.026f
        };

        // Adaptive EMA filters: larger jumps between samples are followed faster
        private readonly AdaptiveEmaFilter RudderFilter = new AdaptiveEmaFilter("Rudder",
            threshold1: 2f,      // < 2 units (ultra-slow approach)
            threshold2: 10f,         // 2-10 units (slow approach)
            threshold3: 50f,        // 10-50 units (medium approach)
            alpha1: 0.03f,    // < 2 units
            alpha2: 0.1f,         // 2-10 units
            alpha3: 0.25f,      // 10-50 units
            alpha4: 0.6f);        // >= 50 units

        /// <summary>
        /// Same thresholds and alphas as RudderFilter, applied to the left brake's hardware
        /// reading.
        /// </summary>
        private readonly AdaptiveEmaFilter LeftBrakeFilter = new AdaptiveEmaFilter("Left Brake",
            threshold1: 2f,
            threshold2: 10f,
            threshold3: 50f,
            alpha1: 0.03f,
            alpha2: 0.1f,
            alpha3: 0.25f,
            alpha4: 0.6f);

        private readonly AdaptiveEmaFilter RightBrakeFilter = new AdaptiveEmaFilter("Right Brake",
            threshold1: 2f,       // < 2 units (ultra-slow approach)
            threshold2: 10f,          // 2-10 units (slow approach)
            threshold3: 50f,         // 10-50 units (medium approach)
            alpha1: 0.03f,     // 3% influence when < 2
            alpha2: 0.1f,          // 10% influence for 2-10
            alpha3: 0.25f,       // 25% influence for 10-50
            alpha4: 0.6f);         // 60% influence for >= 50

        /// <summary>
        /// Subscribes to the device events first and then runs the matching handler once for the
        /// current state. A device that already has a port is opened at once, and one without a
        /// port starts in the disconnected state.
        /// </summary>
        public RUD_STD(Device device, MainWindow mainWindow) : base(device.COMPort)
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
        /// Opens the port, asks the device to start sending, and loads the six yaw ranges and the
        /// center. Handlers are attached here with += and detached in OnDeviceDisconnected with -=,
        /// so the two calls need to alternate for each handler to stay attached only once.
        /// </summary>
        private void OnDeviceConnected(string comPort)
        {
            ReinitializePort(comPort);
            SendCommandToPort("Acquire");
            SettingValue[0] = Settings.Default.YawMin;
            SettingValue[1] = Settings.Default.YawMax;
            SettingValue[2] = Settings.Default.YawCenter;
            SettingValue[3] = Settings.Default.YawMin2;
            SettingValue[4] = Settings.Default.YawMax2;
            SettingValue[5] = Settings.Default.YawCenter2;
            middleValue = Settings.Default.CenterYaw;
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            CommandBridge.RegisterDatarefEvent(56, ParkingBrakeBatchUpdate);
            CommandBridge.RegisterDatarefEvent(57, RudderHeight);
            CommandBridge.RegisterDatarefEvent(58, RudderYaw);
            CommandBridge.CommandReceived22 += ReceiveCommand;
            CommandBridge.RudderYawSetting += ReceiveCommand2;
            // OverrideToe is 1 while connected. ParkingBrakeBatchUpdate sets it to 0 while the
            // parking brake value is 1 and back to 1 when it changes.
            SetDataRefManager.Instance.SetDataRefValue("OverrideToe", 1);
            CommandBridge.RudderHCReceive += RudderHC;
            CommandBridge.RudderUI += UIStatus;
            DeviceStateManager.Update("RUD", State.Connected);
            CommandBridge.SwapToeBrakes += ToeSwap;
        }

        /// <summary>
        /// Reverses the subscriptions made in OnDeviceConnected, reports the device as disconnected
        /// and closes the port. It also runs from the constructor when no port is set; there, the
        /// -= removals of event handlers that were never added have no effect.
        /// </summary>
        private void OnDeviceDisconnected()
        {
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            CommandBridge.UnregisterDatarefEvent(56, ParkingBrakeBatchUpdate);
            CommandBridge.UnregisterDatarefEvent(57, RudderHeight);
            CommandBridge.UnregisterDatarefEvent(58, RudderYaw);
            CommandBridge.CommandReceived22 -= ReceiveCommand;
            CommandBridge.RudderYawSetting -= ReceiveCommand2;
            CommandBridge.RudderHCReceive -= RudderHC;
            CommandBridge.SwapToeBrakes -= ToeSwap;
            CommandBridge.RudderUI -= UIStatus;
            DeviceStateManager.Update("RUD", State.Disconnected);
            ClosePort();
        }

        private void UIStatus(int status)
        {
            isUIOn = status;
        }
        public void ReceiveCommand(string name, float command)
        {
        }

        /// <summary>
        /// Stores yaw range commands by name into SettingValue slots. "YawMax2" sets slot 3 to the
        /// value and slot 4 to its negation, so 20 gives 20 and -20. A name that matches no branch
        /// is ignored.
        /// </summary>
        public void ReceiveCommand2(string name, float command)
        {
            if (name == "YawMax1")
            {
                SettingValue[0] = command;
            }
            else if (name == "YawMin1")
            {
                SettingValue[1] = command;
            }
            else if (name == "YawMCenter1")
            {
                SettingValue[2] = command;
            }
            else if (name == "YawMax2")
            {
                SettingValue[3] = command;
                SettingValue[4] = -command;
            }
            else if (name == "YawMCenter2")
            {
                SettingValue[5] = command;
            }
            else if (name == "YawReverse")
            {
                YawReverseValue = command;
            }
            else if (name == "TrimClick" && command == 1) // Keeps track on what the 737 IRS / OIP have set for Centering, so on app restart, we can keep this value.
            {
                if (Altitude >= 36) // INPUT For graphs 36.1 / 36.3
                {
                    Settings.Default.YawCenter2 = DriftValue; // INPUT For graphs 36.1 / 36.3

                }
                else
                {
                    Settings.Default.YawCenter = DriftValue; // INPUT For graphs 36.1 / 36.3
                }
                // Persists the center before replying with TrimClick 0. The saved value is loaded
                // back into SettingValue[2] or [5] on connect and on each yaw sample.
                Settings.Default.Save();
                CommandBridge.RudderYawSettingSend("TrimClick", 0);
            }
        }

        /// <summary>
        /// Clears the tracked extremes and zeroes the six min/max values, both in RudderData and in
        /// the DeviceData display fields. Tracking then starts again from the next samples taken
        /// while the UI is on.
        /// </summary>
        private void RudderHC(int value)
        {
            MinMaxTracker.Reset();
            RudderData.LeftBrakeMaxSetting = 0;
            RudderData.LeftBrakeMinSetting = 0;
            RudderData.RightBrakeMaxSetting = 0;
            RudderData.RightBrakeMinSetting = 0;
            RudderData.MaxSetting = 0;
            RudderData.MinSetting = 0;
            DeviceData.Instance.YawMinText = RudderData.MinSetting;
            DeviceData.Instance.YawMaxText = RudderData.MaxSetting;
            DeviceData.Instance.LeftBrakeMinText = RudderData.LeftBrakeMinSetting;
            DeviceData.Instance.LeftBrakeMaxText = RudderData.LeftBrakeMaxSetting;
            DeviceData.Instance.RightBrakeMinText = RudderData.RightBrakeMinSetting;
            DeviceData.Instance.RightBrakeMaxText = RudderData.RightBrakeMaxSetting;
        }

        private void RudderHeight(double value)
        {
            Altitude = (float)value;
        }

        private void RudderYaw(double value)
        {
            DriftValue = (float)value;
        }

        /// <summary>
        /// Resends "Acquire" on every timer update that falls strictly between 2 and 2.3. Several
        /// updates inside that window each send it again.
        /// </summary>
        private void TimeUpdate(double value)
        {
            gameTime = (float)value;
            if (gameTime > 2 && gameTime < 2.3f)
            {
                SendCommandToPort("Acquire");
            }
        }

        /// <summary>
        /// A value of exactly 1 writes fixed brake values of 0.9, centers yaw and sets OverrideToe
        /// to 0. Any other value restores OverrideToe to 1 and zeroes both brakes. Handle_X_Axis
        /// and Handle_Z_Axis write RudderLeft and RudderRight again on their next samples.
        /// </summary>
        private void ParkingBrakeBatchUpdate(double value)
        {
            ParkingBrakeValue = (float)value;
            if (ParkingBrakeValue == 1)
            {
                SetDataRefManager.Instance.SetDataRefValue("RudderLeft", 0.9f);
                SetDataRefManager.Instance.SetDataRefValue("RudderHead", 0);
                SetDataRefManager.Instance.SetDataRefValue("RudderRight", 0.9f);
                SetDataRefManager.Instance.SetDataRefValue("OverrideToe", 0);
            }
            else
            {
                SetDataRefManager.Instance.SetDataRefValue("OverrideToe", 1);
                SetDataRefManager.Instance.SetDataRefValue("RudderLeft", 0);
                SetDataRefManager.Instance.SetDataRefValue("RudderRight", 0);
            }
        }
        
        /// <summary>
        /// Any value other than 1 stores 0. ProcessMessage reads Settings.ToeSwap on every message,
        /// so the swap applies from the next sample.
        /// </summary>
        private void ToeSwap(int value)
        {
            if (value == 1)
            {
                Settings.Default.ToeSwap = 1;
            }
            else
            {
                Settings.Default.ToeSwap = 0;
            }
            Settings.Default.Save();
        }
        
        /// <summary>
        /// Parses one JSON message and keeps the last non-blank text for each axis. It then runs
        /// yaw first, followed by the two brakes in the pairing chosen by Settings.ToeSwap.
        /// </summary>
        protected override void ProcessMessage(string message)
        {
            void UpdateButtonState(int index, JObject jsonData, string key)
            {
                Button_State[index] = !string.IsNullOrWhiteSpace(jsonData[key]?.ToString()) ? jsonData[key].ToString() : Button_State[index];
            }
            try
            {
                JObject jsonData = JObject.Parse(message);

                UpdateButtonState(1, jsonData, "Z");
                UpdateButtonState(3, jsonData, "X");
                UpdateButtonState(2, jsonData, "Y");

                Handle_Y_Axis(Button_State[2]);
                // With ToeSwap 0, key "X" drives the right brake (Handle_Z_Axis) and key "Z"
                // drives the left brake (Handle_X_Axis); ToeSwap 1 swaps them.
                if (Settings.Default.ToeSwap == 0)
                {
                    Handle_Z_Axis(Button_State[3]);
                    Handle_X_Axis(Button_State[1]);
                }
                else
                {
                    Handle_Z_Axis(Button_State[1]);
                    Handle_X_Axis(Button_State[3]);
                }
            }
            catch (JsonReaderException)
            {
            }
        }

        /// <summary>
        /// Left brake: the hardware reading is filtered, scaled from 0–4096 to 0–100 and shown in
        /// the UI when it is on. It is then mapped through the saved LeftBrakeMin/Max to 0..1,
        /// clamped, passed through the curve and written to RudderLeft.
        /// </summary>
        private void Handle_X_Axis(string direction)
        {
            RudderData.LeftBrakeHardwareValue = (float)Convert.ToDouble(direction);
            float filteredLeftBrake = LeftBrakeFilter.Filter(RudderData.LeftBrakeHardwareValue);
            RudderData.LeftBrakeRawValue = mapValue(filteredLeftBrake, 0f, 4096f, 0f, 100f);
            // Calibration receivers get the unfiltered reading truncated to int, while every step
            // below uses the filtered value.
            CommandBridge.InFlightCalibrationSet("Rudder", "Left", (int)RudderData.LeftBrakeHardwareValue);
            CommandBridge.RudderCalibrationValueSend("Left", (int)RudderData.LeftBrakeHardwareValue);
            if (isUIOn == 1)
            {
                DeviceData.Instance.IndicatorLeftBrakeText = RudderData.LeftBrakeRawValue;

                RudderData.LeftBrakeMaxSetting = MinMaxTracker.UpdateMax("Left", RudderData.LeftBrakeRawValue);
                DeviceData.Instance.LeftBrakeMaxText = RudderData.LeftBrakeMaxSetting;
                RudderData.LeftBrakeMinSetting = MinMaxTracker.UpdateMin("Left", RudderData.LeftBrakeRawValue);
                DeviceData.Instance.LeftBrakeMinText = RudderData.LeftBrakeMinSetting;

                // The indicator is split at 50: above 50 fills the right bar, and 51 or below
                // fills the left bar, so readings between 50 and 51 set both. When calibrated, the
                // tracked max or min replaces the fixed endpoint.
                if (DeviceData.Instance.IndicatorLeftBrakeText > 50)
                {
                    if (Settings.Default.RudderCalibrated == 1)
                    {
                        DeviceData.Instance.LeftBrakeRightPBar = mapValue(DeviceData.Instance.IndicatorLeftBrakeText, 50f, RudderData.LeftBrakeMaxSetting, 0f, 100f);
                    }
                    else
                    {
                        DeviceData.Instance.LeftBrakeRightPBar = mapValue(DeviceData.Instance.IndicatorLeftBrakeText, 50f, 100f, 0f, 100f);
                    }
                }
                else
                {
                    DeviceData.Instance.LeftBrakeRightPBar = 0f;
                }

                if (DeviceData.Instance.IndicatorLeftBrakeText <= 51)
                {
                    if (Settings.Default.RudderCalibrated == 1)
                    {
                        DeviceData.Instance.LeftBrakeLeftPBar = mapValue(DeviceData.Instance.IndicatorLeftBrakeText, 50f, DeviceData.Instance.LeftBrakeMinText, 100f, 0f);
                    }
                    else
                    {
                        DeviceData.Instance.LeftBrakeLeftPBar = mapValue(DeviceData.Instance.IndicatorLeftBrakeText, 0f, 50f, 100f, 0f);
                    }
                }
                else
                {
                    DeviceData.Instance.LeftBrakeLeftPBar = 0f;
                }
            }
            // SwapBrakesValue reverses the source range, which flips the pedal direction. With
            // LeftBrakeMin 10 and LeftBrakeMax 90, a reading of 30 maps to 0.25 normally and to
            // 0.75 when swapped.
            if (Settings.Default.SwapBrakesValue == 0)
            {
                RudderData.LeftBrakeFinal = mapValue(RudderData.LeftBrakeRawValue, Settings.Default.LeftBrakeMin, Settings.Default.LeftBrakeMax, 0f, 1f);
            }
            else
            {
                RudderData.LeftBrakeFinal = mapValue(RudderData.LeftBrakeRawValue, Settings.Default.LeftBrakeMax, Settings.Default.LeftBrakeMin, 0f, 1f);
            }
            // Readings outside the saved min/max fall outside 0..1 and are clamped here.
            if (RudderData.LeftBrakeFinal > 1)
            {
                RudderData.LeftBrakeFinal = 1f;
            }
            if (RudderData.LeftBrakeFinal < 0)
            {
                RudderData.LeftBrakeFinal = 0f;
            }

            // Apply calibrated dead zone curve (center/edge/curvature for left brake)
            float leftBrakeAsCurveRaw = mapValue(RudderData.LeftBrakeFinal, 0f, 1f, -16383f, 16383f);
            // The 0..1 brake value is spread over -16383..16383 for the curve, so no brake is
            // -16383 and full brake is 16383. The result is then mapped back to 0..1.
            int curvedLeftBrakeRaw = ApplyAxisCurve("Left", (int)leftBrakeAsCurveRaw);
            float curvedLeftBrakeValue = mapValue(curvedLeftBrakeRaw, -16383f, 16383f, 0f, 1f);
            SetDataRefManager.Instance.SetDataRefValue("RudderLeft", curvedLeftBrakeValue);
        }


        /// <summary>
        /// Yaw: filters the reading and scales it to 0–100 like the brakes, then updates the UI. It
        /// picks the min/max/center set by altitude, maps the reading around the center point,
        /// clamps it to -1..1, applies the yaw curve and writes RudderHead.
        /// </summary>
        private void Handle_Y_Axis(string direction)
        {
            RudderData.HardwareValue = (float)Convert.ToDouble(direction);
            double filteredRudder = RudderFilter.Filter(RudderData.HardwareValue);
            RudderData.RawValue = mapValue((float)filteredRudder, 0f, 4096f, 0f, 100f);
            
            CommandBridge.InFlightCalibrationSet("Rudder", "Yaw", (int)RudderData.HardwareValue);
            CommandBridge.RudderCalibrationValueSend("Yaw", (int)RudderData.HardwareValue);
            
            if (isUIOn == 1)
            {
                DeviceData.Instance.YawIndicatorText = RudderData.RawValue;
                RudderData.MaxSetting = MinMaxTracker.UpdateMax("Yaw", DeviceData.Instance.YawIndicatorText);
                DeviceData.Instance.YawMaxText = RudderData.MaxSetting;
                RudderData.MinSetting = MinMaxTracker.UpdateMin("Yaw", DeviceData.Instance.YawIndicatorText);
                DeviceData.Instance.YawMinText = RudderData.MinSetting;
                // The yaw bars split at Settings.CenterYaw rather than 50. When calibrated, the
                // upper end of each bar is the GroundRightSLider or GroundLeftSLider value instead
                // of 100.
                if (DeviceData.Instance.YawIndicatorText > Settings.Default.CenterYaw)
                {
                    if (Settings.Default.RudderCalibrated == 1)
                    {
                        DeviceData.Instance.YawRightPBar = mapValue(DeviceData.Instance.YawIndicatorText, Settings.Default.CenterYaw, DeviceData.Instance.YawMaxText, 0f, DeviceData.Instance.GroundRightSLider);
                    }
                    else
                    {
                        DeviceData.Instance.YawRightPBar = mapValue(DeviceData.Instance.YawIndicatorText, Settings.Default.CenterYaw, 100f, 0f, 100f);
                    }
                }
                else
                {
                    DeviceData.Instance.YawRightPBar = 0f;
                }
                if (DeviceData.Instance.YawIndicatorText <= Settings.Default.CenterYaw)
                {
                    if (Settings.Default.RudderCalibrated == 1)
                    {
                        DeviceData.Instance.YawLeftPBar = mapValue(DeviceData.Instance.YawIndicatorText, Settings.Default.CenterYaw, DeviceData.Instance.YawMinText, 0f, DeviceData.Instance.GroundLeftSLider);
                    }
                    else
                    {
                        DeviceData.Instance.YawLeftPBar = mapValue(DeviceData.Instance.YawIndicatorText, 0f, Settings.Default.CenterYaw, 100f, 0f);
                    }
                }
                else
                {
                    DeviceData.Instance.YawLeftPBar = 0f;
                }
            }
            // All six ranges and the center are reloaded from Settings on every sample, so a value
            // saved elsewhere takes effect on the next message.
            SettingValue[0] = Settings.Default.YawMin;
            SettingValue[1] = Settings.Default.YawMax;
            SettingValue[2] = Settings.Default.YawCenter;
            SettingValue[3] = Settings.Default.YawMin2;
            SettingValue[4] = Settings.Default.YawMax2;
            SettingValue[5] = Settings.Default.YawCenter2;
            middleValue = Settings.Default.CenterYaw;
            if (Altitude >= 36)
            {
                MinYaw = SettingValue[3]; // INPUT For graph 36.1 / 36.3
                MaxYaw = SettingValue[4]; // INPUT For graph 36.1 / 36.3
                CenterYaw = SettingValue[5]; // INPUT For graph 36.1 / 36.3
            }
            else
            {
                MinYaw = SettingValue[0];  // INPUT For graph
                MaxYaw = SettingValue[1]; // INPUT For graph
                CenterYaw = SettingValue[2]; // INPUT For graph. A correction made by 737 IRS/OIP.
            }

            // Min becomes 0..-1, max 0..1 and center -1..1 from their 0–100 settings: min 100, max
            // 100 and center 50 give -1, 1 and 0.
            MinYaw = mapValue(MinYaw, 0, 100, 0, -1);
            MaxYaw = mapValue(MaxYaw, 0, 100, 0, 1);
            CenterYaw = mapValue(CenterYaw, 0, 100, -1, 1);
            // The reading and the center point are both placed on -1..1 using the same YAW slider
            // bounds, so they share one scale.
            YValue[1] = mapValue(RudderData.RawValue, Settings.Default.YAWSliderMappedA, Settings.Default.YAWSliderMappedB, -1, 1);
            middleValue2 = mapValue(middleValue, Settings.Default.YAWSliderMappedA, Settings.Default.YAWSliderMappedB, -1, 1);
            // The two halves are mapped separately. The span from -1 to middleValue2 goes to
            // MinYaw..CenterYaw, and the span from middleValue2 to 1 goes to CenterYaw..MaxYaw.
            // This keeps the pedal's rest position on CenterYaw even when middleValue2 is not 0.
            if (YValue[1] < middleValue2) // INPUT dead zone inverted compensation.
            {
                RudderData.FinalValue = mapValue(YValue[1], -1, middleValue2, MinYaw, CenterYaw);
            }
            else
            {
                RudderData.FinalValue = mapValue(YValue[1], middleValue2, 1, CenterYaw, MaxYaw);
            }

            // Readings beyond the slider bounds can exceed ±1 and are clamped here.
            if (RudderData.FinalValue >= 1)
            {
                RudderData.FinalValue = 1;
            }
            if (RudderData.FinalValue <= -1)
            {
                RudderData.FinalValue = -1;
            }

            // Apply calibrated dead zone curve (center/edge/curvature for yaw)
            float yawAsCurveRaw = mapValue(RudderData.FinalValue, -1f, 1f, -16383f, 16383f);
            // Yaw uses the full -16383..16383 range, so a yaw value of 0 sits at the center of the
            // curve input.
            int curvedYawRaw = ApplyAxisCurve("Yaw", (int)yawAsCurveRaw);
            float curvedYawValue = mapValue(curvedYawRaw, -16383f, 16383f, -1f, 1f);
            SetDataRefManager.Instance.SetDataRefValue("RudderHead", curvedYawValue);
        }

        /// <summary>
        /// Right brake: the same steps as Handle_X_Axis, except that the hardware range passed is
        /// 0–4095 and the curve comes from ApplySavedCurve in unipolar mode.
        /// </summary>
        private void Handle_Z_Axis(string direction)
        {
            RudderData.RightBrakeHardwareValue = (float)Convert.ToDouble(direction);
            float filteredRightBrake = RightBrakeFilter.Filter(RudderData.RightBrakeHardwareValue);
            RudderData.RightBrakeRawValue = mapValue(filteredRightBrake, 0f, 4095f, 0f, 100f);
            CommandBridge.InFlightCalibrationSet("Rudder", "Right", (int)RudderData.RightBrakeHardwareValue);
            CommandBridge.RudderCalibrationValueSend("Right", (int)RudderData.RightBrakeHardwareValue);
            if (isUIOn == 1)
            {
                DeviceData.Instance.IndicatorRightBrakeText = RudderData.RightBrakeRawValue;
                RudderData.RightBrakeMaxSetting = MinMaxTracker.UpdateMax("Right", DeviceData.Instance.IndicatorRightBrakeText);
                DeviceData.Instance.RightBrakeMaxText = RudderData.RightBrakeMaxSetting;
                RudderData.RightBrakeMinSetting = MinMaxTracker.UpdateMin("Right", DeviceData.Instance.IndicatorRightBrakeText);
                DeviceData.Instance.RightBrakeMinText = RudderData.RightBrakeMinSetting;
                if (DeviceData.Instance.IndicatorRightBrakeText > 50)
                {
                    if (Settings.Default.RudderCalibrated == 1)
                    {
                        DeviceData.Instance.RightBrakeRightPBar = mapValue(DeviceData.Instance.IndicatorRightBrakeText, 50f, DeviceData.Instance.RightBrakeMaxText, 0f, 100f);
                    }
                    else
                    {
                        DeviceData.Instance.RightBrakeRightPBar = mapValue(DeviceData.Instance.IndicatorRightBrakeText, 50f, 100f, 0f, 100f);
                    }
                }
                else
                {
                    DeviceData.Instance.RightBrakeRightPBar = 0f;
                }
                if (DeviceData.Instance.IndicatorRightBrakeText <= 51)
                {
                    if (Settings.Default.RudderCalibrated == 1)
                    {
                        DeviceData.Instance.RightBrakeLeftPBar = mapValue(DeviceData.Instance.IndicatorRightBrakeText, 50f, DeviceData.Instance.RightBrakeMinText, 0f, 100f);
                    }
                    else
                    {
                        DeviceData.Instance.RightBrakeLeftPBar = mapValue(DeviceData.Instance.IndicatorRightBrakeText, 0f, 50f, 100f, 0f);
                    }
                }
                else
                {
                    DeviceData.Instance.RightBrakeLeftPBar = 0f;
                }
            }
            if (Settings.Default.SwapBrakesValue == 0)
            {
                RudderData.RightBrakeFinal = mapValue(RudderData.RightBrakeRawValue, Settings.Default.RightBrakeMin, Settings.Default.RightBrakeMax, 0f, 1f);
            }
            else
            {
                RudderData.RightBrakeFinal = mapValue(RudderData.RightBrakeRawValue, Settings.Default.RightBrakeMax, Settings.Default.RightBrakeMin, 0f, 1f);
            }
            if (RudderData.RightBrakeFinal > 1)
            {
                RudderData.RightBrakeFinal = 1f;
            }
            if (RudderData.RightBrakeFinal < 0)
            {
                RudderData.RightBrakeFinal = 0f;
            }

            // Apply calibrated dead zone curve (center/edge/curvature for right brake)
            float rightBrakeAsCurveRaw = mapValue(RudderData.RightBrakeFinal, 0f, 1f, -16383f, 16383f);
            // Uses lowercase "right"; ApplySavedCurve returns the value unchanged for names it
            // does not know.
            int curvedRightBrakeRaw = ApplySavedCurve("right", (int)rightBrakeAsCurveRaw, unipolar: true);
            float curvedRightBrakeValue = mapValue(curvedRightBrakeRaw, -16383f, 16383f, 0f, 1f);
            SetDataRefManager.Instance.SetDataRefValue("RudderRight", curvedRightBrakeValue);
        }


        /// <summary>
        /// Adaptive exponential moving average: the larger the jump from the last filtered value,
        /// the larger the share of the new input that is taken over.
        /// </summary>
        public double Filter(double input)
        {

            double delta = input - filtered;

            // Cheap absolute value for delta
            if (delta < 0) delta = -delta;

            // A delta exactly on a boundary falls into the upper band: a delta of exactly 2 uses
            // 0.1, and exactly 50 uses 0.6.
            double alpha;
            if (delta < 2)
            {
                alpha = 0.03;          // very slow approach
            }
            else if (delta < 10)
            {
                alpha = 0.1;           // slow approach
            }
            else if (delta < 50)
            {
                alpha = 0.25;           // medium approach
            }
            else
            {
                alpha = 0.6;           // fast approach
            }

            // Starting from filtered = 0, an input of 100 gives delta 100, alpha 0.6 and result
            // 60. A second 100 gives delta 40, alpha 0.25 and result 70, and a third gives 77.5.
            // This state lives in the class's own filtered field, separate from the
            // AdaptiveEmaFilter instances.
            filtered += (input - filtered) * alpha;
            return filtered;
        }

        /// <summary>
        /// Applies dead zone curve transformation using calibrated center/edge/curvature values for the specified axis.
        /// The value is returned unchanged when no curve has been saved for the axis.
        /// </summary>
        private static int ApplyAxisCurve(string axis, int rawValue)
        {
            var settings = Settings.Default;
            double center, edge, curvature;

            // Any axis name other than "Yaw" or "Left" uses the right-brake settings.
            if (axis == "Yaw")
            {
                center = settings.RudYawCenterDeadzone;
                edge = settings.RudYawEdgeDeadzone;
                curvature = settings.RudYawCurvature;
            }
            else if (axis == "Left")
            {
                center = settings.RudLeftCenterDeadzone;
                edge = settings.RudLeftEdgeDeadzone;
                curvature = settings.RudLeftCurvature;
            }
            else  // Right
            {
                center = settings.RudRightCenterDeadzone;
                edge = settings.RudRightEdgeDeadzone;
                curvature = settings.RudRightCurvature;
            }

            // Return early with no curve if defaults are zero
            if (center == 0.0 && edge == 0.0 && curvature == 0.0)
                return rawValue;

            // Reached only when at least one of the three settings is non-zero; center and edge
            // are passed as percentages.
            return AxisCurveSettings.ApplyCurveToRaw(
                rawValue: rawValue,
                centerDZPct: center,
                edgeDZPct: edge,
                curvatureRaw: curvature);
        }
        /// <summary>
        /// Applies saved dead zone curve (center/edge/curvature) from user settings for the specified rudder axis.
        /// </summary>
        /// <param name="axis">The rudder axis: "yaw", "left", or "right".</param>
        /// <param name="rawValue">Raw input value to transform.</param>
        /// <param name="unipolar">Whether the axis is unipolar (brakes) rather than bipolar (yaw).</param>
        /// <returns>Transformed value with dead zone correction applied.</returns>
        private static int ApplySavedCurve(string axis, int rawValue, bool unipolar)
        {
            var settings = Settings.Default;
            double center, edge, curvature;

            // Axis names are lowercase and matched exactly. Unlike ApplyAxisCurve, there is no
            // all-zero shortcut, so zero settings still go through RudderAxisCurveSettings.
            switch (axis)
            {
                case "yaw":
                    center = settings.RudYawCenterDeadzone;
                    edge = settings.RudYawEdgeDeadzone;
                    curvature = settings.RudYawCurvature;
                    break;
                case "left":
                    center = settings.RudLeftCenterDeadzone;
                    edge = settings.RudLeftEdgeDeadzone;
                    curvature = settings.RudLeftCurvature;
                    break;
                case "right":
                    center = settings.RudRightCenterDeadzone;
                    edge = settings.RudRightEdgeDeadzone;
                    curvature = settings.RudRightCurvature;
                    break;
                default:
                    return rawValue; // Invalid axis, return unchanged
            }

            // unipolar is passed through as given; Handle_Z_Axis sets it to true for the brake.
            return RudderAxisCurveSettings.ApplyCurveToRaw(
                rawValue: rawValue,
                centerDZ: center,
                edgeDZ: edge,
                curvature: curvature,
                unipolar: unipolar);
        }

        /// <summary>
        /// Linear map: MapRange(1024, 0, 4096, 0, 100) is 25. Inputs outside the source range
        /// extrapolate beyond the output range. Equal inputMin and inputMax divide by zero, which
        /// gives infinity or NaN in double arithmetic.
        /// </summary>
        private static double MapRange(double input, double inputMin, double inputMax, double outputMin, double outputMax)
        {
            return outputMin + (input - inputMin) * (outputMax - outputMin) / (inputMax - inputMin);
        }
    }
}
