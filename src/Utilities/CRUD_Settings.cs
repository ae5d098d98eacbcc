/*
 * Saves the application's user settings as an indented JSON dictionary and restores them from one.
 * Export writes the same JSON to four folders, each attempted on its own by SaveJsonToFolder so
 * that one failing folder does not stop the rest. Import reads the first existing file from those
 * folders in the same fixed order, copies each known key back into the settings and then saves.
 * Both default the file name to the active profile name, and both skip the profile-selection keys
 * so that a profile file never switches the profile or rewrites the profile list.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace RenneRia.Utilities
{
    public class CRUD_Settings
    {
        // Base local Assets folder
        private static readonly string localAssetsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets");
        /// <summary>
        /// Second folder searched on import, under the per-user local application data folder.
        /// </summary>
        private static readonly string appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelveLinAssets");
        /// <summary>
        /// The two fixed system folders come last in the import search; writing to them may be
        /// denied, and SaveJsonToFolder logs that and moves on.
        /// </summary>
        private static readonly string programFilesFolder = @"C:\Program Files\MelveLinAssets";
        private static readonly string programFilesX86Folder = @"C:\Program Files (x86)\DesktopPilotAssets";

        // Settings to exclude from export/import
        private static readonly HashSet<string> ExcludedSettings = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ActiveProfile",
            "UserProfiles"
        };

        /// <summary>
        /// Falls back to "Default" when the stored name is null, empty or whitespace, so the file
        /// then becomes Default.json.
        /// </summary>
        private static string ActiveProfile =>
            !string.IsNullOrWhiteSpace(Properties.Settings.Default.ActiveProfile) ? Properties.Settings.Default.ActiveProfile : "Default";

        /// <summary>
        /// Export all settings to JSON in multiple locations.
        /// </summary>
        public static void ExportSettingsToJson(string fileName = null)
        {
            try
            {
                // An explicit name such as "Backup" writes Backup.json; null uses the active
                // profile name.
                fileName ??= ActiveProfile;

                var settings = Properties.Settings.Default;
                var dict = new Dictionary<string, object>();

                // Walks the settings schema, so every defined setting except the excluded ones is
                // written with its current value.
                foreach (SettingsProperty prop in settings.Properties)
                {
                    if (ExcludedSettings.Contains(prop.Name))
                        continue;

                    var value = settings[prop.Name];
                    dict[prop.Name] = value;
                }

                string json = JsonConvert.SerializeObject(dict, Formatting.Indented);

                // The write order matters only to import, which searches the folders in the same
                // order, so the local Assets copy wins when several exist.
                SaveJsonToFolder(localAssetsFolder, fileName, json);
                SaveJsonToFolder(appDataFolder, fileName, json);
                SaveJsonToFolder(programFilesFolder, fileName, json);
                SaveJsonToFolder(programFilesX86Folder, fileName, json);

                Console.WriteLine("Settings exported for profile: " + ActiveProfile);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error exporting settings: {ex.Message}");
            }
        }

        /// <summary>
        /// Import settings from JSON, falling back through all asset folders.
        /// </summary>
        public static void ImportSettingsFromJson(string fileName = null)
        {
            try
            {
                fileName ??= ActiveProfile;

                var possiblePaths = new[]
                {
                    Path.Combine(localAssetsFolder, fileName + ".json"),
                    Path.Combine(appDataFolder, fileName + ".json"),
                    Path.Combine(programFilesFolder, fileName + ".json"),
                    Path.Combine(programFilesX86Folder, fileName + ".json")
                };

                string filePath = null;
                // The first existing file is used; a read or parse error on it goes to the outer
                // catch instead of moving on to the next folder.
                foreach (var path in possiblePaths)
                {
                    if (File.Exists(path))
                    {
                        filePath = path;
                        break;
                    }
                }

                if (filePath == null)
                {
                    Console.WriteLine($"Settings file not found for profile: {fileName}");
                    return;
                }

                var json = File.ReadAllText(filePath);
                // Values come back as JSON primitives such as long, double, string or bool, which
                // is why each one is converted to the setting's declared type below.
                var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);

                if (dict == null)
                {
                    Console.WriteLine("Failed to parse JSON settings file.");
                    return;
                }

                var settings = Properties.Settings.Default;

                foreach (var kvp in dict)
                {
                    if (ExcludedSettings.Contains(kvp.Key))
                        continue;

                    // Keys that the current settings do not define are ignored.
                    if (settings.Properties[kvp.Key] != null)
                    {
                        try
                        {
                            var type = settings.Properties[kvp.Key].PropertyType;
                            // For example, a stored 3 arrives as a long and becomes an Int32 for
                            // an int setting; a value that ChangeType cannot convert throws, and
                            // only that key is skipped.
                            var converted = Convert.ChangeType(kvp.Value, type);
                            settings[kvp.Key] = converted;
                        }
                        catch
                        {
                            Console.WriteLine($"Failed to assign setting {kvp.Key}, skipping.");
                        }
                    }
                }

                // Saves once after the loop, so keys that converted are kept even when others
                // failed.
                settings.Save();
                CommandBridge.LogMessageSend("Settings", $"Imported profile settings: {filePath}");
            }
            catch (Exception ex)
            {
                CommandBridge.LogMessageSend("Error", $"Error importing settings: {ex.Message}");
            }
        }

        /// <summary>
        /// Creates the folder if needed and overwrites any file of that name; any exception is
        /// logged and swallowed so the caller continues with the next folder.
        /// </summary>
        private static void SaveJsonToFolder(string folderPath, string fileName, string json)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);

                string filePath = Path.Combine(folderPath, fileName + ".json");
                File.WriteAllText(filePath, json);
                Console.WriteLine($"Settings saved to {filePath}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Cannot save to {folderPath}: {ex.Message}");
            }
        }
    }
}
