/*
 * Handles the main window's buttons and callbacks for several jobs. It saves calibration limits to
 * application settings and installs or removes a simulator plugin by copying a chosen .xpl file
 * into every plugins folder it finds. It also switches which page grid is visible, appends lines
 * to the logs and updates lists, and places popped-out instrument windows on chosen monitors.
 * Installing runs FindXPlanePluginFolders, then the runtime installers, then closes any running
 * simulator before touching files; removing reuses the same search and close steps. The _SPIWindow
 * and _MIPWindow pop-outs are coordinated so that each refuses to open while the other is visible.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using RenneRia.DeviceSettings;
using RenneRia.Properties;
using System.Security.Policy;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.WindowsAPICodePack.Dialogs;
using Media = System.Windows.Media;
using System.IO.Pipes;

namespace RenneRia
{
    public partial class MainWindow : Window
    {
        #region Legacy UI Frame
        /// <summary>
        /// Copies the throttle and mixture limits held by the shared DeviceData instance into
        /// application settings and persists all four with one Save call, so they survive a
        /// restart. Whatever DeviceData holds at click time is stored as is.
        /// </summary>
        private void ThrottleHCSave(object sender, RoutedEventArgs e)
        {
            Settings.Default.MixtureMax = DeviceData.Instance.MaxMixture;
            Settings.Default.MixtureMin = DeviceData.Instance.MinMixture;
            Settings.Default.ThrottleMax = DeviceData.Instance.MaxThrottle;
            Settings.Default.ThrottleMin = DeviceData.Instance.MinThrottle;
            Settings.Default.Save();

            System.Windows.MessageBox.Show("Saved.", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Sends a one-step compass nudge through CommandBridge, with the direction passed as the
        /// literal string "Left" or "Right".
        /// </summary>
        private void CompassLeft(object sender, RoutedEventArgs e)
        {
            CommandBridge.CompassNudgeSend("Left");
        }
        private void CompassRight(object sender, RoutedEventArgs e)
        {
            CommandBridge.CompassNudgeSend("Right");
        }
        #endregion
        #region (InstallPlugin/Remove Plugin)
        /// <summary>
        /// Asks for the plugin file, then for each plugins folder found replaces any existing
        /// DesktopPilot folder with a fresh one holding win_x64\DesktopPilot.xpl. The handler is
        /// async void so the installers and process shutdown can be awaited without freezing the
        /// window.
        /// </summary>
        private async void Insert_Click(object sender, RoutedEventArgs e)
        {
            var skyviewDlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "X-Plane Plugin (*.xpl)|*.xpl|All files (*.*)|*.*",
                Title = "Select DesktopPilot.xpl"
            };

            // The notice appears before the dialog opens, so the user knows which file to pick.
            System.Windows.MessageBox.Show("Select DesktopPilot.xpl Located inside the Software Files", "Error");

            // ShowDialog returns bool?, and only true counts as a choice; both false (cancel) and
            // null fall through to the "No plugin file selected" branch.
            if (skyviewDlg.ShowDialog() == true)
            {
                string sourceXpl = skyviewDlg.FileName;

                // FindXPlanePluginFolders may itself prompt for a manual folder, so an empty list
                // here means both the drive scan and the manual prompt produced nothing. The
                // install then stops before any installer runs.
                var pluginFolders = FindXPlanePluginFolders();
                if (pluginFolders.Count == 0)
                {
                    System.Windows.MessageBox.Show("X-Plane 11/12 plugin folders not found on any drive.", "Error");
                    return;
                }

                try
                {
                    // The order matters: the runtimes are installed and the simulator is shut down
                    // before any plugin folder is deleted or written. That way no copy happens
                    // while the old plugin is still loaded.
                    await InstallVCRedistributablesAsync();
                    await CloseXPlaneIfRunningAsync();

                    foreach (var pluginFolder in pluginFolders)
                    {
                        string destFolder = Path.Combine(pluginFolder, "DesktopPilot");
                        // The old folder is deleted recursively before recreating it, so files
                        // from an earlier install cannot remain beside the new copy.
                        if (Directory.Exists(destFolder))
                            Directory.Delete(destFolder, true);
                        Directory.CreateDirectory(destFolder);

                        string win64Folder = Path.Combine(destFolder, "win_x64");
                        Directory.CreateDirectory(win64Folder);

                        string destXpl = Path.Combine(win64Folder, "DesktopPilot.xpl");
                        File.Copy(sourceXpl, destXpl, true);

                        // Both messages are shown once per folder. With a Steam X-Plane 12 folder
                        // and a standalone X-Plane 11 folder found, the user sees four message
                        // boxes.
                        System.Windows.MessageBox.Show("Plugin copied to:\n" + win64Folder, "Plugin Installed");
                        System.Windows.MessageBox.Show("Please Restart DaldaTro and X-Plane", "Plugin Installed");
                    }


                }
                catch (System.Exception ex)
                {
                    // Any exception from the installers, the shutdown, the delete or the copy ends
                    // the loop here. Folders handled before the failure keep their new copy, and
                    // later folders are left untouched.
                    System.Windows.MessageBox.Show("Error: " + ex.Message, "Error");
                }
            }
            else
            {
                System.Windows.MessageBox.Show("No plugin file selected.", "Error");
            }

        }

        /// <summary>
        /// Deletes the DesktopPilot folder that Insert_Click put into every X-Plane plugins folder
        /// found, after closing X-Plane, which holds the loaded plugin open.
        /// </summary>
        private async void Remove_Click(object sender, RoutedEventArgs e)
        {
            // When nothing is found, including a cancelled manual selection, this returns quietly;
            // FindXPlanePluginFolders has already shown its own messages.
            var pluginFolders = FindXPlanePluginFolders();
            if (pluginFolders.Count == 0)
                return;

            await CloseXPlaneIfRunningAsync();

            try
            {
                foreach (var pluginFolder in pluginFolders)
                {
                    string destFolder = Path.Combine(pluginFolder, "DesktopPilot");
                    // Folders that never held the plugin are skipped without any message.
                    if (Directory.Exists(destFolder))
                    {
                        Directory.Delete(destFolder, true);
                        System.Windows.MessageBox.Show("Plugin removed from:\n" + destFolder, "Plugin Removed");
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Error: " + ex.Message, "Error");
            }
        }

        /// <summary>
        /// Looks for the two runtime installers in the application's base directory. Each one
        /// present is run in turn, waiting for it to exit before the next starts; a missing
        /// installer file is skipped without any message.
        /// </summary>
        private async Task InstallVCRedistributablesAsync()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;

            string x64Installer = Path.Combine(baseDir, "VC_redist.x64.exe");
            string x86Installer = Path.Combine(baseDir, "VC_redist.x86.exe");

            // Install x64 first
            if (File.Exists(x64Installer))
            {
                // With UseShellExecute and the "runas" verb, Windows shows an elevation prompt. If
                // the user declines, Process.Start throws a Win32Exception, which propagates to
                // Insert_Click's catch and aborts the install. The /passive switch shows progress
                // without asking questions, and /norestart stops the installer from rebooting the
                // machine.
                var processX64 = Process.Start(new ProcessStartInfo
                {
                    FileName = x64Installer,
                    Arguments = "/install /passive /norestart",
                    UseShellExecute = true,
                    Verb = "runas" // Run as admin for install to HKLM
                });

                // With shell execution, Process.Start can return null when no new process is
                // started; the check skips the wait in that case.
                if (processX64 != null)
                    await processX64.WaitForExitAsync();
            }

            // Then x86
            if (File.Exists(x86Installer))
            {
                var processX86 = Process.Start(new ProcessStartInfo
                {
                    FileName = x86Installer,
                    Arguments = "/install /passive /norestart",
                    UseShellExecute = true,
                    Verb = "runas"
                });

                if (processX86 != null)
                    await processX86.WaitForExitAsync();
            }

            CommandBridge.LogMessageSend("Error", "Visual C++ Redistributables have been installed");
        }
        /// <summary>
        /// Matches running processes by the name "X-Plane", without the .exe extension. The user is
        /// warned first, then each match is killed and waited on.
        /// </summary>
        private async Task CloseXPlaneIfRunningAsync()
        {
            var xplaneProcesses = Process.GetProcessesByName("X-Plane");
            if (xplaneProcesses.Length > 0)
            {
                System.Windows.MessageBox.Show("X-Plane is currently running and will be closed to update the plugin.", "X-Plane Running");
                // WaitForExit blocks, so the kill loop runs on a thread-pool thread and the UI
                // thread stays responsive until the final message.
                await Task.Run(() =>
                {
                    foreach (var proc in xplaneProcesses)
                    {
                        // Each process gets its own try, so one that has already exited or cannot
                        // be killed does not stop the others from being closed.
                        try
                        {
                            proc.Kill();
                            proc.WaitForExit();
                        }
                        catch (System.Exception) { }
                    }
                });
                System.Windows.MessageBox.Show("X-Plane has been closed.", "Info");
            }
        }

        /// <summary>
        /// Checks the root of each ready drive for four fixed relative paths, X-Plane 12 before 11
        /// and the Steam layout before the standalone one. Every existing path is added, so one
        /// drive can contribute several entries. For example, a D:\ drive holding both Steam
        /// X-Plane 12 and standalone X-Plane 11 yields two folders.
        /// </summary>
        private List<string> FindXPlanePluginFolders()
        {
            var pluginFolders = new List<string>();
            var drives = DriveInfo.GetDrives();

            string[] xPlaneRelativePaths = new[]
            {
                @"Steam\steamapps\common\X-Plane 12\Resources\plugins",
                @"Steam\steamapps\common\X-Plane 11\Resources\plugins",
                @"X-Plane 12\Resources\plugins",
                @"X-Plane 11\Resources\plugins"
            };

            foreach (var drive in drives)
            {
                // Drives that are not ready, such as an empty optical drive, are skipped before
                // RootDirectory is read.
                if (!drive.IsReady)
                    continue;

                // The try wraps each drive separately, so an error on one drive only skips that
                // drive's remaining paths.
                try
                {
                    foreach (var relativePath in xPlaneRelativePaths)
                    {
                        string fullPath = Path.Combine(drive.RootDirectory.FullName, relativePath);
                        if (Directory.Exists(fullPath))
                        {
                            pluginFolders.Add(fullPath);
                        }
                    }
                }
                catch (System.Exception)
                {
                    // Ignore errors (permissions, removable drives, etc.)
                }
            }

            // The manual prompt runs only when the scan found nothing. The result is then either
            // empty or holds exactly the one chosen folder, added as given.
            if (pluginFolders.Count == 0)
            {
                System.Windows.MessageBox.Show("X-Plane plugin folders were not found automatically.\nPlease select your X-Plane Resources\\plugins folder manually.", "Manual Selection");

                System.Windows.MessageBox.Show("Please select your X-Plane Resources\\plugins folder manually.", "Select The PLUGIN folder");
                string? manualPath = SelectFolder("Select X-Plane Resources\\plugins folder");
                if (!string.IsNullOrEmpty(manualPath))
                {
                    pluginFolders.Add(manualPath);
                }
                else
                {
                    // The cancellation message is shown here, so callers only need to test Count.
                    System.Windows.MessageBox.Show("No folder selected. Plugin installation canceled.", "Error");
                }
            }

            return pluginFolders;
        }

        // Opens a folder selection dialog and returns the selected folder
        private string? SelectFolder(string title)
        {
            var dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                Title = title
            };

            // Only an Ok result returns a path. Cancelling returns null, which the caller treats
            // as nothing chosen through string.IsNullOrEmpty.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                return dialog.FileName;
            }

            return null; // User canceled or no folder selected
        }
        /// <summary>
        /// Each entry goes through Dispatcher.Invoke, so this can run from a background thread.
        /// Entries appear in call order, oldest version first, and the " " entries act as blank
        /// spacer lines between versions.
        /// </summary>
        private void Updates() // Updates Inormation
        {
            // The Latest updates
            Dispatcher.Invoke(() => AddtoUpdates("Version 2.2.1"));
            Dispatcher.Invoke(() => AddtoUpdates("added Ignition Panel"));
            Dispatcher.Invoke(() => AddtoUpdates("added Hobbs Meter"));
            Dispatcher.Invoke(() => AddtoUpdates("added Updates Button"));
            Dispatcher.Invoke(() => AddtoUpdates("Removed Loading Arrow"));
            Dispatcher.Invoke(() => AddtoUpdates("Changed Background"));

            Dispatcher.Invoke(() => AddtoUpdates(" "));

            Dispatcher.Invoke(() => AddtoUpdates("Version 3.0.0"));
            Dispatcher.Invoke(() => AddtoUpdates("Integrated SkyView"));
            Dispatcher.Invoke(() => AddtoUpdates("New UI"));
            Dispatcher.Invoke(() => AddtoUpdates("Fixed Hobbs Meter Bug"));
            Dispatcher.Invoke(() => AddtoUpdates("Fixed MIP Swap Button Bug"));
            Dispatcher.Invoke(() => AddtoUpdates("Fixed MIP Graphics Mode Bug"));
            Dispatcher.Invoke(() => AddtoUpdates("Added Toe Brake Swap"));

            Dispatcher.Invoke(() => AddtoUpdates(" "));

            Dispatcher.Invoke(() => AddtoUpdates("Version 3.0.1"));
            Dispatcher.Invoke(() => AddtoUpdates("Changed Rudder UI Functionality"));
            Dispatcher.Invoke(() => AddtoUpdates("Changed Yoke UI Functionality"));
            Dispatcher.Invoke(() => AddtoUpdates("Added MIP Screen Rotation"));
        }
        /// <summary>
        /// Builds one styled TextBlock per call and appends it to MessageList2. Because it creates
        /// WPF elements, it must run on the UI thread, which Updates ensures through
        /// Dispatcher.Invoke.
        /// </summary>
        public void AddtoUpdates(string command) // For Updates
        {
            var textBlock = new System.Windows.Controls.TextBlock
            {
                Text = "- " + command,
                FontSize = 16,
                Foreground = new System.Windows.Media.SolidColorBrush((Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#EDEADE")),
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 900, // Adjust as needed
                Margin = new Thickness(10, 5, 0, 5),
                FontFamily = new Media.FontFamily("Arial"), // Set new font
                FontStyle = FontStyles.Italic,
                FontWeight = FontWeights.Bold,
                FontStretch = FontStretches.Expanded,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                TextAlignment = System.Windows.TextAlignment.Left
            };

            // Add to the message box
            MessageList2.Children.Add(textBlock);
            // Scrolls after adding, so the newest entry stays in view.
            MessageScrollViewer2.ScrollToEnd();
        }
        #endregion
        /// <summary>
        /// Routes an incoming log line by its name: only "Error", "ComNames" and "Skyview" reach
        /// the Logs page, and any other name is dropped silently. Because the method is async void,
        /// callers cannot await it or observe its exceptions.
        /// </summary>
        public async void OnLogReceived(string name, string data) // Adds to the Logs page
        {
            if (name == "Error")
            {
                // Dispatcher.Invoke marshals the append to the UI thread, so callers may raise
                // this from any thread.
                Dispatcher.Invoke(() => AddtoLogs(data));

            }
            else if (name == "ComNames")
            {
                // Optional delay, still inside async method
                await Task.Delay(5000);

                // Send the command to the UI thread
                Dispatcher.Invoke(() => AddtoLogs(data));
            }
            else if (name == "Skyview")
            {
                Dispatcher.Invoke(() => AddtoLogs(data));
            }
        }

        /// <summary>
        /// Collapsing the shade and the badge removes both from layout as well as from view,
        /// uncovering the in-flight calibration tile. These are direct UI element changes, so this
        /// must run on the UI thread.
        /// </summary>
        public void UnlockInFlightCalibrationTile(string name) // Unlocks in-flight calibration
        {
            InFlightLockedShade.Visibility = System.Windows.Visibility.Collapsed;
            InFlightLockedBadge.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Does the same for the factory calibration tile, collapsing its shade and badge.
        /// </summary>
        public void UnlockFactoryCalibrationTile(string name, float value) // Unlocks factory calibration
        {
            FactoryLockedShade.Visibility = System.Windows.Visibility.Collapsed;
            FactoryLockedBadge.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// A value of 3 returns to the main page and stores DeviceMenu as 0. A value of 1 opens the
        /// page for the three-letter device code, and any other value changes nothing. With value
        /// 1, an unlisted code falls to the generic DeviceFrame; for example, ("HBM", 1) shows
        /// HobbsFrame and sets its two mode buttons from HobbsSwitch.
        /// </summary>
        public void ShowDevicePageOrMainFrame(string name, int value) // Shows a device page or the main frame
        {
            if (value == 3)
            {
                ShowFrame(MainFrame);
                Settings.Default.DeviceMenu = 0;
                Settings.Default.Save();
            }
            else if (value == 1)
            {
                switch (name)
                {
                    case "RUD":
                        ShowFrame(RudderFrame);
                        // The rudder, yoke and trim pages also report their UI as active to
                        // CommandBridge with 1. For trim, that call is made before the frame is
                        // shown; for the other two, it comes after.
                        CommandBridge.RudderUISet(1);
                        break;
                    case "YOK":
                        ShowFrame(YokeFrame);
                        CommandBridge.YokeUISet(1);
                        break;
                    case "THR":
                        ShowFrame(ThrottleFrame);
                        break;
                    case "FLP":
                        ShowFrame(FlapsFrame);
                        break;
                    case "CMP":
                        ShowFrame(CompassFrame);
                        break;
                    case "TRW":
                        CommandBridge.TrimUISet(1);
                        ShowFrame(TrimFrame);
                        break;
                    case "MIP":
                        ShowFrame(MIPFrame);
                        break;
                    case "HBM":
                        ShowFrame(HobbsFrame);
                        // HobbsSwitch 1 disables EngineButton and enables ElectricalButton, and
                        // any other value does the reverse, so exactly one of the two is
                        // clickable.
                        if (Settings.Default.HobbsSwitch == 1)// Electrical
                        {
                            EngineButton.IsEnabled = false;
                            ElectricalButton.IsEnabled = true;
                        }
                        else // Engine
                        {
                            EngineButton.IsEnabled = true;
                            ElectricalButton.IsEnabled = false;
                        }
                        break;
                    case "SWP":
                        ShowFrame(SwitchPanelFrame);
                        break;
                    case "XFD":
                        ShowFrame(XFDFrame);
                        // SixPacks 0 takes the first branch and any other value takes the second.
                        // Both branches set the same two buttons, the name and both pictures, so
                        // the page never mixes values from the two modes.
                        if (Settings.Default.SixPacks == 0) // This mean it is a six pack
                        {
                            SIXPackButton.IsEnabled = true;
                            XFDButton.IsEnabled = false;
                            XFDDeviceName.Text = "G1000";
                            XFDProductPicture.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/g1000Image.png"));
                            XFDDevicePicture.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/g1000Image.png"));
                        }
                        else // This mean it is a 6-Pack G1000 Emulator
                        {
                            SIXPackButton.IsEnabled = false;
                            XFDButton.IsEnabled = true;
                            XFDDeviceName.Text = "Six Pack";
                            XFDProductPicture.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/SIXPack.png"));
                            XFDDevicePicture.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/SIXPack.png"));
                        }
                        break;
                    case "BRK":
                        ShowFrame(CircuitBreakerFrame);
                        // IGPMode 1 shows the ignition panel text and images; any other value
                        // shows the circuit breaker panel. Each branch sets the same five
                        // properties.
                        if (Settings.Default.IGPMode == 1)
                        {
                            IGPButton.IsEnabled = false;
                            BRKButton.IsEnabled = true;
                            BrakerPanelText.Text = "Ignition Panel";
                            CbpImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/IGPImage.png"));
                            ProductImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/IGPImage.png"));
                        }
                        else
                        {
                            IGPButton.IsEnabled = true;
                            BRKButton.IsEnabled = false;
                            BrakerPanelText.Text = "Circuit Breaker Panel";
                            CbpImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/cbpImage3.png"));
                            ProductImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/cbpImage3.png"));
                        }
                        break;
                    default:
                        ShowFrame(DeviceFrame);
                        break;
                }
            }
        }
        // Show device details
        private void ShowFrame(System.Windows.Controls.Grid frame)
        {
            // Every page grid is collapsed first and the requested one is then made visible, so
            // only one listed page shows at a time. A page grid missing from this list is never
            // collapsed and would stay visible beside the others.
            MainFrame.Visibility = System.Windows.Visibility.Collapsed;
            DeviceFrame.Visibility = System.Windows.Visibility.Collapsed;
            LogsFrame.Visibility = System.Windows.Visibility.Collapsed;
            UpdatesFrame.Visibility = System.Windows.Visibility.Collapsed;
            CalibrationFrame.Visibility = System.Windows.Visibility.Collapsed;

            SkyviewFrame.Visibility = System.Windows.Visibility.Collapsed;
            RudderFrame.Visibility = System.Windows.Visibility.Collapsed;
            YokeFrame.Visibility = System.Windows.Visibility.Collapsed;
            TrimFrame.Visibility = System.Windows.Visibility.Collapsed;
            XFDFrame.Visibility = System.Windows.Visibility.Collapsed;
            ThrottleFrame.Visibility = System.Windows.Visibility.Collapsed;
            CompassFrame.Visibility = System.Windows.Visibility.Collapsed;
            FlapsFrame.Visibility = System.Windows.Visibility.Collapsed;
            SwitchPanelFrame.Visibility = System.Windows.Visibility.Collapsed;
            HobbsFrame.Visibility = System.Windows.Visibility.Collapsed;
            MIPFrame.Visibility = System.Windows.Visibility.Collapsed;
            CircuitBreakerFrame.Visibility = System.Windows.Visibility.Collapsed;


            // This runs last, so the target ends up visible even though it was collapsed above
            // with the rest.
            frame.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Appends a numbered line to the Logs page. The messageCount field increases by one per
        /// call and is shared by all entries; with messageCount at 4, the next line reads "5: "
        /// followed by the text. It must run on the UI thread, which OnLogReceived ensures.
        /// </summary>
        public void AddtoLogs(string command) // For Logs
        {
            messageCount++;
            var textBlock = new System.Windows.Controls.TextBlock
            {
                Text = $"{messageCount}: {command}",
                FontSize = 18,
                Foreground = System.Windows.Media.Brushes.Black,
                Opacity = 2,
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 900, // Adjust as needed
                Margin = new Thickness(10, 5, 0, 5),
                FontFamily = new Media.FontFamily("Arial"), // Set new font
                FontStyle = FontStyles.Italic,
                FontWeight = FontWeights.Bold,
                FontStretch = FontStretches.Expanded,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                TextAlignment = System.Windows.TextAlignment.Left
            };

            // Add to the message box
            MessageList.Children.Add(textBlock);
            // Scrolls to the end after each append, so the latest log line stays visible.
            MessageScrollViewer.ScrollToEnd();
        }

        #region Pages & Info
        /// <summary>
        /// Stores the two flap indicator values held in DeviceData and persists them with one Save
        /// call.
        /// </summary>
        private void FlapsHCSave(object sender, RoutedEventArgs e)
        {
            Settings.Default.FlapsTen = DeviceData.Instance.Flaps10Indicator;
            Settings.Default.FlapsTwenty = DeviceData.Instance.Flaps20Indicator;
            Settings.Default.Save();

            System.Windows.MessageBox.Show("Saved.", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        #endregion

        private void PopoutOFDButton(object sender, RoutedEventArgs e)
        {

        }

        #region GPS Connect
        /// <summary>
        /// Opens the six-pack window, then asks PlaceWindowOnScaledMonitor to position the window
        /// identified as "SPI_G1T". It passes IntPtr.Zero in place of a handle, the static
        /// pfdDisplayValue as the display, and the saved PFD size. PopoutG1000 instead takes the
        /// display from Settings.Default.PFDDisplayIndex.
        /// </summary>
        private void PFDPopoutSixPackButton(object sender, RoutedEventArgs e)
        {
            PopoutSPI();
            string variable = "SPI_G1T"; // This variable is used to identify the window we want to place
                                         // Call method to move window
            PlaceWindowOnScaledMonitor(variable, IntPtr.Zero, MainWindow.pfdDisplayValue, Settings.Default.PFDWidth, Settings.Default.PFDHeight, true);
        }

        private void PFDPopoutPFDButton(object sender, RoutedEventArgs e)
        {
            PopoutG1000("PFD");
        }

        private void MFDPopoutPFDScreen(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// This is the MFD counterpart of the handler above: it uses the static mfdDisplayValue and
        /// the saved MFD width and height.
        /// </summary>
        private void MFDPopoutSixPackButton(object sender, RoutedEventArgs e)
        {
            PopoutSPI();
            string variable = "SPI_G1T"; // This variable is used to identify the window we want to place
                                         // Call method to move window
            PlaceWindowOnScaledMonitor(variable, IntPtr.Zero, MainWindow.mfdDisplayValue, Settings.Default.MFDWidth, Settings.Default.MFDHeight, true);
        }

        private void MFDPopoutPFDButton(object sender, RoutedEventArgs e)
        {
            PopoutG1000("MFD");
        }

        /// <summary>
        /// When exactly three windows titled "X-System" exist, it sends the connector's own popout
        /// commands for units 1 and 3 and stops. Otherwise it checks the pilot-1000 and center-1000
        /// windows. For each one that is open, it sends the same CommandsManager command that
        /// PopoutG1000 sends to open a missing window. A warning is shown only when neither window
        /// exists.
        /// </summary>
        private void CloseG1000Button(object sender, RoutedEventArgs e)
        {
            System.Collections.Generic.List<IntPtr> windows = GetAllWindowsByTitle("X-System");

            if (windows.Count == 3)
            {
                XPC.Instance.Connector.SendCommand(XPlaneConnector.DataRefs.Commands.GPSG1000n1Popout);
                XPC.Instance.Connector.SendCommand(XPlaneConnector.DataRefs.Commands.GPSG1000n3Popout);
                return;
            }

            IntPtr pilotWindow = FindWindow(null, "pilot-1000");
            IntPtr centerWindow = FindWindow(null, "center-1000");

            if (pilotWindow != IntPtr.Zero)
            {
                CommandsManager.Instance.SendCommand("Popout_PFD");
            }

            if (centerWindow != IntPtr.Zero)
            {
                CommandsManager.Instance.SendCommand("Popout_MFD");
            }

            if (pilotWindow == IntPtr.Zero && centerWindow == IntPtr.Zero)
            {
                System.Windows.MessageBox.Show("G1000 Screens are not open.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void CloseSixPackButton(object sender, RoutedEventArgs e)
        {
            // A window that exists but is not visible takes the else path, and is reported as
            // already closed.
            if (_SPIWindow != null && _SPIWindow.IsVisible)
            {
                _SPIWindow.Close(); // Close the window
                // The Closed handler added in PopoutSPI also sets the field to null and resets
                // both flags, so this assignment gives the same end state.
                _SPIWindow = null; // Clear the reference to ensure the next instance is usable
            }
            else
            {
                System.Windows.MessageBox.Show("Six-Pack Instrument Window is already closed or not open.", "Closing Window Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        /// <summary>
        /// Refuses to open while the six-pack window is visible and keeps at most one panel window.
        /// The window is shown before placement is requested, so it exists by the time
        /// PlaceWindowOnScaledMonitor runs with the "MIP" identifier and the saved MIP display
        /// index and size.
        /// </summary>
        private void PopoutMIPButton(object sender, RoutedEventArgs e)
        {
            if (_SPIWindow != null && _SPIWindow.IsVisible)
            {
                System.Windows.MessageBox.Show("Six Pack Instrument is popped up. Please close the six pack first.", "Six Pack Instrument Detected!", MessageBoxButton.OK, MessageBoxImage.Error);
                return; // Exit so it doesn't create another instance
            }

            // If already open, tell the user
            if (_MIPWindow != null && _MIPWindow.IsVisible)
            {
                System.Windows.MessageBox.Show("Multi-Instrument Panel is already popped out.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Create a new instance of your MIP window
            _MIPWindow = new MIP();

            // Handle the window being closed so we can reopen it next time
            _MIPWindow.Closed += (s, args) => _MIPWindow = null;

            _MIPWindow.Show(); // or ShowDialog() if you want modal

            PlaceWindowOnScaledMonitor("MIP", IntPtr.Zero, Settings.Default.MIPDisplayIndex, Settings.Default.MIPWidth, Settings.Default.MIPHeight, true);
        }
        private void CloseMIPButton(object sender, RoutedEventArgs e)
        {
            // A hidden but still-referenced panel window takes the else path, just as in
            // CloseSixPackButton.
            if (_MIPWindow != null && _MIPWindow.IsVisible)
            {
                _MIPWindow.Close(); // Close the window
                _MIPWindow = null; // Clear the reference to ensure the next instance is usable
            }
            else
            {
                System.Windows.MessageBox.Show("Multi-Instrument Panel Window is already closed or not open.", "Closing Window Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// The four MIP handlers each send one direction string to CommandBridge.MoveGridSet: "Up",
        /// "Down", "Left" or "Right".
        /// </summary>
        private void MIPUp(object sender, RoutedEventArgs e)
        {
            CommandBridge.MoveGridSet("Up");
        }
        private void MIPDown(object sender, RoutedEventArgs e)
        {
            CommandBridge.MoveGridSet("Down");
        }
        private void MIPLeft(object sender, RoutedEventArgs e)
        {
            CommandBridge.MoveGridSet("Left");
        }
        private void MIPRight(object sender, RoutedEventArgs e)
        {
            CommandBridge.MoveGridSet("Right");
        }
        /// <summary>
        /// Shows an overlay on each screen, numbered from 1 in the order GetAllWpfScreens returns
        /// them. These are the 1-based display numbers the user enters, which SetScreenButton then
        /// turns into stored indexes.
        /// </summary>
        private void IdentifyButton(object sender, RoutedEventArgs e)
        {
            List<WpfScreenInfo> screens = GetAllWpfScreens();

            for (int i = 0; i < screens.Count; i++)
            {
                ShowScreenOverlay(screens[i], i + 1);
            }
        }

        private void SetScreenButton(object sender, RoutedEventArgs e)
        {
            // Save the new values
            Settings.Default.MFDDisplayIndex = DeviceData.Instance.MFDDisplayValue - 1;
            // Each 1-based display number is stored as a 0-based index; for example, a PFD display
            // value of 2 is saved as PFDDisplayIndex 1.
            Settings.Default.PFDDisplayIndex = DeviceData.Instance.PFDDisplayValue - 1;
            Settings.Default.MIPDisplayIndex = DeviceData.Instance.MIPDisplayValue - 1;
            Settings.Default.Save();

            // SaveScreenDetails takes the 1-based display number itself, unlike the indexes above.
            SaveScreenDetails(DeviceData.Instance.MIPDisplayValue, "MIP");
            SaveScreenDetails(DeviceData.Instance.PFDDisplayValue, "PFD");
            SaveScreenDetails(DeviceData.Instance.MFDDisplayValue, "MFD");
            // The MIPSave flag and MIPPreviousWindow, which copies the MIP index just stored, are
            // written after the first Save, so a second Save is needed to persist them.
            Settings.Default.MIPSave = 1;

            Settings.Default.MIPPreviousWindow = Settings.Default.MIPDisplayIndex;
            Settings.Default.Save();

            System.Windows.MessageBox.Show("Set Screen.", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Holds the bitmap source folder chosen by the last EFIS button. Both handlers overwrite
        /// it before use.
        /// </summary>
        private string bezelFolder;
        /// <summary>
        /// Points at Assets\NoBezel under the application's base directory and hands that folder to
        /// ReplaceG1000BitmapsFromFolder. ResetEfisButton does the same with Assets\Bezel. In both
        /// handlers, a missing folder stops the work before any bitmap is replaced.
        /// </summary>
        private async void InsertEFISButton(object sender, RoutedEventArgs e)
        {
            bezelFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "NoBezel");

            if (!Directory.Exists(bezelFolder))
            {
                System.Windows.MessageBox.Show("Source folder not found at:\n" + bezelFolder, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            await ReplaceG1000BitmapsFromFolder(bezelFolder);
        }


        private async void ResetEfisButton(object sender, RoutedEventArgs e)
        {
            bezelFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Bezel");

            if (!Directory.Exists(bezelFolder))
            {
                System.Windows.MessageBox.Show("Source folder not found at:\n" + bezelFolder, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            await ReplaceG1000BitmapsFromFolder(bezelFolder);
        }
        /// <summary>
        /// Closes any visible six-pack window first. It then finds the requested pilot-1000 or
        /// center-1000 window, popping it out when missing, and places only that one window. The
        /// pilotWindow and centerWindow fields are shared with PopoutSPI, which overwrites them
        /// too.
        /// </summary>
        private async void PopoutG1000(string name)
        {

            if (_SPIWindow != null && _SPIWindow.IsVisible)
            {
                _SPIWindow.Close(); // Close the window
                _SPIWindow = null;  // Clear the reference to ensure the next instance is usable
            }

            // Get all windows at once
            List<IntPtr> allWindows = GetAllWindowsByTitle("X-System");

            // Example: for "PFD" with no pilot-1000 window open, Popout_PFD is sent, the method
            // waits, looks the window up again, and places it on PFDDisplayIndex at the saved PFD
            // width and height.
            if (name == "PFD")
            {
                // Try to find it first
                pilotWindow = FindWindow(null, "pilot-1000");

                // If NOT found, launch it and wait
                if (pilotWindow == IntPtr.Zero)
                {
                    CommandsManager.Instance.SendCommand("Popout_PFD");
                    // The wait is a fixed 500 ms. If the window takes longer to appear, the second
                    // lookup below returns IntPtr.Zero and placement is skipped without any
                    // message.
                    await Task.Delay(500); // Wait for window to pop out
                }
            }

            if (name == "MFD")
            {
                // Try to find it first
                centerWindow = FindWindow(null, "center-1000");

                // If NOT found, launch it and wait
                if (centerWindow == IntPtr.Zero)
                {
                    CommandsManager.Instance.SendCommand("Popout_MFD");
                    await Task.Delay(500); // Wait for window to pop out
                }
            }

            // Now find them again (in case they were just opened)
            pilotWindow = FindWindow(null, "pilot-1000");
            // Both handles are looked up again after any pop-out, but each placement below also
            // checks name, so only the requested screen is moved.
            centerWindow = FindWindow(null, "center-1000");

            // Call method to move window
            if (pilotWindow != IntPtr.Zero && name == "PFD")
            {
                string variable = "pilot-1000"; // This variable is used to identify the window we want to place
                PlaceWindowOnScaledMonitor(variable, pilotWindow, Settings.Default.PFDDisplayIndex, Settings.Default.PFDWidth, Settings.Default.PFDHeight, true);
            }

            if (centerWindow != IntPtr.Zero && name == "MFD")
            {
                string variable = "center-1000";
                PlaceWindowOnScaledMonitor(variable, centerWindow, Settings.Default.MFDDisplayIndex, Settings.Default.MFDWidth, Settings.Default.MFDHeight, true);
            }
        }
        /// <summary>
        /// Refuses to open while the panel window is visible, and replaces any open six-pack window
        /// with a fresh instance. For each of the pilot-1000 and center-1000 windows that is
        /// currently open, it sends the same CommandsManager command that CloseG1000Button sends
        /// for open windows. Only after that is the new window shown.
        /// </summary>
        private void PopoutSPI()
        {
            if (_MIPWindow != null && _MIPWindow.IsVisible)
            {
                System.Windows.MessageBox.Show("Multi-Instrument Panel is popped up. Please close the multi-instrument panel first.", "Multi-Instrument Panel Detected!", MessageBoxButton.OK, MessageBoxImage.Error);
                return; // Exit so it doesn't create another instance
            }

            if (_SPIWindow != null && _SPIWindow.IsVisible)
            {
                _SPIWindow.Close(); // Close the window
                _SPIWindow = null;  // Clear the reference to ensure the next instance is usable
            }

            // Create a new instance of your SPI window
            _SPIWindow = new SPI();

            // Handle the window being closed so we can reopen it next time
            _SPIWindow.Closed += (s, args) =>
            {
                _isWindowOpen = false;  // Reset state
                _SPIWindow = null;
                _hasSentMessage = false; // Reset message flag
            };

            // The open flag and the message flag are set before the window is shown, so the two
            // flags already describe the new window when Show runs.
            _isWindowOpen = true;
            _hasSentMessage = false;

            pilotWindow = FindWindow(null, "pilot-1000");
            centerWindow = FindWindow(null, "center-1000");

            if (pilotWindow != IntPtr.Zero)
            {
                CommandsManager.Instance.SendCommand("Popout_PFD");
            }

            if (centerWindow != IntPtr.Zero)
            {
                CommandsManager.Instance.SendCommand("Popout_MFD");
            }

            _SPIWindow.Show(); // or ShowDialog() if you want modal
        }
    }
}
