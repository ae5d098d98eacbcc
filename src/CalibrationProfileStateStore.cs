/*
 * Keeps per-profile calibration progress in one application setting string and answers queries for
 * the active profile. Every public call rereads the setting through LoadAll, and every mark or
 * reset rewrites the whole map through SaveAll, so nothing is cached between calls. Entries take
 * the form name|pre|in and are joined by semicolons, with 1 meaning done. For example,
 * "Alpha|1|0;Beta|1|1" means Alpha has only pre-flight done and Beta has both, which is what the
 * factory unlock check requires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenneRia.ClassSettings;
using RenneRia.Properties;

namespace RenneRia
{
    public static class CalibrationProfileStateStore
    {


        /// <summary>
        /// A null or blank name falls back to "Default", and other names are trimmed so they match
        /// the trimmed keys that LoadAll produces.
        /// </summary>
        private static string GetActiveProfileName()
        {
            string name = ProfileSettings.GetActiveProfile();
            return string.IsNullOrWhiteSpace(name) ? "Default" : name.Trim();
        }



        private static Dictionary<string, CalibrationProfileState> LoadAll()
        {
            // Keys compare case-insensitively, so "alpha" and "Alpha" share one entry, and a later
            // duplicate overwrites an earlier one.
            var map = new Dictionary<string, CalibrationProfileState>(StringComparer.OrdinalIgnoreCase);

            string raw = Settings.Default.CalibrationProfileStates;
            if (string.IsNullOrWhiteSpace(raw))
                return map;


            foreach (var entry in raw.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split('|');
                // An entry without exactly three fields is skipped, and any flag text other than
                // "1" reads as false.
                if (parts.Length != 3) continue;

                string name = parts[0].Trim();
                if (string.IsNullOrWhiteSpace(name))
                    continue;

                map[name] = new CalibrationProfileState
                {
                    PreFlightDone = parts[1] == "1",
                    InFlightDone = parts[2] == "1"
                };
            }

            return map;
        }



        private static void SaveAll(Dictionary<string, CalibrationProfileState> map)
        {
            // Every profile is written, not just the changed one, so callers must pass the full
            // map obtained from LoadAll.
            string serialized = string.Join(";", map.Select(x =>
                $"{x.Key}|{(x.Value.PreFlightDone ? "1" : "0")}|{(x.Value.InFlightDone ? "1" : "0")}"));

            Settings.Default.CalibrationProfileStates = serialized;
            // Save persists the setting; without it, the change would last only for the running
            // process.
            Settings.Default.Save();
        }



        public static CalibrationProfileState GetCurrent()
        {
            string profile = GetActiveProfileName();
            var map = LoadAll();

            if (map.TryGetValue(profile, out var state))
                return state;


            // A profile with no stored entry reports nothing done; this fresh object is never
            // stored, so changing it persists nothing.
            return new CalibrationProfileState
            {
                PreFlightDone = false,
                InFlightDone = false
            };
        }

        public static bool IsPreFlightDoneForCurrent() => GetCurrent().PreFlightDone;

        public static bool IsInFlightDoneForCurrent() => GetCurrent().InFlightDone;

        public static bool IsFactoryUnlockedForCurrent()
        {
            var s = GetCurrent();
            return s.PreFlightDone && s.InFlightDone;
        }



        public static void MarkPreFlightDoneForCurrent()
        {
            string profile = GetActiveProfileName();
            var map = LoadAll();

            // The entry is created on the first mark, so a new profile gets a record with its
            // other flag false.
            if (!map.ContainsKey(profile))
                map[profile] = new CalibrationProfileState();


            map[profile].PreFlightDone = true;
            SaveAll(map);
        }

        public static void MarkInFlightDoneForCurrent()
        {
            string profile = GetActiveProfileName();
            var map = LoadAll();

            if (!map.ContainsKey(profile))
                map[profile] = new CalibrationProfileState();


            map[profile].InFlightDone = true;
            SaveAll(map);
        }

        public static void ResetCurrentProfile()
        {
            string profile = GetActiveProfileName();
            var map = LoadAll();
            // An explicit all-false entry is stored rather than removing the profile's entry.
            map[profile] = new CalibrationProfileState
            {
                PreFlightDone = false,
                InFlightDone = false
            };

            SaveAll(map);
        }
    }
}
