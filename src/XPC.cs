/*
 * Holds one shared connector to X-Plane on the local machine at port 49000, created on first
 * access. Connect starts the connector and forwards bridge teleport requests to it as vehicle
 * position updates. CloseConnection stops the connector and disposes it.
 */
using Newtonsoft.Json; 
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Threading;
using RenneRia.DeviceSettings;
using System.IO.Ports;
using System.Windows.Controls;
using XPlaneConnector;
using System.Xml.Linq;

namespace RenneRia
{
    public class XPC
    {
        // Singleton instance
        private static XPC _instance;
        private static readonly object _lock = new object();
        public XPlaneConnector.XPlaneConnector Connector { get; private set; }

        private XPC() 
        {
            Connector = new XPlaneConnector.XPlaneConnector("127.0.0.1", 49000);
        }

        public static XPC Instance
        {
            get
            {
                // The lock covers both the null check and the creation, so only one XPC is built
                // even if threads race on first access.
                lock (_lock)
                {
                    // If there is no instance available, create a new one.
                    if (_instance == null)
                    {
                        _instance = new XPC();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Starts the connection to X-Plane and returns true.
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            if (Connector == null)
            {
                Connector = new XPlaneConnector.XPlaneConnector("127.0.0.1", 49000);
            }
             
            Connector?.Start();
            // The handler reads Connector only when a teleport fires. Its argument order puts
            // theta before phi, the reverse of the bridge event's order.
            CommandBridge.Teleport += (lat, lon, alt, psi, phi, theta) => Connector.SendVehx(lat, lon, alt, (float)psi, (float)theta, (float)phi);

               
            return true;
        }

        public void CloseConnection()
        {
            if (Connector != null)
            {
                Connector.Stop(5000); // Stops the connection with a 5-second timeout.
                Connector.Dispose();
            }
            
        }
    }
}
