using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using static RenneRia.MainWindow;
using Application = System.Windows.Application;
using File = System.IO.File;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Timer = System.Timers.Timer;
using Window = System.Windows.Window;

namespace RenneRia
{
    public partial class MainWindow : Window
    {
        private void UnlockDevices()
        {
            // Runs on the UI thread because it reads the password box and changes control
            // visibility, so callers on other threads can use it too; Invoke blocks the caller
            // until this finishes.
            Dispatcher.Invoke(() =>
            {
                // Surrounding whitespace is dropped before matching, so a pasted code with a
                // trailing space still unlocks.
                string inputPassword = AccessPasswordBox.Password?.Trim() ?? string.Empty;
                // An empty or whitespace-only entry is always rejected, whatever _validAccessCodes
                // holds.
                if (!string.IsNullOrEmpty(inputPassword) && _validAccessCodes.Contains(inputPassword))
                {
                    DevicePassword.Visibility = Visibility.Hidden;
                    DeviceFrame.Visibility = Visibility.Visible;

                    // Save the device menu access level as 1
                    RenneRia.Properties.Settings.Default.DeviceMenu = 1;
                    RenneRia.Properties.Settings.Default.Save();

                    // Save the flight checklist access level as 1
                    RenneRia.Properties.Settings.Default.FlightChecklistIsOpen = 1;
                    // Each Save persists right away, so the device menu flag is stored even if the
                    // second write fails.
                    RenneRia.Properties.Settings.Default.Save();

                    // Start the DeviceListener
                    StartDeviceListener();
                }
                else
                {
                    // Access code is invalid; show the password screen again
                    DevicePassword.Visibility = Visibility.Visible;
                    // The box is cleared on a failed attempt only, so the user retypes the whole
                    // code.
                    AccessPasswordBox.Password = string.Empty; // Clear any invalid input
                    AccessPasswordBox.Focus(); // Keep the focus on the input box
                }
            });
        }
    }
}
