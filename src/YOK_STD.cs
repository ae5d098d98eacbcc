/*
 * Reads a yoke over a serial port and turns its JSON messages into simulator roll and pitch inputs
 * and button commands. Each X or Y count (0..4095) is scaled to a 0..100 percentage and, when the
 * UI is on, shown with running min and max. It is then normalised with the user's slider range,
 * split around the calibrated center onto the min, center and max limits, clamped, run through the
 * axis curve, and written to YokeRoll or YokePitch. Limits are re-read from settings on every
 * reading, so settings changes take effect on the next message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneRia.DeviceProfile;
using RenneRia.DeviceSettings;
using RenneRia.DeviceSettings.Devices;
using RenneRia.Utilities;
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Forms;
using System.IO.Ports;
using static System.Net.Mime.MediaTypeNames;

namespace RenneRia
{
    public class YOK_STD : BaseSerialHandler
    {
        private readonly Device _device;
        private readonly MainWindow _mainWindow;
        private readonly Piping _piping;

        /// <summary>
        /// Static, so every yoke handler shares the observed extremes, and YokeHCSend clears them
        /// for all of them.
        /// </summary>
        public static MaxMinMonitor MinMaxTracker { get; } = new MaxMinMonitor();
        /// <summary>
        /// XValue and YValue use index 0 for the raw count, 1 for the slider-normalised value and 2
        /// for the center-split value. ButtonState slots 1, 2 and 3 hold the last X, Y and button
        /// strings.
        /// </summary>
        private readonly YokeSettings YokeData = new YokeSettings();

        private String Button_Name;
        private String[] Button_State = new string[4];
        private float yroll;
        private float ypitch;
        private float gameTime;
        private float[] XValue = new float[3];
        private float[] YValue = new float[3];        
        private float[] Reverse = new float[] { 0, 4095 };        
        private float middle1;
        private float[] Min1 = new float[3];
        private float[] Max1 = new float[3];
        private float middleValue;
        private float middleValue2;
        private float deadZone;        
        private float deadZoneFactor = 0.25f;
        private float RollMax;
        private float RollMin;
        private float RollCenter;
        private float PitchMax;
        private float PitchMin;
        private float PitchCenter;
        private float XplaneRoll;
        private float XplanePitch;
        private float isUIOn;
        private float deadZoneRange;
        private float deadZoneRange2;
        private float temp;
        private float distanceFromCenter;

        public YOK_STD(Device device, MainWindow mainWindow) : base(device.COMPort)
        {
            _device = device;
            _mainWindow = mainWindow;

            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;

            _piping = new Piping();

            // An empty port name takes the disconnect path, so no bridge events are registered
            // until DeviceConnected fires.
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
        /// Opens the port, sends Acquire, then loads the limits from settings. Max maps onto 0..1
        /// and min onto 0..-1, so they sit on either side of zero. The center maps onto -1..1 and
        /// can fall anywhere in the full range.
        /// </summary>
        private void OnDeviceConnected(string comPort)
        {
            ReinitializePort(comPort);
            SendCommandToPort("Acquire");
            RenneRia.Utilities.DeviceStateManager.Update("YOK", State.Connected);
            YokeData.RollMax = RenneRia.Properties.Settings.Default.RollMax;
            YokeData.RollMin = RenneRia.Properties.Settings.Default.RollMin;
            YokeData.RollCenter = RenneRia.Properties.Settings.Default.RollCenter;
            YokeData.PitchMax = RenneRia.Properties.Settings.Default.PitchMax;
            YokeData.PitchMin = RenneRia.Properties.Settings.Default.PitchMin;
            YokeData.PitchCenter = RenneRia.Properties.Settings.Default.PitchCenter;

            YokeData.RollMax = mapValue(YokeData.RollMax, 0, 100, 0, 1);
            YokeData.RollMin = mapValue(YokeData.RollMin, 0, 100, 0, -1);
            YokeData.RollCenter = mapValue(YokeData.RollCenter, 0, 100, -1, 1);

            YokeData.PitchMax = mapValue(YokeData.PitchMax, 0, 100, 0, 1);
            YokeData.PitchMin = mapValue(YokeData.PitchMin, 0, 100, 0, -1);
            YokeData.PitchCenter = mapValue(YokeData.PitchCenter, 0, 100, -1, 1);

            // OnDeviceDisconnected removes these one for one. A second connect without a
            // disconnect would attach each handler twice.
            CommandBridge.YokeCenterCapture += ReceiveCommand8;
            CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            CommandBridge.RegisterDatarefEvent(73, PitchUpdate);
            CommandBridge.RegisterDatarefEvent(74, RollUpdate);
            CommandBridge.YokeHCReceive += YokeHCSend;
            CommandBridge.YokeUI += UIStatus;
            
        }

        private void OnDeviceDisconnected()
        {
            CommandBridge.YokeCenterCapture -= ReceiveCommand8;
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GameTimer, TimeUpdate);
            CommandBridge.UnregisterDatarefEvent(73, PitchUpdate);
            CommandBridge.UnregisterDatarefEvent(74, RollUpdate);
            CommandBridge.YokeHCReceive -= YokeHCSend;
            CommandBridge.YokeUI -= UIStatus;

            RenneRia.Utilities.DeviceStateManager.Update("YOK", State.Disconnected);
            ClosePort();
        }

        private void UIStatus(int status) 
        {
            isUIOn = status;
        }

        /// <summary>
        /// Clears the tracked extremes, the UI min and max texts and the YokeData copies, so a new
        /// calibration sweep starts from zero.
        /// </summary>
        private void YokeHCSend(int value)
        {
            MinMaxTracker.Reset();
            DeviceSettings.DeviceData.Instance.MinPitchText = 0;
            DeviceSettings.DeviceData.Instance.MaxPitchText = 0;
            DeviceSettings.DeviceData.Instance.MinRollText = 0;
            DeviceSettings.DeviceData.Instance.MaxRollText = 0;
            YokeData.PitchMinSetting = 0;
            YokeData.PitchMaxSetting = 0;
            YokeData.RollMinSetting = 0;
            YokeData.RollMaxSetting = 0;
        }

        /// <summary>
        /// Simulator roll and pitch are only stored here; ReceiveCommand8 reads them when capturing
        /// a center.
        /// </summary>
        private void RollUpdate(double value)
        {
            YokeData.XplaneRoll = (float)value;
        }

        private void PitchUpdate(double value) 
        {
            YokeData.XplanePitch = (float)value;
        }

        /// <summary>
        /// Game time strictly between 2 and 2.3 sends Acquire, once for each update that lands in
        /// that window.
        /// </summary>
        private void TimeUpdate(double value)
        {
            YokeData.GameTime = (float)value;

            if (YokeData.GameTime > 2 && YokeData.GameTime < 2.3)
            {
                SendCommandToPort("Acquire");
            }
        }

        /// <summary>
        /// Command 1 saves the simulator's current roll and pitch as the center settings, then
        /// sends 0 back on YokeCenterCapture.
        /// </summary>
        public void ReceiveCommand8(int command)
        {
            if (command == 1)
            {
                 // The simulator's -1..1 value is stored on the 0..100 settings scale, the reverse
                 // of the center mapping used on connect.
                 RenneRia.Properties.Settings.Default.RollCenter = mapValue(YokeData.XplaneRoll, -1, 1, 0, 100);
                 RenneRia.Properties.Settings.Default.PitchCenter = mapValue(YokeData.XplanePitch, -1, 1, 0, 100);
                 RenneRia.Properties.Settings.Default.Save();
                 CommandBridge.YokeCenterCaptureSend(0);
            }
            else
            {
                // Zeroes only the in-memory centers. Both axis handlers reload the centers from
                // settings on their next reading, so the zero lasts only until then.
                YokeData.RollCenter = 0;
                YokeData.PitchCenter = 0;
            }
            
        }

        /// <summary>
        /// OverrideHeading is written from JoystickMode on every call, before the empty check, so
        /// even blank lines refresh it. A message carrying both X and Y handles X first. Parse
        /// errors are dropped without logging.
        /// </summary>
        protected override void ProcessMessage(string message)
        {
            if (RenneRia.Properties.Settings.Default.JoystickMode)
            {
                SetDataRefManager.Instance.SetDataRefValue("OverrideHeading", 1);
            }
            else
            {
                SetDataRefManager.Instance.SetDataRefValue("OverrideHeading", 0);
            }
                
            if (string.IsNullOrWhiteSpace(message))
                return;

            try
            {
                JObject json = JObject.Parse(message);

                if (json.ContainsKey("X"))
                {
                    YokeData.ButtonState[1] = json["X"]?.ToString();
                    if (!string.IsNullOrEmpty(YokeData.ButtonState[1]))
                    {
                        if (RenneRia.Properties.Settings.Default.RollPitchSwap)
                        {
                            Handle_X_Axis(YokeData.ButtonState[2]);
                        }
                        else
                        {
                            Handle_X_Axis(YokeData.ButtonState[1]);
                        }
                    }                    
                }
                
                if (json.ContainsKey("Y"))
                {
                    YokeData.ButtonState[2] = json["Y"]?.ToString();
                    if (!string.IsNullOrEmpty(YokeData.ButtonState[2]))
                    {
                        if (RenneRia.Properties.Settings.Default.RollPitchSwap)
                        {
                            Handle_Y_Axis(YokeData.ButtonState[1]);
                        }
                        else
                        {
                            Handle_Y_Axis(YokeData.ButtonState[2]);
                        }
                    }                    
                }
                
                if (json.ContainsKey("ButtonName"))
                {
                    YokeData.ButtonName = json["ButtonName"]?.ToString();
                    // A button event needs a non-empty ButtonName and a ButtonState key. A name
                    // alone is stored but not acted on.
                    if (!string.IsNullOrEmpty(YokeData.ButtonName) && json.ContainsKey("ButtonState"))
                    {
                        YokeData.ButtonState[3] = json["ButtonState"]?.ToString();
                        Handle(YokeData.ButtonName, YokeData.ButtonState[3]);
                    }
                }
            }
            catch (JsonReaderException)
            {

            }
        }

        private void Handle_Y_Axis(string direction)
        {
            YokeData.PitchMax = mapValue(RenneRia.Properties.Settings.Default.PitchMax, 0, 100, 0, 1);
            YokeData.PitchMin = mapValue(RenneRia.Properties.Settings.Default.PitchMin, 0, 100, 0, -1);
            YokeData.PitchCenter = mapValue(RenneRia.Properties.Settings.Default.PitchCenter, 0, 100, -1, 1);




            // Converting the yoke value parsed from string
            YokeData.XValue[0] = (float)Convert.ToDouble(direction);
            // The raw count, truncated to int, goes to the calibration listeners before any
            // scaling.
            CommandBridge.InFlightCalibrationSet("Yoke", "pitchValue",(int)YokeData.XValue[0]);
            CommandBridge.YokeCalibrationValueSend("pitchValue", (int)YokeData.XValue[0]);
            YokeData.YPitch = mapValue(YokeData.XValue[0], 0, 4095, 0, 100);


            // Feeds the live percentage into the running min and max and sets both pitch bars on
            // each reading. Above PitchC the max bar is filled and the min bar zeroed; at or below
            // PitchC it is the other way round.
            if (isUIOn == 1)
            {
                DeviceData.Instance.IndicatorPitchText = YokeData.YPitch;
                YokeData.PitchMaxSetting = MinMaxTracker.UpdateMax("Pitch", DeviceData.Instance.IndicatorPitchText);
                DeviceData.Instance.MaxPitchText = YokeData.PitchMaxSetting;
                YokeData.PitchMinSetting = MinMaxTracker.UpdateMin("Pitch", YokeData.YPitch);
                DeviceData.Instance.MinPitchText = YokeData.PitchMinSetting;

                if (DeviceData.Instance.IndicatorPitchText > RenneRia.Properties.Settings.Default.PitchC)
                {
                    if (RenneRia.Properties.Settings.Default.YokeCalibrated == 1)
                    {
                        // When calibrated, the source bounds run from the center to the observed
                        // maximum; when uncalibrated, from PitchC + 1 to 100. Both pair with
                        // 0..DescendSlider.
                        DeviceData.Instance.PitchMaxPBar = mapValue(DeviceData.Instance.IndicatorPitchText, RenneRia.Properties.Settings.Default.PitchC, DeviceData.Instance.MaxPitchText, 0, DeviceData.Instance.DescendSlider);
                    }
                    else
                    {
                        DeviceData.Instance.PitchMaxPBar = mapValue(DeviceData.Instance.IndicatorPitchText, RenneRia.Properties.Settings.Default.PitchC + 1, 100, 0, DeviceData.Instance.DescendSlider);
                    }
                }
                else
                {
                    DeviceData.Instance.PitchMaxPBar = 0;
                }
                if (DeviceData.Instance.IndicatorPitchText <= RenneRia.Properties.Settings.Default.PitchC)
                {
                    if (RenneRia.Properties.Settings.Default.YokeCalibrated == 1)
                    {
                        DeviceData.Instance.PitchMinPBar = mapValue(DeviceData.Instance.IndicatorPitchText, RenneRia.Properties.Settings.Default.PitchC, DeviceData.Instance.MinPitchText, 0, DeviceData.Instance.TakeOffSlider);
                    }
                    else
                    {
                        // The bounds are listed so that a reading of 0 pairs with the full
                        // TakeOffSlider and a reading at PitchC pairs with 0.
                        DeviceData.Instance.PitchMinPBar = mapValue(DeviceData.Instance.IndicatorPitchText, 0, RenneRia.Properties.Settings.Default.PitchC, DeviceData.Instance.TakeOffSlider, 0);
                    }
                }
                else
                {
                    DeviceData.Instance.PitchMinPBar = 0;
                }
            }



            // The center percentage is normalised with the same A..B slider range as the reading,
            // so both are compared on one scale. Readings below the center use the min side, the
            // rest the max side, so a reading equal to PitchC starts from PitchCenter.
            YokeData.MiddleValue = RenneRia.Properties.Settings.Default.PitchC;
            YokeData.XValue[1] = mapValue(YokeData.YPitch, RenneRia.Properties.Settings.Default.PitchSliderA, RenneRia.Properties.Settings.Default.PitchSliderB, -1, 1);
            YokeData.MiddleValue2 = mapValue(YokeData.MiddleValue, RenneRia.Properties.Settings.Default.PitchSliderA, RenneRia.Properties.Settings.Default.PitchSliderB, -1, 1);
            
            if (YokeData.XValue[1] < YokeData.MiddleValue2 )
            {
                YokeData.XValue[2] = mapValue(YokeData.XValue[1] , -1, YokeData.MiddleValue2, YokeData.PitchMin, YokeData.PitchCenter);
            }
            else
            {
                YokeData.XValue[2] = mapValue(YokeData.XValue[1], YokeData.MiddleValue2, 1, YokeData.PitchCenter, YokeData.PitchMax);
            }

            // Limits mapped past ±1 are clamped here before being scaled to the ±16383 raw axis
            // range.
            if (YokeData.XValue[2] <= -1) { YokeData.XValue[2] = -1f; }
            if (YokeData.XValue[2] >= 1) { YokeData.XValue[2] = 1f; }


            // Raw axis value for this axis (range -16383 to +16383)
            float rawFloat = mapValue(YokeData.XValue[2], -1, 1, -16383, 16383);
            // The curve works on integers, and the cast truncates the float toward zero.
            int rawInt = ApplyAxisCurve("pitch", (int)rawFloat);

            // Center trim: shifts the neutral/center position of the raw axis value.
            double centerTrim = RenneRia.Properties.Settings.Default.PitchCenterTrim;
            // Example: a trim of 0.1 shifts the axis by 200 counts, so a raw 16300 becomes 16500
            // and is clamped to 16383. A trim of zero skips the shift.
            if (centerTrim != 0)
            {
                int trimOffset = (int)Math.Round(centerTrim * 2000.0);
                rawInt = Math.Clamp(rawInt + trimOffset, -16383, 16383);
            }

            float pitchRatio = mapValue(rawInt, -16383, 16383, -1, 1);
            SetDataRefManager.Instance.SetDataRefValue("YokePitch", pitchRatio);

        }

        /// <summary>
        /// Roll counterpart of Handle_Y_Axis, using the roll limits, RollC, the roll sliders and
        /// DoLevelTurnSlider. Its percentage is kept in the yroll field rather than in YokeData.
        /// </summary>
        private void Handle_X_Axis(string direction)
        {
            YokeData.RollMax = mapValue(RenneRia.Properties.Settings.Default.RollMax, 0, 100, 0, 1);
            YokeData.RollMin = mapValue(RenneRia.Properties.Settings.Default.RollMin, 0, 100, 0, -1);
            YokeData.RollCenter = mapValue(RenneRia.Properties.Settings.Default.RollCenter, 0, 100, -1, 1);




            // Converting the yoke value parsed from string
            YokeData.YValue[0] = (float)Convert.ToDouble(direction);
            CommandBridge.InFlightCalibrationSet("Yoke","rollValue", (int)YokeData.YValue[0]);
            CommandBridge.YokeCalibrationValueSend("rollValue", (int)YokeData.YValue[0]);
            yroll = mapValue(YokeData.YValue[0], 0, 4095, 0, 100);

            if (isUIOn == 1)
            {
                DeviceData.Instance.IndicatorRollText = yroll;
                YokeData.RollMaxSetting = MinMaxTracker.UpdateMax("Roll", DeviceData.Instance.IndicatorRollText);
                DeviceData.Instance.MaxRollText = YokeData.RollMaxSetting;
                YokeData.RollMinSetting = MinMaxTracker.UpdateMin("Roll", DeviceData.Instance.IndicatorRollText);
                DeviceData.Instance.MinRollText = YokeData.RollMinSetting;

                if (DeviceData.Instance.IndicatorRollText > RenneRia.Properties.Settings.Default.RollC)
                {
                    if (RenneRia.Properties.Settings.Default.YokeCalibrated == 1)
                    {
                        DeviceData.Instance.RollMaxPBar = mapValue(DeviceData.Instance.IndicatorRollText, RenneRia.Properties.Settings.Default.RollC, DeviceData.Instance.MaxRollText, 0, DeviceData.Instance.DoLevelTurnSlider);
                    }
                    else
                    {
                        DeviceData.Instance.RollMaxPBar = mapValue(DeviceData.Instance.IndicatorRollText, RenneRia.Properties.Settings.Default.RollC + 1, 100, 0, DeviceData.Instance.DoLevelTurnSlider);
                    }
                }
                else
                {
                    DeviceData.Instance.RollMaxPBar = 0;
                }
                if (DeviceData.Instance.IndicatorRollText <= RenneRia.Properties.Settings.Default.RollC)
                {
                    if (RenneRia.Properties.Settings.Default.YokeCalibrated == 1)
                    {
                        // The calibrated min bar runs from RollC toward the observed minimum. Both
                        // roll bars use DoLevelTurnSlider, while pitch uses DescendSlider and
                        // TakeOffSlider.
                        DeviceData.Instance.RollMinPBar = mapValue(DeviceData.Instance.IndicatorRollText, RenneRia.Properties.Settings.Default.RollC, DeviceData.Instance.MinRollText, 0, DeviceData.Instance.DoLevelTurnSlider);
                    }
                    else
                    {
                        DeviceData.Instance.RollMinPBar = mapValue(DeviceData.Instance.IndicatorRollText, 0, RenneRia.Properties.Settings.Default.RollC, DeviceData.Instance.DoLevelTurnSlider, 0);
                    }
                }
                else
                {
                    DeviceData.Instance.RollMinPBar = 0;
                }
            }


                     
            YokeData.MiddleValue = RenneRia.Properties.Settings.Default.RollC;
            YokeData.YValue[1] = mapValue(yroll, RenneRia.Properties.Settings.Default.RollSliderA, RenneRia.Properties.Settings.Default.RollSliderB, -1, 1);
            YokeData.MiddleValue2 = mapValue(YokeData.MiddleValue, RenneRia.Properties.Settings.Default.RollSliderA, RenneRia.Properties.Settings.Default.RollSliderB, -1, 1);
            if (YokeData.YValue[1] < YokeData.MiddleValue2)
            {
                YokeData.YValue[2] = mapValue(YokeData.YValue[1], -1, YokeData.MiddleValue2, YokeData.RollMin, YokeData.RollCenter);
            }
            else
            {
                YokeData.YValue[2] = mapValue(YokeData.YValue[1], YokeData.MiddleValue2, 1, YokeData.RollCenter, YokeData.RollMax);
            }

            if (YokeData.YValue[2] <= -1) { YokeData.YValue[2] = -1f; }
            if (YokeData.YValue[2] >= 1) { YokeData.YValue[2] = 1f; }

            // Roll goes through the same curve as pitch but has no center-trim step.
            float rawFloat = mapValue(YokeData.YValue[2], -1, 1, -16383, 16383);
            int rawInt = ApplyAxisCurve("roll", (int)rawFloat);
            float rollRatio = mapValue(rawInt, -16383, 16383, -1, 1);
            SetDataRefManager.Instance.SetDataRefValue("YokeRoll", rollRatio);
        }

        /// <summary>
        /// Chooses the deadzone and curvature settings by axis name; any name other than roll reads
        /// the pitch settings. When all three are zero, the raw value is returned unchanged without
        /// calling AxisCurveSettings.
        /// </summary>
        private static int ApplyAxisCurve(string axis, int rawValue)
        {
            var s = RenneRia.Properties.Settings.Default;
            double cd, ed, cv;
            if (axis == "roll")
            {
                cd = s.RollCenterDeadzone;
                ed = s.RollEdgeDeadzone;
                cv = s.RollCurvature;
            }
            else
            {
                cd = s.PitchCenterDeadzone;
                ed = s.PitchEdgeDeadzone;
                cv = s.PitchCurvature;
            }
            if (cd == 0 && ed == 0 && cv == 0) return rawValue;
            return AxisCurveSettings.ApplyCurveToRaw(rawValue, cd, ed, cv);
        }

        /// <summary>
        /// Each name is checked separately, not as an else chain. AutoPilot, TrimUP1 and TrimDOWN1
        /// send their command whatever ButtonState says.
        /// </summary>
        public void Handle(string buttonName, string buttonState)
        {
            if(buttonName == "AutoPilot")
            {
                CommandsManager.Instance.SendCommand("YokeAutopilot");
            }
            if (buttonName == "TrimUP1")
            {
                CommandsManager.Instance.SendCommand("PitchUp");
                
            }
            if(buttonName == "TrimDOWN1")
            {
                CommandsManager.Instance.SendCommand("PitchDown");
            }
            // On sends On to the bridge, asks it to skip the panel check, and holds the
            // contact_atc command down through the pipe. Off only releases it through the pipe,
            // with no bridge message, and any other state does nothing.
            if (buttonName == "PushtoTalk" && buttonState == "On")
            {
                CommandBridge.YokePushToTalkSend("On");
                CommandBridge.SkipPanelCheckBoxSend("Skip");
                _piping.OnButtonDown("PushtoTalk", "sim/operation/contact_atc");
                
            }
            else if (buttonName == "PushtoTalk" && buttonState == "Off")
            {
                _piping.OnButtonUp("PushtoTalk", "sim/operation/contact_atc");
            }
        }
    }    
}
