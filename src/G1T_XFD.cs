/*
 * Drives one serial-attached display panel. The base class passes each received message to
 * ProcessMessage, which parses it as JSON carrying ButtonName and ButtonState. From the
 * XFDVersion, SixPacks and XFDRole settings and this instance's display role, it hands the event
 * to at most one of six handlers. Each handler turns a button or encoder event into a
 * CommandsManager command when the PluginState setting is 1, or into a press, release or short
 * message through the Piping instance otherwise; a few write datarefs directly through
 * SetDataRefManager. Connecting registers dataref callbacks that cache heading and both COM
 * radios' active and standby frequencies. ComSwap exchanges those cached frequencies locally,
 * after a calibration step has found which COM radio each display uses by sending knob commands
 * and waiting for a standby-frequency callback; the active-COM choice, the heading counters and
 * the stopwatch are static and shared by every instance.
 */
using System.Diagnostics;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenneRia.Properties;
using RenneRia.Utilities;
using Device = RenneRia.Device;
using System.Threading.Tasks;
using System;
using System.Net.Sockets;
using System.Text;
using System.Windows.Input;
using XPlaneConnector;
using System.Windows.Interop;

namespace RenneRia
{
    public class G1T_XFD : BaseSerialHandler
    {
        private XPlaneConnector.XPlaneConnector connector = new XPlaneConnector.XPlaneConnector("127.0.0.1", 49000);
        private readonly Device _device;
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// ProcessMessage writes the name and state of the latest event into slot 1 of these arrays
        /// just before dispatching it, so the handlers receive the same strings that were parsed.
        /// </summary>
        private string?[] Button_State = new string?[3];
        private string?[] Button_Name = new string?[3];
        /// <summary>
        /// Stopwatch time in milliseconds of the last heading step applied to the right (slot 0)
        /// and to the left (slot 1). The HDG logic compares a new step against these to decide
        /// between a step of 1 and a step of 2.
        /// </summary>
        private long[] StopTimer = new long[3];
        /// <summary>
        /// Every-second-detent counters: slots 0 and 1 are NAV and COM volume in HandlePFD2, slots
        /// 2 and 3 the same encoders in HandleMFD2, and slot 4 the heading knob in HandleSixPacks2.
        /// </summary>
        private int[] Encoder_Counter = new int[6];
        /// <summary>
        /// Which of the two physical displays this instance serves. ProcessMessage and
        /// GetActiveRole combine it with the settings each time they run, so a new value takes
        /// effect on the next event without reconnecting.
        /// </summary>
        private DisplayRole _displayRole;
        /// <summary>
        /// Captured when the object is built and re-read from settings at the top of every
        /// ProcessMessage. OnDeviceConnected doesn't refresh it, so GetActiveRole there sees the
        /// value from construction or from the most recent message.
        /// </summary>
        private float XFDRole = Settings.Default.XFDRole;
        /// <summary>
        /// Carries events to the simulator whenever PluginState is not 1. OnDeviceConnected also
        /// gives it ComSwap as its ComSwapAction callback, so swaps can be started from that side
        /// as well.
        /// </summary>
        private readonly Piping _piping;
        private CommandTask? cmdTask;
        /// <summary>
        /// Read through to the device on every access, so it always reports the device's current
        /// port rather than the one at construction.
        /// </summary>
        public string COMPort => _device.COMPort;
        public Device Device => _device;
        public DisplayRole DisplayRole
        {
            get => _displayRole;

            // Assigns only on a change and triggers nothing else, because routing reads the field
            // fresh for every message.
            set
            {
                if (_displayRole != value)
                {
                    _displayRole = value;
                    
                }
            }
        }

        private readonly System.Text.StringBuilder _serialDataBuffer = new();

        // COM swap rate limiters (independent per display)
        private int _pfdComSwapCounter = 9; // start at 9 so first press triggers calibration
        private int _mfdComSwapCounter = 9;

        // Per-display calibration state
        private bool _isCalibratingPfdCom;
        private bool _isCalibratingMfdCom;
        private bool _pfdComCalibrationComplete;
        private bool _mfdComCalibrationComplete;


        #region Variables
        /// <summary>
        /// Last value written to the port with the SWP tag, kept after mapValue has rescaled it.
        /// </summary>
        private float dimvalue;
        private float IngameTime;
        /// <summary>
        /// Heading with two writers: the Heading dataref callback overwrites it with the
        /// simulator's value, and the HDG encoder logic steps it locally and writes it back. Local
        /// steps therefore resume from whatever the simulator last reported.
        /// </summary>
        private float HDGValue;
        /// <summary>
        /// Cached COM1 active and standby values plus the temporary ComSwap uses to exchange them.
        /// Comff and Comffstdby keep them current from the dataref callbacks; before the first
        /// callback they are 0.
        /// </summary>
        private float ComffValue;
        private float ComffStdbyValue;
        private float Comfftemp;
        /// <summary>
        /// COM2 counterparts of the COM1 cache above, filled by Comff2 and Comffstdby2 and
        /// exchanged through Comfftemp2 so the two radios never share a temporary.
        /// </summary>
        private float ComffValue2;
        private float ComffStdbyValue2;
        private float Comfftemp2;
        private bool ComffState;
        private bool ComffState2;
        private float SixPackSetup;
        private float VersionSwitch;
        private string? projectRootPath;
        private string? baseFolderPath;
        private string? filePath;
        private string? csvContent;
        private string[]? csvLines;
        private string[]? headers;
        private string[]? values;
        private bool _seenOn;
        private bool _seenOff;
        private bool _testRunning;
        private bool _isSubscribed = false;
        private bool _isSubscribed2 = false;
        private bool _isSubscribed3 = false;
        /// <summary>
        /// Knob position written by HandleSixPacks and kept within -1 to 1. It starts at 0 and is
        /// never read back from the simulator. HandleSixPacks2 keeps its own value in Knob2, so the
        /// two handlers don't see each other's turns.
        /// </summary>
        private float Knob;
        private float Knob2;
        /// <summary>
        /// Started once when the class is first used and never reset. All heading timing is
        /// measured against it in whole milliseconds.
        /// </summary>
        private static readonly Stopwatch _infiniteStopwatch = Stopwatch.StartNew();
        /// <summary>
        /// Heading detents seen in each direction since the last comparison, and the stopwatch time
        /// of the previous HDG event. These are static, so HDG events from every handler variant
        /// and every instance fall into the same window.
        /// </summary>
        private static long rightDirectionCount = 0;
        private static long leftDirectionCount = 0;
        private static long lastComparisonTime = 0;


        private static readonly object lockObj = new();
        #endregion

        /// <summary>
        /// Static, so every instance agrees on each display's active COM. Each starts on a fixed
        /// radio and is set to Unknown when its calibration begins. ComSwap does nothing for a
        /// display while its value is Unknown.
        /// </summary>
        public static ActiveCom PfdActiveCom { get; private set; } = ActiveCom.Com1;
        public static ActiveCom MfdActiveCom { get; private set; } = ActiveCom.Com2;

        /// <summary>
        /// Subscribes to the device's connect and disconnect events and then runs the matching
        /// handler straight away, so a device that already has a port starts without waiting for an
        /// event. A null or empty port name takes the disconnect path, which unregisters the
        /// callbacks and calls ClosePort.
        /// </summary>
        public G1T_XFD(Device device, MainWindow mainWindow, DisplayRole displayRole) : base(device.COMPort)
        {
            _device = device;
            _mainWindow = mainWindow;
            _displayRole = displayRole;
            _piping = new Piping();
            _device.DeviceConnected += OnDeviceConnected;
            _device.DeviceDisconnected += OnDeviceDisconnected;

            if (!string.IsNullOrEmpty(device.COMPort))
                OnDeviceConnected(device.COMPort);
            else
                OnDeviceDisconnected();
        }

        /// <summary>
        /// Declared async void because it serves as an event handler: neither the constructor nor
        /// the DeviceConnected event waits for it, and it returns to them at the first await inside
        /// the calibration call. The dataref callbacks are registered before calibration so that
        /// the standby updates the calibration provokes actually reach TryDetectPfdActiveCom and
        /// TryDetectMfdActiveCom.
        /// </summary>
        private async void OnDeviceConnected(string comPort)
        {
            // Reopens the serial link on the given port before anything is written to it or read
            // from it.
            ReinitializePort(comPort);

            if (!_isSubscribed)
            {
                _isSubscribed = true;
                _isSubscribed2 = true;
            }

            // Added on every connect and removed on every disconnect, keeping the subscription
            // tied to the device's connection state.
            CommandBridge.CommandReceived7 += ReceiveCommand;

            // Dataref 68 feeds AvionicsBatchUpdate, and 91 to 94 fill the cached values that
            // ComSwap later writes as Com1freq, Com1stdby, Com2freq and Com2stdby. The standby
            // callbacks (92 and 94) are the ones that can finish a calibration.
            CommandBridge.RegisterDatarefEvent(68, AvionicsBatchUpdate);
            CommandBridge.RegisterDatarefEvent(DataRefLibrary.Heading, Heading);
            CommandBridge.RegisterDatarefEvent(91, Comff);
            CommandBridge.RegisterDatarefEvent(92, Comffstdby);
            CommandBridge.RegisterDatarefEvent(93, Comff2);
            CommandBridge.RegisterDatarefEvent(94, Comffstdby2);

            // Reports the panel as connected under the XFD key; OnDeviceDisconnected reports the
            // opposite state under the same key.
            DeviceStateManager.Update("XFD", State.Connected);

            // Refreshes the two settings that GetActiveRole depends on, just before it picks which
            // display to calibrate.
            SixPackSetup = Settings.Default.SixPacks;
            VersionSwitch = Settings.Default.XFDVersion;

            // These four commands go out before any calibration flag is set. Standby callbacks
            // they cause that arrive that early are ignored by the detectors; only callbacks that
            // arrive after the calibration call below has started are counted.
            CommandsManager.Instance.SendCommand($"N3-comupouter");
            CommandsManager.Instance.SendCommand($"N3-comdnouter");
            CommandsManager.Instance.SendCommand($"N1-comupouter");
            CommandsManager.Instance.SendCommand($"N1-comdnouter");

            // Lets the Piping instance call back into ComSwap. It is reassigned on every connect,
            // always to this instance's method.
            _piping.ComSwapAction = ComSwap;

            // Calibrate the display that matches this device's active LCD panel
            if (GetActiveRole() == DisplayRole.PFD)
                await CalibratePfdCom();
            else
                await CalibrateMfdCom();
        }

        /// <summary>
        /// Mirror of OnDeviceConnected: removes the same event handler and dataref callbacks, so no
        /// cached frequency, heading or calibration result changes after the device goes away. It
        /// then reports the disconnect and closes the port. PfdActiveCom and MfdActiveCom keep
        /// their values.
        /// </summary>
        private void OnDeviceDisconnected()
        {
            if (_isSubscribed)
            {
                _isSubscribed = false;
            }
            CommandBridge.CommandReceived7 -= ReceiveCommand;
            CommandBridge.UnregisterDatarefEvent(68, AvionicsBatchUpdate);
            CommandBridge.UnregisterDatarefEvent(DataRefLibrary.Heading, Heading);
            CommandBridge.UnregisterDatarefEvent(91, Comff);
            CommandBridge.UnregisterDatarefEvent(92, Comffstdby);
            CommandBridge.UnregisterDatarefEvent(93, Comff2);
            CommandBridge.UnregisterDatarefEvent(94, Comffstdby2);
            DeviceStateManager.Update("XFD", State.Disconnected);
            ClosePort();
        }

        private void ReceiveCommand(string name, int number)
        {
        }

        /// <summary>
        /// Active only while the G1000Calibration setting is exactly 1. The first event starts a
        /// five-second window on a background task. Every event, the first one included, records
        /// whether an On or an Off state has been seen in that window.
        /// </summary>
        private void HandleHardwareTest(string buttonState)
        {
            if (Settings.Default.G1000Calibration != 1f)
                return;

            if (!_testRunning)
            {
                _testRunning = true;
                _seenOn = false;
                _seenOff = false;
                // Deliberately not awaited, so further events keep arriving and marking _seenOn
                // and _seenOff while the delay runs.
                _ = DetectHardwareCapabilityAsync();
            }

            if (buttonState == "On") _seenOn = true;
            if (buttonState == "Off") _seenOff = true;
        }

        /// <summary>
        /// After five seconds: seeing both On and Off sets XFDVersion to 1, seeing only On sets it
        /// to 0, and any other outcome (only Off, or neither) leaves it unchanged. The settings are
        /// saved in all three cases, and the flag is cleared so the next event can open a new
        /// window.
        /// </summary>
        private async Task DetectHardwareCapabilityAsync()
        {
            await Task.Delay(5000);

            if (_seenOn && _seenOff)
                Settings.Default.XFDVersion = 1f;
            else if (_seenOn && !_seenOff)
                Settings.Default.XFDVersion = 0f;

            Settings.Default.Save();
            _testRunning = false;
        }

        /// <summary>
        /// Blank input is ignored, and text that fails to parse as JSON is dropped without effect;
        /// any other exception leaves the method. A missing ButtonName or ButtonState becomes null,
        /// which matches no name or state in any handler.
        /// </summary>
        protected override void ProcessMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return;

            try
            {
                JObject o;
                o = JObject.Parse(message);
                // Settings are re-read for every message, so a change made in the settings window
                // applies to the very next button event without reconnecting the device.
                XFDRole = Settings.Default.XFDRole;
                
                SixPackSetup = Settings.Default.SixPacks;
                VersionSwitch = Settings.Default.XFDVersion;
                Button_Name[1] = o["ButtonName"]?.ToString();
                Button_State[1] = o["ButtonState"]?.ToString();
                CommandBridge.G1000CalibrationValueSend(Button_Name[1]); // Show button press in the calibration window

                // XFDVersion 1 selects the handlers with the 2 suffix. With SixPacks 1 and XFDRole
                // 1, the MFD role gets the six-pack handler and the PFD role the MFD handler. With
                // SixPacks 1 and XFDRole not 1, the PFD role gets six-pack and the MFD role the
                // PFD handler. Without six-packs, XFDRole 1 maps roles straight across, and any
                // other XFDRole crosses them. A role that is neither PFD nor MFD reaches no
                // handler.
                if (VersionSwitch == 1f)
                {
                    if (SixPackSetup == 1f)
                    {
                        if (XFDRole == 1f)
                        {
                            if (_displayRole == DisplayRole.MFD)
                                HandleSixPacks2(Button_Name[1], Button_State[1]);
                            else if (_displayRole == DisplayRole.PFD)
                                HandleMFD2(Button_Name[1], Button_State[1]);
                        }
                        else
                        {
                            if (_displayRole == DisplayRole.PFD)
                                HandleSixPacks2(Button_Name[1], Button_State[1]);
                            else if (_displayRole == DisplayRole.MFD)
                                HandlePFD2(Button_Name[1], Button_State[1]);
                        }
                    }
                    else
                    {
                        if (XFDRole == 1f) // Co-Pilot PFD
                        {
                            if (_displayRole == DisplayRole.MFD)
                                HandleMFD2(Button_Name[1], Button_State[1]);
                            else if (_displayRole == DisplayRole.PFD)
                                HandlePFD2(Button_Name[1], Button_State[1]);
                        }
                        else
                        {
                            if (_displayRole == DisplayRole.MFD)
                                HandlePFD2(Button_Name[1], Button_State[1]);
                            else if (_displayRole == DisplayRole.PFD)
                                HandleMFD2(Button_Name[1], Button_State[1]);
                        }
                    }
                }
                else
                {
                    // Same decision tree as the branch above, but routed to the handlers without
                    // the 2 suffix. Those act on On and Off separately and send every encoder
                    // detent.
                    if (SixPackSetup == 1f)
                    {
                        if (XFDRole == 1f)
                        {
                            if (_displayRole == DisplayRole.MFD)
                                HandleSixPacks(Button_Name[1], Button_State[1]);
                            else if (_displayRole == DisplayRole.PFD)
                                HandleMFD(Button_Name[1], Button_State[1]);
                        }
                        else
                        {
                            if (_displayRole == DisplayRole.PFD)
                                HandleSixPacks(Button_Name[1], Button_State[1]);
                            else if (_displayRole == DisplayRole.MFD)
                                HandlePFD(Button_Name[1], Button_State[1]);
                        }
                    }
                    else
                    {
                        if (XFDRole == 1f) // Co-Pilot PFD
                        {
                            if (_displayRole == DisplayRole.MFD)
                                HandleMFD(Button_Name[1], Button_State[1]);
                            else if (_displayRole == DisplayRole.PFD)
                                HandlePFD(Button_Name[1], Button_State[1]);
                        }
                        else
                        {
                            if (_displayRole == DisplayRole.MFD)
                                HandlePFD(Button_Name[1], Button_State[1]);
                            else if (_displayRole == DisplayRole.PFD)
                                HandleMFD(Button_Name[1], Button_State[1]);
                        }
                    }
                }
            }
            catch (JsonReaderException)
            {
            }
        }


        /// <summary>
        /// Callback for dataref 68. It passes the value through mapValue with an input range of 0
        /// to 1 and an output range of 0 to 100, then writes the result to the port tagged SWP. It
        /// sends on every callback, with no check for an unchanged value.
        /// </summary>
        private void AvionicsBatchUpdate(double value)
        {
            dimvalue = (float)value;
            dimvalue = mapValue(dimvalue, 0, 1, 0, 100);
            SendToPort(dimvalue, "SWP");
        }

        /// <summary>
        /// Replaces the locally stepped heading, so the next HDG detent steps from the simulator's
        /// value rather than the last local one.
        /// </summary>
        private void Heading(double value) => HDGValue = (float)value;
        private void Comff(double value) { ComffValue = (float)value; ComffState = true; }
        /// <summary>
        /// Calibration listens to these standby callbacks. A COM1 standby update offers Com1 to
        /// both displays, and whichever display is calibrating at that moment takes it; if both are
        /// calibrating, both end up on Com1.
        /// </summary>
        private void Comffstdby(double value)
        {
            ComffStdbyValue = (float)value;
            ComffState = true;
            TryDetectPfdActiveCom(ActiveCom.Com1);
            TryDetectMfdActiveCom(ActiveCom.Com1);
        }
        private void Comff2(double value) { ComffValue2 = (float)value; ComffState = false; }
        /// <summary>
        /// COM2 counterpart: a COM2 standby update offers Com2 to whichever display is calibrating
        /// at that moment.
        /// </summary>
        private void Comffstdby2(double value)
        {
            ComffStdbyValue2 = (float)value;
            ComffState = false;
            TryDetectPfdActiveCom(ActiveCom.Com2);
            TryDetectMfdActiveCom(ActiveCom.Com2);
        }

        /// <summary>
        /// Does nothing unless a PFD calibration is running, so standby updates from ordinary knob
        /// turns never change the stored result. The first callback wins: it clears the flag before
        /// completing the task, so later callbacks in the same window return early. The
        /// null-conditional call and TrySetResult keep it from failing when no task exists yet or
        /// the task is already finished.
        /// </summary>
        private void TryDetectPfdActiveCom(ActiveCom com)
        {
            if (!_isCalibratingPfdCom)
                return;

            PfdActiveCom = com;
            _isCalibratingPfdCom = false;
            _pfdCalibrationTcs?.TrySetResult(true);
        }

        /// <summary>
        /// Same first-callback-wins rule for the MFD, using its own flag and completion task, so a
        /// PFD result never completes an MFD wait.
        /// </summary>
        private void TryDetectMfdActiveCom(ActiveCom com)
        {
            if (!_isCalibratingMfdCom)
                return;

            MfdActiveCom = com;
            _isCalibratingMfdCom = false;
            _mfdCalibrationTcs?.TrySetResult(true);
        }

        /// <summary>
        /// Created anew by each calibration and completed by the detectors. Each field is null
        /// until its first calibration runs.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<bool>? _pfdCalibrationTcs;
        private System.Threading.Tasks.TaskCompletionSource<bool>? _mfdCalibrationTcs;

        /// <summary>
        /// Marks the PFD's COM as Unknown, arms the detector, sends two knob commands 50 ms apart,
        /// and then waits up to one more second for a standby callback. One call therefore takes
        /// about 100 ms plus up to 1000 ms. On timeout the flag is cleared and the value stays
        /// Unknown.
        /// </summary>
        public async Task CalibratePfdCom()
        {
            // Setting Unknown first makes ComSwap skip the PFD while the result is still pending.
            PfdActiveCom = ActiveCom.Unknown;
            _isCalibratingPfdCom = true;
            _pfdCalibrationTcs = new System.Threading.Tasks.TaskCompletionSource<bool>();

            // Toggle GPS COM1 outer knob so a standby frequency update arrives
            CommandsManager.Instance.SendCommand("N1-comupouter");
            await Task.Delay(50);

            CommandsManager.Instance.SendCommand("N1-comdnouter");
            await Task.Delay(50);

            // Wait for the standby frequency callback, or give up after 1s
            var completed = await Task.WhenAny(_pfdCalibrationTcs.Task, Task.Delay(1000));
            // A callback that arrived during the two 50 ms delays has already completed the task,
            // and WhenAny then returns at once.
            if (completed != _pfdCalibrationTcs.Task)
                _isCalibratingPfdCom = false;
        }

        /// <summary>
        /// MFD counterpart with its own flag and task, so a PFD and an MFD calibration can run at
        /// the same time. Both still depend on the same standby callbacks, so whichever radio
        /// reports first answers both.
        /// </summary>
        public async Task CalibrateMfdCom()
        {
            MfdActiveCom = ActiveCom.Unknown;
            _isCalibratingMfdCom = true;
            _mfdCalibrationTcs = new System.Threading.Tasks.TaskCompletionSource<bool>();

            // GPS COM3 (MFD comm panel) — toggle outer knob
            CommandsManager.Instance.SendCommand("N3-comupouter");
            await Task.Delay(50);

            CommandsManager.Instance.SendCommand("N3-comdnouter");
            await Task.Delay(50);

            var completed = await Task.WhenAny(_mfdCalibrationTcs.Task, Task.Delay(1000));
            // On timeout MfdActiveCom stays Unknown. A COM_EN event on the MFD side then turns
            // Unknown into Com1 through Toggle.
            if (completed != _mfdCalibrationTcs.Task)
                _isCalibratingMfdCom = false;
        }

        // COM swap must be symmetric - same codepath for PFD and MFD.

        public async Task ComSwap(DisplayRole role)
        {
            // Both branches work the same way: they skip while the display's COM is Unknown, count
            // the press, recalibrate on every tenth counted press, and then swap the cached active
            // and standby values of the selected radio and write both datarefs.
            if (role == DisplayRole.PFD)
            {
                if (PfdActiveCom == ActiveCom.Unknown)
                    return;

                // Counts only presses that get past the Unknown check. With the initial 9, counted
                // press 1 raises it to 10 and recalibrates; presses 2 to 10 raise it from 1 to 9;
                // press 11 recalibrates again.
                _pfdComSwapCounter++;
                if (_pfdComSwapCounter >= 10)
                {
                    _pfdComSwapCounter = 0;
                    // Skipped while a calibration for this display is already in flight, although
                    // the counter has still been reset to 0.
                    if (!_isCalibratingPfdCom)
                    {
                        // Exceptions from calibration are swallowed so the swap below still runs.
                        // After a calibration the method waits another 50 ms before swapping.
                        try
                        {
                            await CalibratePfdCom();
                            await Task.Delay(50);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Reads PfdActiveCom after any recalibration. If that calibration timed out, the
                // value is Unknown, neither case matches and nothing is swapped.
                switch (PfdActiveCom)
                {
                    case ActiveCom.Com1:
                        // Example: active 118.0 and standby 121.5 become active 121.5 and standby
                        // 118.0 in the cache, and both values are written. The swap uses only
                        // cached values, so it depends on the dataref callbacks having delivered
                        // the current pair.
                        Comfftemp = ComffValue;
                        ComffValue = ComffStdbyValue;
                        ComffStdbyValue = Comfftemp;
                        SetDataRefManager.Instance.SetDataRefValue("Com1freq", ComffValue);
                        SetDataRefManager.Instance.SetDataRefValue("Com1stdby", ComffStdbyValue);
                        break;
                    case ActiveCom.Com2:
                        // The COM2 path uses its own cached pair and temporary, so swapping one
                        // radio never touches the other radio's values.
                        Comfftemp2 = ComffValue2;
                        ComffValue2 = ComffStdbyValue2;
                        ComffStdbyValue2 = Comfftemp2;
                        SetDataRefManager.Instance.SetDataRefValue("Com2freq", ComffValue2);
                        SetDataRefManager.Instance.SetDataRefValue("Com2stdby", ComffStdbyValue2);
                        break;
                }
            }
            else
            {
                // MFD branch. It shares the COM1 and COM2 caches with the PFD branch but has its
                // own counter and its own calibration.
                if (MfdActiveCom == ActiveCom.Unknown)
                    return;

                _mfdComSwapCounter++;
                if (_mfdComSwapCounter >= 10)
                {
                    _mfdComSwapCounter = 0;
                    if (!_isCalibratingMfdCom)
                    {
                        try
                        {
                            await CalibrateMfdCom();
                            await Task.Delay(50);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // As with the PFD, Unknown after a timed-out recalibration matches no case, so no
                // datarefs are written.
                switch (MfdActiveCom)
                {
                    case ActiveCom.Com1:
                        Comfftemp = ComffValue;
                        ComffValue = ComffStdbyValue;
                        ComffStdbyValue = Comfftemp;
                        SetDataRefManager.Instance.SetDataRefValue("Com1freq", ComffValue);
                        SetDataRefManager.Instance.SetDataRefValue("Com1stdby", ComffStdbyValue);
                        break;
                    case ActiveCom.Com2:
                        Comfftemp2 = ComffValue2;
                        ComffValue2 = ComffStdbyValue2;
                        ComffStdbyValue2 = Comfftemp2;
                        SetDataRefManager.Instance.SetDataRefValue("Com2freq", ComffValue2);
                        SetDataRefManager.Instance.SetDataRefValue("Com2stdby", ComffStdbyValue2);
                        break;
                }
            }
        }

        /// <summary>
        /// Anything other than Com1, including Unknown, becomes Com1, so a toggle after a failed
        /// calibration lands on Com1.
        /// </summary>
        private static ActiveCom Toggle(ActiveCom current) => current == ActiveCom.Com1 ? ActiveCom.Com2 : ActiveCom.Com1;

        /// <summary>
        /// HandlePFD and HandleMFD call it only for a COM_EN On event; HandlePFD2 and HandleMFD2
        /// call it for every COM_EN event. In every case the call comes before the radio-select
        /// command is sent.
        /// </summary>
        private void ToggleActiveCom(DisplayRole role)
        {
            if (role == DisplayRole.PFD)
                PfdActiveCom = Toggle(PfdActiveCom);
            else
                MfdActiveCom = Toggle(MfdActiveCom);
        }
        /// <summary>
        /// Decides which display's COM OnDeviceConnected calibrates. Both halves of the outer
        /// VersionSwitch test are identical, so only SixPacks, XFDRole and the role matter. With
        /// XFDRole 1 the result is MFD for the MFD role and PFD otherwise. Example: SixPacks 0,
        /// XFDRole 0 and role MFD give PFD, which matches ProcessMessage sending that role to
        /// HandlePFD.
        /// </summary>
        private DisplayRole GetActiveRole()
        {
            return VersionSwitch == 1f
                ? SixPackSetup == 1f
                    ? XFDRole == 1f
                        ? (_displayRole == DisplayRole.MFD ? DisplayRole.MFD : DisplayRole.PFD)
                        : (_displayRole == DisplayRole.PFD ? DisplayRole.MFD : DisplayRole.PFD)
                    : XFDRole == 1f
                        ? (_displayRole == DisplayRole.MFD ? DisplayRole.MFD : DisplayRole.PFD)
                        : (_displayRole == DisplayRole.MFD ? DisplayRole.PFD : DisplayRole.MFD)
                : SixPackSetup == 1f
                    ? XFDRole == 1f
                        ? (_displayRole == DisplayRole.MFD ? DisplayRole.MFD : DisplayRole.PFD)
                        : (_displayRole == DisplayRole.PFD ? DisplayRole.MFD : DisplayRole.PFD)
                    : XFDRole == 1f
                        ? (_displayRole == DisplayRole.MFD ? DisplayRole.MFD : DisplayRole.PFD)
                        : (_displayRole == DisplayRole.MFD ? DisplayRole.PFD : DisplayRole.MFD);
        }


        /// <summary>
        /// Milliseconds since the shared stopwatch started; the heading detent timing uses it as
        /// its clock.
        /// </summary>
        public static long GetElapsedGapMilliseconds()
        {
            return _infiniteStopwatch.ElapsedMilliseconds;
        }

        /// <summary>
        /// Sends the command back to back, with no pause, until three seconds of wall-clock time
        /// have passed. Nothing is awaited, so the whole loop runs on the caller's thread before
        /// the returned task completes.
        /// </summary>
        public async Task SendCommandFor1SecondAsync(string commandPath)
        {
            DateTime startTime = DateTime.UtcNow;
            while ((DateTime.UtcNow - startTime).TotalSeconds < 3)
            {
                CommandsManager.Instance.SendCommand($"{commandPath}");
            }
        }

        /// <summary>
        /// Translates one event using the N1 command prefix and the g1000n1 pipe paths. For press
        /// buttons, On sends the command in plugin mode (PluginState 1) or a pipe press otherwise;
        /// Off always calls OnButtonUp on the pipe, whatever PluginState is. Encoders send one
        /// command or one Short pipe message per Right or Left detent. The method is async void, so
        /// callers don't wait for the awaited ComSwap inside it.
        /// </summary>
        public async void HandlePFD(string buttonName, string buttonState)
        {
            // NAV volume / COM volume
            if (buttonName == "NAV_VOL_EN")
            {
                if (buttonState == "On")
                {
                    // PluginState is read from settings for every event, so switching modes
                    // applies to the very next press or detent.
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-nvol");
                    else _piping.OnButtonDown("NAV_VOL_EN", "sim/GPS/g1000n1_nvol");
                }
                else if (buttonState == "Off")
                {
                    _piping.OnButtonUp("NAV_VOL_EN", "sim/GPS/g1000n1_nvol");
                }
            }

            if (buttonName == "NAV_VOL")
            {
                if (buttonState == "Right")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-nvolup");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nvol_up");
                }
                if (buttonState == "Left")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-nvoldn");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nvol_dn");
                }
            }

            // Press blocks like this pass the same button name to OnButtonDown and OnButtonUp, and
            // the pipe command path is the same for press and release.
            if (buttonName == "NAV")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-navff");
                    else _piping.OnButtonDown("NAV", "sim/GPS/g1000n1_nav_ff");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("NAV", "sim/GPS/g1000n1_nav_ff"); }
            }

            if (buttonName == "NAV_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-nav12");
                    else _piping.OnButtonDown("NAV_EN", "sim/GPS/g1000n1_nav12");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("NAV_EN", "sim/GPS/g1000n1_nav12"); }
            }

            if (buttonName == "HDG")
            {
                // Heading encoder: detents are tallied per direction. When at least 6 ms have
                // passed since the previous HDG event, the majority direction moves the heading by
                // one step, and a tie leaves it unchanged. Because lastComparisonTime is updated
                // on every event, the 6 ms gap is measured from the previous detent, not from the
                // last applied step.
                long LGap = GetElapsedGapMilliseconds();
                long TimeGapL = lastComparisonTime;
                
                if (buttonState == "Right")
                {
                    rightDirectionCount++; 
                } 
                if (buttonState == "Left")
                {
                    leftDirectionCount++;
                }
                // Example: Right at 100 ms and Right at 103 ms accumulate (3 ms gap, right count
                // 2). Left at 110 ms comes 7 ms later; right 2 beats left 1, so one right step is
                // applied.
                if (LGap - lastComparisonTime >= 6)
                {
                    if (rightDirectionCount > leftDirectionCount)
                    {
                        // A step within 15 ms of the previous step in the same direction adds 2
                        // instead of 1. With StopTimer[0] at 95 and LGap at 100 the gap is 5, so
                        // the heading rises by 2; with StopTimer[0] at 50 it rises by 1.
                        if (LGap - StopTimer[0] > 15)
                            HDGValue++;
                        else
                            HDGValue += 2;
                        StopTimer[0] = LGap; // reset inactivity timer
                    }
                    else if (leftDirectionCount > rightDirectionCount)
                    {
                        if (LGap - StopTimer[1] > 15)
                            HDGValue--;
                        else
                            HDGValue -= 2;
                        StopTimer[1] = LGap; // reset inactivity timer
                    }

                    // Both counts restart after every comparison, whether or not a step was
                    // applied.
                    rightDirectionCount = 0;
                    leftDirectionCount = 0;
                }
                lastComparisonTime = LGap;
                // Written on every HDG event, including events that only added to a count, so the
                // simulator also receives unchanged values.
                SetDataRefManager.Instance.SetDataRefValue("HDG", HDGValue);
            }
            if (buttonName == "NAV1")
            {
                // Encoder blocks like this send one command per Right or Left detent, without the
                // direction voting or the rate steps used for HDG.
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-navupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nav_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-navdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nav_outer_down"); }
            }
            // The else-if only joins the HDG_EN and NAV2 checks. Each name matches at most one
            // block, so the result is the same as with separate ifs.
            if (buttonName == "HDG_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-HDGSync");
                    else _piping.OnButtonDown("HDG_EN", "sim/GPS/g1000n1_hdg_sync");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("HDG_EN", "sim/GPS/g1000n1_hdg_sync"); }
            }
            else if (buttonName == "NAV2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-navupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nav_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-navdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nav_inner_down"); }
            }
            if (buttonName == "ALT2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-AltInnerup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_alt_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-AltInnerdn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_alt_inner_down"); }
            }
            if (buttonName == "ALT")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-AltOuterup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_alt_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-AltOuterdn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_alt_outer_down"); }
            }

            if (buttonName == "COM_VOL_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-cvol");
                    else _piping.OnButtonDown("COM_VOL_EN", "sim/GPS/g1000n1_cvol");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("COM_VOL_EN", "sim/GPS/g1000n1_cvol"); }
            }
            if (buttonName == "COM_VOL")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-cvolup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_cvol_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-cvoldn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_cvol_dn"); }
            }

            // In plugin mode the swap is done by this class through ComSwap for the PFD, and the
            // awaited swap may include a recalibration of up to about 1.1 s. In pipe mode the
            // com_ff pipe command is pressed and released instead.
            if (buttonName == "COM")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) await ComSwap(DisplayRole.PFD);
                    else _piping.OnButtonDown("COM", "sim/GPS/g1000n1_com_ff");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("COM", "sim/GPS/g1000n1_com_ff"); }
            }
            if (buttonName == "COM_EN")
            {
                if (buttonState == "On")
                {
                    // Toggled before either branch, so the local active-COM record changes in
                    // plugin mode and in pipe mode alike. Example: Com1 becomes Com2, and Unknown
                    // becomes Com1.
                    ToggleActiveCom(DisplayRole.PFD);
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-com12");
                    else _piping.OnButtonDown("COM_EN", "sim/GPS/g1000n1_com12");
                }
                else if (buttonState == "Off")
                    { _piping.OnButtonUp("COM_EN", "sim/GPS/g1000n1_com12"); }
            }
            if (buttonName == "COM2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-comupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_com_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-comdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_com_inner_down"); }
            }
            if (buttonName == "COM1")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-comupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_com_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-comdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_com_outer_down"); }
            }

            if (buttonName == "CRS_BARO_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-CRSsync");
                    else _piping.OnButtonDown("CRS_BARO_EN", "sim/GPS/g1000n1_crs_sync");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("CRS_BARO_EN", "sim/GPS/g1000n1_crs_sync"); }
            }
            if (buttonName == "CRS_BARO2")
            {
                // In pipe mode the course knob uses the sim/radios obs_HSI commands rather than a
                // g1000n1 path; HandleMFD sends the same two commands.
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-CRSup"); else _piping.SendPipeMessage("Short:sim/radios/obs_HSI_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-CRSdn"); else _piping.SendPipeMessage("Short:sim/radios/obs_HSI_down"); }
            }

            if (buttonName == "CRS_BARO")
            {
                if (buttonState == "Right")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-Baroup");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_baro_up");
                }
                if (buttonState == "Left")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-Barodn");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_baro_down");
                }
            }

            if (buttonName == "PAN_SW")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-PanPush");
                    else _piping.OnButtonDown("PAN_SW", "sim/GPS/g1000n1_pan_push");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("PAN_SW", "sim/GPS/g1000n1_pan_push"); }
            }
            // No state check here: every event for this name sends the right-pan command four
            // times, once and then three more in the loop, in plugin and pipe mode alike.
            if (buttonName == "PAN_DIR_C")
            {
                if (Settings.Default.PluginState == 1)
                {
                    CommandsManager.Instance.SendCommand("N1-PanRight");
                    for (int i = 0; i < 3; i++) { CommandsManager.Instance.SendCommand("N1-PanRight"); }
                }
                else
                {
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_right");
                    for (int i = 0; i < 3; i++) { _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_right"); }
                }
            }
            // Same fourfold send as PAN_DIR_C, for the left direction. PAN_DIR_D and PAN_DIR_B
            // below repeat the pattern for up and down.
            if (buttonName == "PAN_DIR_A")
            {
                if (Settings.Default.PluginState == 1)
                {
                    CommandsManager.Instance.SendCommand("N1-PanLeft");
                    for (int i = 0; i < 3; i++) { CommandsManager.Instance.SendCommand("N1-PanLeft"); }
                }
                else
                {
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_left"); 
                    for (int i = 0; i < 3; i++) { _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_left"); }
                }
            }
            if (buttonName == "PAN_DIR_D")
            {
                if (Settings.Default.PluginState == 1)
                {
                    CommandsManager.Instance.SendCommand("N1-PanUp");
                    for (int i = 0; i < 3; i++) { CommandsManager.Instance.SendCommand("N1-PanUp"); }
                }
                else
                {
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_up"); 
                    for (int i = 0; i < 3; i++) { _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_up"); }
                }
            }
            if (buttonName == "PAN_DIR_B")
            {
                if (Settings.Default.PluginState == 1)
                {
                    CommandsManager.Instance.SendCommand("N1-PanDown");
                    for (int i = 0; i < 3; i++) { CommandsManager.Instance.SendCommand("N1-PanDown"); }
                }
                else
                {
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_down");
                    for (int i = 0; i < 3; i++) { _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_down"); }
                }
            }
            if (buttonName == "PAN_ENC")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-RangeUp"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_range_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-RangeDn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_range_down"); }
            }

            // FMS Encoder
            if (buttonName == "FMS_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-Cursor");
                    else _piping.OnButtonDown("FMS_EN", "sim/GPS/g1000n1_cursor");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("FMS_EN", "sim/GPS/g1000n1_cursor"); }
            }
            if (buttonName == "FMS2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-fmsupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_fms_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-fmsdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_fms_inner_down"); }
            }
            if (buttonName == "FMS")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-fmsupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_fms_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-fmsdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_fms_outer_down"); }
            }

            // AP / autopilot buttons
            if (buttonName == "AP")
            {
                // The autopilot, nose and menu buttons below follow the press/release pattern.
                // Plugin mode sends one command on On; pipe mode presses on On and releases on
                // Off, with the same name passed to both calls.
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-APButton");
                    else _piping.OnButtonDown("AP", "sim/GPS/g1000n1_ap");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("AP", "sim/GPS/g1000n1_ap"); }
            }
            if (buttonName == "AP_HDG")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-HDGButton");
                    else _piping.OnButtonDown("AP_HDG", "sim/GPS/g1000n1_hdg");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("AP_HDG", "sim/GPS/g1000n1_hdg"); }
            }
            if (buttonName == "AP_NAV")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-NAVButton");
                    else _piping.OnButtonDown("AP_NAV", "sim/GPS/g1000n1_nav");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("AP_NAV", "sim/GPS/g1000n1_nav"); }
            }
            if (buttonName == "APR")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-APRButton");
                    else _piping.OnButtonDown("APR", "sim/GPS/g1000n1_apr");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("APR", "sim/GPS/g1000n1_apr"); }
            }
            if (buttonName == "VS")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-VSButton");
                    else _piping.OnButtonDown("VS", "sim/GPS/g1000n1_vs");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("VS", "sim/GPS/g1000n1_vs"); }
            }
            if (buttonName == "FLC")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-FLCButton");
                    else _piping.OnButtonDown("FLC", "sim/GPS/g1000n1_flc");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("FLC", "sim/GPS/g1000n1_flc"); }
            }
            if (buttonName == "FD")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-FDButton");
                    else _piping.OnButtonDown("FD", "sim/GPS/g1000n1_fd");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("FD", "sim/GPS/g1000n1_fd"); }
            }

            if (buttonName == "AP_ALT")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-ALTButton");
                    else _piping.OnButtonDown("AP_ALT", "sim/GPS/g1000n1_alt");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("AP_ALT", "sim/GPS/g1000n1_alt"); }
            }
            if (buttonName == "VNV")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-VNVButton");
                    else _piping.OnButtonDown("VNV", "sim/GPS/g1000n1_vnv");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("VNV", "sim/GPS/g1000n1_vnv"); }
            }
            if (buttonName == "BC")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-BCButton");
                    else _piping.OnButtonDown("BC", "sim/GPS/g1000n1_bc");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("BC", "sim/GPS/g1000n1_bc"); }
            }

            // Nose up/down buttons
            if (buttonName == "NOSE_UP")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-NoseUpButton");
                    else _piping.OnButtonDown("NOSE_UP", "sim/GPS/g1000n1_nose_up");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("NOSE_UP", "sim/GPS/g1000n1_nose_up"); }
            }
            if (buttonName == "NOSE_DN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-NoseDnButton");
                    else _piping.OnButtonDown("NOSE_DN", "sim/GPS/g1000n1_nose_down");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("NOSE_DN", "sim/GPS/g1000n1_nose_down"); }
            }

            // FPL/DirectTo/Menu/Proc/Clr/Ent
            if (buttonName == "DIRECTTO")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-DirectButton");
                    else _piping.OnButtonDown("DIRECTTO", "sim/GPS/g1000n1_direct");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("DIRECTTO", "sim/GPS/g1000n1_direct"); }
            }
            if (buttonName == "FPL")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-FPLButton");
                    else _piping.OnButtonDown("FPL", "sim/GPS/g1000n1_fpl");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("FPL", "sim/GPS/g1000n1_fpl"); }
            }
            if (buttonName == "CLR")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-CLRButton");
                    else _piping.OnButtonDown("CLR", "sim/GPS/g1000n1_clr");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("CLR", "sim/GPS/g1000n1_clr"); }
            }
            if (buttonName == "MENU")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-MenuButton");
                    else _piping.OnButtonDown("MENU", "sim/GPS/g1000n1_menu");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("MENU", "sim/GPS/g1000n1_menu"); }
            }
            if (buttonName == "PROC")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-ProcButton");
                    else _piping.OnButtonDown("PROC", "sim/GPS/g1000n1_proc");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("PROC", "sim/GPS/g1000n1_proc"); }
            }
            if (buttonName == "ENT")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-ENTButton");
                    else _piping.OnButtonDown("ENT", "sim/GPS/g1000n1_ent");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("ENT", "sim/GPS/g1000n1_ent"); }
            }

            // Softkeys (KEY1..KEY12)
            for (int k = 1; k <= 12; k++)
            {
                // Builds KEY1 to KEY12 and matches each against the event. For KEY7 the plugin
                // command is N1-key7Button and the pipe path ends in softkey7. At most one value
                // of k matches, because the names differ.
                string name = $"KEY{k}";
                if (buttonName == name)
                {
                    if (buttonState == "On")
                    {
                        if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand($"N1-key{k}Button");
                        else _piping.OnButtonDown(name, $"sim/GPS/g1000n1_softkey{k}");
                    }
                    else if (buttonState == "Off") { _piping.OnButtonUp(name, $"sim/GPS/g1000n1_softkey{k}"); }
                }
            }
        }
        /// <summary>
        /// Same mapping as HandlePFD, but with the N3 command prefix and the g1000n3 pipe paths.
        /// ComSwap and ToggleActiveCom act on the MFD here, and the pan buttons repeat on a
        /// background task instead of sending four times at once.
        /// </summary>
        public async void HandleMFD(string buttonName, string buttonState)
        {
            // NAV volume / COM volume
            if (buttonName == "NAV_VOL_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-nvol");
                    else _piping.OnButtonDown("NAV_VOL_EN", "sim/GPS/g1000n3_nvol");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("NAV_VOL_EN", "sim/GPS/g1000n3_nvol"); }
            }

            if (buttonName == "NAV_VOL")
            {
                if (buttonState == "Right")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-nvolup");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nvol_up");
                }
                if (buttonState == "Left")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-nvoldn");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nvol_dn");
                }
            }

            if (buttonName == "NAV")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-navff");
                    else _piping.OnButtonDown("NAV", "sim/GPS/g1000n3_nav_ff");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("NAV", "sim/GPS/g1000n3_nav_ff"); }
            }

            if (buttonName == "NAV_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-nav12");
                    else _piping.OnButtonDown("NAV_EN", "sim/GPS/g1000n3_nav12");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("NAV_EN", "sim/GPS/g1000n3_nav12"); }
            }

            if (buttonName == "HDG")
            {
                // Shares the static counters and lastComparisonTime with HandlePFD, so HDG detents
                // from both handlers fall into one window. StopTimer and HDGValue belong to this
                // instance.
                long LGap = GetElapsedGapMilliseconds();
                long TimeGapL = lastComparisonTime;
                
                if (buttonState == "Right")
                {
                    rightDirectionCount++; // Accumulate right update events.
                }
                if (buttonState == "Left")
                {
                    leftDirectionCount++; // Accumulate left update events.
                }
                if (LGap - lastComparisonTime >= 6)
                {
                    if (rightDirectionCount > leftDirectionCount)
                    {
                        if (LGap - StopTimer[0] > 15)
                            HDGValue++;
                        else
                            HDGValue += 2;
                        StopTimer[0] = LGap; // reset inactivity timer
                    }
                    else if (leftDirectionCount > rightDirectionCount)
                    {
                        if (LGap - StopTimer[1] > 15)
                            HDGValue--;
                        else
                            HDGValue -= 2;
                        StopTimer[1] = LGap; // reset inactivity timer
                    }

                    rightDirectionCount = 0;
                    leftDirectionCount = 0;
                }
                lastComparisonTime = LGap;
                SetDataRefManager.Instance.SetDataRefValue("HDG", HDGValue);
            }
            if (buttonName == "NAV1")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-navupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nav_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-navdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nav_outer_down"); }
            }
            if (buttonName == "HDG_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-HDGSync");
                    else _piping.OnButtonDown("HDG_EN", "sim/GPS/g1000n3_hdg_sync");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("HDG_EN", "sim/GPS/g1000n3_hdg_sync"); }
            }
            else if (buttonName == "NAV2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-navupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nav_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-navdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nav_inner_down"); }
            }
            if (buttonName == "ALT2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-AltInnerup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_alt_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-AltInnerdn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_alt_inner_down"); }
            }
            if (buttonName == "ALT")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-AltOuterup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_alt_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-AltOuterdn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_alt_outer_down"); }
            }

            // COM volume / COM swap / COM toggle
            if (buttonName == "COM_VOL_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-cvol");
                    else _piping.OnButtonDown("COM_VOL_EN", "sim/GPS/g1000n3_cvol");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("COM_VOL_EN", "sim/GPS/g1000n3_cvol"); }
            }
            if (buttonName == "COM_VOL")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-cvolup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_cvol_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-cvoldn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_cvol_dn"); }
            }

            if (buttonName == "COM")
            {
                if (buttonState == "On")
                {
                    // Awaits the MFD swap. When MfdActiveCom is Unknown, the swap returns at once
                    // with no change.
                    if (Settings.Default.PluginState == 1) await ComSwap(DisplayRole.MFD);
                    else _piping.OnButtonDown("COM", "sim/GPS/g1000n3_com_ff");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("COM", "sim/GPS/g1000n3_com_ff"); }
            }
            if (buttonName == "COM_EN")
            {
                if (buttonState == "On")
                {
                    // MFD counterpart of the PFD toggle; PfdActiveCom is left untouched.
                    ToggleActiveCom(DisplayRole.MFD);
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-com12");
                    else _piping.OnButtonDown("COM_EN", "sim/GPS/g1000n3_com12");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("COM_EN", "sim/GPS/g1000n3_com12"); }
            }
            if (buttonName == "COM2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-comupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_com_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-comdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_com_inner_down"); }
            }
            if (buttonName == "COM1")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-comupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_com_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-comdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_com_outer_down"); }
            }

            // CRS_BARO_EN is the sync button, CRS_BARO2 the course knob, CRS_BARO the baro knob.
            if (buttonName == "CRS_BARO_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-CRSsync");
                    else _piping.OnButtonDown("CRS_BARO_EN", "sim/GPS/g1000n3_crs_sync");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("CRS_BARO_EN", "sim/GPS/g1000n3_crs_sync"); }
            }
            if (buttonName == "CRS_BARO2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-CRSup"); else _piping.SendPipeMessage("Short:sim/radios/obs_HSI_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-CRSdn"); else _piping.SendPipeMessage("Short:sim/radios/obs_HSI_down"); }
            }

            if (buttonName == "CRS_BARO")
            {
                if (buttonState == "Right")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-Baroup");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_baro_up");
                }
                if (buttonState == "Left")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-Barodn");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_baro_down");
                }
            }

            // Range knob (PAN_ENC) and PAN controls
            if (buttonName == "PAN_SW")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-PanPush");
                    else _piping.OnButtonDown("PAN_SW", "sim/GPS/g1000n3_pan_push");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("PAN_SW", "sim/GPS/g1000n3_pan_push"); }
            }
            // PAN directional buttons repeat 10x, 50ms apart, on a background task so the
            // delays don't block the serial read thread.
            if (buttonName == "PAN_DIR_C")
            {
                // Each event starts its own burst, and nothing tracks bursts already running. An
                // On and an Off event from one press, or quick repeated presses, therefore give
                // overlapping bursts whose sends interleave. PluginState is read on every
                // iteration, so a mode change can switch paths in the middle of a burst.
                _ = Task.Run(async () =>
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-PanRight");
                        else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_pan_right");
                        await Task.Delay(50);
                    }
                });
            }
            if (buttonName == "PAN_DIR_A")
            {
                _ = Task.Run(async () =>
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-PanLeft");
                        else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_pan_left");
                        await Task.Delay(50);
                    }
                });
            }
            if (buttonName == "PAN_DIR_D")
            {
                _ = Task.Run(async () =>
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-PanUp");
                        else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_pan_up");
                        await Task.Delay(50);
                    }
                });
            }
            if (buttonName == "PAN_DIR_B")
            {
                _ = Task.Run(async () =>
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-PanDown");
                        else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_pan_down");
                        await Task.Delay(50);
                    }
                });
            }
            if (buttonName == "PAN_ENC")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-RangeUp"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_range_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-RangeDn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_range_down"); }
            }

            if (buttonName == "FMS_EN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-Cursor");
                    else _piping.OnButtonDown("FMS_EN", "sim/GPS/g1000n3_cursor");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("FMS_EN", "sim/GPS/g1000n3_cursor"); }
            }
            if (buttonName == "FMS2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-fmsupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_fms_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-fmsdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_fms_inner_down"); }
            }
            if (buttonName == "FMS")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-fmsupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_fms_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-fmsdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_fms_outer_down"); }
            }

            // AP / autopilot buttons
            if (buttonName == "AP")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-APButton");
                    else _piping.OnButtonDown("AP", "sim/GPS/g1000n3_ap");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("AP", "sim/GPS/g1000n3_ap"); }
            }
            if (buttonName == "AP_HDG")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-HDGButton");
                    else _piping.OnButtonDown("AP_HDG", "sim/GPS/g1000n3_hdg");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("AP_HDG", "sim/GPS/g1000n3_hdg"); }
            }
            if (buttonName == "AP_NAV")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-NAVButton");
                    else _piping.OnButtonDown("AP_NAV", "sim/GPS/g1000n3_nav");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("AP_NAV", "sim/GPS/g1000n3_nav"); }
            }
            if (buttonName == "APR")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-APRButton");
                    else _piping.OnButtonDown("APR", "sim/GPS/g1000n3_apr");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("APR", "sim/GPS/g1000n3_apr"); }
            }
            if (buttonName == "VS")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-VSButton");
                    else _piping.OnButtonDown("VS", "sim/GPS/g1000n3_vs");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("VS", "sim/GPS/g1000n3_vs"); }
            }
            if (buttonName == "FLC")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-FLCButton");
                    else _piping.OnButtonDown("FLC", "sim/GPS/g1000n3_flc");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("FLC", "sim/GPS/g1000n3_flc"); }
            }
            if (buttonName == "FD")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-FDButton");
                    else _piping.OnButtonDown("FD", "sim/GPS/g1000n3_fd");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("FD", "sim/GPS/g1000n3_fd"); }
            }

            if (buttonName == "AP_ALT")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-ALTButton");
                    else _piping.OnButtonDown("AP_ALT", "sim/GPS/g1000n3_alt");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("AP_ALT", "sim/GPS/g1000n3_alt"); }
            }
            if (buttonName == "VNV")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-VNVButton");
                    else _piping.OnButtonDown("VNV", "sim/GPS/g1000n3_vnv");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("VNV", "sim/GPS/g1000n3_vnv"); }
            }
            if (buttonName == "BC")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-BCButton");
                    else _piping.OnButtonDown("BC", "sim/GPS/g1000n3_bc");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("BC", "sim/GPS/g1000n3_bc"); }
            }

            if (buttonName == "NOSE_UP")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-NoseUpButton");
                    else _piping.OnButtonDown("NOSE_UP", "sim/GPS/g1000n3_nose_up");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("NOSE_UP", "sim/GPS/g1000n3_nose_up"); }
            }
            if (buttonName == "NOSE_DN")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-NoseDnButton");
                    else _piping.OnButtonDown("NOSE_DN", "sim/GPS/g1000n3_nose_down");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("NOSE_DN", "sim/GPS/g1000n3_nose_down"); }
            }

            if (buttonName == "DIRECTTO")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-DirectButton");
                    else _piping.OnButtonDown("DIRECTTO", "sim/GPS/g1000n3_direct");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("DIRECTTO", "sim/GPS/g1000n3_direct"); }
            }
            if (buttonName == "FPL")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-FPLButton");
                    else _piping.OnButtonDown("FPL", "sim/GPS/g1000n3_fpl");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("FPL", "sim/GPS/g1000n3_fpl"); }
            }
            if (buttonName == "CLR")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-CLRButton");
                    else _piping.OnButtonDown("CLR", "sim/GPS/g1000n3_clr");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("CLR", "sim/GPS/g1000n3_clr"); }
            }
            if (buttonName == "MENU")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-MenuButton");
                    else _piping.OnButtonDown("MENU", "sim/GPS/g1000n3_menu");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("MENU", "sim/GPS/g1000n3_menu"); }
            }
            if (buttonName == "PROC")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-ProcButton");
                    else _piping.OnButtonDown("PROC", "sim/GPS/g1000n3_proc");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("PROC", "sim/GPS/g1000n3_proc"); }
            }
            if (buttonName == "ENT")
            {
                if (buttonState == "On")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-ENTButton");
                    else _piping.OnButtonDown("ENT", "sim/GPS/g1000n3_ent");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("ENT", "sim/GPS/g1000n3_ent"); }
            }

            for (int k = 1; k <= 12; k++)
            {
                string name = $"KEY{k}";
                if (buttonName == name)
                {
                    if (buttonState == "On")
                    {
                        if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand($"N3-key{k}Button");
                        else _piping.OnButtonDown(name, $"sim/GPS/g1000n3_softkey{k}");
                    }
                    else if (buttonState == "Off") { _piping.OnButtonUp(name, $"sim/GPS/g1000n3_softkey{k}"); }
                }
            }
        }

        /// <summary>
        /// Handles the display routed to six-pack controls: a baro-standard button and four
        /// encoders. The else-if chain runs at most one branch per event, and names not listed here
        /// are ignored.
        /// </summary>
        public void HandleSixPacks(string buttonName, string buttonState)
        {
            if (buttonName == "CRS_BARO_EN")
            {
                if (buttonState == "On")
                {
                    // A press sends Barometer_2992 in plugin mode or a pipe press otherwise; the
                    // release always goes to the pipe, as in HandlePFD.
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("Barometer_2992");
                    else _piping.OnButtonDown("CRS_BARO_EN", "sim/instruments/barometer_2992");
                }
                else if (buttonState == "Off") { _piping.OnButtonUp("CRS_BARO_EN", "sim/instruments/barometer_2992"); }
            }

            else if (buttonName == "NAV2")
            {
                // Knob moves 0.01 per detent and is clamped to -1 to 1. From 0.995 a Right detent
                // gives 1.005, which is clamped to 1; starting from 0 it takes about 100 detents
                // to reach either end. An event in any other state leaves Knob unchanged but still
                // sends it.
                if (buttonState == "Right") { Knob += 0.01f; }
                if (buttonState == "Left") { Knob -= 0.01f; }
                Knob = Math.Clamp(Knob, -1, 1);
                if (Settings.Default.PluginState == 1)
                {
                    // Plugin mode writes the clamped value to the knobTAS dataref. Pipe mode sends
                    // it inline in a DataRef message, using the number formatted by string
                    // interpolation.
                    SetDataRefManager.Instance.SetDataRefValue("knobTAS", Knob);
                }
                else
                _piping.SendPipeMessage($"DataRef:laminar/c172/knob_TAS={Knob}");
            }
            else if (buttonName == "COM2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("RefUp"); else _piping.SendPipeMessage("Short:sim/instruments/ah_ref_down"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("RefDown"); else _piping.SendPipeMessage("Short:sim/instruments/ah_ref_up"); }
            }

            else if (buttonName == "HDG")
            {
                // Here every HDG detent sends one DG command; HandleSixPacks2 sends one for every
                // second detent instead.
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("DGUp"); else _piping.SendPipeMessage("Short:sim/instruments/DG_sync_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("DGDown"); else _piping.SendPipeMessage("Short:sim/instruments/DG_sync_down"); }
            }
            else if (buttonName == "CRS_BARO2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("BaroUp"); else _piping.SendPipeMessage("Short:sim/instruments/barometer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("BaroDown"); else _piping.SendPipeMessage("Short:sim/instruments/barometer_down"); }
            }
            else if (buttonName == "CRS_BARO")
            {
                // On the six-pack side, CRS_BARO drives heading commands and CRS_BARO2 drives the
                // barometer; in HandlePFD, CRS_BARO drives the baro and CRS_BARO2 the course.
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("HeadingUp"); else _piping.SendPipeMessage("Short:sim/autopilot/heading_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("HeadingDown"); else _piping.SendPipeMessage("Short:sim/autopilot/heading_down"); }
            }
        }

        /// <summary>
        /// Used for XFDVersion 1 hardware, with the same N1 commands and paths as HandlePFD. Press
        /// buttons ignore ButtonState: every event for their name sends the command or a pipe
        /// press, and no release is sent. The volume encoders act only on every second detent, and
        /// the pan buttons send four times.
        /// </summary>
        public async void HandlePFD2(string buttonName, string buttonState)
        {
            if (buttonName == "NAV_VOL_EN")
            {
                if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-nvol");
                else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nvol");
            }
            // NAV volume acts on every second encoder step
            if (buttonName == "NAV_VOL")
            {
                // Fires on every second NAV_VOL event, in the direction of that second event:
                // Right then Right gives one up step, Right then Left one down step. The counter
                // belongs to this instance and returns to 0 after firing.
                Encoder_Counter[0]++;
                if (Encoder_Counter[0] == 2)
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-nvolup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nvol_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-nvoldn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nvol_dn"); }
                    Encoder_Counter[0] = 0;
                }
            }

            if (buttonName == "NAV")
            {
                if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-navff");
                else _piping.OnButtonDown("NAV", "sim/GPS/g1000n1_nav_ff");
            }
            if (buttonName == "NAV_EN")
            {
                if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-nav12");
                else _piping.OnButtonDown("NAV_EN", "sim/GPS/g1000n1_nav12");
            }

            // Same heading logic as HandlePFD, on the shared window. Example: a Left detent 20 ms
            // after the last left step (StopTimer[1]) lowers the heading by 1; one arriving within
            // 15 ms of that step lowers it by 2.
            if (buttonName == "HDG")
            {
                long LGap = GetElapsedGapMilliseconds();
                long TimeGapL = lastComparisonTime;
                #region HDG Stuff
                if (buttonState == "Right")
                {
                    rightDirectionCount++; // Accumulate right update events.
                }
                if (buttonState == "Left")
                {
                    leftDirectionCount++; // Accumulate left update events.
                }
                if (LGap - lastComparisonTime >= 6)
                {
                    if (rightDirectionCount > leftDirectionCount)
                    {
                        if (LGap - StopTimer[0] > 15)
                            HDGValue++;
                        else
                            HDGValue += 2;
                        StopTimer[0] = LGap; // reset inactivity timer
                    }
                    else if (leftDirectionCount > rightDirectionCount)
                    {
                        if (LGap - StopTimer[1] > 15)
                            HDGValue--;
                        else
                            HDGValue -= 2;
                        StopTimer[1] = LGap; // reset inactivity timer
                    }

                    rightDirectionCount = 0;
                    leftDirectionCount = 0;
                }
                lastComparisonTime = LGap;
                SetDataRefManager.Instance.SetDataRefValue("HDG", HDGValue);
                #endregion
            }

            if (buttonName == "NAV1")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-navupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nav_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-navdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nav_outer_down"); }
            }
            if (buttonName == "HDG_EN")
            {
                if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-HDGSync");
                else _piping.OnButtonDown("HDG_EN", "sim/GPS/g1000n1_hdg_sync");
            }
            if (buttonName == "NAV2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-navupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nav_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-navdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_nav_inner_down"); }
            }
            if (buttonName == "ALT2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-AltInnerup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_alt_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-AltInnerdn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_alt_inner_down"); }
            }
            if (buttonName == "ALT")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-AltOuterup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_alt_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-AltOuterdn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_alt_outer_down"); }
            }

            if (buttonName == "COM_VOL_EN")
            {
                if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-cvol");
                else _piping.OnButtonDown("COM_VOL_EN", "sim/GPS/g1000n1_cvol");
            }
            // COM volume acts on every second encoder step
            if (buttonName == "COM_VOL")
            {
                // Slot 1 is this handler's COM volume counter, kept apart from the NAV volume
                // counter in slot 0, so turning one knob never fires the other.
                Encoder_Counter[1]++;
                if (Encoder_Counter[1] == 2)
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-cvolup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_cvol_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-cvoldn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_cvol_dn"); }
                    Encoder_Counter[1] = 0;
                }
            }

            if (buttonName == "COM")
            {
                // Runs for every COM event, not only On. In plugin mode each event counts toward
                // ComSwap's ten-press recalibration.
                if (Settings.Default.PluginState == 1) await ComSwap(DisplayRole.PFD);
                else _piping.OnButtonDown("COM", "sim/GPS/g1000n1_com_ff");
            }
            if (buttonName == "COM_EN")
            {
                // Toggles on every COM_EN event, whatever its state, before the select command is
                // sent.
                ToggleActiveCom(DisplayRole.PFD);
                if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-com12");
                else _piping.OnButtonDown("COM_EN", "sim/GPS/g1000n1_com12");
            }
            if (buttonName == "COM2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-comupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_com_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-comdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_com_inner_down"); }
            }
            if (buttonName == "COM1")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-comupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_com_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-comdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_com_outer_down"); }
            }

            if (buttonName == "CRS_BARO_EN")
            {
                if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-CRSsync");
                else _piping.OnButtonDown("CRS_BARO_EN", "sim/GPS/g1000n1_crs_sync");
            }
            if (buttonName == "CRS_BARO2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-CRSup"); else _piping.SendPipeMessage("Short:sim/radios/obs_HSI_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-CRSdn"); else _piping.SendPipeMessage("Short:sim/radios/obs_HSI_down"); }
            }

            if (buttonName == "CRS_BARO")
            {
                if (buttonState == "Right")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-Baroup");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_baro_up");
                }
                if (buttonState == "Left")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-Barodn");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_baro_down");
                }
            }

            if (buttonName == "PAN_SW")
            {
                if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-PanPush");
                else _piping.OnButtonDown("PAN_SW", "sim/GPS/g1000n1_pan_push");
            }

            // Four sends per event in both modes; the inner braces only group the statements.
            if (buttonName == "PAN_DIR_C")
            {
                if (Settings.Default.PluginState == 1)
                {
                    CommandsManager.Instance.SendCommand("N1-PanRight"); CommandsManager.Instance.SendCommand("N1-PanRight");
                    CommandsManager.Instance.SendCommand("N1-PanRight"); CommandsManager.Instance.SendCommand("N1-PanRight");
                }
                else
                {
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_right"); { _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_right"); }
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_right"); { _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_right"); }
                }
            }
            if (buttonName == "PAN_DIR_A")
            {
                if (Settings.Default.PluginState == 1)
                {
                    CommandsManager.Instance.SendCommand("N1-PanLeft"); CommandsManager.Instance.SendCommand("N1-PanLeft");
                    CommandsManager.Instance.SendCommand("N1-PanLeft"); CommandsManager.Instance.SendCommand("N1-PanLeft");
                }
                else
                {
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_left");{ _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_left"); }
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_left");{ _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_left"); }
                }
            }
            if (buttonName == "PAN_DIR_D")
            {
                if (Settings.Default.PluginState == 1)
                {
                    CommandsManager.Instance.SendCommand("N1-PanUp"); CommandsManager.Instance.SendCommand("N1-PanUp");
                    CommandsManager.Instance.SendCommand("N1-PanUp"); CommandsManager.Instance.SendCommand("N1-PanUp");
                }
                else
                {
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_up");{ _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_up"); }
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_up");{ _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_up"); }
                }
            }
            if (buttonName == "PAN_DIR_B")
            {
                if (Settings.Default.PluginState == 1)
                {
                    CommandsManager.Instance.SendCommand("N1-PanDown"); CommandsManager.Instance.SendCommand("N1-PanDown");
                    CommandsManager.Instance.SendCommand("N1-PanDown"); CommandsManager.Instance.SendCommand("N1-PanDown");
                }
                else
                {
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_down"); { _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_down"); }
                    _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_down"); { _piping.SendPipeMessage("Short:sim/GPS/g1000n1_pan_down"); }
                }
            }
            if (buttonName == "PAN_ENC")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-RangeUp"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_range_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-RangeDn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_range_down"); }
            }
            if (buttonName == "FMS_EN")
            {
                if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-Cursor");
                else _piping.OnButtonDown("FMS_EN", "sim/GPS/g1000n1_cursor");
            }
            if (buttonName == "FMS2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-fmsupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_fms_inner_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-fmsdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_fms_inner_down"); }
            }
            if (buttonName == "FMS")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-fmsupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_fms_outer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-fmsdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n1_fms_outer_down"); }
            }

            // AP / autopilot buttons
            if (buttonName == "AP") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-APButton"); else _piping.OnButtonDown("AP", "sim/GPS/g1000n1_ap"); }
            if (buttonName == "AP_HDG") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-HDGButton"); else _piping.OnButtonDown("AP_HDG", "sim/GPS/g1000n1_hdg"); }
            if (buttonName == "AP_NAV") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-NAVButton"); else _piping.OnButtonDown("AP_NAV", "sim/GPS/g1000n1_nav"); }
            if (buttonName == "APR") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-APRButton"); else _piping.OnButtonDown("APR", "sim/GPS/g1000n1_apr"); }
            if (buttonName == "VS") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-VSButton"); else _piping.OnButtonDown("VS", "sim/GPS/g1000n1_vs"); }
            if (buttonName == "FLC") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-FLCButton"); else _piping.OnButtonDown("FLC", "sim/GPS/g1000n1_flc"); }
            if (buttonName == "FD") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-FDButton"); else _piping.OnButtonDown("FD", "sim/GPS/g1000n1_fd"); }

            if (buttonName == "AP_ALT") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-ALTButton"); else _piping.OnButtonDown("AP_ALT", "sim/GPS/g1000n1_alt"); }
            if (buttonName == "VNV") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-VNVButton"); else _piping.OnButtonDown("VNV", "sim/GPS/g1000n1_vnv"); }
            if (buttonName == "BC") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-BCButton"); else _piping.OnButtonDown("BC", "sim/GPS/g1000n1_bc"); }

            if (buttonName == "NOSE_UP") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-NoseUpButton"); else _piping.OnButtonDown("NOSE_UP", "sim/GPS/g1000n1_nose_up"); }
            if (buttonName == "NOSE_DN") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-NoseDnButton"); else _piping.OnButtonDown("NOSE_DN", "sim/GPS/g1000n1_nose_down"); }

            // FPL/DirectTo/Menu/Proc/Clr/Ent
            if (buttonName == "DIRECTTO") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-DirectButton"); else _piping.OnButtonDown("DIRECTTO", "sim/GPS/g1000n1_direct"); }
            if (buttonName == "FPL") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-FPLButton"); else _piping.OnButtonDown("FPL", "sim/GPS/g1000n1_fpl"); }
            if (buttonName == "CLR") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-CLRButton"); else _piping.OnButtonDown("CLR", "sim/GPS/g1000n1_clr"); }
            if (buttonName == "MENU") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-MenuButton"); else _piping.OnButtonDown("MENU", "sim/GPS/g1000n1_menu"); }
            if (buttonName == "PROC") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-ProcButton"); else _piping.OnButtonDown("PROC", "sim/GPS/g1000n1_proc"); }
            if (buttonName == "ENT") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N1-ENTButton"); else _piping.OnButtonDown("ENT", "sim/GPS/g1000n1_ent"); }

            // Softkeys
            for (int k = 1; k <= 12; k++)
            {
                // Softkeys fire on every event for their name, with no state check and no release
                // sent.
                string name = $"KEY{k}";
                if (buttonName == name)
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand($"N1-key{k}Button");
                    else _piping.OnButtonDown(name, $"sim/GPS/g1000n1_softkey{k}");
                }
            }
        }

        /// <summary>
        /// MFD counterpart of HandlePFD2, using N3 and g1000n3. It has its own volume counters in
        /// slots 2 and 3 and sends the pan commands once per event.
        /// </summary>
        public async void HandleMFD2(string buttonName, string buttonState)
        {
                if (buttonName == "NAV_VOL_EN")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-nvol");
                    else _piping.OnButtonDown("NAV_VOL_EN", "sim/GPS/g1000n3_nvol");
                }
                // NAV volume acts on every second encoder step
                if (buttonName == "NAV_VOL")
                {
                    // Slot 2 fires on every second NAV_VOL event and then resets, independently of
                    // the HandlePFD2 counters.
                    Encoder_Counter[2]++;
                    if (Encoder_Counter[2] == 2)
                    {
                        if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-nvolup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nvol_up"); }
                        if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-nvoldn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nvol_dn"); }
                        Encoder_Counter[2] = 0;
                    }
                }

                if (buttonName == "NAV")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-navff");
                    else _piping.OnButtonDown("NAV", "sim/GPS/g1000n3_nav_ff");
                }

                if (buttonName == "NAV_EN")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-nav12");
                    else _piping.OnButtonDown("NAV_EN", "sim/GPS/g1000n3_nav12");
                }

                if (buttonName == "HDG")
                {
                    // A single Left detent arriving 10 ms after any earlier HDG event compares
                    // left 1 against right 0 and steps down at once. If it arrives only 3 ms after
                    // that event, it waits in the count for the next event.
                    long LGap = GetElapsedGapMilliseconds();
                    long TimeGapL = lastComparisonTime;
                    
                    if (buttonState == "Right")
                    {
                        rightDirectionCount++; // Accumulate right update events.
                    }
                    if (buttonState == "Left")
                    {
                        leftDirectionCount++; // Accumulate left update events.
                    }
                    if (LGap - lastComparisonTime >= 6)
                    {
                        if (rightDirectionCount > leftDirectionCount)
                        {
                            if (LGap - StopTimer[0] > 15)
                                HDGValue++;
                            else
                                HDGValue += 2;
                            StopTimer[0] = LGap; // reset inactivity timer
                        }
                        else if (leftDirectionCount > rightDirectionCount)
                        {
                            if (LGap - StopTimer[1] > 15)
                                HDGValue--;
                            else
                                HDGValue -= 2;
                            StopTimer[1] = LGap; // reset inactivity timer
                        }

                        rightDirectionCount = 0;
                        leftDirectionCount = 0;
                    }
                    lastComparisonTime = LGap;
                    SetDataRefManager.Instance.SetDataRefValue("HDG", HDGValue);
                    
                }

                if (buttonName == "NAV1")
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-navupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nav_outer_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-navdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nav_outer_down"); }
                }
                if (buttonName == "HDG_EN")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-HDGSync");
                    else _piping.OnButtonDown("HDG_EN", "sim/GPS/g1000n3_hdg_sync");
                }
                if (buttonName == "NAV2")
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-navupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nav_inner_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-navdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_nav_inner_down"); }
                }
                if (buttonName == "ALT2")
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-AltInnerup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_alt_inner_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-AltInnerdn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_alt_inner_down"); }
                }
                if (buttonName == "ALT")
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-AltOuterup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_alt_outer_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-AltOuterdn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_alt_outer_down"); }
                }

                if (buttonName == "COM_VOL_EN")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-cvol");
                    else _piping.OnButtonDown("COM_VOL_EN", "sim/GPS/g1000n3_cvol");
                }
                // COM volume acts on every second encoder step
                if (buttonName == "COM_VOL")
                {
                    // Slot 3 is the HandleMFD2 COM volume counter, separate from slot 2.
                    Encoder_Counter[3]++;
                    if (Encoder_Counter[3] == 2)
                    {
                        if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-cvolup"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_cvol_up"); }
                        if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-cvoldn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_cvol_dn"); }
                        Encoder_Counter[3] = 0;
                    }
                }

                if (buttonName == "COM")
                {
                    // Every COM event counts as a ComSwap press for the MFD, whatever its state.
                    if (Settings.Default.PluginState == 1) await ComSwap(DisplayRole.MFD);
                    else _piping.OnButtonDown("COM", "sim/GPS/g1000n3_com_ff");
                }
                if (buttonName == "COM_EN")
                {
                    ToggleActiveCom(DisplayRole.MFD);
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-com12");
                    else _piping.OnButtonDown("COM_EN", "sim/GPS/g1000n3_com12");
                }
                if (buttonName == "COM2")
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-comupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_com_inner_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-comdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_com_inner_down"); }
                }
                if (buttonName == "COM1")
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-comupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_com_outer_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-comdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_com_outer_down"); }
                }

                if (buttonName == "CRS_BARO_EN")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-CRSsync");
                    else _piping.OnButtonDown("CRS_BARO_EN", "sim/GPS/g1000n3_crs_sync");
                }
                if (buttonName == "CRS_BARO2")
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-CRSup"); else _piping.SendPipeMessage("Short:sim/radios/obs_HSI_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-CRSdn"); else _piping.SendPipeMessage("Short:sim/radios/obs_HSI_down"); }
                }

                if (buttonName == "CRS_BARO")
                {
                    if (buttonState == "Right")
                    {
                        if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-Baroup");
                        else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_baro_up");
                    }
                    if (buttonState == "Left")
                    {
                        if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-Barodn");
                        else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_baro_down");
                    }
                }

                if (buttonName == "PAN_SW")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-PanPush");
                    else _piping.OnButtonDown("PAN_SW", "sim/GPS/g1000n3_pan_push");
                }
                // One send per event here, compared with four in HandlePFD2 and a background burst
                // in HandleMFD.
                if (buttonName == "PAN_DIR_C")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-PanRight");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_pan_right");
                }
                if (buttonName == "PAN_DIR_A")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-PanLeft");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_pan_left");
                }
                if (buttonName == "PAN_DIR_D")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-PanUp");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_pan_up");
                }
                if (buttonName == "PAN_DIR_B")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-PanDown");
                    else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_pan_down");
                }
                if (buttonName == "PAN_ENC")
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-RangeUp"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_range_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-RangeDn"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_range_down"); }
                }

                if (buttonName == "FMS_EN")
                {
                    if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-Cursor");
                    else _piping.OnButtonDown("FMS_EN", "sim/GPS/g1000n3_cursor");
                }
                if (buttonName == "FMS2")
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-fmsupinner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_fms_inner_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-fmsdninner"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_fms_inner_down"); }
                }
                if (buttonName == "FMS")
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-fmsupouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_fms_outer_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-fmsdnouter"); else _piping.SendPipeMessage("Short:sim/GPS/g1000n3_fms_outer_down"); }
                }

                // AP / autopilot buttons
                if (buttonName == "AP") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-APButton"); else _piping.OnButtonDown("AP", "sim/GPS/g1000n3_ap"); }
                if (buttonName == "AP_HDG") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-HDGButton"); else _piping.OnButtonDown("AP_HDG", "sim/GPS/g1000n3_hdg"); }
                if (buttonName == "AP_NAV") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-NAVButton"); else _piping.OnButtonDown("AP_NAV", "sim/GPS/g1000n3_nav"); }
                if (buttonName == "APR") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-APRButton"); else _piping.OnButtonDown("APR", "sim/GPS/g1000n3_apr"); }
                if (buttonName == "VS") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-VSButton"); else _piping.OnButtonDown("VS", "sim/GPS/g1000n3_vs"); }
                if (buttonName == "FLC") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-FLCButton"); else _piping.OnButtonDown("FLC", "sim/GPS/g1000n3_flc"); }
                if (buttonName == "FD") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-FDButton"); else _piping.OnButtonDown("FD", "sim/GPS/g1000n3_fd"); }

                if (buttonName == "AP_ALT") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-ALTButton"); else _piping.OnButtonDown("AP_ALT", "sim/GPS/g1000n3_alt"); }
                if (buttonName == "VNV") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-VNVButton"); else _piping.OnButtonDown("VNV", "sim/GPS/g1000n3_vnv"); }
                if (buttonName == "BC") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-BCButton"); else _piping.OnButtonDown("BC", "sim/GPS/g1000n3_bc"); }

                // Nose up/down.
                if (buttonName == "NOSE_UP") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-NoseUpButton"); else _piping.OnButtonDown("NOSE_UP", "sim/GPS/g1000n3_nose_up"); }
                if (buttonName == "NOSE_DN") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-NoseDnButton"); else _piping.OnButtonDown("NOSE_DN", "sim/GPS/g1000n3_nose_down"); }

                // FPL/DirectTo/etc.
                if (buttonName == "DIRECTTO") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-DirectButton"); else _piping.OnButtonDown("DIRECTTO", "sim/GPS/g1000n3_direct"); }
                if (buttonName == "FPL") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-FPLButton"); else _piping.OnButtonDown("FPL", "sim/GPS/g1000n3_fpl"); }
                if (buttonName == "CLR") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-CLRButton"); else _piping.OnButtonDown("CLR", "sim/GPS/g1000n3_clr"); }
                if (buttonName == "MENU") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-MenuButton"); else _piping.OnButtonDown("MENU", "sim/GPS/g1000n3_menu"); }
                if (buttonName == "PROC") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-ProcButton"); else _piping.OnButtonDown("PROC", "sim/GPS/g1000n3_proc"); }
                if (buttonName == "ENT") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("N3-ENTButton"); else _piping.OnButtonDown("ENT", "sim/GPS/g1000n3_ent"); }

                for (int k = 1; k <= 12; k++)
                {
                    string name = $"KEY{k}";
                    if (buttonName == name)
                    {
                        if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand($"N3-key{k}Button");
                        else _piping.OnButtonDown(name, $"sim/GPS/g1000n3_softkey{k}");
                    }
                }
        }

        /// <summary>
        /// Six-pack handler for XFDVersion 1 hardware. Unlike HandleSixPacks, it sends the baro
        /// button through CommandsManager and the knob value through SetDataRefManager whatever
        /// PluginState is, and the heading knob acts on every second detent.
        /// </summary>
        public void HandleSixPacks2(string buttonName, string buttonState)
        {
            if (buttonName == "CRS_BARO_EN")
                CommandsManager.Instance.SendCommand("Barometer_2992");

            else if (buttonName == "NAV2")
            {
                // Knob2 uses the same 0.01 step and -1 to 1 clamp as Knob but is a separate value,
                // so switching XFDVersion starts from wherever this value was left.
                if (buttonState == "Right") { Knob2 += 0.01f; }
                if (buttonState == "Left") { Knob2 -= 0.01f; }
                Knob2 = Math.Clamp(Knob2, -1, 1);
                // The write runs on a thread-pool task that is not awaited. The lambda reads Knob2
                // when the task runs, so under fast turning it sends the latest value.
                System.Threading.Tasks.Task.Run(() => { SetDataRefManager.Instance.SetDataRefValue("knobTAS", Knob2); });
            }

            else if (buttonName == "COM2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("RefUp"); else _piping.SendPipeMessage("Short:sim/instruments/ah_ref_down"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("RefDown"); else _piping.SendPipeMessage("Short:sim/instruments/ah_ref_up"); }
            }
            
            else if (buttonName == "HDG")
            {
                // Slot 4 counts HDG detents. Every second one sends a single DG command in that
                // detent's direction, and the counter returns to 0.
                Encoder_Counter[4]++;
                if (Encoder_Counter[4] == 2)
                {
                    if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("DGUp"); else _piping.SendPipeMessage("Short:sim/instruments/DG_sync_up"); }
                    if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("DGDown"); else _piping.SendPipeMessage("Short:sim/instruments/DG_sync_down"); }
                    Encoder_Counter[4] = 0;
                }
            }
            else if (buttonName == "CRS_BARO2")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("BaroUp"); else _piping.SendPipeMessage("Short:sim/instruments/barometer_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("BaroDown"); else _piping.SendPipeMessage("Short:sim/instruments/barometer_down"); }
            }
            else if (buttonName == "CRS_BARO")
            {
                if (buttonState == "Right") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("HeadingUp"); else _piping.SendPipeMessage("Short:sim/autopilot/heading_up"); }
                if (buttonState == "Left") { if (Settings.Default.PluginState == 1) CommandsManager.Instance.SendCommand("HeadingDown"); else _piping.SendPipeMessage("Short:sim/autopilot/heading_down"); }
            }
        }

        /// <summary>
        /// Stateless helper that sends a single text datagram; it holds no fields and relies on
        /// nothing in the enclosing class.
        /// </summary>
        public class UdpSender
        {
            // Method to send a UDP message
            public static void SendUdpMessage(string server, int port, string message)
            {
                // A new UdpClient per message, disposed by the using block once the send returns.
                using (UdpClient udpClient = new UdpClient())
                {
                    // ASCII encoding turns every character outside the 7-bit range into '?', so
                    // the payload has exactly one byte per character.
                    byte[] data = Encoding.ASCII.GetBytes(message);
                    // Sends to the given host and port with no connection and no reply. A failure
                    // to resolve or send throws out of the method before the console line is
                    // written.
                    udpClient.Send(data, data.Length, server, port);
                }
                // Written only after the send has returned, so each console line stands for a
                // completed send call.
                Console.WriteLine($"Sent '{message}' to {server}:{port}");
            }
        }
    }
}
