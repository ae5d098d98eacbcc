/*
 * Holds yoke values as public get/set properties with no logic of its own; the array properties
 * start at fixed lengths, so callers can index them without allocating first.
 */
namespace RenneRia.DeviceSettings.Devices
{
    public class YokeSettings
    {
        public string ButtonName { get; set; }
        /// <summary>
        /// Starts as four null entries; the three-element float arrays start at zero.
        /// </summary>
        public string[] ButtonState { get; set; } = new string [4];
        public float[] XValue { get; set; } = new float[3];
        public float[] YValue { get; set; } = new float[3];

        public float YRoll { get; set; }
        public float YPitch { get; set; }
        public float GameTime { get; set; }



        public float Middle1 { get; set; }
        public float MiddleValue { get; set; }
        public float MiddleValue2 { get; set; }
        public float DeadZone { get; set; }
        /// <summary>
        /// Starts as the pair 0 and 4095 rather than zeros, unlike the other arrays.
        /// </summary>
        public float[] Reverse { get; set; } = new float[] { 0f, 4095f };
        public float[] Min1 { get; set; } = new float[3];
        public float[] Max1 { get; set; } = new float[3];


        public float RollMax { get; set; }
        public float RollMin { get; set; }
        public float RollCenter { get; set; }

        public float PitchMax { get; set; }
        public float PitchMin { get; set; }
        public float PitchCenter { get; set; }

        public float XplaneRoll { get; set; }
        public float XplanePitch { get; set; }


        public float RollMaxBar { get; set; }
        public float RollMinBar { get; set; }
        public float RollMaxSetting { get; set; }
        public float RollMinSetting { get; set; }

        public float PitchMaxBar { get; set; }
        public float PitchMinBar { get; set; }
        public float PitchMaxSetting { get; set; }
        public float PitchMinSetting { get; set; }

    }
}
