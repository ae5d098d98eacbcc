/*
 * Locates the installed launcher under two fixed base folders and reads its install type.
 * FindLauncherFolder looks for one exact folder name under each base in turn and returns the first
 * match. FindLatestLauncherFolder scans every subfolder whose name starts with a prefix and picks
 * the highest parsed version across both bases. LoadInstallType builds on
 * FindLatestLauncherFolder: it reads InstallType.txt from the folder that method returns, trims it
 * and saves it to the application settings. Each method logs its steps through CommandBridge and
 * returns null instead of throwing when nothing is found or an exception is caught.
 */
using Newtonsoft.Json;
using RenneRia.DeviceSettings;
using System;
using System.IO;
using static RenneRia.DeviceSettings.DeviceData;

namespace RenneRia.Utilities
{
    public static class DaldaTroLauncherLocator
    {
        /// <summary>
        /// Searched in this order, so FindLauncherFolder returns the folder from the first entry
        /// when both bases hold it. For FindLatestLauncherFolder the order only decides ties
        /// between equal versions.
        /// </summary>
        private static readonly string[] SearchLocations = new[]
 {
    @"C:\Program Files\MelveLin Inc",
    @"C:\Program Files (x86)\MelveLin Inc"
};
        /// <summary>
        /// FindLauncherFolder looks up this exact name. FindLatestLauncherFolder instead matches
        /// LauncherPrefix, ignoring case, and needs a version after it, so the two methods can
        /// return different folders.
        /// </summary>
        private const string FolderName = "Daldatro Launcher";
        private const string LauncherPrefix = "DaldaTro Launcher";
        public static string FindLauncherFolder()
        {
            foreach (string baseFolder in SearchLocations)
            {
                // The try sits inside the loop, so an I/O or permission exception on one base
                // folder is logged and the search still moves on to the next base.
                try
                {
                    CommandBridge.LogMessageSend(DeviceData.LogLevel.Error, "Checking: " + baseFolder);

                    if (!Directory.Exists(baseFolder))
                    {
                        CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                            "Base folder does not exist: " + baseFolder);
                        continue;
                    }

                    string launcherPath = Path.Combine(baseFolder, FolderName);

                    CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                        "Looking for: " + launcherPath);

                    if (Directory.Exists(launcherPath))
                    {
                        CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                            "Launcher folder found: " + launcherPath);

                        return launcherPath;
                    }

                    CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                        "Launcher folder not found: " + launcherPath);
                }
                catch (Exception ex)
                {
                    CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                        "FindLauncherFolder Exception: " + ex.Message);
                }
            }

            CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                "Launcher folder was not found in any search location.");

            // Null means neither base folder holds the named folder, and callers must check for
            // it.
            return null;
        }



        public static string LoadInstallType()
        {
            try
            {
                CommandBridge.LogMessageSend(DeviceData.LogLevel.Error, "Loading InstallType...");

                // Reads from the highest-versioned prefixed folder rather than the fixed-name
                // folder that FindLauncherFolder returns.
                string launcherPath = FindLatestLauncherFolder();

                if (string.IsNullOrEmpty(launcherPath))
                {
                    CommandBridge.LogMessageSend(DeviceData.LogLevel.Error, "Launcher folder is null.");
                    return null;
                }

                string filePath = Path.Combine(launcherPath, "InstallType.txt");

                CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                    "Looking for InstallType.txt: " + filePath);

                if (!File.Exists(filePath))
                {
                    CommandBridge.LogMessageSend(DeviceData.LogLevel.Error, "InstallType.txt does not exist.");
                    return null;
                }

                // Trim removes surrounding whitespace and a trailing newline. An empty file gives
                // an empty string, which is still saved and returned as a valid result.
                string installType = File.ReadAllText(filePath).Trim();

                CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                    "InstallType read: '" + installType + "'");

                // Save writes the value to persisted user settings before the method returns, so
                // it is available on later runs.
                Properties.Settings.Default.InstallType = installType;
                Properties.Settings.Default.Save();

                CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                    "InstallType saved to Settings: '" + Properties.Settings.Default.InstallType + "'");

                return installType;
            }
            catch (Exception ex)
            {
                CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                    $"LoadInstallType Exception: {ex}");

                // Any exception, including one from reading the file or saving settings, gives
                // null, the same result as a missing folder or file. Only the log tells the cases
                // apart.
                return null;
            }
        }


        public static string FindLatestLauncherFolder()
        {
            // Both stay null until the first valid version is seen, and the null check below lets
            // that first match win the initial comparison.
            System.Version highestVersion = null;
            string highestFolderPath = null;

            foreach (string baseFolder in SearchLocations)
            {
                try
                {
                    if (!Directory.Exists(baseFolder))
                        continue;

                    foreach (string directory in Directory.GetDirectories(baseFolder))
                    {
                        string folderName = Path.GetFileName(directory);

                        const string prefix = LauncherPrefix;

                        if (!folderName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // The suffix after the prefix must parse as a version, e.g. "DaldaTro
                        // Launcher 2.10" gives 2.10, which ranks above 2.9 because components
                        // compare numerically.
                        string versionText = folderName.Substring(prefix.Length).Trim();

                        // Folders with nothing after the prefix, or with text that is not a
                        // version, are skipped. Version.TryParse needs at least major.minor, so a
                        // lone number such as 3 is rejected too.
                        if (!System.Version.TryParse(versionText, out System.Version currentVersion))
                        {
                            CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                                $"Ignoring folder '{folderName}' (invalid version).");
                            continue;
                        }

                        CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                            $"Found launcher: {folderName} (Version {currentVersion})");

                        // Strict greater-than keeps the first folder found when two have equal
                        // versions, e.g. 2.1 in the first base beats 2.1 in the second.
                        if (highestVersion == null || currentVersion > highestVersion)
                        {
                            highestVersion = currentVersion;
                            highestFolderPath = directory;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                        $"Error searching '{baseFolder}': {ex.Message}");
                }
            }

            if (highestFolderPath != null)
            {
                CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                    "Latest launcher found: " + highestFolderPath);
            }
            else
            {
                CommandBridge.LogMessageSend(DeviceData.LogLevel.Error,
                    "No launcher folders found.");
            }

            return highestFolderPath;
        }
    }
}
