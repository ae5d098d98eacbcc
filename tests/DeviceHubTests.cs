/*
 * Follows a Device through connect and disconnect. It checks the events the device raises, the
 * lines it logs through CommandBridge.LogMessage, and its entry in the static ConnectedDevices
 * list.
 */
using Xunit;

namespace RenneRia.Tests;

public class DeviceHubTests
{
    [Fact]
    public void DeviceWithAPortIsReportedOnTheHubAndDroppedOnDisconnect()
    {
        var pfd = new Device("PFD", "DED5");
        var mfd = new Device("MFD", "DED5");
        string? connectedPort = null;
        bool disconnected = false;
        var messages = new List<(string Name, string Data)>();
        Action<string, string> log = (name, data) => messages.Add((name, data));
        pfd.DeviceConnected += port => connectedPort = port;
        pfd.DeviceDisconnected += () => disconnected = true;
        // The log handler and the device list are both static, so finally removes the handler and
        // clears the list for later tests.
        CommandBridge.LogMessage += log;
        try
        {
            pfd.UpdateCOMPort("COM7");
            Assert.Equal("COM7", connectedPort);
            Assert.Contains(("ComNames", "PFD : DED5's CONNECTED COM7"), messages);
            Assert.Contains(pfd, Device.ConnectedDevices);

            // The second DED5 slot gets its port, but the list holds one device per PID.
            mfd.UpdateCOMPort("COM8");
            Assert.Equal("COM8", mfd.COMPort);
            // Both devices share PID DED5; the second gets its port but is not added to the list.
            Assert.DoesNotContain(mfd, Device.ConnectedDevices);

            pfd.HandleDisconnect();
            Assert.True(disconnected);
            Assert.Null(pfd.COMPort);
            Assert.Contains(("ComNames", "PFD : DED5's DISCONNECT COM7"), messages);
            Assert.DoesNotContain(pfd, Device.ConnectedDevices);
        }
        finally
        {
            CommandBridge.LogMessage -= log;
            Device.ConnectedDevices.Clear();
        }
    }
}
