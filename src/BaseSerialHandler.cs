using System.IO.Ports;
using Newtonsoft.Json;

namespace RenneRia
{
    /// <summary>
    /// The serial link each panel handler builds on: one JSON object a line each way. Received
    /// lines are read on a background thread and handed to ProcessMessage one at a time.
    /// </summary>
    public abstract class BaseSerialHandler
    {
        private const int BaudRate = 115200;

        private readonly object _portLock = new object();
        private SerialPort? _serialPort;
        private string? _portName;

        protected BaseSerialHandler(string portName)
        {
            _portName = portName;
        }

        public void ReinitializePort(string portName)
        {
            ClosePort();
            _portName = portName;
            OpenPort();
        }

        public void OpenPort()
        {
            string? error = null;
            lock (_portLock)
            {
                if (_serialPort != null || string.IsNullOrEmpty(_portName)) return;

                var port = new SerialPort(_portName, BaudRate) { NewLine = "\n", WriteTimeout = 1000 };
                try
                {
                    port.Open();
                    _serialPort = port;
                    new Thread(() => ReadLines(port)) { IsBackground = true }.Start();
                }
                catch (Exception ex)
                {
                    port.Dispose();
                    error = "Could not open " + _portName + ": " + ex.Message;
                }
            }
            // Logged outside the lock: the log waits on the UI thread, which may be waiting to send.
            if (error != null) ErrorLogs(error);
        }

        public void ClosePort()
        {
            lock (_portLock)
            {
                _serialPort?.Dispose();
                _serialPort = null;
            }
        }

        public void SendCommandToPort(string command) => WriteLine(command, command);

        public void SendToPort(object data, string tag) => WriteLine(JsonConvert.SerializeObject(data), tag);

        public float mapValue(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return ((value - inMin) * (outMax - outMin)) / (inMax - inMin) + outMin;
        }

        public void ErrorLogs(string message)
        {
            CommandBridge.LogMessageSend("Error", message);
        }

        protected virtual void ProcessMessage(string message)
        {
        }

        /// <summary>
        /// Writes nothing while no port is open. A failed write (the panel pulled out) is logged
        /// under the tag instead of thrown.
        /// </summary>
        private void WriteLine(string line, string tag)
        {
            string? error = null;
            lock (_portLock)
            {
                try
                {
                    _serialPort?.WriteLine(line);
                }
                catch (Exception ex)
                {
                    error = tag + " send failed: " + ex.Message;
                }
            }
            if (error != null) ErrorLogs(error);
        }

        /// <summary>
        /// Runs until the port is closed. A message that a handler fails on is logged and the next
        /// line is still read.
        /// </summary>
        private void ReadLines(SerialPort port)
        {
            while (true)
            {
                string line;
                try
                {
                    line = port.ReadLine().TrimEnd('\r');
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    ProcessMessage(line);
                }
                catch (Exception ex)
                {
                    ErrorLogs("Failed to handle " + line + ": " + ex.Message);
                }
            }
        }
    }
}
