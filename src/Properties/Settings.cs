/*
 * Keeps per-user configuration values for the program as typed string, number and flag properties
 * on top of ApplicationSettingsBase. The base class finds the settings by reflecting over these
 * attributed properties. Each getter and setter reaches its stored value through the base indexer,
 * keyed by the property's own name. The first read loads saved values through the settings
 * provider, and a setting with no saved value takes its DefaultSettingValue text converted to the
 * property's type. Assignments change only the in-memory copy until Save is called, and Reload or
 * Reset drop unsaved changes.
 */
using System.Configuration;

namespace RenneRia.Properties
{
    /// <summary>
    /// The user's saved settings, kept by ApplicationSettingsBase in the user's config file.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Created once, when the class's static state is first initialized, and shared by every
        /// caller that goes through Default. Synchronized marks the settings object for locked
        /// access, so reads and writes from more than one thread pass through the base class's
        /// lock. It returns the object typed as SettingsBase, which is why the cast is needed. An
        /// instance made with new Settings() keeps its own in-memory values, so a change made
        /// through one is not seen through the other until it is saved and the other reloads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// UserScopedSetting makes the value writable at run time and stores it per user rather
        /// than per application; every property in this class carries it. DefaultSettingValue holds
        /// text, not a typed value, and that text is converted to the property's type only when no
        /// saved value exists.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActiveDevices
        {
            // The indexer returns object, so the cast unboxes or casts the stored value. It
            // succeeds because the base class converts each loaded or default value to the
            // property's declared type. The key string must equal the property name exactly, since
            // that is the name the base class registered. A different string throws
            // SettingsPropertyNotFoundException at the first read, and a rename that updates only
            // one of the two breaks the lookup.
            get => (string)this["ActiveDevices"];
            // Assigning through the indexer raises the base class's SettingChanging event, which a
            // handler can cancel, and then PropertyChanged. The new value lives only in memory
            // until Save writes it out, so if the process ends before Save the change is lost.
            set => this["ActiveDevices"] = value;
        }

        /// <summary>
        /// Like the other string settings, ActiveProfile and ActiveTimeLapse hold whatever text
        /// callers assign. Nothing here checks the format, or that a named item exists, so readers
        /// must cope with text that was never set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActiveProfile
        {
            get => (string)this["ActiveProfile"];
            set => this["ActiveProfile"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ActiveTimeLapse
        {
            get => (string)this["ActiveTimeLapse"];
            set => this["ActiveTimeLapse"] = value;
        }

        /// <summary>
        /// Multipliers and the deadzone, curvature and trim values are declared double, while the
        /// neighbouring centers and ranges are float. The default text "0" converts to 0.0, so
        /// multiplying by AirborneMultiplier before anything is saved gives zero, e.g. 37.5 * 0.0 =
        /// 0.0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double AirborneMultiplier
        {
            get => (double)this["AirborneMultiplier"];
            set => this["AirborneMultiplier"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double AirborneRudderMultiplier
        {
            get => (double)this["AirborneRudderMultiplier"];
            set => this["AirborneRudderMultiplier"] = value;
        }

        /// <summary>
        /// AltenReverse, AsenReverse and AttenReverse are int and default to 0, whereas
        /// PitchReverse, RollReverse and YawReverse are float. Code that handles the reverse
        /// settings as one family has to convert between the two types.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AltenReverse
        {
            get => (int)this["AltenReverse"];
            set => this["AltenReverse"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AsenReverse
        {
            get => (int)this["AsenReverse"];
            set => this["AsenReverse"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int AttenReverse
        {
            get => (int)this["AttenReverse"];
            set => this["AttenReverse"] = value;
        }

        /// <summary>
        /// CalibrationProfileStates is a single string. Any list or structure packed into it is
        /// encoded and decoded by its callers, and the settings layer stores it as opaque text.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CalibrationProfileStates
        {
            get => (string)this["CalibrationProfileStates"];
            set => this["CalibrationProfileStates"] = value;
        }

        /// <summary>
        /// CenterPitch and CenterRoll are int and default to 0, while CenterYaw just below is float
        /// and defaults to 50. Each cast must match its own declared type; an (int) cast applied to
        /// a stored float throws InvalidCastException at run time.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int CenterPitch
        {
            get => (int)this["CenterPitch"];
            set => this["CenterPitch"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int CenterRoll
        {
            get => (int)this["CenterRoll"];
            set => this["CenterRoll"] = value;
        }

        /// <summary>
        /// The default text "50" goes through the float type converter and becomes 50f. That is the
        /// midpoint between the 0 and 100 defaults of the PitchSliderA/B, RollSliderA/B and
        /// YAWSliderMappedA/B pairs.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public float CenterYaw
        {
            get => (float)this["CenterYaw"];
            set => this["CenterYaw"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Checklist
        {
            get => (int)this["Checklist"];
            set => this["Checklist"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ClimbValue
        {
            get => (int)this["ClimbValue"];
            set => this["ClimbValue"] = value;
        }

        /// <summary>
        /// CurrentSensitivity is the only setting here that defaults to 20. Nothing in this class
        /// limits the range of any int, so any value assigned, negative or large, is stored and
        /// read back unchanged.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("20")]
        public int CurrentSensitivity
        {
            get => (int)this["CurrentSensitivity"];
            set => this["CurrentSensitivity"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int DeviceMenu
        {
            get => (int)this["DeviceMenu"];
            set => this["DeviceMenu"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int DLTValue
        {
            get => (int)this["DLTValue"];
            set => this["DLTValue"] = value;
        }

        /// <summary>
        /// FirstTimeTOC, FlapsTen, FlapsTwenty and FlightChecklistIsOpen are plain ints defaulting
        /// to 0 rather than bools, so whatever meaning nonzero values carry is set by their
        /// callers.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int FirstTimeTOC
        {
            get => (int)this["FirstTimeTOC"];
            set => this["FirstTimeTOC"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int FlapsTen
        {
            get => (int)this["FlapsTen"];
            set => this["FlapsTen"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int FlapsTwenty
        {
            get => (int)this["FlapsTwenty"];
            set => this["FlapsTwenty"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int FlightChecklistIsOpen
        {
            get => (int)this["FlightChecklistIsOpen"];
            set => this["FlightChecklistIsOpen"] = value;
        }

        /// <summary>
        /// FlightEndedAt holds text rather than a DateTime, so the settings layer does no date
        /// parsing. Callers choose the format and must parse it back, including when nothing has
        /// been saved yet.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string FlightEndedAt
        {
            get => (string)this["FlightEndedAt"];
            set => this["FlightEndedAt"] = value;
        }

        /// <summary>
        /// As a float, G1000Calibration keeps about seven significant digits, so a value such as
        /// 1234.5678 reads back as roughly 1234.568.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float G1000Calibration
        {
            get => (float)this["G1000Calibration"];
            set => this["G1000Calibration"] = value;
        }

        /// <summary>
        /// GLMaxLeftRudder and GLMaxRightRudder are independent ints. Nothing here ties one to the
        /// other or to the rudder deadzone values further down.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int GLMaxLeftRudder
        {
            get => (int)this["GLMaxLeftRudder"];
            set => this["GLMaxLeftRudder"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int GLMaxRightRudder
        {
            get => (int)this["GLMaxRightRudder"];
            set => this["GLMaxRightRudder"] = value;
        }

        /// <summary>
        /// GridLeft and GridTop both default to 0, so a reader with no saved values gets the point
        /// (0, 0).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int GridLeft
        {
            get => (int)this["GridLeft"];
            set => this["GridLeft"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int GridTop
        {
            get => (int)this["GridTop"];
            set => this["GridTop"] = value;
        }

        /// <summary>
        /// HasCalibrated starts false and IsFirstTimeCalib starts true. The two are stored
        /// separately and this class does not keep them consistent, so code meant to change both
        /// must set each one. The rudder and throttle flags follow the same pattern.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool HasCalibrated
        {
            get => (bool)this["HasCalibrated"];
            set => this["HasCalibrated"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int HobbsSwitch
        {
            get => (int)this["HobbsSwitch"];
            set => this["HobbsSwitch"] = value;
        }

        /// <summary>
        /// IGPMode and inflightCalibrationFinished are ints defaulting to 0.
        /// inflightCalibrationFinished keeps its lowercase first letter in both the property name
        /// and the key, and the two must stay identical.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int IGPMode
        {
            get => (int)this["IGPMode"];
            set => this["IGPMode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int inflightCalibrationFinished
        {
            get => (int)this["inflightCalibrationFinished"];
            set => this["inflightCalibrationFinished"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string InstallType
        {
            get => (string)this["InstallType"];
            set => this["InstallType"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsFirstTimeCalib
        {
            get => (bool)this["IsFirstTimeCalib"];
            set => this["IsFirstTimeCalib"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool JoystickMode
        {
            get => (bool)this["JoystickMode"];
            set => this["JoystickMode"] = value;
        }

        /// <summary>
        /// LargestPitch and LargestRoll, like SmallestPitch and SmallestRoll further down, all
        /// start at 0, so before anything is saved the largest and smallest values are equal.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LargestPitch
        {
            get => (int)this["LargestPitch"];
            set => this["LargestPitch"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LargestRoll
        {
            get => (int)this["LargestRoll"];
            set => this["LargestRoll"] = value;
        }

        /// <summary>
        /// The brake, mixture and throttle ranges are float pairs whose Max defaults to 100 and Min
        /// to 0, so Max - Min is 100 before any value is saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float LeftBrakeMax
        {
            get => (float)this["LeftBrakeMax"];
            set => this["LeftBrakeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float LeftBrakeMin
        {
            get => (float)this["LeftBrakeMin"];
            set => this["LeftBrakeMin"] = value;
        }

        /// <summary>
        /// LeftMax, LeftMin, RightMax and RightMin are int and all default to 0, unlike the float
        /// brake pairs beside them. So Max - Min is 0 until values are saved, and an int division
        /// by that difference throws DivideByZeroException.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LeftMax
        {
            get => (int)this["LeftMax"];
            set => this["LeftMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int LeftMin
        {
            get => (int)this["LeftMin"];
            set => this["LeftMin"] = value;
        }

        /// <summary>
        /// Each display group stores its index, name, width and height as separate settings.
        /// Nothing ties a saved index to the saved name, so the two can disagree if only one is
        /// updated. MFDDisplayIndex, MIPDisplayIndex and PFDDisplayIndex default to 0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MFDDisplayIndex
        {
            get => (int)this["MFDDisplayIndex"];
            set => this["MFDDisplayIndex"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MFDDisplayName
        {
            get => (string)this["MFDDisplayName"];
            set => this["MFDDisplayName"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MFDHeight
        {
            get => (int)this["MFDHeight"];
            set => this["MFDHeight"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MFDWidth
        {
            get => (int)this["MFDWidth"];
            set => this["MFDWidth"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MIPDisplayIndex
        {
            get => (int)this["MIPDisplayIndex"];
            set => this["MIPDisplayIndex"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MIPDisplayName
        {
            get => (string)this["MIPDisplayName"];
            set => this["MIPDisplayName"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MIPHeight
        {
            get => (int)this["MIPHeight"];
            set => this["MIPHeight"] = value;
        }

        /// <summary>
        /// MIPPreviousWindow, MIPRotation and MIPSave belong only to the MIP group; the other
        /// display groups in this class have no matching settings.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MIPPreviousWindow
        {
            get => (int)this["MIPPreviousWindow"];
            set => this["MIPPreviousWindow"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MIPRotation
        {
            get => (int)this["MIPRotation"];
            set => this["MIPRotation"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MIPSave
        {
            get => (int)this["MIPSave"];
            set => this["MIPSave"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int MIPWidth
        {
            get => (int)this["MIPWidth"];
            set => this["MIPWidth"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float MixtureMax
        {
            get => (float)this["MixtureMax"];
            set => this["MixtureMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float MixtureMin
        {
            get => (float)this["MixtureMin"];
            set => this["MixtureMin"] = value;
        }

        /// <summary>
        /// The four Monitor groups default their index to -1, which no zero-based list position can
        /// take. The MFD, MIP and PFD indexes default to 0, which is a valid first position.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public int Monitor1DisplayIndex
        {
            get => (int)this["Monitor1DisplayIndex"];
            set => this["Monitor1DisplayIndex"] = value;
        }

        /// <summary>
        /// Each numbered monitor has its own four keys. Adding another monitor means adding all
        /// four properties with their attributes, because the base class only knows settings that
        /// are declared here as attributed properties.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Monitor1DisplayName
        {
            get => (string)this["Monitor1DisplayName"];
            set => this["Monitor1DisplayName"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Monitor1Height
        {
            get => (int)this["Monitor1Height"];
            set => this["Monitor1Height"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Monitor1Width
        {
            get => (int)this["Monitor1Width"];
            set => this["Monitor1Width"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public int Monitor2DisplayIndex
        {
            get => (int)this["Monitor2DisplayIndex"];
            set => this["Monitor2DisplayIndex"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Monitor2DisplayName
        {
            get => (string)this["Monitor2DisplayName"];
            set => this["Monitor2DisplayName"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Monitor2Height
        {
            get => (int)this["Monitor2Height"];
            set => this["Monitor2Height"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Monitor2Width
        {
            get => (int)this["Monitor2Width"];
            set => this["Monitor2Width"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public int Monitor3DisplayIndex
        {
            get => (int)this["Monitor3DisplayIndex"];
            set => this["Monitor3DisplayIndex"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Monitor3DisplayName
        {
            get => (string)this["Monitor3DisplayName"];
            set => this["Monitor3DisplayName"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Monitor3Height
        {
            get => (int)this["Monitor3Height"];
            set => this["Monitor3Height"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Monitor3Width
        {
            get => (int)this["Monitor3Width"];
            set => this["Monitor3Width"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public int Monitor4DisplayIndex
        {
            get => (int)this["Monitor4DisplayIndex"];
            set => this["Monitor4DisplayIndex"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Monitor4DisplayName
        {
            get => (string)this["Monitor4DisplayName"];
            set => this["Monitor4DisplayName"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Monitor4Height
        {
            get => (int)this["Monitor4Height"];
            set => this["Monitor4Height"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Monitor4Width
        {
            get => (int)this["Monitor4Width"];
            set => this["Monitor4Width"] = value;
        }

        /// <summary>
        /// OGERudderMultiplier is a double defaulting to 0.0, the same shape as AirborneMultiplier
        /// and AirborneRudderMultiplier. All three are stored and read independently.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double OGERudderMultiplier
        {
            get => (double)this["OGERudderMultiplier"];
            set => this["OGERudderMultiplier"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PanelSkipEnabled
        {
            get => (bool)this["PanelSkipEnabled"];
            set => this["PanelSkipEnabled"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PasswordProfile
        {
            get => (string)this["PasswordProfile"];
            set => this["PasswordProfile"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int PFDDisplayIndex
        {
            get => (int)this["PFDDisplayIndex"];
            set => this["PFDDisplayIndex"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PFDDisplayName
        {
            get => (string)this["PFDDisplayName"];
            set => this["PFDDisplayName"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int PFDHeight
        {
            get => (int)this["PFDHeight"];
            set => this["PFDHeight"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int PFDWidth
        {
            get => (int)this["PFDWidth"];
            set => this["PFDWidth"] = value;
        }

        /// <summary>
        /// The Raw settings (pitch back and forward, roll left and right, yaw left and right) are
        /// int, while the centers and ranges are float. An int difference divided by 2 truncates,
        /// e.g. (7 - 0) / 2 gives 3, so averaging two raw ends needs a float or double operand.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int PitchBackRaw
        {
            get => (int)this["PitchBackRaw"];
            set => this["PitchBackRaw"] = value;
        }

        /// <summary>
        /// PitchC and PitchCenter are separate settings that both default to 50, and writing one
        /// never changes the other. RollC and RollCenter follow the same pattern.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public float PitchC
        {
            get => (float)this["PitchC"];
            set => this["PitchC"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public float PitchCenter
        {
            get => (float)this["PitchCenter"];
            set => this["PitchCenter"] = value;
        }

        /// <summary>
        /// Mixing this double with the float PitchCenter promotes the arithmetic to double, e.g.
        /// 50f + 2.5 gives 52.5 as a double. Storing such a result back into a float setting needs
        /// an explicit (float) cast.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double PitchCenterDeadzone
        {
            get => (double)this["PitchCenterDeadzone"];
            set => this["PitchCenterDeadzone"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double PitchCenterTrim
        {
            get => (double)this["PitchCenterTrim"];
            set => this["PitchCenterTrim"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double PitchCurvature
        {
            get => (double)this["PitchCurvature"];
            set => this["PitchCurvature"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double PitchEdgeDeadzone
        {
            get => (double)this["PitchEdgeDeadzone"];
            set => this["PitchEdgeDeadzone"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int PitchForwardRaw
        {
            get => (int)this["PitchForwardRaw"];
            set => this["PitchForwardRaw"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float PitchMax
        {
            get => (float)this["PitchMax"];
            set => this["PitchMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float PitchMin
        {
            get => (float)this["PitchMin"];
            set => this["PitchMin"] = value;
        }

        /// <summary>
        /// PitchReverse is float and defaults to 0f. A cast to int applied to its boxed value would
        /// throw, so readers must unbox it as float.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float PitchReverse
        {
            get => (float)this["PitchReverse"];
            set => this["PitchReverse"] = value;
        }

        /// <summary>
        /// Each slider pair defaults A to 0 and B to 100: PitchSliderA/B, RollSliderA/B and
        /// YAWSliderMappedA/B.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float PitchSliderA
        {
            get => (float)this["PitchSliderA"];
            set => this["PitchSliderA"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float PitchSliderB
        {
            get => (float)this["PitchSliderB"];
            set => this["PitchSliderB"] = value;
        }

        /// <summary>
        /// PluginState and PreflightCalibration are ints defaulting to 0. Any states they encode
        /// are numbered by their callers, since this class stores only the number.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int PluginState
        {
            get => (int)this["PluginState"];
            set => this["PluginState"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int PreflightCalibration
        {
            get => (int)this["PreflightCalibration"];
            set => this["PreflightCalibration"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float RightBrakeMax
        {
            get => (float)this["RightBrakeMax"];
            set => this["RightBrakeMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float RightBrakeMin
        {
            get => (float)this["RightBrakeMin"];
            set => this["RightBrakeMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int RightMax
        {
            get => (int)this["RightMax"];
            set => this["RightMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int RightMin
        {
            get => (int)this["RightMin"];
            set => this["RightMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public float RollC
        {
            get => (float)this["RollC"];
            set => this["RollC"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public float RollCenter
        {
            get => (float)this["RollCenter"];
            set => this["RollCenter"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RollCenterDeadzone
        {
            get => (double)this["RollCenterDeadzone"];
            set => this["RollCenterDeadzone"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RollCurvature
        {
            get => (double)this["RollCurvature"];
            set => this["RollCurvature"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RollEdgeDeadzone
        {
            get => (double)this["RollEdgeDeadzone"];
            set => this["RollEdgeDeadzone"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int RollLeftRaw
        {
            get => (int)this["RollLeftRaw"];
            set => this["RollLeftRaw"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float RollMax
        {
            get => (float)this["RollMax"];
            set => this["RollMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float RollMin
        {
            get => (float)this["RollMin"];
            set => this["RollMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int RollPitchCalSequence
        {
            get => (int)this["RollPitchCalSequence"];
            set => this["RollPitchCalSequence"] = value;
        }

        /// <summary>
        /// RollPitchSwap is bool, while SwapBrakesValue, SwapInputPitch, SwapYawValue, ToeSwap and
        /// TrimSwapValue further down are ints defaulting to 0. The swap settings therefore do not
        /// share one type.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RollPitchSwap
        {
            get => (bool)this["RollPitchSwap"];
            set => this["RollPitchSwap"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float RollReverse
        {
            get => (float)this["RollReverse"];
            set => this["RollReverse"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int RollRightRaw
        {
            get => (int)this["RollRightRaw"];
            set => this["RollRightRaw"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float RollSliderA
        {
            get => (float)this["RollSliderA"];
            set => this["RollSliderA"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float RollSliderB
        {
            get => (float)this["RollSliderB"];
            set => this["RollSliderB"] = value;
        }

        /// <summary>
        /// RudderCalibrated is int, and so is YokeCalibrated at the end of the class, while
        /// RudderHasCalibrated, HasCalibrated and ThrottleHasCalibrated are bool. Each is stored
        /// under its own key, and none of them updates another.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int RudderCalibrated
        {
            get => (int)this["RudderCalibrated"];
            set => this["RudderCalibrated"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RudderHasCalibrated
        {
            get => (bool)this["RudderHasCalibrated"];
            set => this["RudderHasCalibrated"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool RudderIsFirstTimeCalib
        {
            get => (bool)this["RudderIsFirstTimeCalib"];
            set => this["RudderIsFirstTimeCalib"] = value;
        }

        /// <summary>
        /// The rudder shaping values come in three sets of three doubles (left, right and yaw).
        /// Each set has a center deadzone, a curvature and an edge deadzone, all defaulting to 0.0,
        /// and each key is read and written on its own.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RudLeftCenterDeadzone
        {
            get => (double)this["RudLeftCenterDeadzone"];
            set => this["RudLeftCenterDeadzone"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RudLeftCurvature
        {
            get => (double)this["RudLeftCurvature"];
            set => this["RudLeftCurvature"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RudLeftEdgeDeadzone
        {
            get => (double)this["RudLeftEdgeDeadzone"];
            set => this["RudLeftEdgeDeadzone"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RudRightCenterDeadzone
        {
            get => (double)this["RudRightCenterDeadzone"];
            set => this["RudRightCenterDeadzone"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RudRightCurvature
        {
            get => (double)this["RudRightCurvature"];
            set => this["RudRightCurvature"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RudRightEdgeDeadzone
        {
            get => (double)this["RudRightEdgeDeadzone"];
            set => this["RudRightEdgeDeadzone"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RudYawCenterDeadzone
        {
            get => (double)this["RudYawCenterDeadzone"];
            set => this["RudYawCenterDeadzone"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RudYawCurvature
        {
            get => (double)this["RudYawCurvature"];
            set => this["RudYawCurvature"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double RudYawEdgeDeadzone
        {
            get => (double)this["RudYawEdgeDeadzone"];
            set => this["RudYawEdgeDeadzone"] = value;
        }

        /// <summary>
        /// SavedFlightTime, like FlightEndedAt, is stored as text, while TimerHours, TimerMins and
        /// TimerSecs hold time as three ints. Nothing here converts between the two forms.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SavedFlightTime
        {
            get => (string)this["SavedFlightTime"];
            set => this["SavedFlightTime"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SelectedAircraft
        {
            get => (string)this["SelectedAircraft"];
            set => this["SelectedAircraft"] = value;
        }

        /// <summary>
        /// SessionData is one string, and any structure inside it is left to its callers. It is
        /// written to the user's config file together with every other setting when Save runs.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SessionData
        {
            get => (string)this["SessionData"];
            set => this["SessionData"] = value;
        }

        /// <summary>
        /// The airport, runway, weather and wind selections are four independent strings. Assigning
        /// one does not check or clear the others.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SettingAirport
        {
            get => (string)this["SettingAirport"];
            set => this["SettingAirport"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SettingRunway
        {
            get => (string)this["SettingRunway"];
            set => this["SettingRunway"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SettingWeather
        {
            get => (string)this["SettingWeather"];
            set => this["SettingWeather"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SettingWind
        {
            get => (string)this["SettingWind"];
            set => this["SettingWind"] = value;
        }

        /// <summary>
        /// ShowFlightSimProcedure defaults to true, as do IsFirstTimeCalib, RudderIsFirstTimeCalib
        /// and ThrottleIsFirstTimeCalib. The default text "True" is converted to bool only when no
        /// saved value exists.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowFlightSimProcedure
        {
            get => (bool)this["ShowFlightSimProcedure"];
            set => this["ShowFlightSimProcedure"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SixPacks
        {
            get => (int)this["SixPacks"];
            set => this["SixPacks"] = value;
        }

        /// <summary>
        /// sliderValue1 to sliderValue4 start with a lowercase letter in both the property name and
        /// the key. A rename must change both, or the getter fails at run time.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float sliderValue1
        {
            get => (float)this["sliderValue1"];
            set => this["sliderValue1"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float sliderValue2
        {
            get => (float)this["sliderValue2"];
            set => this["sliderValue2"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float sliderValue3
        {
            get => (float)this["sliderValue3"];
            set => this["sliderValue3"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float sliderValue4
        {
            get => (float)this["sliderValue4"];
            set => this["sliderValue4"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SmallestPitch
        {
            get => (int)this["SmallestPitch"];
            set => this["SmallestPitch"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SmallestRoll
        {
            get => (int)this["SmallestRoll"];
            set => this["SmallestRoll"] = value;
        }

        /// <summary>
        /// The SPI group has a name, a height and a width but no index setting, unlike the MFD,
        /// MIP, PFD and Monitor groups.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SPIDisplayName
        {
            get => (string)this["SPIDisplayName"];
            set => this["SPIDisplayName"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SPIHeight
        {
            get => (int)this["SPIHeight"];
            set => this["SPIHeight"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SPIWidth
        {
            get => (int)this["SPIWidth"];
            set => this["SPIWidth"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SwapBrakesValue
        {
            get => (int)this["SwapBrakesValue"];
            set => this["SwapBrakesValue"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SwapInputPitch
        {
            get => (int)this["SwapInputPitch"];
            set => this["SwapInputPitch"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int SwapYawValue
        {
            get => (int)this["SwapYawValue"];
            set => this["SwapYawValue"] = value;
        }

        /// <summary>
        /// TailNumberProfile is stored as plain text like the other profile strings, and nothing
        /// here checks that it matches an entry in UserProfiles.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TailNumberProfile
        {
            get => (string)this["TailNumberProfile"];
            set => this["TailNumberProfile"] = value;
        }

        /// <summary>
        /// ThrottleHasCalibrated starts false and ThrottleIsFirstTimeCalib starts true, and as with
        /// the yoke and rudder flags, each must be set on its own.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ThrottleHasCalibrated
        {
            get => (bool)this["ThrottleHasCalibrated"];
            set => this["ThrottleHasCalibrated"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ThrottleIsFirstTimeCalib
        {
            get => (bool)this["ThrottleIsFirstTimeCalib"];
            set => this["ThrottleIsFirstTimeCalib"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float ThrottleMax
        {
            get => (float)this["ThrottleMax"];
            set => this["ThrottleMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float ThrottleMin
        {
            get => (float)this["ThrottleMin"];
            set => this["ThrottleMin"] = value;
        }

        /// <summary>
        /// TimerHours, TimerMins and TimerSecs are three independent ints with no carrying between
        /// them. Storing 90 in TimerMins keeps 90; it does not become 1 hour and 30 minutes.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int TimerHours
        {
            get => (int)this["TimerHours"];
            set => this["TimerHours"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int TimerMins
        {
            get => (int)this["TimerMins"];
            set => this["TimerMins"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int TimerSecs
        {
            get => (int)this["TimerSecs"];
            set => this["TimerSecs"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int ToeSwap
        {
            get => (int)this["ToeSwap"];
            set => this["ToeSwap"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int TrimSwapValue
        {
            get => (int)this["TrimSwapValue"];
            set => this["TrimSwapValue"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int TRWCenterValue
        {
            get => (int)this["TRWCenterValue"];
            set => this["TRWCenterValue"] = value;
        }

        /// <summary>
        /// UserProfiles is a single string. Any list of profiles kept in it is packed and unpacked
        /// by its callers, and each assignment replaces the whole string.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserProfiles
        {
            get => (string)this["UserProfiles"];
            set => this["UserProfiles"] = value;
        }

        /// <summary>
        /// As floats, XFDRole and XFDVersion hold whole numbers exactly only up to 16,777,216, and
        /// most decimal fractions only approximately; 0.1f, for instance, is not exactly 0.1. An
        /// equality test against a decimal literal therefore compares against the nearest float.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float XFDRole
        {
            get => (float)this["XFDRole"];
            set => this["XFDRole"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float XFDVersion
        {
            get => (float)this["XFDVersion"];
            set => this["XFDVersion"] = value;
        }

        /// <summary>
        /// YawCenter and YawCenter2 are float and default to 50, while YawCenter4 is int and
        /// defaults to 0. The numeric suffixes are part of the key text, and each names a separate
        /// stored value.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public float YawCenter
        {
            get => (float)this["YawCenter"];
            set => this["YawCenter"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("50")]
        public float YawCenter2
        {
            get => (float)this["YawCenter2"];
            set => this["YawCenter2"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int YawCenter4
        {
            get => (int)this["YawCenter4"];
            set => this["YawCenter4"] = value;
        }

        /// <summary>
        /// YawCenterTrim is double, so combining it with the float YawCenter yields a double.
        /// Writing that result back into YawCenter needs a (float) cast.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public double YawCenterTrim
        {
            get => (double)this["YawCenterTrim"];
            set => this["YawCenterTrim"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int YawLeftRaw
        {
            get => (int)this["YawLeftRaw"];
            set => this["YawLeftRaw"] = value;
        }

        /// <summary>
        /// YawMax2 and YawMin2 are keys separate from YawMax and YawMin, so updating one pair
        /// leaves the other as it was saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float YawMax
        {
            get => (float)this["YawMax"];
            set => this["YawMax"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float YawMax2
        {
            get => (float)this["YawMax2"];
            set => this["YawMax2"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float YawMin
        {
            get => (float)this["YawMin"];
            set => this["YawMin"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float YawMin2
        {
            get => (float)this["YawMin2"];
            set => this["YawMin2"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float YawReverse
        {
            get => (float)this["YawReverse"];
            set => this["YawReverse"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int YawRightRaw
        {
            get => (int)this["YawRightRaw"];
            set => this["YawRightRaw"] = value;
        }

        /// <summary>
        /// YAWSliderMappedA and YAWSliderMappedB keep their all-caps prefix in both the name and
        /// the key, unlike PitchSliderA and RollSliderA.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public float YAWSliderMappedA
        {
            get => (float)this["YAWSliderMappedA"];
            set => this["YAWSliderMappedA"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public float YAWSliderMappedB
        {
            get => (float)this["YAWSliderMappedB"];
            set => this["YAWSliderMappedB"] = value;
        }

        /// <summary>
        /// Declaration order has no effect on loading, because the base class finds settings by
        /// reflection rather than by position. Properties can be reordered freely as long as each
        /// property name and its key stay matched.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int YokeCalibrated
        {
            get => (int)this["YokeCalibrated"];
            set => this["YokeCalibrated"] = value;
        }
    }
}
