/*
 * Reads throttle and mixture lever positions from a serial device as JSON and forwards them to the
 * simulator. Each message feeds both axis handlers. Each handler rescales the raw reading against
 * calibration limits from the application settings, publishes a 0–100 percentage and running
 * extremes to DeviceData, and writes the rescaled value to a dataref. The device's connect and
 * disconnect events open or close the port and subscribe the game-timer feed, which re-requests
 * state early in a session.
 */
using RenneRia.DeviceSettings;
using RenneRia.Utilities;
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Text.Json;

namespace RenneRia
{
    public class THR_VER : BaseSerialHandler
    {
        private readonly Device _device;
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Keeps running extremes per key, here "Throttle" and "Mixture".
        /// </summary>
        readonly MaxMinMonitor MinMaxTracker= new();

        private float thrValue;
        private float mixValue;
        float gameTime;
        
        string[] Button_State = new string[3];
        float[] XValue = new float[2];
        float[] YValue = new float[2];
        float[] Min1 = new float[3];
        float[] Max1 = new float[3];

        // Constructors
        public THR_VER(Device device, MainWindow mainWindow) : base(device.COMPort)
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

        /// <summary>
        /// Unlike the panel handler, this subscribes to the timer before reopening the port.
        /// </summary>
        void OnDeviceConnected(string comPort)
        {
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            ReinitializePort(comPort);
            SendCommandToPort("Acquire");
            DeviceStateManager.Update("THR", State.Connected);
        }

        void OnDeviceDisconnected()
        {
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            DeviceStateManager.Update("THR", State.Disconnected);
            ClosePort();
        }

        private void TimeUpdate(double value)
        {
            gameTime = (float)value;
            // Every timer update strictly between 2 and 2.3 requests the device state again.
            if (gameTime > 2 && gameTime < 2.3) {SendCommandToPort("Acquire");}
        }

        protected override void ProcessMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return;

            try
            {
                JObject json = JObject.Parse(message);
                Button_State[1] = json["Y"]?.ToString();
                Handle_X_Axis(Button_State[1]);

                Button_State[2] = json["X"]?.ToString();
                Handle_Y_Axis(Button_State[2]);
            }
            catch (JsonReaderException)
            {
            }
        }

        void Handle_X_Axis(string direction)
        {
            // The settings hold calibration limits in the 0–100 range. They are passed to mapValue
            // with a 0–4095 target so that they match the raw units, and they are reread on every
            // message.
            Min1[0] = mapValue(Properties.Settings.Default.ThrottleMin, 0, 100, 0, 4095);
            Max1[0] = mapValue(Properties.Settings.Default.ThrottleMax, 0, 100, 0, 4095);
            XValue[0] = (float)Convert.ToDouble(direction);
            // The target range runs from 1 to 0, so the calibrated Min limit is paired with 1 and
            // Max with 0 before the value reaches the dataref.
            XValue[1] = mapValue(XValue[0], Min1[0], Max1[0], 1, 0);
            thrValue = mapValue(XValue[0], 0, 4095, 0, 100);
            DeviceData.Instance.ThrottleValue = thrValue;
            CommandBridge.ThrottleCalibrationValueSend("Throttle", (int)XValue[0]);
            // The extremes are tracked on the 0–100 value, not on the raw reading or the dataref
            // value.
            DeviceData.Instance.MaxThrottle = MinMaxTracker.UpdateMax("Throttle", thrValue);
            DeviceData.Instance.MinThrottle = MinMaxTracker.UpdateMin("Throttle", thrValue);
            SetDataRefManager.Instance.SetDataRefValue("Throttlelvl", XValue[1]);
        }

        void Handle_Y_Axis(string direction)
        {
            // Mixture follows the same pipeline as throttle, using its own settings and the index
            // 1 slots of the limit arrays.
            Min1[1] = mapValue(Properties.Settings.Default.MixtureMin, 0, 100, 0, 4095);
            Max1[1] = mapValue(Properties.Settings.Default.MixtureMax, 0, 100, 0, 4095);
            YValue[0] = (float)Convert.ToDouble(direction);
            YValue[1] = mapValue(YValue[0],Min1[1], Max1[1], 1, 0);
            mixValue = mapValue(YValue[0], 0, 4095, 0, 100);
            DeviceData.Instance.MixtureValue = mixValue;
            CommandBridge.ThrottleCalibrationValueSend("Mixture", (int)YValue[0]);
            DeviceData.Instance.MaxMixture = MinMaxTracker.UpdateMax("Mixture", mixValue);
            DeviceData.Instance.MinMixture = MinMaxTracker.UpdateMin("Mixture", mixValue);
            SetDataRefManager.Instance.SetDataRefValue("Mixturelvl", YValue[1]);

        }
    }
}
