/*
 * Acts as a process-wide static message hub: producers call a static send method, and every
 * handler attached to the matching static event runs synchronously on the caller's thread, in the
 * order the handlers were added. Each sender uses a null-conditional invoke, so raising an event
 * with no subscribers does nothing. A handler that throws stops the remaining handlers, and the
 * exception reaches the sender. Beside the named events, two arrays of per-slot double callbacks,
 * sized by DatarefSubscribe.DatarefCount, route values by numeric index: RegisterDatarefEvent and
 * setDatarefEvent attach handlers that SendDataref fires, while SetDataref fires whatever was
 * placed into SetDatarefs. No state besides these subscriptions is kept, so senders remember
 * nothing about earlier values.
 */
using System;
using RenneRia.DataRef;

namespace RenneRia
{
    /// <summary>
    /// Holds only static members, so every part of the program that references it shares one set of
    /// subscriptions for the life of the process; there is no instance to create and no method that
    /// clears all subscribers.
    /// </summary>
    public class CommandBridge
    {
        /// <summary>
        /// One slot per dataref position, each holding the handlers SetDataref calls for that
        /// index. Slots start null and no method here adds to them, so callers assign or combine
        /// delegates directly into the public array; a null slot makes SetDataref a no-op for that
        /// index.
        /// </summary>
        public static Action<double>[] SetDatarefs = new Action<double>[DatarefSubscribe.DatarefCount];

        /// <summary>
        /// Handlers for incoming dataref values, one slot per position. Slots start null;
        /// RegisterDatarefEvent or setDatarefEvent combine handlers into a slot, the two unregister
        /// methods remove them, and SendDataref fires the slot. Because the array is public, code
        /// can also overwrite a slot outright, which drops every handler already in it.
        /// </summary>
        public static Action<double>[] DatarefEvents = new Action<double>[DatarefSubscribe.DatarefCount];

        /// <summary>
        /// Positions in DatarefSubscribe's list, for RegisterDatarefEvent.
        /// </summary>
        public static class DatarefType
        {
            /// <summary>
            /// Each constant is an index into DatarefEvents and SetDatarefs. For example,
            /// RegisterDatarefEvent(DatarefType.GamePaused, handler) joins slot 44, and a later
            /// SendDataref(44, 1.0) calls that handler with 1.0; if DatarefCount were 44 or less,
            /// registration would be skipped without error and SendDataref would throw.
            /// </summary>
            public const int CrashValue = 37; // sim/flightmodel2/misc/has_crashed
            public const int GamePaused = 44; // sim/time/paused
            public const int GameTimer = 47;  // sim/time/total_flight_time_sec
            public const int LED_BUTTON = 67; // sim/cockpit/warnings/annunciator_test_pressed
        }

        // Define an event that carries a string payload
        public static event Action<string>? CompassNudge;
        /// <summary>
        /// Events can only be raised from inside this class, so outside code reaches a numbered
        /// event through its same-numbered send method, for example SendCommand7("x", 3) delivers
        /// ("x", 3) to every CommandReceived7 handler; the signatures carry only payload types, so
        /// sender and handler must agree on what the values mean.
        /// </summary>
        public static event Action<float, string>? CommandReceived2;
        public static event Action<float, string>? CommandReceived3;
        public static event Action<float, string>? CommandReceived4;
        public static event Action<string>? CommandReceived5;
        public static event Action<int>? CommandReceived6;
        public static event Action<string, int>? CommandReceived7;
        public static event Action<string>? CommandReceived8;
        public static event Action<float>? CommandReceived9;
        public static event Action<string>? HobbsOff;
        public static event Action<float>? CommandReceived11;
        public static event Action<string,float>? PanelLightLevel;
        public static event Action<float>? CommandReceived13;
        public static event Action<float>? CommandReceived14;
        public static event Action<float>? CommandReceived15;
        public static event Action<float>? CommandReceived16;
        public static event Action<float>? CommandReceived17;
        public static event Action<float>? CommandReceived18;
        public static event Action<float>? CommandReceived19;
        public static event Action<float>? CommandReceived20;
        public static event Action<float>? CommandReceived21;
        public static event Action<string, float>? CommandReceived22;
        public static event Action<float>? CommandReceived23;
        public static event Action<float>? CommandReceived24;
        public static event Action<float>? CommandReceived25;
        public static event Action<string,float>? RudderYawSetting;
        /// <summary>
        /// Raised by LogMessageSend and also by every SendDataref call, which puts a message in the
        /// first string and the formatted value in the second.
        /// </summary>
        public static event Action<string,string>? LogMessage;
        public static event Action<string>? CommandReceived28;
        public static event Action<string>? YokePushToTalk;
        public static event Action<int>? CommandReceived30;
        public static event Action<int>? YokeCenterCapture;
        public static event Action<int>? CommandReceived32;
        public static event Action<string, int>? YokeCalibrationValue;
        public static event Action<string, int>? RudderCalibrationValue;
        public static event Action<string, float>? THRCalibrationValue;
        public static event Action<int>? CommandReceived33;
        public static event Action<int>? CommandReceived34;
        public static event Action<float>? CommandReceived35;
        public static event Action<float>? MIPInstrumentsToggle;
        public static event Action<string>? MoveGrid;
        public static event Action<int>? RudderHCReceive;
        public static event Action<int>? YokeHCReceive;
        public static event Action<string>? RotateGrid;
        public static event Action<string>? SaveGridPosition;
        public static event Action<int>? YokeUI;
        public static event Action<int>? RudderUI;
        public static event Action<int>? TrimUI;
        public static event Action<int>? HobbsFunction;
        public static event Action<string,string,int>? InFlightCalibration;
        public static event Action<string, int>? DeviceStatus;
        public static event Action<string, string>? BreakerToggled;
        public static event Action<int>? BreakerOffCountChanged;
        public static event Action<string>? ChecklistCommand;
        public static event Action<int>? LightsOffCountChanged;
        public static event Action<int>? AvionicsBusOffCountChanged;
        public static event Action<int>? MasterSwitchOnCountChanged;

        /// <summary>
        /// Calibration senders forward the control identifier and reading unchanged. Yoke and
        /// rudder readings are integers while the throttle reading here is a float, so a handler
        /// must match the event's exact signature to subscribe.
        /// </summary>
        public static void RudderCalibrationValueSend(string command, int data)
        {
            RudderCalibrationValue?.Invoke(command, data);
        }
        public static void YokeCalibrationValueSend(string command, int data)
        {
            YokeCalibrationValue?.Invoke(command, data);
        }
        public static void THRCalibrationValueSend(string command, float data)
        {
            THRCalibrationValue?.Invoke(command, data);
        }

        // A static method that external code can call to publish a command
        public static void CompassNudgeSend(string command)
        {
            CompassNudge?.Invoke(command);
        }
        public static void SendCommand2(float command, string data)
        {
            CommandReceived2?.Invoke(command, data);
        }
        public static void SendCommand3(float command, string data)
        {
            CommandReceived3?.Invoke(command, data);
        }
        public static void SendCommand4(float command, string data)
        {
            CommandReceived4?.Invoke(command, data);
        }
        public static void SendCommand5(string data)
        {
            CommandReceived5?.Invoke(data);
        }
        public static void SendCommand6(int data)
        {
            CommandReceived6?.Invoke(data);
        }
        public static void SendCommand7(string name, int data)
        {
            CommandReceived7?.Invoke(name, data);
        }
        public static void SendCommand8(string data)
        {
            CommandReceived8?.Invoke(data);
        }
        public static void SendCommand9(float data)
        {
            CommandReceived9?.Invoke(data);
        }
        public static void HobbsOffSend(string data)
        {
            HobbsOff?.Invoke(data);
        }
        public static void SendCommand11(float data)
        {
            CommandReceived11?.Invoke(data);
        }
        public static void PanelLightLevelSend(string data1, float data)
        {
            PanelLightLevel?.Invoke(data1,data);
        }
        public static void SendCommand13(float data)
        {
            CommandReceived13?.Invoke(data);
        }
        public static void SendCommand14(float data)
        {
            CommandReceived14?.Invoke(data);
        }
        public static void SendCommand15(float data)
        {
            CommandReceived15?.Invoke(data);
        }
        public static void SendCommand16(float data)
        {
            CommandReceived16?.Invoke(data);
        }
        public static void SendCommand17(float data)
        {
            CommandReceived17?.Invoke(data);
        }
        public static void SendCommand18(float data)
        {
            CommandReceived18?.Invoke(data);
        }
        public static void SendCommand19(float data)
        {
            CommandReceived19?.Invoke(data);
        }
        public static void SendCommand20(float data)
        {
            CommandReceived20?.Invoke(data);
        }
        public static void SendCommand21(float data)
        {
            CommandReceived21?.Invoke(data);
        }
        public static void SendCommand22(string data,float data1)
        {
            CommandReceived22?.Invoke(data,data1);
        }
        public static void SendCommand23(float data)
        {
            CommandReceived23?.Invoke(data);
        }
        public static void SendCommand24(float data)
        {
            CommandReceived24?.Invoke(data);
        }
        public static void SendCommand25(float data)
        {
            CommandReceived25?.Invoke(data);
        }
        public static void RudderYawSettingSend(string name, float data)
        {
            RudderYawSetting?.Invoke(name, data);
        }
        public static void LogMessageSend(string name, string Data)
        {
            LogMessage?.Invoke(name, Data);
        }
        public static void SendCommand28(string name)
        {
            CommandReceived28?.Invoke(name);
        }
        public static void YokePushToTalkSend(string name)
        {
            YokePushToTalk?.Invoke(name);
        }
        public static void SendCommand30(int name)
        {
            CommandReceived30?.Invoke(name);
        }
        public static void YokeCenterCaptureSend(int name)
        {
            YokeCenterCapture?.Invoke(name);
        }
        public static void SendCommand33(int name)
        {
            CommandReceived33?.Invoke(name);
        }
        public static void SendCommand34(int name)
        {
            CommandReceived34?.Invoke(name);
        }
        public static void SendCommand35(float name)
        {
            CommandReceived35?.Invoke(name);
        }
        public static void MIPInstrumentsToggleSend(float name)
        {
            MIPInstrumentsToggle?.Invoke(name);
        }
        public static void RudderHCSend(int name)
        {
            RudderHCReceive?.Invoke(name);
        }
        public static void YokeHCSend(int name)
        {
            YokeHCReceive?.Invoke(name);
        }
        public static void MoveGridSet(string value)
        {
            MoveGrid?.Invoke(value);
        }
        public static void SendDataref(int index, double value)
        {
            // The index goes into the first argument, and the value, formatted by ToString under
            // the current culture, into the second: with index 44 and value 1.5, handlers receive
            // "SetDataref called with index: 44" and "1.5", or "1,5" under a culture that uses a
            // decimal comma.
            LogMessageSend($"SetDataref called with index: {index}", value.ToString());
            // Runs after the log event above, so log subscribers see the call even when no
            // value subscriber is registered. The index is not range-checked here: a negative
            // index or one at or past DatarefCount throws IndexOutOfRangeException instead of
            // being ignored, unlike the register methods.
            DatarefEvents[index]?.Invoke(value);
        }
        /// <summary>
        /// An out-of-range index is ignored without error, so a wrong constant fails silently.
        /// Registering the same delegate twice adds it twice, and SendDataref then calls it twice
        /// for each value.
        /// </summary>
        public static void RegisterDatarefEvent(int index, Action<double> callback)
        {
            if (index >= 0 && index < DatarefEvents.Length)
            {
                // The null check sits inside the range test, so a null callback throws
                // ArgumentNullException only for a valid index; with an out-of-range index the
                // call is ignored like any other.
                DatarefEvents[index] += callback ?? throw new ArgumentNullException(nameof(callback));
            }
        }
        /// <summary>
        /// Removes the last matching occurrence of the callback from the slot. A callback that was
        /// never added, or a null callback, leaves the slot unchanged, and removing the only
        /// handler returns the slot to null.
        /// </summary>
        public static void UnregisterDatarefEvent(int index, Action<double> callback)
        {
            if (index >= 0 && index < DatarefEvents.Length)
            {
                DatarefEvents[index] -= callback;
            }
        }
        /// <summary>
        /// Unlike the register methods, this has no bounds test: an index below zero, or at or past
        /// DatarefCount, throws IndexOutOfRangeException, while an in-range slot that nobody filled
        /// is skipped silently. No log event is raised on this path.
        /// </summary>
        public static void SetDataref(int index, double value)
        {
            SetDatarefs[index]?.Invoke(value);
        }
        /// <summary>
        /// Performs the same range test and null check as RegisterDatarefEvent on DatarefEvents,
        /// not on SetDatarefs, so handlers added here are fired by SendDataref and can be removed
        /// with either unregister method.
        /// </summary>
        public static void setDatarefEvent(int index, Action<double> callback)
        {
            if (index >= 0 && index < DatarefEvents.Length)
            {
                DatarefEvents[index] += callback ?? throw new ArgumentNullException(nameof(callback));
            }
        }
            /// <summary>
            /// Mirrors UnregisterDatarefEvent: it removes from DatarefEvents, not from SetDatarefs,
            /// and ignores out-of-range indexes.
            /// </summary>
            public static void UnsetDatarefEvent(int index, Action<double> callback)
        {
            if (index >= 0 && index < DatarefEvents.Length)
            {
                DatarefEvents[index] -= callback;
            }
        }
        public static void RotateGridSet(string value)
        {
            RotateGrid?.Invoke(value);
        }
        public static void SaveGridPositionSet(string value)
        {
            SaveGridPosition?.Invoke(value);
        }
        public static void YokeUISet(int value)
        {
            YokeUI?.Invoke(value);
        }
        public static void RudderUISet(int value)
        {
            RudderUI?.Invoke(value);
        }
        public static void TrimUISet(int value)
        {
            TrimUI?.Invoke(value);
        }
        public static void HobbsFunctionSet(int value)
        {
            HobbsFunction?.Invoke(value);
        }
        public static void InFlightCalibrationSet(string name,string type, int data)
        {
            InFlightCalibration?.Invoke(name,type, data);
        }
        public static void DeviceStatusSet(string name, int data)
        {
            DeviceStatus?.Invoke(name,data);
        }
        /// <summary>
        /// The on/off state travels as a string, not a bool, and is forwarded unchanged, so
        /// handlers receive whatever text the caller supplied.
        /// </summary>
        public static void BreakerToggledSet(string switchId, string isOn)
        {
            BreakerToggled?.Invoke(switchId, isOn);
        }
        /// <summary>
        /// The count senders pass the new total as the only argument and keep no previous value, so
        /// sending the same count twice raises the event twice.
        /// </summary>
        public static void SendBreakerOffCount(int count)
        {
            BreakerOffCountChanged?.Invoke(count);
        }
        public static void ChecklistCommandSend(string command)
        {
            ChecklistCommand?.Invoke(command);
        }
        public static void SendMasterSwitchOnCount(int onCount)
        {
            MasterSwitchOnCountChanged?.Invoke(onCount);
        }
        public static void SendAvionicsBusOffCount(int offCount)
        {
            AvionicsBusOffCountChanged?.Invoke(offCount);
        }
        public static void SendLightsOffCount(int offCount)
        {
            LightsOffCountChanged?.Invoke(offCount);
        }
        public static event Action<string, float>? SetPosition;
        public static void SendPosition(string command,float value)
        {
            SetPosition?.Invoke(command,value);
        }
        public static event Action<double,double,double, double, double, double>? Teleport;
        /// <summary>
        /// Arguments are passed through unchanged in this order: latitude, longitude, altitude,
        /// then the three attitude angles psi, phi and theta. Units and ranges are left to the
        /// subscribers.
        /// </summary>
        public static void SendTeleport(double lat, double lon, double alt,double psi, double phi, double theta)
        {
            Teleport?.Invoke(lat,lon,alt,psi,phi,theta);
        }
        /// <summary>
        /// From here on, each event is declared directly above the one method in this class that
        /// raises it; that method forwards its arguments unchanged and does nothing when the event
        /// has no handlers.
        /// </summary>
        public static event Action<string>? AcquireControllerState;
        public static void AcquireControllerStateSend(string command)
        {
            AcquireControllerState?.Invoke(command);
        }
        public static event Action<string>? YokeCalibration;
        public static void YokeCalibrationSend(string command)
        {
            YokeCalibration?.Invoke(command);
        }
        public static event Action<string>? RudderCalibration;
        public static void RudderCalibrationSend(string command)
        {
            RudderCalibration?.Invoke(command);
        }
        public static event Action<string>? SkipPanelCheckBox;
        public static void SkipPanelCheckBoxSend(string message)
        {
            SkipPanelCheckBox?.Invoke(message);
        }
        public static event Action<string>? BackPanelCheckBox;
        public static void BackPanelCheckBoxSend(string message)
        {
            BackPanelCheckBox?.Invoke(message);
        }
        /// <summary>
        /// Both arguments are strings and reach handlers in the order given to
        /// SWPCalibrationValueSend.
        /// </summary>
        public static event Action<string,string>? SWPCalibrationValue;
        public static void SWPCalibrationValueSend(string controlId,string controlId2)
        {
            SWPCalibrationValue?.Invoke(controlId, controlId2);
        }
        public static event Action<string>? SWPCalibration;
        public static void SWPCalibrationSend(string command)
        {
            SWPCalibration?.Invoke(command);
        }
        public static event Action<string>? G1000CalibrationValue;
        public static void G1000CalibrationValueSend(string controlId)
        {
            G1000CalibrationValue?.Invoke(controlId);
        }
        public static event Action<string>? G1000Calibration;
        public static void G1000CalibrationSend(string command)
        {
            G1000Calibration?.Invoke(command);
        }
        public static event Action<string>? PreflightCalibrationEnded;
        public static void PreflightCalibrationEndedSend(string command)
        {
            PreflightCalibrationEnded?.Invoke(command);
        }
        public static event Action<string,int>? BreakerCalibrationValue;
        public static void BreakerCalibrationValueSend(string controlId, int value)
        {
            BreakerCalibrationValue?.Invoke(controlId,value);
        }
        public static event Action<string>? BreakerCalibration;
        public static void BreakerCalibrationSend(string command)
        {
            BreakerCalibration?.Invoke(command);
        }
        public static event Action<string>? AudioPanelCalibration;
        public static void AudioPanelCalibrationSend(string command)
        {
            AudioPanelCalibration?.Invoke(command);
        }
        public static event Action<string>? AudioPanelCalibrationValue;
        public static void AudioPanelCalibrationValueSend(string controlId)
        {
            AudioPanelCalibrationValue?.Invoke(controlId);
        }
        /// <summary>
        /// This event is separate from THRCalibrationValue: that event carries a float reading and
        /// this one an int, so handlers of one never see values sent to the other.
        /// </summary>
        public static event Action<string,int>? ThrottleCalibrationValue;
        public static void ThrottleCalibrationValueSend(string controlId,int raw)
        {
            ThrottleCalibrationValue?.Invoke(controlId,raw);
        }
        public static event Action<string, float>? FactoryCalibrationUnlocked;
        public static void FactoryCalibrationUnlockedSend(string controlId, float raw)
        {
            FactoryCalibrationUnlocked?.Invoke(controlId, raw);
        }
        public static event Action<string>? ELTCalibrationValue;
        public static void ELTCalibrationValueSend(string controlId)
        {
            ELTCalibrationValue?.Invoke(controlId);
        }
        public static event Action<string>? ParkingBrakeCalibrationValue;
        public static void ParkingBrakeCalibrationValueSend(string controlId)
        {
            ParkingBrakeCalibrationValue?.Invoke(controlId);
        }
        public static event Action<string>? FuelTankCalibrationValue;
        public static void FuelTankCalibrationValueSend(string controlId)
        {
            FuelTankCalibrationValue?.Invoke(controlId);
        }
        public static event Action<string,int>? DeviceCalibrationUIValue;
        public static void DeviceCalibrationUISend(string Device,int State)
        {
            DeviceCalibrationUIValue?.Invoke(Device,State);
        }
        public static event Action<string>? TrimActionValue;
        public static void TrimActionValueSend(string Device)
        {
            TrimActionValue?.Invoke(Device);
        }
        public static event Action<int>? YokeCalibrationSave;
        public static void YokeCalibrationSaveSend(int Device)
        {
            YokeCalibrationSave?.Invoke(Device);
        }
        /// <summary>
        /// Carries a double, unlike the float TrimSensitivty event below, so a float passed to
        /// TrimIndicatorSend is widened implicitly.
        /// </summary>
        public static event Action<double>? TrimIndicator;
        public static void TrimIndicatorSend(double Device)
        {
            TrimIndicator?.Invoke(Device);
        }
        public static event Action<int>? SwapToeBrakes;
        public static void SwapToeBrakesSend(int Device)
        {
            SwapToeBrakes?.Invoke(Device);
        }
        public static event Action<float>? TrimSensitivty;
        public static void TrimSensitivtySend(float Device)
        {
            TrimSensitivty?.Invoke(Device);
        }
        public static event Action<int>? TermsAccepted;
        public static void TermsAcceptedSend(int Device)
        {
            TermsAccepted?.Invoke(Device);
        }
        public static event Action<string, int>? IGPCalibrationValue;
        /// <summary>
        /// Like the other senders, this raises the event synchronously: if a handler throws, the
        /// exception leaves this method to reach the caller, and later handlers do not run.
        /// </summary>
        public static void IGPCalibrationValueSend(string controlId, int value)
        {
            IGPCalibrationValue?.Invoke(controlId,value);
        }
    }
}
