/*
 * Tracks a fixed set of USB serial devices and the COM port each one currently uses. A device is
 * matched when its PnP DeviceID contains the vendor ID VID_371D and one of the table's key
 * strings. DeviceManager's constructor builds the table of Device objects and re-raises each
 * device's own connect and disconnect events as its own events carrying that Device. It then scans
 * WMI once for the devices already present. StartMonitoring adds a WMI watcher that applies the
 * same matching to creation and deletion events. Two table entries share product ID DED5: the
 * first unit found fills the DED5 slot and the second fills the MFD slot.
 */
using RenneRia.ClassSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
namespace RenneRia
{
    public class Device
    {
        /// <summary>
        /// Shared by every Device instance; UpdateCOMPort adds a device only when no entry with the
        /// same PID is listed, so the DED5 and MFD slots, which both carry PID DED5, are never
        /// listed together.
        /// </summary>
        public static List<Device> ConnectedDevices = new List<Device>();
        private string ComNames;
        public string Name { get; set; }
        public string PID { get; set; }
        public string COMPort { get; private set; }

        public event Action<string> DeviceConnected;
        public event Action DeviceDisconnected;

        public Device(string name, string pid)
        {
            Name = name;
            PID = pid;
            COMPort = "";
        }

        public void UpdateCOMPort(string comPort)
        {
            // Log text has the form "ELT : DED3's CONNECTED COM5".
            ComNames = Name + " : " + PID + "'s CONNECTED " + comPort;
            CommandBridge.LogMessageSend("ComNames", ComNames);
            COMPort = comPort;
            if (!ConnectedDevices.Any(d => d.PID == PID))
            {
                ConnectedDevices.Add(this);
            }
            if (ConnectedDevices.Count == 0)
            {
                CommandBridge.LogMessageSend("Error", "ConnectedDevices: None");
            }
            // Raised after COMPort is set, so handlers that read the device see the new port.
            DeviceConnected?.Invoke(COMPort);
        }
        public void HandleDisconnect()
        {
            ComNames = Name + " : " + PID + "'s DISCONNECT " + COMPort;
            CommandBridge.LogMessageSend("ComNames", ComNames);
            // COMPort starts as "" but becomes null here, which is why DeviceManager tests slots
            // with string.IsNullOrEmpty.
            COMPort = null;
            ConnectedDevices.Remove(this);
            DeviceDisconnected?.Invoke();
        }
        /// <summary>
        /// Only passes the two ReceivePorts arguments straight on to PortsReceived subscribers.
        /// </summary>
        public class CommandHandler
        {
            public event Action<string, string> PortsReceived;
            public void ReceivePorts(string name, string data)
            {
                PortsReceived?.Invoke(name, data);
            }
        }
    }
    public class DeviceManager
    {
        /// <summary>
        /// Keyed by the text searched for in DeviceID, except "MFD", which is a second slot for a
        /// unit with PID DED5.
        /// </summary>
        public readonly Dictionary<string, Device> _devices;
        /// <summary>
        /// Holds the DED5 and MFD slot devices after AddOrUpdateXFDDevice first gives them a port.
        /// </summary>
        private readonly List<Device> _xfdDevices = new List<Device>();
        private readonly string targetVid = "VID_371D";
        private readonly Dictionary<string, Device> _connectedDevices = new Dictionary<string, Device>();
        private MainWindow _mainWindow;
        public DeviceManager()
        {
            _devices = new Dictionary<string, Device>
            {
                { "DED3", new Device("ELT", "DED3") },
                { "DED4", new Device("HBM", "DED4") },
                { "DEC3", new Device("PBK", "DEC3") },
                { "DEC4", new Device("FTS", "DEC4") },
                { "DEC6", new Device("SRS", "DEC6") },
                { "DEC7", new Device("THR", "DEC7") },
                { "DECD", new Device("SWP", "DECD") },
                { "DECF", new Device("TRW", "DECF") },
                { "DED6", new Device("ADP", "DED6") },
                { "DED5", new Device("PFD", "DED5") },
                { "MFD", new Device("MFD", "DED5") },
                { "DECC", new Device("RUD", "DECC") },
                { "DECB", new Device("YOK", "DECB") },
                { "DED0", new Device("FLP", "DED0") },
                { "DED7", new Device("MIP", "DED7") },
                { "DED8", new Device("CMP", "DED8") },
                { "DECE", new Device("BRK", "DECE") },
                { "DEC0", new Device("IGP", "DEC0") },
                
            };

            foreach (var device in _devices.Values)
            {
                // Each lambda captures its own loop variable, so every handler forwards the Device
                // it was attached to.
                device.DeviceConnected += _ => DeviceConnected?.Invoke(device);
                device.DeviceDisconnected += () => DeviceDisconnected?.Invoke(device);
            }

            // Handlers cannot be attached to DeviceManager before the constructor returns, so
            // devices found by this scan are not announced through DeviceConnected. Their ports
            // are only visible afterwards through COMPort.
            CheckExistingDevices();
        }

        public event Action<Device> DeviceConnected;
        public event Action<Device> DeviceDisconnected;

        public void StartMonitoring()
        {
            // __InstanceOperationEvent covers creation, deletion and modification, and WITHIN 2
            // sets a two-second polling interval. OnDeviceEvent acts only on creation and
            // deletion.
            var query = new WqlEventQuery(
                "SELECT * FROM __InstanceOperationEvent " +
                "WITHIN 2 " +
                "WHERE TargetInstance ISA 'Win32_PnPEntity' " +
                "AND TargetInstance.Name LIKE '%(COM%'"
            );
            var watcher = new ManagementEventWatcher(query);

            watcher.EventArrived += OnDeviceEvent;
            // Events arrive on a WMI thread, not the caller's thread.
            watcher.Start();
        }

        /// <summary>
        /// These fields are shared scratch state. The WMI watcher raises events on its own thread,
        /// so they can be overwritten while CheckExistingDevices is
        /// running.
        /// </summary>
        string deviceId;
        string name;
        string comPort;
        int startIndex;
        int endIndex;
        bool checker;
        string ComNames;
        private void CheckExistingDevices()
        {
            var searcher = new ManagementObjectSearcher(
                "SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"
            );

            foreach (var device in searcher.Get())
            {
                 deviceId = device["DeviceID"]?.ToString();
                 name = device["Name"]?.ToString();

                if (deviceId == null || name == null) continue;
                // A USB DeviceID has the form USB\VID_371D&PID_DED3\..., so the key "DED3" matches
                // it and selects the ELT device.
                if (!deviceId.Contains(targetVid)) continue;
                foreach (var identifier in _devices.Keys)
                {
                    if (deviceId.Contains(identifier))
                    {
                         comPort = GetComPortFromName(name);
                        // DED5 goes through AddOrUpdateXFDDevice so that two units with the same
                        // PID fill the DED5 and MFD slots in turn instead of overwriting one slot.
                        if (identifier == "DED5")
                        {
                            AddOrUpdateXFDDevice(comPort);
                            break; // Exit the foreach loop for device keys
                        }
                        else
                        {
                            _devices[identifier].UpdateCOMPort(comPort);
                            break; // Exit the foreach loop for device keys
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same matching as CheckExistingDevices, then branches on the event class.
        /// Modification events match a key but change nothing before the loop is left.
        /// </summary>
        private void OnDeviceEvent(object sender, EventArrivedEventArgs e)
        {
            var obj = (ManagementBaseObject)e.NewEvent["TargetInstance"];

             deviceId = obj["DeviceID"]?.ToString();
             name = obj["Name"]?.ToString();

            if (deviceId == null || name == null) return;
            if (!deviceId.Contains(targetVid)) return;
            foreach (var identifier in _devices.Keys)
            {
                if (deviceId.Contains(identifier))
                {
                     comPort = GetComPortFromName(name);

                    if (identifier == "DED5")
                    {
                        if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                        {
                            AddOrUpdateXFDDevice(comPort);
                        }
                        else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                        {
                            // On deletion, the port named in the removed entity decides which slot
                            // is freed. If the DED5 slot goes and the MFD slot still has a port,
                            // that port moves into the DED5 slot. Example: DED5=COM3 and MFD=COM4;
                            // when COM3 is removed, both disconnect and DED5 is then set to COM4.
                            if (_devices["DED5"].COMPort == comPort)
                            {
                                _devices["DED5"].HandleDisconnect();

                                if (!string.IsNullOrEmpty(_devices["MFD"].COMPort))
                                {
                                    string COMPORT = _devices["MFD"].COMPort;
                                    _devices["MFD"].HandleDisconnect();
                                    _devices["DED5"].UpdateCOMPort(COMPORT);
                                }
                            }
                            else if (_devices["MFD"].COMPort == comPort)
                            {
                                _devices["MFD"].HandleDisconnect();
                            }
                        }
                        break; // Exit the foreach loop for device keys
                    }
                    else
                    {
                        // Handle other device identifiers
                        if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                        {
                            // Other devices take any new port and disconnect on any deletion,
                            // without comparing the port.
                            _devices[identifier].UpdateCOMPort(comPort);
                        }
                        else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                        {
                            _devices[identifier].HandleDisconnect();
                        }
                        break; // Exit the foreach loop for device keys
                    }
                }
            }
        }
        public void CloseAllDevicePorts()
        {
            // Disconnects all 18 entries, including ones never connected, so DeviceDisconnected
            // fires and a DISCONNECT line is logged for each of them.
            foreach (var identifier in _devices.Keys)
            {
                _devices[identifier].HandleDisconnect();
            }
        }
        public List<Device> GetXFDDevices()
        {
            // Returns a new list, filtered only on null. A slot that never connected still holds
            // "" and is not in _xfdDevices in the first place.
            return _xfdDevices.Where(d => d.COMPort != null).ToList();
        }
        /// <summary>
        /// Fills the DED5 slot first and the MFD slot second. When both already hold a port, the
        /// new port is dropped.
        /// </summary>
        private void AddOrUpdateXFDDevice(string comPort)
        {
            if (string.IsNullOrEmpty(_devices["DED5"].COMPort))
            {
                _devices["DED5"].UpdateCOMPort(comPort);
                if (!_xfdDevices.Contains(_devices["DED5"])) _xfdDevices.Add(_devices["DED5"]);
            }
            else if (string.IsNullOrEmpty(_devices["MFD"].COMPort))
            {
                _devices["MFD"].UpdateCOMPort(comPort);
                if (!_xfdDevices.Contains(_devices["MFD"])) _xfdDevices.Add(_devices["MFD"]);
            }
        }

        private void RemoveXFDDevice(string comPort)
        {
            var device = _xfdDevices.FirstOrDefault(d => d.COMPort == comPort);
            if (device != null)
            {
                device.HandleDisconnect();
                _xfdDevices.Remove(device);
                DeviceDisconnected?.Invoke(device);
            }
        }
        public Device GetDeviceByPID(string pid)
        {
            // Looks up by dictionary key: "DED5" returns the PFD slot and "MFD" the second slot.
            if (_devices.ContainsKey(pid))
            {
                return _devices[pid];
            }
            return null;
        }
        public Device GetDeviceByName(string Name)
        {
            return _devices.Values.FirstOrDefault(d => d.Name == Name);
        }
        /// <summary>
        /// Example: "USB Serial Device (COM7)" gives startIndex at "(COM" and endIndex at ")", so
        /// the substring after "(" is "COM7". The method returns null when "(COM" is absent and
        /// throws when ")" is missing. It writes the shared startIndex and endIndex fields.
        /// </summary>
        public string GetComPortFromName(string name)
        {
              startIndex = name.IndexOf("(COM");
            if (startIndex != -1)
            {
                 endIndex = name.IndexOf(")", startIndex);
               return name.Substring(startIndex + 1, endIndex - startIndex - 1);
             }
            return null;
        }

        /// <summary>
        /// Runs a fresh WMI query using locals instead of the shared fields. It returns the COM
        /// name of the first entity whose DeviceID contains the given text, or null when no entity
        /// matches.
        /// </summary>
        public string GetComportFromSystem(string comport)
        {
            var searcher = new ManagementObjectSearcher(
               "SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"
           );
            foreach (var device in searcher.Get())
            {
                string deviceId = device["DeviceID"]?.ToString();
                string name = device["Name"]?.ToString();
                if (deviceId.Contains(comport))
                {
                        int startIndex = name.IndexOf("(COM");
                        int endIndex = name.IndexOf(")", startIndex);
                        if (startIndex != -1 && endIndex != -1)
                        {
                            return name.Substring(startIndex + 1, endIndex - startIndex - 1);
                        }
                    
                }
            }
            return null;
        }
        }
}
