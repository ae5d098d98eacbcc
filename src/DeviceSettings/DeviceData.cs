/*
 * Holds one shared, bindable store of device display and calibration state: fifteen brushes, many
 * float and int readings, slider positions and mode values, each exposed as a property that can
 * raise PropertyChanged so WPF bindings refresh. Callers reach the store through the static
 * Instance and write values through the setters. Every setter that stores a value then calls
 * OnPropertyChanged, which passes the property's own name. Several fields take their starting
 * values from Settings.Default when the singleton is built, and the brushes come from the
 * application's resources, so a running Application must exist before first use. MaxMinMonitor is
 * a separate per-key tracker of running minimum and maximum float values.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json.Linq;
using RenneRia.Properties;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace RenneRia.DeviceSettings
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand, with one event, one raise helper and a backing
    /// field for each property.
    /// </summary>
    public class DeviceData : INotifyPropertyChanged
    {

        /// <summary>
        /// Created once, during type initialization. Its field initializers call
        /// Application.Current.FindResource and read Settings.Default. If Application.Current is
        /// null or the brush key is missing, the exception surfaces as a
        /// TypeInitializationException on first access to Instance, and the type stays unusable for
        /// the rest of the run.
        /// </summary>
        private static readonly DeviceData _instance = new DeviceData();

        /// <summary>
        /// Instance always returns the same object, so every binding and writer shares one set of
        /// values. The class declares no constructor, so C# supplies a public parameterless one. A
        /// separate new DeviceData() would hold its own values, and no binding to Instance would
        /// see its changes.
        /// </summary>
        public static DeviceData Instance => _instance;






        /// <summary>
        /// Raised synchronously on whichever thread runs the setter. It stays null until the first
        /// handler subscribes.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName makes the argument the calling property's name. For example, a write to
        /// DeviceBrush3 raises PropertyChanged with "DeviceBrush3". That string must match the
        /// property name that bindings use, so calls must stay inside the property setters or pass
        /// a name explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            // The ?. skips the call when nobody has subscribed, so raising with no listeners does
            // nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }



        /// <summary>
        /// Every brush field starts from the same resource key, and FindResource throws if that key
        /// is not found in the application resources. The fields may all refer to one shared
        /// resource object. To change a colour, assign a new brush through the property rather than
        /// altering an existing brush in place.
        /// </summary>
        private Brush _deviceBrush1 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush2 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush3 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush4 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush5 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush6 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush7 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush8 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush9 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush10 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush11 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush12 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush13 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush14 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");
        private Brush _deviceBrush15 = (Brush)Application.Current.FindResource("BlueWhiteGradientBrush");

        /// <summary>
        /// Unlike the numeric properties below, the brush setters have no equality check. Assigning
        /// the same brush again still raises PropertyChanged, and null is stored as given.
        /// </summary>
        public Brush DeviceBrush1 { get => _deviceBrush1; set { _deviceBrush1 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush2
        {
            get => _deviceBrush2; set
            { _deviceBrush2 = value; OnPropertyChanged(); }
        }
        public Brush DeviceBrush3 { get => _deviceBrush3; set { _deviceBrush3 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush4 { get => _deviceBrush4; set { _deviceBrush4 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush5 { get => _deviceBrush5; set { _deviceBrush5 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush6 { get => _deviceBrush6; set { _deviceBrush6 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush7 { get => _deviceBrush7; set { _deviceBrush7 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush8 { get => _deviceBrush8; set { _deviceBrush8 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush9 { get => _deviceBrush9; set { _deviceBrush9 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush10 { get => _deviceBrush10; set { _deviceBrush10 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush11 { get => _deviceBrush11; set { _deviceBrush11 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush12 { get => _deviceBrush12; set { _deviceBrush12 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush13 { get => _deviceBrush13; set { _deviceBrush13 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush14 { get => _deviceBrush14; set { _deviceBrush14 = value; OnPropertyChanged(); } }
        public Brush DeviceBrush15 { get => _deviceBrush15; set { _deviceBrush15 = value; OnPropertyChanged(); } }







        /// <summary>
        /// These slider fields read Settings.Default once, when the singleton is built. Later
        /// changes to those settings do not reach these fields. Writes through the properties are
        /// not saved back to Settings anywhere in this class.
        /// </summary>
        private float _groundLeftSlider = Settings.Default.YawMin;
        private float _groundRightSlider = Settings.Default.YawMax;
        private float _groundTrimSlider = Settings.Default.YawCenter;
        private float _airLeftRightSlider = Settings.Default.YawMin2;
        private float _airTrimSlider = Settings.Default.YawCenter2;

        private float _test;

        /// <summary>
        /// Backing fields are read and written only through their matching properties. Assigning a
        /// field directly would skip PropertyChanged, so bound views would keep showing the old
        /// value.
        /// </summary>
        private float _yawRightPBar;
        private float _yawLeftPBar;

        private float _maxYawText;
        private float _minYawText;
        private float _indicatorYawText;

        /// <summary>
        /// The invert and mode values are stored as float like the readings, and nothing here
        /// restricts them to two states. Unlike the roll and pitch flags further down, these three
        /// start at 0.
        /// </summary>
        private float _invertYaw;
        private float _invertBrakes;
        private float _igpmode;


        private float _minLeftText;
        private float _maxLeftText;
        private float _indicatorLeftText;

        private float _minRightText;
        private float _maxRightText;
        private float _indicatorRightText;

        private float _yawMiddleValue;

        private float _leftbrakeLeftPBar;
        private float _leftbrakeRightPBar;
        private float _maxLeftBrakeText;
        private float _minLeftBrakeText;
        private float _indicatorLeftBrakeText;


        private float _rightbrakeLeftPBar;
        private float _rightbrakeRightPBar;

        private float _indicatorRightBrakeText;
        private float _minRightBrakeText;
        private float _maxRightBrakeText;
        private float _rollMaxPBar;
        private float _rollMinPBar;
        private float _pitchMaxPBar;
        private float _pitchMinPBar;
        private float _indicatorRollText;
        private float _maxRollText;
        private float _minRollText;
        private float _indicatorPitchText;
        private float _maxPitchText;
        private float _minPitchText;
        /// <summary>
        /// The roll and pitch reverse values start from Settings.Default. The yaw and brake invert
        /// fields above start at 0.
        /// </summary>
        private float _invertedRoll = Settings.Default.RollReverse;
        private float _invertedPitch = Settings.Default.PitchReverse;

        /// <summary>
        /// Flight-phase sliders: take-off, level turn and descend take their starting values from
        /// the PitchMax, RollMax and PitchMin settings. The flare slider has no setting and starts
        /// at 0.
        /// </summary>
        private float _takeoffSlider = Settings.Default.PitchMax;

        private float _doLevelTurnSlider = Settings.Default.RollMax;

        private float _descendSlider = Settings.Default.PitchMin;

        private float _flareSlider;

        private float _trimSensitivity;

        /// <summary>
        /// TrimCenterValue and TrimSwapValue are ints, unlike the float trim fields around them, so
        /// only whole numbers can be stored in them.
        /// </summary>
        private int _trimCenterValue = Settings.Default.TRWCenterValue;
        /// <summary>
        /// Fields with fixed non-zero starts are the sensitivity lock at 1, the trim angle at 90
        /// and the compass multiplier at 1. Every other field without an initializer starts at 0.
        /// </summary>
        private float _trimSensitivityLock = 1;
        private int _trimSwapValue;
        private float _trimValue;
        private float _trimValueangle = 90;


        private float _switchPFDMode;
        private float _sixPackMode;

        private float _calibrationMode;

        private float _throttleValue;
        private float _mixtureValue;
        private float _minThrottle;
        private float _maxThrottle;
        private float _minMixture;
        private float _maxMixture;

        private int _flaps10Indicator;
        private int _flaps20Indicator;

        private int _pfdDisplayValue;
        private int _mfdDisplayValue;
        private int _mipDisplayValue;

        private float _hobbsvalue;

        private int _pedestalLightValue;
        private int _standbyLightValue;
        private int _avionicsLightValue;
        private int _swcblightValue;

        private float _swcbrawValue;
        private float _avionicsRawValue;
        private float _pedestalRawValue;
        private float _standbyRawValue;

        private int _compasMultiplier = 1;

        private int _monitor1 = 0;
        private int _monitor2 = 0;
        private int _monitor3 = 0;
        private int _monitor4 = 0;



        /// <summary>
        /// Shows the pattern used by every float and int property below: return early when the new
        /// value equals the stored one, otherwise store it and notify. Repeated identical writes
        /// therefore do not wake bindings.
        /// </summary>
        public float Test
        {
            get => _test;
            set
            {
                // Float == is exact. A computed 0.1f + 0.2f may not equal a stored 0.3f and would
                // still raise. 0f and -0f compare equal, so writing -0f over 0f is ignored and the
                // field keeps +0. NaN never equals itself, so assigning NaN raises PropertyChanged
                // every time.
                if (_test == value)
                    return;
                _test = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Progress-bar pair for yaw. The setters accept any value, including negatives or a left
        /// value above the right one, and no clamping happens here.
        /// </summary>
        public float YawRightPBar
        {
            get => _yawRightPBar;
            set
            {
                if (_yawRightPBar == value)
                    return;
                _yawRightPBar = value;
                OnPropertyChanged();

            }
        }

        public float YawLeftPBar
        {
            get => _yawLeftPBar;
            set
            {
                if (_yawLeftPBar == value)
                    return;
                _yawLeftPBar = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Stored as floats despite the Text suffix; nothing in this class formats them.
        /// </summary>
        public float YawMaxText
        {
            get => _maxYawText; set
            {
                if (_maxYawText == value)
                    return;
                _maxYawText = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// No check keeps YawMinText at or below YawMaxText; each one is set independently.
        /// </summary>
        public float YawMinText
        {
            get => _minYawText;
            set
            {
                if (_minYawText == value)
                    return;
                _minYawText = value;
                OnPropertyChanged();
            }
        }

        public float YawIndicatorText
        {
            get => _indicatorYawText;
            set
            {
                if (_indicatorYawText == value)
                    return;
                _indicatorYawText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Among the yaw members, the ground and air sliders are the only ones with saved starting
        /// values: YawMin, YawMax, YawCenter, YawMin2 and YawCenter2.
        /// </summary>
        public float GroundLeftSLider
        {
            get => _groundLeftSlider;
            set
            {
                if (_groundLeftSlider == value)
                    return;
                _groundLeftSlider = value;
                OnPropertyChanged();
            }
        }

        public float GroundRightSLider
        {
            get => _groundRightSlider;
            set
            {
                if (_groundRightSlider == value)
                    return;
                _groundRightSlider = value;
                OnPropertyChanged();
            }
        }

        public float GroundTrimSLider
        {
            get => _groundTrimSlider;
            set
            {
                if (_groundTrimSlider == value)
                    return;
                _groundTrimSlider = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A single value seeded from YawMin2 alone. This class has no separate right-hand air
        /// slider.
        /// </summary>
        public float AirLeftRightSLider
        {
            get => _airLeftRightSlider;
            set
            {
                if (_airLeftRightSlider == value)
                    return;
                _airLeftRightSlider = value;
                OnPropertyChanged();
            }
        }

        public float AirTrimSLider
        {
            get => _airTrimSlider;
            set
            {
                if (_airTrimSlider == value)
                    return;
                _airTrimSlider = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting InvertYaw changes only this field and sends a notification. Nothing in this
        /// class reapplies it to the yaw readings.
        /// </summary>
        public float InvertYaw
        {
            get => _invertYaw;
            set
            {
                if (_invertYaw == value)
                    return;
                _invertYaw = value;
                OnPropertyChanged();
            }
        }

        public float InvertBrakes
        {
            get => _invertBrakes;
            set
            {
                if (_invertBrakes == value)
                    return;
                _invertBrakes = value;
                OnPropertyChanged();
            }
        }

        public float IGPMode
        {
            get => _igpmode;
            set
            {
                if (_igpmode == value)
                    return;
                _igpmode = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The min, max and indicator values for the left and right channels follow the same layout
        /// as the yaw ones. They are independent floats that start at 0.
        /// </summary>
        public float MinLeftText
        {
            get => _minLeftText;
            set
            {
                if (_minLeftText == value)
                    return;
                _minLeftText = value;
                OnPropertyChanged();
            }
        }

        public float MaxLeftText
        {
            get => _maxLeftText;
            set
            {
                if (_maxLeftText == value)
                    return;
                _maxLeftText = value;
                OnPropertyChanged();
            }
        }
        public float LeftIndicatorText
        {
            get => _indicatorLeftText;
            set
            {
                if (_indicatorLeftText == value)
                    return;
                _indicatorLeftText = value;
                OnPropertyChanged();
            }
        }


        public float MinRightText
        {
            get => _minRightText;
            set
            {
                if (_minRightText == value)
                    return;
                _minRightText = value;
                OnPropertyChanged();
            }
        }


        public float MaxRightText
        {
            get => _maxRightText;
            set
            {
                if (_maxRightText == value)
                    return;
                _maxRightText = value;
                OnPropertyChanged();
            }
        }
        public float RightIndicatorText
        {
            get => _indicatorRightText;
            set
            {
                if (_indicatorRightText == value)
                    return;
                _indicatorRightText = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Separate from GroundTrimSLider; setting one does not update the other.
        /// </summary>
        public float YawMiddleValue
        {
            get => _yawMiddleValue;
            set
            {
                if (_yawMiddleValue == value)
                    return;
                _yawMiddleValue = value;
                OnPropertyChanged();

            }
        }



        // Left brake
        public float LeftBrakeLeftPBar
        {
            // The left brake repeats the yaw layout: two progress-bar values, then max, min and
            // indicator text, all starting at 0.
            get => _leftbrakeLeftPBar;
            set
            {
                if (_leftbrakeLeftPBar == value)
                    return;
                _leftbrakeLeftPBar = value;
                OnPropertyChanged();
            }
        }

        public float LeftBrakeRightPBar
        {
            get => _leftbrakeRightPBar;
            set
            {
                if (_leftbrakeRightPBar == value)
                    return;
                _leftbrakeRightPBar = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// These properties are independent. LeftBrakeMaxText places no limit on LeftBrakeLeftPBar
        /// or LeftBrakeRightPBar.
        /// </summary>
        public float LeftBrakeMaxText
        {
            get => _maxLeftBrakeText;
            set
            {
                if (_maxLeftBrakeText == value)
                    return;
                _maxLeftBrakeText = value;
                OnPropertyChanged();
            }

        }
        public float LeftBrakeMinText
        {
            get => _minLeftBrakeText;
            set
            {
                if (_minLeftBrakeText == value)
                    return;
                _minLeftBrakeText = value;
                OnPropertyChanged();
            }
        }

        public float IndicatorLeftBrakeText
        {
            get => _indicatorLeftBrakeText;
            set
            {
                if (_indicatorLeftBrakeText == value)
                    return;
                _indicatorLeftBrakeText = value;
                OnPropertyChanged();
            }
        }


        // Right Brake

        public float RightBrakeLeftPBar
        {
            // The right brake mirrors the left brake members one for one. Here the indicator is
            // declared before min and max.
            get => _rightbrakeLeftPBar;
            set
            {
                if (_rightbrakeLeftPBar == value)
                    return;
                _rightbrakeLeftPBar = value;
                OnPropertyChanged();
            }
        }

        public float RightBrakeRightPBar
        {
            get => _rightbrakeRightPBar;
            set
            {
                if (_rightbrakeRightPBar == value)
                    return;
                _rightbrakeRightPBar = value;
                OnPropertyChanged();
            }
        }



        public float IndicatorRightBrakeText
        {
            get => _indicatorRightBrakeText;
            set
            {
                if (_indicatorRightBrakeText == value)
                    return;
                _indicatorRightBrakeText = value;
                OnPropertyChanged();
            }
        }

        public float RightBrakeMinText
        {

            get => _minRightBrakeText;
            set
            {
                if (_minRightBrakeText == value)
                    return;
                _minRightBrakeText = value;
                OnPropertyChanged();
            }
        }

        public float RightBrakeMaxText
        {
            get => _maxRightBrakeText;
            set
            {
                if (_maxRightBrakeText == value)
                    return;
                _maxRightBrakeText = value;
                OnPropertyChanged();
            }
        }

        // Roll

        public float RollMaxPBar
        {
            // Roll and pitch each have a max and a min progress-bar value, plus max, min and
            // indicator text. All of them start at 0.
            get => _rollMaxPBar;
            set
            {
                if (_rollMaxPBar == value)
                    return;
                _rollMaxPBar = value;
                OnPropertyChanged();
            }
        }
        public float RollMinPBar
        {
            get => _rollMinPBar;
            set
            {
                if (_rollMinPBar == value)
                    return;
                _rollMinPBar = value;
                OnPropertyChanged();
            }
        }
        public float PitchMaxPBar
        {
            get => _pitchMaxPBar;
            set
            {
                if (_pitchMaxPBar == value)
                    return;
                _pitchMaxPBar = value;
                OnPropertyChanged();
            }
        }
        public float PitchMinPBar
        {
            get => _pitchMinPBar;
            set
            {
                if (_pitchMinPBar == value)
                    return;
                _pitchMinPBar = value;
                OnPropertyChanged();
            }
        }

        public float IndicatorRollText
        {
            get => _indicatorRollText;
            set
            {
                if (_indicatorRollText == value)
                    return;
                _indicatorRollText = value;
                OnPropertyChanged();
            }
        }
        public float MaxRollText
        {
            get => _maxRollText;
            set
            {
                if (_maxRollText == value)
                    return;
                _maxRollText = value;
                OnPropertyChanged();
            }
        }
        public float MinRollText
        {
            get => _minRollText;
            set
            {
                if (_minRollText == value)
                    return;
                _minRollText = value;
                OnPropertyChanged();
            }
        }

        public float IndicatorPitchText
        {
            get => _indicatorPitchText;
            set
            {
                if (_indicatorPitchText == value)
                    return;
                _indicatorPitchText = value;
                OnPropertyChanged();
            }
        }
        public float MaxPitchText
        {
            get => _maxPitchText;
            set
            {
                if (_maxPitchText == value)
                    return;
                _maxPitchText = value;
                OnPropertyChanged();
            }
        }
        public float MinPitchText
        {
            get => _minPitchText;
            set
            {
                if (_minPitchText == value)
                    return;
                _minPitchText = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Seeded from Settings.Default.RollReverse. Setting it here leaves the saved setting
        /// unchanged.
        /// </summary>
        public float InvertedRoll
        {
            get => _invertedRoll; set
            {
                if (_invertedRoll == value)
                    return;
                _invertedRoll = value;
                OnPropertyChanged();
            }
        }
        public float InvertedPitch
        {
            get => _invertedPitch;
            set
            {
                if (_invertedPitch == value)
                    return;
                _invertedPitch = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// TakeOffSlider starts from PitchMax and DescendSlider from PitchMin. After startup they
        /// are not linked, so changing one does not move the other.
        /// </summary>
        public float TakeOffSlider
        {
            get => _takeoffSlider;
            set
            {
                if (_takeoffSlider == value)
                    return;
                _takeoffSlider = value;
                OnPropertyChanged();
            }
        }

        public float DoLevelTurnSlider
        {
            get => _doLevelTurnSlider;
            set
            {
                if (_doLevelTurnSlider == value)
                    return;
                _doLevelTurnSlider = value;
                OnPropertyChanged();
            }
        }

        public float DescendSlider
        {
            get => _descendSlider;
            set
            {
                if (_descendSlider == value)
                    return;
                _descendSlider = value;
                OnPropertyChanged();
            }
        }

        public float FlareSlider
        {
            get => _flareSlider;
            set
            {
                if (_flareSlider == value)
                    return;
                _flareSlider = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// TrimSensitivity starts at 0 while TrimSensitivityLock starts at 1. The two are stored
        /// independently.
        /// </summary>
        public float TrimSensitivity
        {
            get => _trimSensitivity;
            set
            {
                if (_trimSensitivity == value)
                    return;
                _trimSensitivity = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Int setter with an exact comparison, so writing the same whole number again never
        /// raises.
        /// </summary>
        public int TrimCenterValue
        {
            get => _trimCenterValue;
            set
            {
                if (_trimCenterValue == value)
                    return;
                _trimCenterValue = value;
                OnPropertyChanged();
            }
        }

        public float TrimSensitivityLock
        {
            get => _trimSensitivityLock;
            set
            {
                if (_trimSensitivityLock == value)
                    return;
                _trimSensitivityLock = value;
                OnPropertyChanged();
            }
        }
        public int TrimSwapValue
        {
            get => _trimSwapValue;
            set
            {
                if (_trimSwapValue == value)
                    return;
                _trimSwapValue = value;
                OnPropertyChanged();
            }
        }
        public float TrimValue
        {
            get => _trimValue;
            set
            {
                if (_trimValue == value)
                    return;
                _trimValue = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Starts at 90. Apart from TrimSensitivityLock, it is the only float here with a fixed
        /// non-zero start.
        /// </summary>
        public float TrimValueangle
        {
            get => _trimValueangle;
            set
            {
                if (_trimValueangle == value)
                    return;
                _trimValueangle = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The mode values are floats. A caller that tests them against 0 or 1 relies on exact
        /// storage, which holds for whole numbers written directly.
        /// </summary>
        public float SwitchPFDMode
        {
            get => _switchPFDMode;
            set
            {
                if (_switchPFDMode == value)
                    return;
                _switchPFDMode = value;
                OnPropertyChanged();
            }
        }
        public float SixPackMode
        {
            get => _sixPackMode;
            set
            {
                if (_sixPackMode == value)
                    return;
                _sixPackMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only stored and announced; nothing in this class changes behaviour when it is set.
        /// </summary>
        public float CalibrationMode
        {
            get => _calibrationMode;
            set
            {
                if (_calibrationMode == value)
                    return;
                _calibrationMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Throttle and mixture each pair a live value with a min and a max. No normalisation
        /// between them happens here, so a bound view sees the numbers exactly as written.
        /// </summary>
        public float ThrottleValue
        {
            get => _throttleValue;
            set
            {
                if (_throttleValue == value)
                    return;
                _throttleValue = value;
                OnPropertyChanged();
            }
        }
        public float MixtureValue
        {
            get => _mixtureValue;
            set
            {
                if (_mixtureValue == value)
                    return;
                _mixtureValue = value;
                OnPropertyChanged();
            }
        }
        public float MinThrottle
        {
            get => _minThrottle;
            set
            {
                if (_minThrottle == value)
                    return;
                _minThrottle = value;
                OnPropertyChanged();
            }
        }
        public float MaxThrottle
        {
            get => _maxThrottle;
            set
            {
                if (_maxThrottle == value)
                    return;
                _maxThrottle = value;
                OnPropertyChanged();
            }
        }
        public float MinMixture
        {
            get => _minMixture;
            set
            {
                if (_minMixture == value)
                    return;
                _minMixture = value;
                OnPropertyChanged();
            }
        }
        public float MaxMixture
        {
            get => _maxMixture;
            set
            {
                if (_maxMixture == value)
                    return;
                _maxMixture = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// The flap indicators are ints, so any bound control receives whole values.
        /// </summary>
        public int Flaps10Indicator
        {
            get => _flaps10Indicator;
            set
            {
                if (_flaps10Indicator == value)
                    return;
                _flaps10Indicator = value;
                OnPropertyChanged();
            }
        }
        public int Flaps20Indicator
        {
            get => _flaps20Indicator;
            set
            {
                if (_flaps20Indicator == value)
                    return;
                _flaps20Indicator = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The display values for PFD, MFD and MIP are ints that start at 0.
        /// </summary>
        public int PFDDisplayValue
        {
            get => _pfdDisplayValue; set
            {
                if (_pfdDisplayValue == value)
                    return;
                _pfdDisplayValue = value;
                OnPropertyChanged();
            }
        }
        public int MFDDisplayValue
        {
            get => _mfdDisplayValue;
            set
            {
                if (_mfdDisplayValue == value)
                    return;
                _mfdDisplayValue = value;
                OnPropertyChanged();
            }

        }
        public int MIPDisplayValue
        {
            get => _mipDisplayValue;
            set
            {
                if (_mipDisplayValue == value)
                    return;
                _mipDisplayValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not seeded from Settings, so it starts at 0 on every run.
        /// </summary>
        public float HobbsValue
        {
            get => _hobbsvalue; set
            {
                if (_hobbsvalue == value)
                    return;
                _hobbsvalue = value;

                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Light values come in two forms: the int light values here and the float raw values
        /// below. This class does no conversion between them, so a caller that updates one must set
        /// the other itself.
        /// </summary>
        public int PedestalLightValue
        {
            get => _pedestalLightValue;
            set
            {
                if (_pedestalLightValue == value)
                    return;

                _pedestalLightValue = value;
                OnPropertyChanged();
            }
        }
        public int StandbyLightValue
        {
            get => _standbyLightValue;
            set
            {
                if (_standbyLightValue == value)
                    return;

                _standbyLightValue = value;
                OnPropertyChanged();
            }
        }
        public int AvionicsLightValue
        {
            get => _avionicsLightValue;
            set
            {
                if (_avionicsLightValue == value)
                    return;
                _avionicsLightValue = value;
                OnPropertyChanged();
            }
        }
        public int SWCBLightValue
        {
            get => _swcblightValue;
            set
            {
                if (_swcblightValue == value)
                    return;
                _swcblightValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The raw light readings are floats and start at 0.
        /// </summary>
        public float SWCBRawValue
        {
            get => _swcbrawValue;
            set
            {
                if (_swcbrawValue == value)
                    return;
                _swcbrawValue = value;
                OnPropertyChanged();
            }
        }

        public float AvionicsRawValue
        {
            get => _avionicsRawValue;
            set
            {
                if (_avionicsRawValue == value)
                    return;
                _avionicsRawValue = value;
                OnPropertyChanged();
            }
        }

        public float PedestalRawValue
        {
            get => _pedestalRawValue;
            set
            {
                if (_pedestalRawValue == value)
                    return;
                _pedestalRawValue = value;
                OnPropertyChanged();
            }
        }

        public float StandbyRawValue
        {
            get => _standbyRawValue;
            set
            {
                if (_standbyRawValue == value)
                    return;
                _standbyRawValue = value;
                OnPropertyChanged();
            }
        }



        /// <summary>
        /// Starts at 1. The setter accepts any int, including 0 or negative values.
        /// </summary>
        public int CompassMultiplier
        {
            get => _compasMultiplier;
            set
            {
                if (_compasMultiplier == value)
                    return;
                _compasMultiplier = value;
                OnPropertyChanged();
            }
        }



        /// <summary>
        /// Four monitor slots, all ints starting at 0. Two slots may hold the same number, since no
        /// slot checks the others.
        /// </summary>
        public int Monitor1
        {
            get => _monitor1;
            set
            {
                if (_monitor1 == value)
                    return;
                _monitor1 = value;
                OnPropertyChanged();
            }
        }
        public int Monitor2
        {
            get => _monitor2;
            set
            {
                if (_monitor2 == value)
                    return;
                _monitor2 = value;
                OnPropertyChanged();
            }
        }
        public int Monitor3
        {
            get => _monitor3;
            set
            {
                if (_monitor3 == value)
                    return;
                _monitor3 = value;
                OnPropertyChanged();
            }
        }
        public int Monitor4
        {
            get => _monitor4;
            set
            {
                if (_monitor4 == value)
                    return;
                _monitor4 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Names passed to CommandBridge.LogMessageSend; the main window lists "Error" entries in
        /// its logs.
        /// </summary>
        public static class LogLevel
        {
            /// <summary>
            /// Nested inside DeviceData, so callers refer to it as DeviceData.LogLevel.Error.
            /// </summary>
            public const string Error = "Error";
        }





    }

    /// <summary>
    /// Tracks a running minimum and maximum for each string key in two separate dictionaries. A key
    /// can have a minimum without a maximum if only UpdateMin has been called for it.
    /// </summary>
    public class MaxMinMonitor
    {
        private readonly Dictionary<string, float> _minValues = new Dictionary<string, float>();
        private readonly Dictionary<string, float> _maxValues = new Dictionary<string, float>();

        /// <summary>
        /// Returns the lowest value seen for the key, including this one. For example,
        /// UpdateMin("x", 5) stores and returns 5, UpdateMin("x", 7) keeps and returns 5, and
        /// UpdateMin("x", 3) stores and returns 3. A null key throws ArgumentNullException from the
        /// dictionary.
        /// </summary>
        public float UpdateMin(string key, float newValue)
        {
            if (_minValues.TryGetValue(key, out float currentMin))
            {
                // Strict < means an equal value leaves the entry alone. A NaN newValue never
                // replaces an existing minimum. A NaN stored as the first value is never replaced
                // either, because every comparison with NaN is false.
                if (newValue < currentMin)
                {
                    _minValues[key] = newValue;
                }
            }
            else
            {
                // The first value seen for a key becomes its minimum, whatever its size.
                _minValues[key] = newValue;
            }

            return _minValues[key];
        }

        /// <summary>
        /// Works like UpdateMin with &gt; instead of &lt;. For the inputs 5, 7, 3 it returns 5, 7,
        /// 7.
        /// </summary>
        public float UpdateMax(string key, float newValue)
        {
            if (_maxValues.TryGetValue(key, out float currentMax))
            {
                if (newValue > currentMax)
                {
                    _maxValues[key] = newValue;
                }
            }
            else
            {
                _maxValues[key] = newValue;
            }

            return _maxValues[key];
        }

        /// <summary>
        /// Unknown keys read as 0. A key that was never updated therefore looks the same as one
        /// whose extreme really is 0.
        /// </summary>
        public float GetMin(string key) => _minValues.TryGetValue(key, out float min) ? min : 0;
        public float GetMax(string key) => _maxValues.TryGetValue(key, out float max) ? max : 0;

        /// <summary>
        /// Clears both dictionaries together. Afterwards, the next update for any key starts fresh
        /// from the value passed in.
        /// </summary>
        public void Reset()
        {
            _minValues.Clear();
            _maxValues.Clear();
        }
    }
}
