/*
 * Per-profile flags recording completed pre-flight and in-flight calibration.
 */
namespace RenneRia
{
    public sealed class CalibrationProfileState
    {
        public bool PreFlightDone { get; set; }
        public bool InFlightDone { get; set; }
    }
}
