namespace RenneRia
{
    /// <summary>
    /// Positions in DatarefSubscribe's list (CommandBridge.DatarefEvents indexes) for the
    /// attitude indicators and the directional gyro.
    /// </summary>
    public static class DataRefLibrary
    {
        public const int Engine = 40;   // sim/flightmodel/engine/ENGN_running[0]
        public const int AHAdjust = 48; // sim/cockpit/misc/ah_adjust
        public const int Pitch = 51;    // sim/cockpit2/gauges/indicators/pitch_vacuum_deg_pilot
        public const int Roll = 52;     // sim/cockpit2/gauges/indicators/roll_vacuum_deg_pilot
        public const int Vacuum = 55;   // sim/operation/failures/rel_vacuum
        public const int Gyro = 62;     // sim/cockpit2/gauges/indicators/heading_vacuum_deg_mag_pilot
        public const int Heading = 63;  // sim/cockpit/autopilot/heading_mag
    }

    /// <summary>
    /// Positions in DatarefSubscribe's list for the airspeed indicator.
    /// </summary>
    public static class DataRefPath
    {
        public const int Airspeed = 13; // sim/cockpit2/gauges/indicators/airspeed_kts_pilot
        public const int KnobTAS = 53;  // laminar/c172/knob_TAS
    }
}
