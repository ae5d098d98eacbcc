/*
 * Keeps a state integer for each of sixteen named devices in one comma-separated settings string,
 * one slot per device in the order of NameToIndex. Update rewrites and saves the whole string,
 * while Get reads a single slot. Unknown names are ignored by Update and read as 0 by Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace RenneRia.Utilities
{
    public static class DeviceStateManager
    {
        private static readonly Dictionary<string, int> NameToIndex = new()
        {
            { "RUD", 0 }, { "CMP", 1 }, { "BRK", 2 }, { "YOK", 3 }, { "FLP", 4 }, { "PBK", 5 },
            { "TRW", 6 }, { "MIP", 7 }, { "FTS", 8 }, { "XFD", 9 }, { "HBM", 10 }, { "ELT", 11 },
            { "THR", 12 }, { "SWP", 13 }, { "ADP", 14 }, { "IGP", 15 }
        };
        private const int TotalDevices = 16;

        public static void Update(string name, int value)
        {
            if (!NameToIndex.TryGetValue(name, out int index)) return;

            string dataString = Properties.Settings.Default.ActiveDevices;
            if (string.IsNullOrWhiteSpace(dataString))
                dataString = string.Join(",", new int[TotalDevices]);

            // Entries that do not parse read as 0; if the count is not sixteen, every stored state
            // is reset to 0 before the change is applied.
            int[] currentStates = dataString.Split(',').Select(x => int.TryParse(x, out int v) ? v : 0).ToArray();
            
            if (currentStates.Length != TotalDevices)
                currentStates = new int[TotalDevices];

            // Update state
            currentStates[index] = value;

            // Save back to settings
            Properties.Settings.Default.ActiveDevices = string.Join(",", currentStates);
            // Saves right away, so each call persists the settings.
            Properties.Settings.Default.Save();
        }

        public static int Get(string name)
        {
            if (!NameToIndex.TryGetValue(name, out int index)) return 0;

            string dataString = Properties.Settings.Default.ActiveDevices;
            if (string.IsNullOrWhiteSpace(dataString)) return 0;
            
            var states = dataString.Split(',').Select(x => int.TryParse(x, out int v) ? v : 0).ToArray();
            // A string of any other length reads as 0 for every device.
            return states.Length == TotalDevices ? states[index] : 0;
        }
    }

    /// <summary>
    /// The values DeviceStateManager.Update stores for a device.
    /// </summary>
    public static class State
    {
        public const int Connected = 1;
        public const int Disconnected = 0;
    }
}
