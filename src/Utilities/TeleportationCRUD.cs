/*
 * Keeps named teleport positions per airport in a static in-memory cache backed by one JSON file.
 * The first read or save calls Initialize, which loads the first parseable file from one of two
 * folders and converts it into AirportData with upper-cased keys. Reads come only from the cache.
 * SaveTeleport updates the cache and then writes the whole cache back to both folders, unless a
 * file existed but could not be parsed. Each position sits either under RUNWAY, keyed by runway
 * and then sub-location, or under RAMP, keyed by ramp name.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RenneRia.Utilities
{
    public static class TeleportationCRUD
    {
        // ==============================
        // FILE PATHS
        // ==============================
        private static readonly string localAssetsFolder =
            System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets");

        /// <summary>
        /// Second load location, tried after the Assets folder under the application's base
        /// directory. Saves write to both folders, and a failed write here is only logged.
        /// </summary>
        private static readonly string programFilesFolder =
            @"C:\Program Files (x86)\DesktopPilotAssets";

        /// <summary>
        /// The same file name is used for both load paths and both save targets.
        /// </summary>
        private static readonly string jsonFileName = "TeleportLocations.json";


        // ==============================
        // IN-MEMORY CACHE
        // ==============================
        private static Dictionary<string, AirportData> _airportCache = new Dictionary<string, AirportData>();
        /// <summary>
        /// Set by Initialize and Reload. Once it is true Initialize does nothing, so later changes
        /// to the file on disk are picked up only by Reload.
        /// </summary>
        private static bool _isLoaded = false;
        /// <summary>
        /// Set when a location file exists but none could be parsed, so saves do not overwrite it.
        /// </summary>
        private static bool _fileUnreadable = false;


        // ==============================
        // DATA STRUCTURES
        // ==============================
        public class TeleportLocation
        {
            /// <summary>
            /// Property names match the JSON keys that ToObject reads and FromObject writes, so
            /// renaming one changes the file format.
            /// </summary>
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public double Altitude { get; set; }
            public double Psi { get; set; }
            public double Phi { get; set; }
            public double Theta { get; set; }
        }

        public class AirportData
        {
            /// <summary>
            /// Maps runway name to sub-location name to position. The inner dictionaries built here
            /// ignore case, but this outer one uses the default ordinal comparer, so it relies on
            /// names being upper-cased before every insert and lookup.
            /// </summary>
            public Dictionary<string, Dictionary<string, TeleportLocation>> Runway { get; set; } =
                new Dictionary<string, Dictionary<string, TeleportLocation>>();

            /// <summary>
            /// Maps ramp name to position, one level deep. Keys are upper-cased before every insert
            /// and lookup.
            /// </summary>
            public Dictionary<string, TeleportLocation> Ramp { get; set; } =
                new Dictionary<string, TeleportLocation>();
        }


        // ==============================
        // INITIALIZATION (Cache JSON)
        // ==============================
        public static void Initialize()
        {
            // The guard makes repeated calls cheap. Every public accessor calls Initialize, so
            // callers never need to call it first.
            if (_isLoaded)
                return;

            var jsonData = LoadAllAirports();
            _airportCache = ConvertJsonToCache(jsonData);

            _isLoaded = true;
        }
        /// <summary>
        /// Rereads the disk regardless of _isLoaded and swaps in a new cache object. A dictionary
        /// obtained earlier from GetAllCachedAirports keeps the old data and no longer reaches the
        /// file.
        /// </summary>
        public static void Reload()
        {
            var jsonData = LoadAllAirports();
            _airportCache = ConvertJsonToCache(jsonData);
            _isLoaded = true;
        }

        /// <summary>
        /// Returns the live cache, not a copy. Changes made through it are written out by the next
        /// SaveTeleport.
        /// </summary>
        public static Dictionary<string, AirportData> GetAllCachedAirports()
        {
            Initialize();
            return _airportCache;
        }

        public static JObject LoadAllAirports()
        {
            var paths = new[]
            {
        System.IO.Path.Combine(localAssetsFolder, jsonFileName),
        System.IO.Path.Combine(programFilesFolder, jsonFileName)
    };

            // Records a parse failure on an earlier path. If a later path parses, it still clears
            // the flag and its data is used.
            bool unreadable = false;
            foreach (var path in paths)
            {
                if (System.IO.File.Exists(path))
                {
                    try
                    {
                        // JObject.Parse throws for an empty file or a top-level value that is not
                        // an object, and that marks the file unreadable.
                        var parsed = JObject.Parse(System.IO.File.ReadAllText(path));
                        _fileUnreadable = false;
                        return parsed;
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine("Cannot read " + path + ": " + ex.Message);
                        unreadable = true;
                        continue;
                    }
                }
            }

            // When no file exists the flag stays false and an empty object is returned, so the
            // first save creates fresh files. When a file exists but fails to parse, the flag
            // becomes true and blocks saving.
            _fileUnreadable = unreadable;
            return new JObject();
        }



        private static Dictionary<string, AirportData> ConvertJsonToCache(JObject allAirports)
        {
            // The top level ignores case and names are also upper-cased, so entries such as "abcd"
            // and "ABCD" in the file merge, and the later one replaces the earlier.
            var cache = new Dictionary<string, AirportData>(StringComparer.OrdinalIgnoreCase);

            foreach (var airport in allAirports.Properties())
            {
                string airportName = airport.Name.ToUpper();

                // An airport whose value is not an object, such as a number or array, is dropped
                // here, and it vanishes from the file at the next save.
                if (!(airport.Value is JObject airportObj))
                    continue;

                var airportData = new AirportData();


                // ======================
                // RUNWAY
                // ======================
                if (airportObj["RUNWAY"] is JObject runwayObj)
                {
                    foreach (var rw in runwayObj.Properties())
                    {
                        string runwayName = rw.Name.ToUpper();

                        if (!(rw.Value is JObject sublocations))
                            continue;

                        var subDict =
                            new Dictionary<string, TeleportLocation>(StringComparer.OrdinalIgnoreCase);

                        foreach (var sub in sublocations.Properties())
                        {
                            string subLocation = sub.Name.ToUpper();
                            // ToObject leaves missing properties at 0. A JSON null gives null and
                            // is skipped by the check below.
                            var loc = sub.Value.ToObject<TeleportLocation>();

                            if (loc != null)
                                subDict[subLocation] = loc;
                        }

                        // A runway whose sub-locations are all skipped is still kept, with an
                        // empty dictionary.
                        airportData.Runway[runwayName] = subDict;
                    }
                }


                // ======================
                // RAMP
                // ======================
                if (airportObj["RAMP"] is JObject rampObj)
                {
                    foreach (var ramp in rampObj.Properties())
                    {
                        string rampName = ramp.Name.ToUpper();

                        var loc = ramp.Value.ToObject<TeleportLocation>();
                        if (loc != null)
                            airportData.Ramp[rampName] = loc;
                    }
                }

                // An airport with neither section still gets an entry, so it shows in
                // GetAirportNames and is written back as an empty object.
                cache[airportName] = airportData;
            }

            return cache;
        }


        // ==============================
        // SAVE (UPDATES CACHE + JSON)
        // ==============================
        public static void SaveTeleport(
            string airportName,
            string category,
            string itemName,
            string subLocation,
            double lat,
            double lon,
            double alt,
            double psi,
            double phi,
            double theta)
        {
            // A blank airport, category or item name makes the call return silently. subLocation
            // may be null.
            if (string.IsNullOrWhiteSpace(airportName) ||
                string.IsNullOrWhiteSpace(category) ||
                string.IsNullOrWhiteSpace(itemName))
                return;

            Initialize();

            airportName = airportName.ToUpper();
            category = category.ToUpper();
            itemName = itemName.ToUpper();
            subLocation = subLocation?.ToUpper();

            // An airport is created on the first save to it.
            if (!_airportCache.ContainsKey(airportName))
                _airportCache[airportName] = new AirportData();

            var airport = _airportCache[airportName];

            var location = new TeleportLocation
            {
                Latitude = lat,
                Longitude = lon,
                Altitude = alt,
                Psi = psi,
                Phi = phi,
                Theta = theta
            };

            // Category must be RAMP or RUNWAY after upper-casing. Any other value still creates
            // the airport entry above and rewrites the file, but stores no position.
            if (category == "RAMP")
            {
                airport.Ramp[itemName] = location;
            }
            else if (category == "RUNWAY")
            {
                // A blank sub-location defaults to ONRUNWAY, as in LoadTeleport, so a save and a
                // load without one use the same key.
                if (string.IsNullOrWhiteSpace(subLocation))
                    subLocation = "ONRUNWAY";

                if (!airport.Runway.ContainsKey(itemName))
                    airport.Runway[itemName] =
                        new Dictionary<string, TeleportLocation>(StringComparer.OrdinalIgnoreCase);

                // An existing position under the same keys is overwritten, not duplicated.
                airport.Runway[itemName][subLocation] = location;
            }

            // Rewrites the whole file from the cache on each save, unless the existing file could
            // not be read.
            SaveCacheToJsonFile();
        }


        // ==============================
        // LOAD (FROM MEMORY ONLY)
        // ==============================
        public static TeleportLocation LoadTeleport(
            string airportName,
            string category,
            string itemName,
            string subLocation = null)
        {
            Initialize();

            // Uses the same checks and upper-casing as SaveTeleport. A null result covers both bad
            // input and no match.
            if (string.IsNullOrWhiteSpace(airportName) ||
                string.IsNullOrWhiteSpace(category) ||
                string.IsNullOrWhiteSpace(itemName))
                return null;

            airportName = airportName.ToUpper();
            category = category.ToUpper();
            itemName = itemName.ToUpper();
            subLocation = subLocation?.ToUpper();

            if (!_airportCache.TryGetValue(airportName, out var airport))
                return null;

            if (category == "RAMP")
            {
                // subLocation is ignored for ramps.
                return airport.Ramp.TryGetValue(itemName, out var loc) ? loc : null;
            }

            if (category == "RUNWAY")
            {
                if (string.IsNullOrWhiteSpace(subLocation))
                    subLocation = "ONRUNWAY";

                if (airport.Runway.TryGetValue(itemName, out var sub) &&
                    sub.TryGetValue(subLocation, out var loc))
                    return loc;
            }

            // Also reached for any category other than RAMP or RUNWAY.
            return null;
        }


        // ==============================
        // GET AIRPORT NAMES
        // ==============================
        public static List<string> GetAirportNames()
        {
            Initialize();
            // Returns a new list of the keys, so callers may change it freely. No sorting is
            // applied.
            return new List<string>(_airportCache.Keys);
        }


        // ==============================
        // GET RUNWAY NAMES
        // ==============================
        public static List<string> GetRunwayNames(string airportName)
        {
            Initialize();

            if (string.IsNullOrWhiteSpace(airportName))
                return new List<string>();

            airportName = airportName.ToUpper();

            // An unknown airport and a blank name both give an empty list rather than null.
            return _airportCache.TryGetValue(airportName, out var airport)
                ? new List<string>(airport.Runway.Keys)
                : new List<string>();
        }


        // ==============================
        // GET SUB LOCATIONS FOR RUNWAY
        // ==============================
        public static List<string> GetRunwaySubLocations(string airportName, string runwayName)
        {
            Initialize();

            if (string.IsNullOrWhiteSpace(airportName) ||
                string.IsNullOrWhiteSpace(runwayName))
                return new List<string>();

            airportName = airportName.ToUpper();
            runwayName = runwayName.ToUpper();

            if (_airportCache.TryGetValue(airportName, out var airport) &&
                airport.Runway.TryGetValue(runwayName, out var subLocations))
            {
                return new List<string>(subLocations.Keys);
            }

            return new List<string>();
        }


        // ==============================
        // GET RAMP NAMES
        // ==============================
        public static List<string> GetRampNames(string airportName)
        {
            Initialize();

            if (string.IsNullOrWhiteSpace(airportName))
                return new List<string>();

            airportName = airportName.ToUpper();

            return _airportCache.TryGetValue(airportName, out var airport)
                ? new List<string>(airport.Ramp.Keys)
                : new List<string>();
        }



        // ==============================
        // WRITE CACHE TO FILES
        // ==============================
        private static void SaveCacheToJsonFile()
        {
            if (_fileUnreadable)
            {
                System.Console.WriteLine("Location file could not be read; not overwriting it.");
                return;
            }

            // Serializes the entire cache, so every airport in memory is written, not only the one
            // just saved.
            var json = ConvertCacheToJson(_airportCache).ToString(Newtonsoft.Json.Formatting.Indented);


            // Each target is attempted on its own, so a failure writing the first does not stop
            // the second.
            SaveToFolder(localAssetsFolder, json);
            SaveToFolder(programFilesFolder, json);
        }


        // ==============================
        // CACHE → JSON CONVERTER
        // ==============================
        private static JObject ConvertCacheToJson(Dictionary<string, AirportData> cache)
        {
            var root = new JObject();

            foreach (var airport in cache)
            {
                // RUNWAY and RAMP sections are written only when non-empty, so an airport with
                // neither becomes an empty object and reloads as an entry with no positions.
                var airportObj = new JObject();

                // Runways
                if (airport.Value.Runway.Count > 0)
                {
                    var runwayObj = new JObject();

                    foreach (var runway in airport.Value.Runway)
                    {
                        var subObj = new JObject();

                        foreach (var sub in runway.Value)
                        {
                            // FromObject writes all six TeleportLocation properties by name, the
                            // shape ConvertJsonToCache reads back.
                            subObj[sub.Key] = JToken.FromObject(sub.Value);
                        }

                        runwayObj[runway.Key] = subObj;
                    }

                    airportObj["RUNWAY"] = runwayObj;
                }

                // Ramps
                if (airport.Value.Ramp.Count > 0)
                {
                    var rampObj = new JObject();

                    foreach (var ramp in airport.Value.Ramp)
                    {
                        rampObj[ramp.Key] = JToken.FromObject(ramp.Value);
                    }

                    airportObj["RAMP"] = rampObj;
                }

                root[airport.Key] = airportObj;
            }

            return root;
        }


        // ==============================
        // FILE HELPER
        // ==============================
        private static void SaveToFolder(string folder, string json)
        {
            try
            {
                // CreateDirectory also builds any missing parent folders, and WriteAllText
                // replaces the existing file's whole content.
                if (!System.IO.Directory.Exists(folder))
                    System.IO.Directory.CreateDirectory(folder);

                System.IO.File.WriteAllText(System.IO.Path.Combine(folder, jsonFileName), json);
            }
            catch (Exception ex)
            {
                // Write errors are only printed to the console. SaveTeleport still returns
                // normally with the cache already updated.
                System.Console.WriteLine("Cannot save to " + folder + ": " + ex.Message);
            }
        }

        // ---------------------------------------------------------
// GET ALL AVAILABLE POSITIONS FOR AN AIRPORT
// Includes RUNWAY sublocations + RAMP
// Ensures common positions appear at the top:
// ONRUNWAY, 3NM APPROACH, 10NM APPROACH, RAMP
// ---------------------------------------------------------
public static List<string> GetAvailablePositions(string airportName)
{
    // Positions are the union of sub-location names across all runways, plus one RAMP entry that
    // stands for the whole ramp section.
    Initialize();

    // The set merges equal names from different runways, e.g. ONRUNWAY under runways 09 and 27
    // appears once.
    var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    if (string.IsNullOrWhiteSpace(airportName))
        return new List<string>();

    airportName = airportName.ToUpper();

    if (!_airportCache.TryGetValue(airportName, out var airport))
        return new List<string>();

    // ==========================
    // COLLECT RUNWAY SUBLOCATIONS
    // ==========================
    foreach (var runway in airport.Runway)
    {
        foreach (var sub in runway.Value.Keys)
        {
            set.Add(sub);
        }
    }

    // ==========================
    // ADD RAMP
    // ==========================
    if (airport.Ramp.Count > 0)
    {
        // A runway sub-location literally named RAMP merges with this entry, and
        // LoadTeleportBySelection then treats it as a ramp lookup.
        set.Add("RAMP");
    }

    // ==========================
    // ORDERED RESULT
    // ==========================
    var result = new List<string>();

    // Put common positions first in requested order
    if (set.Contains("ONRUNWAY"))
        result.Add("ONRUNWAY");

    if (set.Contains("3NM APPROACH"))
        result.Add("3NM APPROACH");

    if (set.Contains("10NM APPROACH"))
        result.Add("10NM APPROACH");

    if (set.Contains("RAMP"))
        result.Add("RAMP");

    // Add any other positions that exist in JSON
    foreach (var item in set)
    {
        // The remaining names follow the set's enumeration order, which HashSet does not define.
        // For example {RAMP, ONRUNWAY, TAXI, 10NM APPROACH} becomes ONRUNWAY, 10NM APPROACH, RAMP,
        // TAXI.
        if (!result.Contains(item))
            result.Add(item);
    }

    return result;
}
        // ---------------------------------------------------------
        // LOAD TELEPORT BY (AIRPORT + POSITION + ITEMNAME)
        // POSITION can be:
        //  - RUNWAY POSITION (example: ONRUNWAY, 3NM APPROACH)
        //  - RAMP
        // ---------------------------------------------------------
        public static TeleportLocation LoadTeleportBySelection(
            string airportName,
            string position,
            string itemName)
        {
            Initialize();

            if (string.IsNullOrWhiteSpace(airportName) ||
                string.IsNullOrWhiteSpace(position) ||
                string.IsNullOrWhiteSpace(itemName))
                return null;

            airportName = airportName.ToUpper();
            position = position.ToUpper();
            itemName = itemName.ToUpper();

            // RAMP
            if (position == "RAMP")
            {
                // Position RAMP becomes a ramp lookup by item name. Any other position is treated
                // as a runway sub-location, with itemName as the runway.
                return LoadTeleport(
                    airportName,
                    "RAMP",
                    itemName,
                    null);
            }

            // RUNWAY POSITION
            return LoadTeleport(
                airportName,
                "RUNWAY",
                itemName,
                position);
        }


        // ---------------------------------------------------------
        // GET ITEMS BELONGING TO SPECIFIC POSITION
        // ---------------------------------------------------------
        public static List<string> GetItemNamesByPosition(
            string airportName,
            string position)
        {
            Initialize();

            if (string.IsNullOrWhiteSpace(airportName) ||
                string.IsNullOrWhiteSpace(position))
                return new List<string>();

            airportName = airportName.ToUpper();
            position = position.ToUpper();

            if (!_airportCache.TryGetValue(airportName, out var airport))
                return new List<string>();

            var result = new List<string>();

            // RAMP
            if (position == "RAMP")
            {
                // For RAMP the items are ramp names. Otherwise they are the runways that have the
                // given sub-location.
                result.AddRange(airport.Ramp.Keys);
            }
            else
            {
                // RUNWAY POSITIONS
                foreach (var runway in airport.Runway)
                {
                    if (runway.Value.ContainsKey(position))
                    {
                        result.Add(runway.Key);
                    }
                }
            }

            // Sorted with the default culture-aware string comparer, e.g. 09 before 27 and 27
            // before 27L.
            result.Sort();
            return result;
        }

    }
}
