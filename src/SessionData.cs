/*
 * Groups roll, pitch, yaw and brake calibration integers with the flight-state strings into one
 * object, which System.Text.Json stores as a single string in Settings.Default.SessionData. Save
 * writes that string and persists the settings. Load reverses the process and returns a fresh
 * default instance whenever there is no usable stored value. MigrateFromLegacy fills an instance
 * from the separate settings, saves it through Save and returns it.
 */
using System.Text.Json;
using RenneRia.Properties;

namespace RenneRia
{
    /// <summary>
    /// Holds a snapshot of all primary calibration sensor values for one aircraft session.
    /// Serialised as a single JSON string in one setting slot instead of 22 individual ones.
    /// </summary>
    public class SessionData
    {
        // ── Roll ──────────────────────────────────────────────────────────────
        public int CenterRoll { get; set; }
        /// <summary>
        /// The raw, smallest and largest values are plain integers, and no range or ordering
        /// between them is enforced here.
        /// </summary>
        public int RollLeftRaw { get; set; }
        public int RollRightRaw { get; set; }
        public int SmallestRoll { get; set; }
        public int LargestRoll { get; set; }

        // ── Pitch ─────────────────────────────────────────────────────────────
        public int CenterPitch { get; set; }
        public int PitchForwardRaw { get; set; }
        public int PitchBackRaw { get; set; }
        public int SmallestPitch { get; set; }
        public int LargestPitch { get; set; }

        // ── Yaw & brakes ──────────────────────────────────────────────────────
        public int YawCenter { get; set; }
        public int YawLeftRaw { get; set; }
        public int YawRightRaw { get; set; }
        public int YawMin { get; set; }
        public int YawMax { get; set; }
        public int LeftMin { get; set; }
        public int LeftMax { get; set; }
        public int RightMin { get; set; }
        public int RightMax { get; set; }

        // ── Flight state ──────────────────────────────────────────────────────
        public string ActiveProfile { get; set; } = "";
        /// <summary>
        /// This default is also used when there is no stored value. It matches the "00:00:00" that
        /// the after-landing panel records without a timer.
        /// </summary>
        public string SavedFlightTime { get; set; } = "00:00:00";
        public string FlightEndedAt { get; set; } = "";

        // ── Persistence ───────────────────────────────────────────────────────

        public void Save()
        {
            // Replaces the whole stored string. Every property is written, including any still at
            // its default.
            Settings.Default.SessionData = JsonSerializer.Serialize(this);
            Settings.Default.Save();
        }

        public static SessionData Load()
        {
            try
            {
                // An empty or whitespace string, a JSON null, or any exception while reading or
                // parsing all end in a new default instance, so callers never get null.
                var json = Settings.Default.SessionData;
                if (!string.IsNullOrWhiteSpace(json))
                    return JsonSerializer.Deserialize<SessionData>(json) ?? new SessionData();
            }
            catch { }
            return new SessionData();
        }

        /// <summary>
        /// Migrates legacy individual settings into a single SessionData
        /// JSON blob and saves it.
        /// </summary>
        public static SessionData MigrateFromLegacy()
        {
            // Null string settings fall back to the same defaults the properties declare. The yaw
            // center, minimum and maximum go through an explicit int cast.
            var s = Settings.Default;
            var data = new SessionData
            {
                ActiveProfile = s.ActiveProfile ?? "",
                SavedFlightTime = s.SavedFlightTime ?? "00:00:00",
                FlightEndedAt = s.FlightEndedAt ?? "",
                CenterRoll = s.CenterRoll,
                RollLeftRaw = s.RollLeftRaw,
                RollRightRaw = s.RollRightRaw,
                SmallestRoll = s.SmallestRoll,
                LargestRoll = s.LargestRoll,
                CenterPitch = s.CenterPitch,
                PitchForwardRaw = s.PitchForwardRaw,
                PitchBackRaw = s.PitchBackRaw,
                SmallestPitch = s.SmallestPitch,
                LargestPitch = s.LargestPitch,
                YawCenter = (int)s.YawCenter,
                YawLeftRaw = s.YawLeftRaw,
                YawRightRaw = s.YawRightRaw,
                YawMin = (int)s.YawMin,
                YawMax = (int)s.YawMax,
                LeftMin = s.LeftMin,
                LeftMax = s.LeftMax,
                RightMin = s.RightMin,
                RightMax = s.RightMax,
            };
            // The migrated values are written as the single JSON string and persisted straight
            // away.
            data.Save();
            return data;
        }
    }
}
