// Stand-in for the X-Plane UDP client: RREF subscriptions and their replies, DREF writes, CMND sends, VEHX moves.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace XPlaneConnector;

public class XPlaneConnector : IDisposable
{
    private readonly IPEndPoint xplane;
    // Its own socket on a free local port: X-Plane answers RREF to the port it came from.
    private readonly UdpClient client = new(new IPEndPoint(IPAddress.Any, 0));
    private readonly ConcurrentDictionary<int, DataRefElement> subscriptions = new();
    private CommandTask? receiver;

    public XPlaneConnector(string ip, int port)
    {
        xplane = new IPEndPoint(IPAddress.Parse(ip), port);
    }

    public void Subscribe(DataRefElement element, int frequency, Action<DataRefElement, float> onChange)
    {
        Send(Register(element, frequency, onChange));
    }

    public async Task SubscribeAsync(DataRefElement element, int frequency, Action<DataRefElement, float> onChange)
    {
        var bytes = Register(element, frequency, onChange);
        await client.SendAsync(bytes, bytes.Length, xplane);
    }

    private byte[] Register(DataRefElement element, int frequency, Action<DataRefElement, float> onChange)
    {
        element.Frequency = frequency;
        element.OnValueChange += (sender, value) => onChange(sender, value);
        subscriptions[element.Id] = element;
        return Rref(element);
    }

    /// <summary>
    /// Frequency 0 ends every subscription of this path.
    /// </summary>
    public void Unsubscribe(string dataref)
    {
        foreach (var element in subscriptions.Values.Where(e => e.DataRef == dataref))
        {
            subscriptions.TryRemove(element.Id, out _);
            element.Frequency = 0;
            Send(Rref(element));
        }
    }

    private static byte[] Rref(DataRefElement element)
    {
        var datagram = new XPDatagram();
        datagram.Add("RREF");
        datagram.Add(element.Frequency);
        datagram.Add(element.Id);
        datagram.Add(element.DataRef);
        datagram.FillTo(413);
        return datagram.Get();
    }

    public void SendCommand(XPlaneCommand command)
    {
        Send(Cmnd(command));
    }

    public async Task SendCommandAsync(XPlaneCommand command)
    {
        var bytes = Cmnd(command);
        await client.SendAsync(bytes, bytes.Length, xplane);
    }

    private static byte[] Cmnd(XPlaneCommand command)
    {
        var datagram = new XPDatagram();
        datagram.Add("CMND");
        datagram.Add(command.Command);
        return datagram.Get();
    }

    public async Task SetDataRefValueAsync(DataRefElement element, float value)
    {
        var datagram = new XPDatagram();
        datagram.Add("DREF");
        datagram.Add(value);
        datagram.Add(element.DataRef);
        datagram.FillTo(509);
        await client.SendAsync(datagram.Get(), datagram.Len, xplane);
    }

    /// <summary>
    /// Moves the user's aircraft (index 0): "VEHX\0", int index, double latitude, longitude and
    /// elevation (metres above sea level), float heading (psi), pitch (theta) and roll (phi).
    /// </summary>
    public void SendVehx(double latitude, double longitude, double elevation, float psi, float theta, float phi)
    {
        var datagram = new XPDatagram();
        datagram.Add("VEHX");
        datagram.Add(0);
        foreach (var value in new[] { latitude, longitude, elevation })
        {
            var bytes = new byte[8];
            BinaryPrimitives.WriteDoubleLittleEndian(bytes, value);
            datagram.Bytes.AddRange(bytes);
        }
        datagram.Add(psi);
        datagram.Add(theta);
        datagram.Add(phi);
        Send(datagram.Get());
    }

    private void Send(byte[] bytes)
    {
        client.Send(bytes, bytes.Length, xplane);
    }

    /// <summary>
    /// Starts reading the replies; sends and subscriptions work without it.
    /// </summary>
    public void Start()
    {
        if (receiver != null)
        {
            return;
        }
        var tokenSource = new CancellationTokenSource();
        receiver = new CommandTask(tokenSource, Task.Run(() => Receive(tokenSource.Token)));
    }

    public void Stop(int timeout)
    {
        receiver?.StopAsync().Wait(timeout);
        receiver = null;
    }

    public void Dispose()
    {
        Stop(5000);
        client.Dispose();
    }

    private async Task Receive(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            try
            {
                using var quiet = CancellationTokenSource.CreateLinkedTokenSource(token);
                quiet.CancelAfter(5000);
                Parse((await client.ReceiveAsync(quiet.Token)).Buffer);
            }
            catch (OperationCanceledException)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                // Nothing for 5 s: X-Plane was not running yet or has restarted, and it keeps no
                // subscriptions across a start, so they are asked for again.
                foreach (var element in subscriptions.Values)
                {
                    Send(Rref(element));
                }
            }
            catch (Exception)
            {
                // Windows reports an earlier send to a closed port on the next receive; a listener
                // that fails on one value must not end the reading of the next.
            }
        }
    }

    /// <summary>
    /// "RREF" and one byte, then (int index, float value) pairs; unknown indexes are ignored.
    /// </summary>
    private void Parse(byte[] data)
    {
        if (data.Length < 5 || Encoding.ASCII.GetString(data, 0, 4) != "RREF")
        {
            return;
        }
        for (var i = 5; i + 8 <= data.Length; i += 8)
        {
            var id = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(i));
            var value = BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(i + 4));
            if (subscriptions.TryGetValue(id, out var element))
            {
                element.Update(id, value);
            }
        }
    }
}
