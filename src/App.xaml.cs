using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Threading;

namespace RenneRia
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced for the whole run.
        /// </summary>
        private static Mutex? _mutex;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        protected override void OnStartup(StartupEventArgs e)
        {

            // The Global prefix makes the name visible across all user sessions, so createdNew is
            // false whenever any other copy on the machine holds it.
            _mutex = new Mutex(true, "Global\\Daldatro", out bool createdNew);
            base.OnStartup(e);

            // Check if mutex was created or if an old version is running
            if (!createdNew || IsOldVersionRunning())
            {
                // If another instance is running, bring it to the front
                BringExistingWindowToFront();
                Shutdown(); // Exit this instance
                return;
            }

            ShutdownMode = ShutdownMode.OnMainWindowClose;
            base.OnStartup(e);
            new MainWindow().Show();
        }

        private bool IsOldVersionRunning()
        {
            // Check for the old process name "RenneRia"
            return Process.GetProcessesByName("RenneRia").Length > 0;
        }


        private void BringExistingWindowToFront()
        {
            // Check for the current or old application name
            var processes = Process.GetProcessesByName("Daldatro");

            // If current process is not found, check for the old name
            if (processes.Length == 0)
            {
                processes = Process.GetProcessesByName("RenneRia");
            }

            foreach (var process in processes)
            {
                // Processes without a main window are skipped; only the first with one is brought
                // forward.
                if (process.MainWindowHandle != IntPtr.Zero)
                {
                    SetForegroundWindow(process.MainWindowHandle); // Bring window to the front
                    break;
                }
            }
        }
    }
}
