/*
 * A plain data holder that groups one yaw channel and two brake channels. Each channel has
 * hardware, raw, min and max setting, slider or range, and final values, all as settable
 * auto-properties with no logic.
 */
namespace RenneRia.DeviceSettings.Devices
{


    /// <summary>
    /// Every property defaults to 0 and accepts any float. Nothing enforces any order between Min
    /// and Max or between the settings.
    /// </summary>
    public class RudderSetting
    {
        // Yaw-specific
        public float HardwareValue { get; set; }
        public float RawValue { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
        public float MinSetting { get; set; }
        public float MaxSetting { get; set; }
        public float FinalValue { get; set; }

        // Left brake
        public float LeftBrakeHardwareValue { get; set; }
        public float LeftBrakeRawValue { get; set; }
        public float LeftBrakeMinSetting { get; set; }
        public float LeftBrakeMaxSetting { get; set; }
        public float LeftBrakeLeftSlider { get; set; }
        public float LeftBrakeRightSlider { get; set; }
        public float LeftBrakeFinal { get; set; }

        // Right brake
        public float RightBrakeHardwareValue { get; set; }
        public float RightBrakeRawValue { get; set; }
        public float RightBrakeMinSetting { get; set; }
        public float RightBrakeMaxSetting { get; set; }
        public float RightBrakeLeftSlider { get; set; }
        public float RightBrakeRightSlider { get; set; }
        public float RightBrakeFinal { get; set; }


    }
}
