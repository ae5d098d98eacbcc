/*
 * Lets the user place external windows on chosen monitors, record which monitor serves each
 * display role, copy a bezel folder into every matching folder found on the local drives, and
 * watch connected devices. Monitors come from Win32 enumeration, and their bounds are rescaled by
 * the monitor's DPI for window placement and for the numbered identification overlays. Two
 * background loops run: one polls the connected-device list and recolours status ellipses on the
 * UI thread, and one polls an input client and mirrors brake and trim swap states into fields and
 * DeviceData. The remaining handlers toggle persisted settings, send commands, and switch frames
 * or open calibration windows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Runtime.InteropServices;
using System.Management;

using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using static RenneRia.MainWindow;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.ComponentModel.Design;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Forms;
using RenneRia.Properties;
using RenneRia.DeviceSettings;
using RenneRia.Utilities;
using RenneRia.ClassSettings;

using System.Text.RegularExpressions;

using WinFormsScreen = System.Windows.Forms.Screen;

namespace RenneRia
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Resolves a window, strips its caption and sizing border, then moves and shows it on the
        /// monitor at the 0-based displayIndex in GetAllWpfScreens order. SaveScreenDetails, by
        /// contrast, takes a 1-based number. For example, on a 1920x1080 monitor at 144 DPI,
        /// GetAdjustedResolution returns 2880x1620, so the scale is 1.5. A target of 800x600
        /// becomes 1200x900, with x = Left + 360 and y = Top + 90.
        /// </summary>
        public static void PlaceWindowOnScaledMonitor(string windowName, IntPtr windowHandle, int displayIndex, int targetWidth, int targetHeight, bool fullscreen = false)
        {
            // A nonzero handle wins. The title is only used for a FindWindow lookup, which needs
            // an exact title match, when no handle was passed.
            IntPtr hWnd = windowHandle;
            if (hWnd == IntPtr.Zero && !string.IsNullOrEmpty(windowName))
                hWnd = FindWindow(null, windowName);

            // Only a missing window produces a message. An out-of-range display index below
            // returns without any feedback.
            if (hWnd == IntPtr.Zero)
            {
                System.Windows.MessageBox.Show($"Window '{windowName}' not found, or handle is invalid.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            List<WpfScreenInfo> screens = GetAllWpfScreens();
            if (displayIndex < 0 || displayIndex >= screens.Count)
                return;

            Rect screenBounds = screens[displayIndex].Bounds;

            // Removing WS_CAPTION and WS_THICKFRAME makes the window borderless. SWP_FRAMECHANGED
            // in the flags below makes Windows recompute the frame, so the new style takes effect
            // at the same time as the move.
            int style = GetWindowLong(hWnd, GWL_STYLE);
            style &= ~(WS_CAPTION | WS_THICKFRAME);
            SetWindowLong(hWnd, GWL_STYLE, style);

            int x, y, width, height;

            // Fullscreen ignores targetWidth and targetHeight and covers the monitor's reported
            // bounds exactly, with no DPI scaling.
            if (fullscreen)
            {
                x = (int)screenBounds.Left;
                y = (int)screenBounds.Top;
                width = (int)screenBounds.Width;
                height = (int)screenBounds.Height;
            }
            else
            {
                // GetAdjustedResolution multiplies the bounds by dpi/96, so scaleX and scaleY here
                // reduce to that DPI factor, which is 1.0 at 96 DPI.
                Size adjustedResolution = GetAdjustedResolution(screenBounds);

                float scaleX = (float)(adjustedResolution.Width / screenBounds.Width);
                float scaleY = (float)(adjustedResolution.Height / screenBounds.Height);

                width = (int)(targetWidth * scaleX);
                height = (int)(targetHeight * scaleY);

                // Centring uses the unscaled bounds. If the scaled size is larger than the
                // monitor, (Width - width) is negative and the window starts before the monitor's
                // left or top edge.
                x = (int)(screenBounds.Left + (screenBounds.Width - width) / 2);
                y = (int)(screenBounds.Top + (screenBounds.Height - height) / 2);
            }

            // SWP_NOZORDER | SWP_FRAMECHANGED | SWP_SHOWWINDOW
            SetWindowPos(hWnd, HWND_TOP, x, y, width, height, 0x0064);
        }


        /// <summary>
        /// sourceFolder holds the files to install. The dialog only picks a fallback destination,
        /// which is stored in the G1000sourceFolder field. When the drive search finds folders,
        /// those folders are used and the dialog choice is not.
        /// </summary>
        private async Task ReplaceG1000BitmapsFromFolder(string sourceFolder)
        {

            // An OpenFileDialog acts as a folder picker. CheckFileExists is false and the
            // placeholder file name lets the user confirm inside a folder, and the directory part
            // of the returned path is taken as the chosen folder.
            Microsoft.Win32.OpenFileDialog sourceFolderDirectory = new Microsoft.Win32.OpenFileDialog();
            sourceFolderDirectory.Title = "Select G1000 Folder";
            sourceFolderDirectory.CheckFileExists = false;
            sourceFolderDirectory.CheckPathExists = true;
            sourceFolderDirectory.FileName = "Select Folder";
            sourceFolderDirectory.Filter = "Folder|*.folder";

            bool folderChosen = sourceFolderDirectory.ShowDialog() == true;
            if (folderChosen)
            {
                G1000sourceFolder = Path.GetDirectoryName(sourceFolderDirectory.FileName);

                if (!Directory.Exists(G1000sourceFolder))
                {
                    System.Windows.MessageBox.Show("Selected folder does not exist.", "Error");
                    return;
                }

            }

            List<string> g1000Folders = FindXPlaneG1000BitmapFolders();

            // Nothing happens when there is no found folder and the dialog was cancelled. In that
            // case no process is closed and no file is touched.
            if (g1000Folders.Count == 0 && !folderChosen)
                return;

            // Awaited before any deletion, so the close step finishes before files in the
            // destination are removed.
            await CloseXPlaneIfRunningAsync();

            // Fallback path into the folder the user picked. It runs outside the try block below,
            // so an IO exception here propagates to the awaiting caller instead of being shown in
            // a message box.
            if (g1000Folders.Count == 0)
            {
                // The destination is emptied first so that afterwards it holds only the source's
                // files and subfolders, not leftovers from an earlier install.
                foreach (var file in Directory.GetFiles(G1000sourceFolder)) File.Delete(file);
                foreach (var dir in Directory.GetDirectories(G1000sourceFolder)) Directory.Delete(dir, true);


                foreach (string file in Directory.GetFiles(sourceFolder))
                {
                    string destFile = Path.Combine(G1000sourceFolder, Path.GetFileName(file));
                    File.Copy(file, destFile, true);
                }

                foreach (string dir in Directory.GetDirectories(sourceFolder))
                {
                    string destDir = Path.Combine(G1000sourceFolder, Path.GetFileName(dir));
                    CopyDirectory(dir, destDir);
                }

                System.Windows.MessageBox.Show($"Bezel files copied to:\n{G1000sourceFolder}", "EFIS Installed");

                return;
            }

            try
            {

                // Each found folder is wiped and refilled in turn, with one confirmation box per
                // folder. An exception stops the loop, so later folders are left untouched.
                foreach (string g1000Folder in g1000Folders)
                {

                    foreach (var file in Directory.GetFiles(g1000Folder)) File.Delete(file);
                    foreach (var dir in Directory.GetDirectories(g1000Folder)) Directory.Delete(dir, true);


                    foreach (string file in Directory.GetFiles(sourceFolder))
                    {
                        string destFile = Path.Combine(g1000Folder, Path.GetFileName(file));
                        File.Copy(file, destFile, true);
                    }

                    foreach (string dir in Directory.GetDirectories(sourceFolder))
                    {
                        string destDir = Path.Combine(g1000Folder, Path.GetFileName(dir));
                        CopyDirectory(dir, destDir);
                    }

                    System.Windows.MessageBox.Show($"Bezel files copied to:\n{g1000Folder}", "EFIS Installed");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Error: {ex.Message}", "Error");
            }

        }

        /// <summary>
        /// Builds candidate paths by joining each ready drive's root with every entry of
        /// potentialG1000Paths, and keeps those that exist as directories. Results come in drive
        /// order, then path order. For example, root "D:\" and entry "A\B" give "D:\A\B".
        /// </summary>
        private List<string> FindXPlaneG1000BitmapFolders()
        {
            List<string> foundFolders = new List<string>();

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady)
                {
                    // An exception on one drive is swallowed and skips only that drive's remaining
                    // candidates. The search then continues with the next drive.
                    try
                    {

                        foreach (string potentialPath in potentialG1000Paths)
                        {
                            // fullPath is a field, not a local, so it is left holding the last
                            // candidate checked.
                            fullPath = Path.Combine(drive.RootDirectory.FullName, potentialPath);

                            if (Directory.Exists(fullPath))
                            {
                                foundFolders.Add(fullPath);
                            }
                        }

                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return foundFolders;
        }

        /// <summary>
        /// Recursively copies a tree and overwrites files of the same name. Files already in
        /// destDir that are absent from sourceDir are kept, which is why the callers empty the
        /// destination first.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destDir)
        {
            // CreateDirectory does nothing if the folder already exists, so copying into an
            // existing tree is fine.
            Directory.CreateDirectory(destDir);

            foreach (var file in Directory.GetFiles(sourceDir))
            {
                string destFile = Path.Combine(destDir, Path.GetFileName(file));
                File.Copy(file, destFile, true);
            }

            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                string destSubDir = Path.Combine(destDir, Path.GetFileName(dir));
                CopyDirectory(dir, destSubDir);
            }
        }

        /// <summary>
        /// Stores the device name and integer width and height of the chosen monitor under the
        /// settings trio for windowType. For example, displayIndex 2 with "PFD" writes screens[1]
        /// into PFDDisplayName, PFDWidth and PFDHeight.
        /// </summary>
        public static void SaveScreenDetails(int displayIndex, string windowType)
        {
            var screens = GetAllScreens();

            // displayIndex is the 1-based display number the user picked; 0 means none.
            if (displayIndex < 1 || displayIndex > screens.Count)
            {
                return;
            }

            // Converts the 1-based user number to the 0-based list index.
            WpfScreenInfo selectedScreen = screens[displayIndex - 1];


            switch (windowType)
            {
                case "MIP":
                    Properties.Settings.Default.MIPDisplayName = selectedScreen.DeviceName;
                    Properties.Settings.Default.MIPWidth = (int)selectedScreen.Bounds.Width;
                    Properties.Settings.Default.MIPHeight = (int)selectedScreen.Bounds.Height;
                    break;
                case "PFD":
                    Properties.Settings.Default.PFDDisplayName = selectedScreen.DeviceName;
                    Properties.Settings.Default.PFDWidth = (int)selectedScreen.Bounds.Width;
                    Properties.Settings.Default.PFDHeight = (int)selectedScreen.Bounds.Height;
                    break;
                case "MFD":
                    Properties.Settings.Default.MFDDisplayName = selectedScreen.DeviceName;
                    Properties.Settings.Default.MFDWidth = (int)selectedScreen.Bounds.Width;
                    Properties.Settings.Default.MFDHeight = (int)selectedScreen.Bounds.Height;
                    break;
                case "SPI":
                    Properties.Settings.Default.SPIDisplayName = selectedScreen.DeviceName;
                    Properties.Settings.Default.SPIWidth = (int)selectedScreen.Bounds.Width;
                    Properties.Settings.Default.SPIHeight = (int)selectedScreen.Bounds.Height;
                    break;
                case "M1":
                    Properties.Settings.Default.Monitor1DisplayName = selectedScreen.DeviceName;
                    Properties.Settings.Default.Monitor1Width = (int)selectedScreen.Bounds.Width;
                    Properties.Settings.Default.Monitor1Height = (int)selectedScreen.Bounds.Height;
                    break;
                case "M2":
                    Properties.Settings.Default.Monitor2DisplayName = selectedScreen.DeviceName;
                    Properties.Settings.Default.Monitor2Width = (int)selectedScreen.Bounds.Width;
                    Properties.Settings.Default.Monitor2Height = (int)selectedScreen.Bounds.Height;
                    break;
                case "M3":
                    Properties.Settings.Default.Monitor3DisplayName = selectedScreen.DeviceName;
                    Properties.Settings.Default.Monitor3Width = (int)selectedScreen.Bounds.Width;
                    Properties.Settings.Default.Monitor3Height = (int)selectedScreen.Bounds.Height;
                    break;
                case "M4":
                    Properties.Settings.Default.Monitor4DisplayName = selectedScreen.DeviceName;
                    Properties.Settings.Default.Monitor4Width = (int)selectedScreen.Bounds.Width;
                    Properties.Settings.Default.Monitor4Height = (int)selectedScreen.Bounds.Height;
                    break;
                // An unknown windowType returns before Save, so nothing is persisted.
                default:
                    return;
            }

            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Shows the display number in large text over a whole monitor for two seconds. The bounds
        /// are divided by the monitor's DPI factor to get WPF units. At 144 DPI, a monitor at Left
        /// 1920 with Width 2880 gives an overlay at Left 1280 with Width 1920.
        /// </summary>
        private void ShowScreenOverlay(WpfScreenInfo screen, int displayNumber)
        {
            var adjustedResolution = GetAdjustedResolution(screen.Bounds);

            double scaleX = adjustedResolution.Width / screen.Bounds.Width;
            double scaleY = adjustedResolution.Height / screen.Bounds.Height;

            double left = screen.Bounds.Left / scaleX;
            double top = screen.Bounds.Top / scaleY;
            double width = screen.Bounds.Width / scaleX;
            double height = screen.Bounds.Height / scaleY;

            var overlay = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                Topmost = true,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize,
                Left = left,
                Top = top,
                Width = width,
                Height = height
            };

            // Opacity applies to the grid and its children, so the number is drawn
            // half-transparent along with the black backdrop.
            var grid = new Grid
            {
                Background = System.Windows.Media.Brushes.Black,
                Opacity = 0.5
            };

            var displayText = new TextBlock
            {
                Text = displayNumber.ToString(),
                FontSize = 200,
                FontWeight = FontWeights.Bold,
                Foreground = System.Windows.Media.Brushes.White,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            grid.Children.Add(displayText);
            overlay.Content = grid;

            // DispatcherTimer ticks on the UI thread, so the overlay can be closed directly from
            // the handler. Stopping the timer first makes it fire only once.
            var timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(2)
            };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                overlay.Close();
            };
            timer.Start();

            overlay.Show();
        }

        /// <summary>
        /// Finds the monitor nearest the centre of the given bounds and returns the bounds
        /// multiplied by that monitor's DPI over 96. For example, 1920x1080 at 120 DPI becomes
        /// 2400x1350.
        /// </summary>
        private static Size GetAdjustedResolution(Rect screenBounds)
        {
            IntPtr hMonitor = MonitorFromPoint(
                new POINT((int)(screenBounds.Left + screenBounds.Width / 2),
                           (int)(screenBounds.Top + screenBounds.Height / 2)),
                MONITOR_DEFAULTTONEAREST);

            uint dpiX = 96;
            uint dpiY = 96;
            // The second argument 0 requests the effective DPI. Any non-zero HRESULT resets both
            // values to 96, which makes the scale 1.0.
            if (GetDpiForMonitor(hMonitor, 0, out dpiX, out dpiY) != 0)
            {
                dpiX = 96;
                dpiY = 96;
            }

            double scaleX = dpiX / 96.0;
            double scaleY = dpiY / 96.0;

            double adjustedWidth = screenBounds.Width * scaleX;
            double adjustedHeight = screenBounds.Height * scaleY;

            return new Size(adjustedWidth, adjustedHeight);
        }

        /// <summary>
        /// Returns one entry per monitor in EnumDisplayMonitors order, and that order is what
        /// displayIndex refers to. The callback runs synchronously, so the list is complete when
        /// this returns.
        /// </summary>
        public static List<WpfScreenInfo> GetAllWpfScreens()
        {
            var screens = new List<WpfScreenInfo>();

            // Enumerate all monitors
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
              (hMonitor, hdcMonitor, lprcMonitor, dwData) =>
              {
                  MONITORINFOEX monitorInfo = new MONITORINFOEX();
                  monitorInfo.cbSize = Marshal.SizeOf(monitorInfo);

                  // The rcMonitor values are copied as-is, with no DPI division in this code. That
                  // is why callers rescale them with GetAdjustedResolution.
                  GetMonitorInfo(hMonitor, ref monitorInfo);

                  // Translate monitor dimensions into WPF-friendly Rect (i.e., dimensions in WPF "units")
                  Rect wpfBounds = new Rect(
                      monitorInfo.rcMonitor.Left,
                      monitorInfo.rcMonitor.Top,
                      monitorInfo.rcMonitor.Right - monitorInfo.rcMonitor.Left,
                      monitorInfo.rcMonitor.Bottom - monitorInfo.rcMonitor.Top);

                  screens.Add(new WpfScreenInfo
                  {
                      Bounds = wpfBounds,
                      DeviceName = monitorInfo.szDevice // Device name for each screen
                  });

                  return true; // Continue enumeration
              },
              IntPtr.Zero);

            return screens;
        }

        /// <summary>
        /// Same enumeration and conversion as GetAllWpfScreens, returning the same order.
        /// SaveScreenDetails indexes this list with its 1-based number minus one.
        /// </summary>
        public static List<WpfScreenInfo> GetAllScreens()
        {
            var screens = new List<WpfScreenInfo>();

            // Enumerate all monitors
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
              (hMonitor, hdcMonitor, lprcMonitor, dwData) =>
              {
                  MONITORINFOEX monitorInfo = new MONITORINFOEX();
                  monitorInfo.cbSize = Marshal.SizeOf(monitorInfo);

                  GetMonitorInfo(hMonitor, ref monitorInfo);

                  // Translate monitor dimensions into WPF-friendly Rect (i.e., dimensions in WPF "units")
                  Rect wpfBounds = new Rect(
                      monitorInfo.rcMonitor.Left,
                      monitorInfo.rcMonitor.Top,
                      monitorInfo.rcMonitor.Right - monitorInfo.rcMonitor.Left,
                      monitorInfo.rcMonitor.Bottom - monitorInfo.rcMonitor.Top);

                  screens.Add(new WpfScreenInfo
                  {
                      Bounds = wpfBounds,
                      DeviceName = monitorInfo.szDevice // Device name for each screen
                  });

                  return true; // Continue enumeration
              },
              IntPtr.Zero);

            return screens;
        }

        /// <summary>
        /// Collects handles of top-level windows whose title contains partialTitle (a
        /// case-sensitive substring test) and whose owning process id equals the one from
        /// GetXPlaneProcessId. Titles containing "_worker" are skipped. Windows with no title text
        /// are never checked.
        /// </summary>
        private List<IntPtr> GetAllWindowsByTitle(string partialTitle)
        {
            List<IntPtr> windows = new List<IntPtr>();

            // Get the process ID of X-Plane
            uint xPlaneProcessId = GetXPlaneProcessId();

            EnumWindows((hWnd, lParam) =>
            {
                int length = GetWindowTextLength(hWnd);
                if (length > 0)
                {
                    // The buffer has one extra slot for the terminating null that GetWindowText
                    // writes.
                    StringBuilder windowTitle = new StringBuilder(length + 1);
                    GetWindowText(hWnd, windowTitle, windowTitle.Capacity);

                    // Get the process ID for the current window
                    GetWindowThreadProcessId(hWnd, out uint windowProcessId);

                    // Check if the window title contains the partial title and is associated with X-Plane
                    if (windowTitle.ToString().Contains(partialTitle) && windowProcessId == xPlaneProcessId &&
                        !windowTitle.ToString().Contains("_worker"))
                    {
                        windows.Add(hWnd);  // Add window to list if it matches
                    }
                }
                return true; // Continue enumerating windows
            }, IntPtr.Zero);

            return windows;
        }

        /// <summary>
        /// Returns the id of the first process with that exact name, or 0 when none is running. If
        /// several are running, the others are ignored.
        /// </summary>
        private uint GetXPlaneProcessId()
        {
            var xPlaneProcesses = Process.GetProcessesByName("X-Plane");

            if (xPlaneProcesses.Length > 0)
            {
                return (uint)xPlaneProcesses[0].Id;
            }
            return 0;
        }

        /// <summary>
        /// Cancels any typed text that is not made up solely of the ASCII digits 0 to 9, so minus
        /// signs, decimal points and spaces are rejected.
        /// </summary>
        private void NumericTextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        /// <summary>
        /// Persists DeviceMenu as 1 before opening the calibration overlay. CalibrationTile_Click
        /// sets it back to 0.
        /// </summary>
        private void Hobbs_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Properties.Settings.Default.DeviceMenu = 1;
            Properties.Settings.Default.Save();

            OverlayManager.ShowWindow<HobbsMeterCalibrationOverlay>();
        }

        private void SwitchPanel_MouseLeftButton(object sender, MouseButtonEventArgs e)
        {
            Properties.Settings.Default.DeviceMenu = 1;
            Properties.Settings.Default.Save();


            OverlayManager.ShowWindow<SwitchPanelCalibrationOverlay>();
            // The command is sent right after the overlay window is shown.
            CommandsManager.Instance.SendCommand("PauseOn");

        }
        private void GroundRTrimSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        /// <summary>
        /// Rescales each 0-100 light value to 0-4095 before saving. For example, 50 gives (50 *
        /// 4095) / 100 = 2047.5.
        /// </summary>
        private void SwitchPanelSaveButton(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.sliderValue1 = mapValue(DeviceData.Instance.PedestalLightValue, 0, 100, 0, 4095);
            Properties.Settings.Default.sliderValue2 = mapValue(DeviceData.Instance.StandbyLightValue, 0, 100, 0, 4095);
            Properties.Settings.Default.sliderValue3 = mapValue(DeviceData.Instance.AvionicsLightValue, 0, 100, 0, 4095);
            Properties.Settings.Default.sliderValue4 = mapValue(DeviceData.Instance.SWCBLightValue, 0, 100, 0, 4095);
            Properties.Settings.Default.Save();

            System.Windows.MessageBox.Show("Saved.", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// A non-negative value is multiplied by 360 and sent through SetDataRefManager. For
        /// example, 1.5 becomes 540. The closing "Saved." box appears on both branches.
        /// </summary>
        private void HobbsSaveButton(object sender, RoutedEventArgs e)
        {
            if (DeviceData.Instance.HobbsValue >= 0)
            {
                HobbsValue = DeviceData.Instance.HobbsValue * 360;
                SetDataRefManager.Instance.SetDataRefValue("HobbsValue", HobbsValue);
            }

            else
            {
                System.Windows.MessageBox.Show("Invalid number. Please enter a valid value.");
            }


            System.Windows.MessageBox.Show("Saved.", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void MIPAltimeter(object sender, RoutedEventArgs e)
        {
            // Each click flips the stored reverse flag between 0 and 1, and MIPcounter follows it.
            if (Properties.Settings.Default.AsenReverse == 0)
            {
                Properties.Settings.Default.AsenReverse = 1;
                MIPcounter[0] = 1;
            }
            else
            {
                Properties.Settings.Default.AsenReverse = 0;
                MIPcounter[0] = 0;
            }
            Properties.Settings.Default.Save();
            System.Windows.MessageBox.Show("Swapped.", "Swap", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Toggles AttenReverse and MIPcounter[1] like MIPAltimeter does. Any stored value other
        /// than 0 counts as set and goes back to 0.
        /// </summary>
        private void MIPAirSpeed(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.AttenReverse == 0)
            {
                Properties.Settings.Default.AttenReverse = 1;
                MIPcounter[1] = 1;
            }
            else
            {
                Properties.Settings.Default.AttenReverse = 0;
                MIPcounter[1] = 0;
            }
            Properties.Settings.Default.Save();
            System.Windows.MessageBox.Show("Swapped.", "Swap", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Same toggle for AltenReverse and MIPcounter[2].
        /// </summary>
        private void MIPAttitude(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.AltenReverse == 0)
            {
                Properties.Settings.Default.AltenReverse = 1;
                MIPcounter[2] = 1;
            }
            else
            {
                Properties.Settings.Default.AltenReverse = 0;
                MIPcounter[2] = 0;
            }
            Properties.Settings.Default.Save();
            System.Windows.MessageBox.Show("Swapped.", "Swap", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Flips the current brake inversion, mirrors it as 0 or 1 into DeviceData and the
        /// SwapBrakesValue setting, then sends RudderUISet(0). The trim listener can overwrite
        /// _invertBrakes, so the flip starts from the last polled state.
        /// </summary>
        private void SwapBrakesClick(object sender, RoutedEventArgs e)
        {
            _invertBrakes = !_invertBrakes;
            DeviceData.Instance.InvertBrakes = _invertBrakes ? 1 : 0;
            Properties.Settings.Default.SwapBrakesValue = (int)DeviceData.Instance.InvertBrakes;
            Settings.Default.Save();
            CommandBridge.RudderUISet(0);
            System.Windows.MessageBox.Show("Swapped Brakes.", "Swap", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Linear mapping from [inMin, inMax] to [outMin, outMax]. For example, 25 in 0-100 maps to
        /// 1023.75 in 0-4095. If inMin equals inMax, float division yields infinity or NaN rather
        /// than throwing.
        /// </summary>
        public float mapValue(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return ((value - inMin) * (outMax - outMin)) / (inMax - inMin) + outMin;
        }


        private void CircuitBreaker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Properties.Settings.Default.DeviceMenu = 1;
            Properties.Settings.Default.Save();

            OverlayManager.ShowWindow<BreakerPanelCalibrationOverlay>();
        }

        /// <summary>
        /// Switches the panel to ignition mode: the BRK button is enabled, the IGP button is
        /// disabled, both images are swapped, and IGPMode = 1 is persisted. Dispatcher.Invoke from
        /// the UI thread runs the block immediately.
        /// </summary>
        private void IgnitionPanelSwap(object sender, RoutedEventArgs e)
        {

            Dispatcher.Invoke(() =>
           {
               BRKButton.IsEnabled = true;
               IGPButton.IsEnabled = false;
               BrakerPanelText.Text = "Ignition Panel";
               CbpImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/IGPImage.png"));
               ProductImage.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/Images/IGPImage.png"));
           });



            Properties.Settings.Default.IGPMode = 1;
            Properties.Settings.Default.Save();
            System.Windows.MessageBox.Show("Switched to IGP Mode.", "Switch", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// On close, settings are exported and the off and stop commands are sent. Then the device
        /// listener is cancelled, every other open window is closed, and the application is shut
        /// down.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            CRUD_Settings.ExportSettingsToJson(null);
            CommandBridge.HobbsOffSend("Off");
            CommandsManager.Instance.SendCommand("StopEngine");
            // Cancel listener
            _deviceListenerToken?.Cancel();

            // Close all other windows
            foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
            {
                if (window != this)
                    window.Close();
            }

            System.Windows.Application.Current.Shutdown(); // Close the application
        }

        /// <summary>
        /// Same flip-mirror-save pattern as SwapBrakesClick, applied to the trim swap state and
        /// TrimSwapValue.
        /// </summary>
        private void SwapTrim(object sender, RoutedEventArgs e)
        {
            _trimswap = !_trimswap;
            DeviceData.Instance.TrimSwapValue = _trimswap ? 1 : 0;
            Settings.Default.TrimSwapValue = DeviceData.Instance.TrimSwapValue;
            Settings.Default.Save();
            System.Windows.MessageBox.Show("Trim Swapped.", "Swap", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Takes the brake and trim swap states read from the input client, as the swap buttons
        /// set them, without saving them.
        /// </summary>
        private void CmpBrkArrowVisibility(bool invertBrakes, bool trimSwap)
        {
            // Called on the UI thread for every poll that returns input, so these fields track
            // whatever the client last reported and can replace a button's flip within one poll
            // interval.
            _invertBrakes = invertBrakes;
            DeviceData.Instance.InvertBrakes = invertBrakes ? 1 : 0;
            _trimswap = trimSwap;
            DeviceData.Instance.TrimSwapValue = trimSwap ? 1 : 0;
        }

        /// <summary>
        /// Advances the rotation and wraps it at 360. For example, with RotationStep 90, 270
        /// becomes 0. The new angle is sent as a string.
        /// </summary>
        private void RotateGrid_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            currentRotation = (currentRotation + RotationStep) % 360;
            CommandBridge.RotateGridSet(currentRotation.ToString());

        }

        /// <summary>
        /// Enables only the opposite button, so the current mode cannot be reselected. Persists
        /// HobbsSwitch = 1 after sending it.
        /// </summary>
        private void Engine_Powered(object sender, RoutedEventArgs e)
        {
            EngineButton.IsEnabled = false;
            ElectricalButton.IsEnabled = true;
            if (!_isHobbsLoading)
                System.Windows.MessageBox.Show("Switched to ENGINE Powered");
            CommandBridge.HobbsFunctionSet(1);
            Properties.Settings.Default.HobbsSwitch = 1;
            Properties.Settings.Default.Save();

        }

        private void Electrical_Powered(object sender, RoutedEventArgs e)
        {
            EngineButton.IsEnabled = true;
            ElectricalButton.IsEnabled = false;
            // The message is suppressed while HobbsSwitchToggle_Loaded is restoring the saved
            // state.
            if (!_isHobbsLoading)
                System.Windows.MessageBox.Show("Switched to ELECTRICAL Powered");
            CommandBridge.HobbsFunctionSet(0);
            Properties.Settings.Default.HobbsSwitch = 0;
            Properties.Settings.Default.Save();
        }

        private void InFlightButton_Click(object sender, RoutedEventArgs e)
        {

            RudderInFlightCalibrationOverlay inFlightCalibrationOverlay = new RudderInFlightCalibrationOverlay();
            inFlightCalibrationOverlay.Show();


        }
        private void InFlightButton_Click_Yoke(object sender, RoutedEventArgs e)
        {
            YokeInFlightCalibrationOverlay inFlightCalibrationOverlay = new YokeInFlightCalibrationOverlay();
            inFlightCalibrationOverlay.Show();
        }
        /// <summary>
        /// Replays the saved HobbsSwitch value to the bridge and the toggle. Setting IsChecked can
        /// raise the toggle's check events, and _isHobbsLoading lets Engine_Powered and
        /// Electrical_Powered skip their message box during this restore.
        /// </summary>
        private void HobbsSwitchToggle_Loaded(object sender, RoutedEventArgs e)
        {
            _isHobbsLoading = true;
            int selectedIndex = Properties.Settings.Default.HobbsSwitch;
            CommandBridge.HobbsFunctionSet(selectedIndex);
            HobbsSwitchToggle.IsChecked = selectedIndex == 1;
            _isHobbsLoading = false;

        }

        /// <summary>
        /// Resets DeviceMenu to 0 and swaps the visible frame to calibration.
        /// </summary>
        private void CalibrationTile_Click(object sender, MouseButtonEventArgs e)
        {

            Properties.Settings.Default.DeviceMenu = 0;
            Properties.Settings.Default.Save();
            MainFrame.Visibility = Visibility.Hidden;
            CalibrationFrame.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hide, unlike Close, does not raise MainWindow_Closed, so the application and its
        /// listeners keep running while the checklist is open.
        /// </summary>
        private void FlightChecklistTile_Click(object sender, MouseButtonEventArgs e)
        {
            Properties.Settings.Default.FlightChecklistIsOpen = 1;
            Properties.Settings.Default.Save();

            FlightChecklistSection flightChecklistSection = new FlightChecklistSection();
            flightChecklistSection.Show();
            this.Hide();
        }

        private void ComingSoonTile_Click(object sender, MouseButtonEventArgs e)
        {
            System.Windows.MessageBox.Show("Coming Soon!", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void TestButton(object sender, System.Windows.RoutedEventArgs e)
        {


        }

        /// <summary>
        /// Cancels any earlier loop first so only one poller runs. It then checks the
        /// connected-device list every 20 ms after a 500 ms start-up delay, and updates the UI only
        /// when the encoded state changes.
        /// </summary>
        private void StartDeviceListener()
        {


            _deviceListenerToken?.Cancel();
            _deviceListenerToken = new CancellationTokenSource();
            var token = _deviceListenerToken.Token;

            Task.Run(async () =>
            {
                // Task.Delay is not given the token, so a cancellation is noticed at the next loop
                // check, at most about 20 ms later.
                await Task.Delay(500);
                // lastState starts empty, so the first encoded string always differs and the
                // indicators are painted on the first pass.
                string lastState = "";

                while (!token.IsCancellationRequested)
                {
                    var devices = Device.ConnectedDevices;
                    string current = BuildDeviceString(devices);

                    if (current != lastState)
                    {
                        lastState = current;

                        // Invoke blocks this background loop until the UI thread has applied the
                        // new states.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            ApplyDeviceStates(current);
                        });
                    }

                    await Task.Delay(20);
                }

            }, token);
        }

        /// <summary>
        /// Encodes presence as comma-separated 0/1 flags in the fixed order below. A name that
        /// appears twice just sets 1 again, and unknown names are ignored. For example, RUD plus
        /// PFD connected gives "1,0,0,0,0,0,0,0,0,1,0,0,0,0,0,0".
        /// </summary>
        private string BuildDeviceString(List<Device> devices)
        {
            string[] deviceOrder = new[]
            {
        "RUD","CMP","BRK","YOK","FLP","PBK","TRW","MIP",
        "FTS","XFD","HBM","ELT","THR","SWP","ADP","IGP"
    };

            int[] states = new int[deviceOrder.Length];

            foreach (var d in devices)
            {
                // PFD and MFD have no slot of their own. Their presence is folded into the XFD
                // slot below.
                if (d.Name == "PFD" || d.Name == "MFD") continue;

                int idx = Array.IndexOf(deviceOrder, d.Name);
                if (idx >= 0)
                    states[idx] = 1;
            }

            // These lookups read Device.ConnectedDevices again instead of the devices argument.
            bool pfd = Device.ConnectedDevices.Any(d => d.Name == "PFD");
            bool mfd = Device.ConnectedDevices.Any(d => d.Name == "MFD");

            int xfdIndex = Array.IndexOf(deviceOrder, "XFD");
            // XFD is set from PFD or MFD only, and this overwrites any earlier flag from a device
            // actually named XFD.
            if (xfdIndex >= 0)
                states[xfdIndex] = (pfd || mfd) ? 1 : 0;

            return string.Join(",", states);
        }

        /// <summary>
        /// Decodes the flag string and colours each matching ellipse green for 1 or red for
        /// anything else. Its name array must stay in the same order as the one in
        /// BuildDeviceString, or flags land on the wrong indicator.
        /// </summary>
        private void ApplyDeviceStates(string current)
        {
            // A field that fails to parse counts as 0, so it shows the disconnected colour.
            int[] values = current.Split(',')
               .Select(x => int.TryParse(x, out var v) ? v : 0)
               .ToArray();

            string[] deviceNames = new[]
            {
        "RUD","CMP","BRK","YOK","FLP","PBK","TRW","MIP",
        "FTS","XFD","HBM","ELT","THR","SWP","ADP","IGP"
    };

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < values.Length && i < deviceNames.Length; i++)
                {
                    string name = deviceNames[i];
                    int state = values[i];

                    // Names with no entry in DeviceIndicators are skipped silently.
                    if (DeviceIndicators.TryGetValue(name, out System.Windows.Shapes.Ellipse? indicator))
                    {
                        if (state == 1)
                        {
                            indicator.Fill = new SolidColorBrush(Colors.LimeGreen);
                            indicator.Stroke = new SolidColorBrush(Colors.DarkGreen);
                        }
                        else
                        {
                            indicator.Fill = new SolidColorBrush(Colors.IndianRed);
                            indicator.Stroke = new SolidColorBrush(Colors.DarkRed);
                        }
                    }
                }
            });
        }


        /// <summary>
        /// Cancels any earlier trim loop and starts one that connects an input client and polls it
        /// every 200 ms. If the connection fails, a message is logged and the loop ends without
        /// retrying.
        /// </summary>
        private void TrimDeviceListener()
        {

            _trimListenerToken?.Cancel();
            _trimListenerToken = new CancellationTokenSource();
            var token = _trimListenerToken.Token;

            Task.Run(async () =>
            {
                // The using declaration disposes the client when the task body exits, whether
                // through cancellation or a failed connection.
                using var client = new VRInputClient();

                try
                {
                    client.Connect();
                }
                catch
                {
                    Console.WriteLine("Trim listener failed to connect.");
                    return;
                }

                while (!token.IsCancellationRequested)
                {
                    // A null result means there is no new input, so nothing is sent to the UI on
                    // that poll.
                    var input = client.Poll();

                    if (input != null)
                    {
                        // BeginInvoke queues the update without waiting, so a busy UI thread does
                        // not slow the 200 ms polling.
                        Dispatcher.BeginInvoke(() =>
                        {
                            CmpBrkArrowVisibility(input.Value.InvertBrakes, input.Value.TrimSwap);
                        });
                    }

                    await Task.Delay(200);
                }

            }, token);
        }
        /// <summary>
        /// Each click opens a new, separate overlay window.
        /// </summary>
        private void FailureOverlay(object sender, RoutedEventArgs e)
        {
            var failureOverlay = new RenneRia.ClassSettings.FailureNotificationOverlay();
            failureOverlay.Show();
        }

        /// <summary>
        /// Hides the main frame and shows the logs frame in the same window.
        /// </summary>
        private void Logs(object sender, MouseButtonEventArgs e)
        {
            MainFrame.Visibility = Visibility.Hidden;
            LogsFrame.Visibility = Visibility.Visible;
        }
    }
}
