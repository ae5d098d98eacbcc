/*
 * Turns button events into one-line text commands written to a local named pipe. Each message
 * opens a fresh output-only client, waits up to 5000 ms to connect, writes the line and then
 * disposes the pipe. A line is a Press, Release, Short or Long tag followed by the command path.
 * OnButtonDown and OnButtonUp send without awaiting, so the caller is not held up. The private
 * helpers wait a fixed delay before sending a Long message, and HandleShortPress sends two
 * specific COM paths to ComSwapAction instead of the pipe.
 */
using System.IO;
using System.IO.Pipes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static RenneRia.DeviceSettings.DeviceData;
using Button = System.Windows.Controls.Button;
using LogLevel = RenneRia.DeviceSettings.DeviceData.LogLevel;

namespace RenneRia.Utilities
{
    internal class Piping
    {

        private readonly Dictionary<string, DateTime> _buttonDownTimes = [];
        private readonly Dictionary<string, bool> _buttonStates = [];

        private readonly Dictionary<string, DateTime> _buttonDownTime = [];
        private readonly Dictionary<string, CancellationTokenSource> _buttonTimers = [];
        private readonly HashSet<string> _longPressed = [];


        /// <summary>
        /// Supplied by the owner to perform a COM swap for a display role. While it is null, the
        /// two COM paths in HandleShortPress send nothing at all.
        /// </summary>
        public Func<DisplayRole, Task>? ComSwapAction { get; set; }

        private int _comCounter;
        public void OnButtonDown(string buttonName, string commandPath)
        {
            // The returned task is discarded, so the handler returns at once and never sees the
            // outcome of the send.
            _ = SendPipeMessage($"Press:" + commandPath);
        }
        public void OnButtonUp(string buttonName, string commandPath)
        {
            _ = SendPipeMessage($"Release:" + commandPath);
        }

        public async Task SendPipeMessage(string message)
        {
            try
            {
                using var pipeClient = new NamedPipeClientStream(
                    ".",
                    "DaldaTro",
                    PipeDirection.Out);

                // If no server accepts within 5000 ms this throws. The catch below ignores it, so
                // that message is simply not delivered.
                await pipeClient.ConnectAsync(5000);

                // The usings dispose in reverse order, so the writer is disposed first and flushes
                // the line before the pipe closes.
                using var writer = new StreamWriter(pipeClient);
                await writer.WriteLineAsync(message);
            }
            catch (Exception ex)
            {
            }
        }


        private async Task DetectComLongPress(string buttonName, string commandPath, CancellationToken token)
        {
            try
            {
                // Cancelling the token during the 2000 ms wait throws TaskCanceledException. The
                // method then ends without recording a long press or sending anything.
                await Task.Delay(2000, token);

                _longPressed.Add(buttonName);

                CommandBridge.LogMessageSend(LogLevel.Error, "COM LONG PRESS");
                await SendPipeMessage($"Long:{commandPath}");
            }
            catch (TaskCanceledException) { }
        }

        private async Task HandleShortPress(string commandPath)
        {
            if (commandPath == "sim/GPS/g1000n1_com_ff")
            {
                if (ComSwapAction != null)
                {
                    CommandBridge.LogMessageSend(LogLevel.Error, "PFD COM BUTTON");
                    ComSwapAction?.Invoke(DisplayRole.PFD);
                }
            }
            else if (commandPath == "sim/GPS/g1000n3_com_ff")
            {
                if (ComSwapAction != null)
                {
                    CommandBridge.LogMessageSend(LogLevel.Error, "MFD COM BUTTON");
                    ComSwapAction?.Invoke(DisplayRole.MFD);
                }
            }
            else
            {
                SendPipeMessage($"Short:{commandPath}");
            }
            // Counts every short press that reaches this point, including those sent to the pipe,
            // not only COM swaps.
            _comCounter++;
            CommandBridge.LogMessageSend(LogLevel.Error, $"COM Swap {_comCounter}");
        }


        private async Task DetectLongPress(string buttonName, string commandPath, CancellationToken token)
        {
            try
            {
                await Task.Delay(1000, token); // adjust this for responsiveness

                SendPipeMessage($"Long:{commandPath}");
            }
            catch (TaskCanceledException)
            {
                // Button was released before long press triggered
            }
        }

        private async Task CheckLongPress(string buttonName, string commandPath)
        {
            await Task.Delay(1000);
            // Sends Long only if the button is still recorded as down after 1000 ms. A button with
            // no entry counts as released.
            if (_buttonStates.TryGetValue(buttonName, out var stillDown) && stillDown)
            {
                await SendPipeMessage($"Long:{commandPath}");
            }
        }
    }
}
