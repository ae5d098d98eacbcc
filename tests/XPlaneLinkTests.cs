/*
 * Plays X-Plane on loopback UDP port 49000 and checks each datagram the program sends: RREF
 * subscriptions and their end at frequency 0, CMND, DREF and VEHX. It also checks that RREF
 * replies sent back reach the right subscribers. Replies go to the endpoint each request came
 * from, because the connector listens on its own socket's local port. The helpers read one
 * datagram with a 5 s limit and split an RREF into frequency, index and path.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RenneRia.DataRef;
using XPlaneConnector;
using Xunit;

namespace RenneRia.Tests;

/// <summary>
/// Every test in this class binds the same port, so they must never run side by side.
/// </summary>
[CollectionDefinition("X-Plane port", DisableParallelization = true)]
public class XPlanePortCollection { }

/// <summary>
/// A socket on 127.0.0.1:49000 plays X-Plane: it reads what the program sends and answers RREF
/// to the sender's port.
/// </summary>
[Collection("X-Plane port")]
public class XPlaneLinkTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the socket is bound anew and closed in Dispose,
    /// and datagrams a test left unread do not reach the next one.
    /// </summary>
    private readonly UdpClient sim = new(new IPEndPoint(IPAddress.Loopback, 49000));

    public void Dispose() => sim.Dispose();

    [Fact]
    public async Task SubscribedValueReachesItsDatarefEventSlot()
    {
        var subscribe = new DatarefSubscribe();
        var requests = await SubscribeAll(subscribe);
        Assert.All(requests, r => Assert.Equal(25, r.Frequency));
        // COM1 and COM2 are listed twice: each position has its own subscription.
        Assert.Equal(requests.Count, requests.Select(r => r.Index).Distinct().Count());

        // Requests are read in send order, so a DatarefType value indexes this list directly; the
        // next test checks that those positions match their paths.
        var paused = requests[CommandBridge.DatarefType.GamePaused];
        var got = new TaskCompletionSource<double>();
        Action<double> listener = value => got.TrySetResult(value);
        CommandBridge.RegisterDatarefEvent(CommandBridge.DatarefType.GamePaused, listener);
        try
        {
            // The reply carries the float 1 for the paused index, and the listener receives it as
            // the double 1.0.
            Answer(paused.From, (paused.Index, 1f));
            Assert.Equal(1.0, await got.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }
        finally
        {
            CommandBridge.UnregisterDatarefEvent(CommandBridge.DatarefType.GamePaused, listener);
            await subscribe.UnSubscribeToDataRefs();
        }
    }

    [Fact]
    public async Task IndexConstantsAreThePositionsOfTheirDatarefs()
    {
        var paths = (await SubscribeAll(new DatarefSubscribe())).Select(r => r.Path).ToList();
        Assert.Equal("sim/cockpit2/gauges/indicators/roll_vacuum_deg_pilot", paths[DataRefLibrary.Roll]);
        Assert.Equal("sim/cockpit2/gauges/indicators/pitch_vacuum_deg_pilot", paths[DataRefLibrary.Pitch]);
        Assert.Equal("sim/cockpit/misc/ah_adjust", paths[DataRefLibrary.AHAdjust]);
        Assert.Equal("sim/operation/failures/rel_vacuum", paths[DataRefLibrary.Vacuum]);
        Assert.Equal("sim/flightmodel/engine/ENGN_running[0]", paths[DataRefLibrary.Engine]);
        Assert.Equal("sim/cockpit2/gauges/indicators/heading_vacuum_deg_mag_pilot", paths[DataRefLibrary.Gyro]);
        Assert.Equal("sim/cockpit/autopilot/heading_mag", paths[DataRefLibrary.Heading]);
        Assert.Equal("sim/cockpit2/gauges/indicators/airspeed_kts_pilot", paths[DataRefPath.Airspeed]);
        Assert.Equal("laminar/c172/knob_TAS", paths[DataRefPath.KnobTAS]);
        Assert.Equal("sim/time/total_flight_time_sec", paths[CommandBridge.DatarefType.GameTimer]);
        Assert.Equal("sim/flightmodel2/misc/has_crashed", paths[CommandBridge.DatarefType.CrashValue]);
        Assert.Equal("sim/time/paused", paths[CommandBridge.DatarefType.GamePaused]);
        Assert.Equal("sim/cockpit/warnings/annunciator_test_pressed", paths[CommandBridge.DatarefType.LED_BUTTON]);
    }

    [Fact]
    public async Task UnsubscribingSendsFrequencyZeroForEachSubscription()
    {
        var subscribe = new DatarefSubscribe();
        var subscribed = await SubscribeAll(subscribe);
        await subscribe.UnSubscribeToDataRefs();
        // One ending is read per subscription. Both lists are sorted before comparing, so the
        // order of the endings need not match the order of the subscriptions.
        var ended = subscribed.Select(_ => ReceiveRref()).ToList();

        Assert.All(ended, r => Assert.Equal(0, r.Frequency));
        Assert.Equal(subscribed.Select(r => (r.Index, r.Path)).Order(), ended.Select(r => (r.Index, r.Path)).Order());
    }

    [Fact]
    public void CommandsManagerSendsTheCmndOfANamedCommand()
    {
        CommandsManager.Instance.SendCommand("PauseOn");
        // The datagram is CMND, a NUL, the command path and a closing NUL; the name PauseOn maps
        // to sim/operation/pause_on.
        Assert.Equal("CMND\0sim/operation/pause_on\0", Encoding.ASCII.GetString(Receive().Data));
    }

    [Fact]
    public void DrefWriteCarriesThePathAndTheValue()
    {
        SetDataRefManager.Instance.SetDataRefValue("ParkingBrake", 0.75f);
        var data = Receive().Data;
        // A DREF is always 509 bytes: "DREF\0" in 5 bytes, the float at offset 5, the NUL-ended
        // path from offset 9, then zero padding.
        Assert.Equal(509, data.Length);
        Assert.Equal("DREF\0", Encoding.ASCII.GetString(data, 0, 5));
        Assert.Equal(0.75f, BitConverter.ToSingle(data, 5));
        Assert.Equal("sim/cockpit2/controls/parking_brake_ratio", Text(data, 9));
    }

    [Fact]
    public void TeleportReachesTheSimulatorAsOneVehxInXPlanesOrder()
    {
        // The teleport is sent through XPC.Instance, which is connected first.
        XPC.Instance.Connect();
        // The callers pass heading, roll, pitch; VEHX carries heading, pitch, roll.
        CommandBridge.SendTeleport(14.496, 120.9935, 23.0, 58.0, 1.5, -2.5);
        var data = Receive().Data;
        // 45 = 5 for "VEHX\0" + 4 for the index + 3 doubles of 8 + 3 floats of 4.
        Assert.Equal(45, data.Length);
        Assert.Equal("VEHX\0", Encoding.ASCII.GetString(data, 0, 5));
        Assert.Equal(0, BitConverter.ToInt32(data, 5));
        Assert.Equal([14.496, 120.9935, 23.0], [BitConverter.ToDouble(data, 9), BitConverter.ToDouble(data, 17), BitConverter.ToDouble(data, 25)]);
        // Arguments 1.5 and −2.5 come out swapped, which gives VEHX's heading, pitch, roll order.
        Assert.Equal([58f, -2.5f, 1.5f], [BitConverter.ToSingle(data, 33), BitConverter.ToSingle(data, 37), BitConverter.ToSingle(data, 41)]);
    }

    [Fact]
    public void OneReplyUpdatesEveryKnownIndexAndSkipsUnknownOnes()
    {
        using var connector = new XPlaneConnector.XPlaneConnector("127.0.0.1", 49000);
        var seen = new ConcurrentDictionary<string, float>();
        using var both = new CountdownEvent(2);
        var altitude = new DataRefElement { DataRef = "sim/flightmodel/misc/h_ind" };
        var heading = new DataRefElement { DataRef = "sim/cockpit/autopilot/heading_mag" };
        foreach (var element in new[] { altitude, heading })
        {
            connector.Subscribe(element, 5, (e, value) => { seen[e.DataRef] = value; both.Signal(); });
        }
        // Both subscriptions leave from the connector's one socket, so one From serves for both;
        // the second request is read only to take it off the socket.
        var from = ReceiveRref().From;
        ReceiveRref();
        connector.Start();

        // Index −7 was never subscribed, so it is skipped without stopping the two pairs after it.
        // The countdown needs both listeners to fire.
        Answer(from, (-7, 9f), (altitude.Id, 1500f), (heading.Id, 270f));
        Assert.True(both.Wait(5000));
        Assert.Equal(1500f, seen[altitude.DataRef]);
        Assert.Equal(270f, seen[heading.DataRef]);
    }

    [Fact]
    public void ReadingOutlivesAFailingListenerAndAQuietSimulator()
    {
        using var connector = new XPlaneConnector.XPlaneConnector("127.0.0.1", 49000);
        var values = new BlockingCollection<float>();
        var heading = new DataRefElement { DataRef = "sim/cockpit/autopilot/heading_mag" };
        connector.Subscribe(heading, 5, (e, value) =>
        {
            values.Add(value);
            if (value < 0) throw new InvalidOperationException("listener failed");
        });
        var from = ReceiveRref().From;
        connector.Start();

        // −1 makes the listener throw; the 90 sent next must still arrive.
        Answer(from, (heading.Id, -1f));
        Answer(from, (heading.Id, 90f));
        Assert.True(values.TryTake(out _, 5000));
        Assert.True(values.TryTake(out float next, 5000));
        Assert.Equal(90f, next);

        // With no reply for a while (X-Plane not yet started, or restarted) the subscription is
        // asked for again.
        var again = sim.ReceiveAsync();
        // 8 s covers the connector's 5 s quiet period before it sends each RREF again, plus some
        // margin.
        Assert.True(again.Wait(8000));
        Assert.Equal("RREF\0", Encoding.ASCII.GetString(again.Result.Buffer, 0, 5));
        // The index sits at offset 9, after "RREF\0" and the frequency.
        Assert.Equal(heading.Id, BitConverter.ToInt32(again.Result.Buffer, 9));
    }

    private async Task<List<(int Frequency, int Index, string Path, IPEndPoint From)>> SubscribeAll(DatarefSubscribe subscribe)
    {
        await subscribe.SubscribeToDataRefs();
        return Enumerable.Range(0, DatarefSubscribe.DatarefCount).Select(_ => ReceiveRref()).ToList();
    }

    private (int Frequency, int Index, string Path, IPEndPoint From) ReceiveRref()
    {
        var (data, from) = Receive();
        Assert.Equal(413, data.Length);
        Assert.Equal("RREF\0", Encoding.ASCII.GetString(data, 0, 5));
        // Layout: "RREF\0" in bytes 0–4, frequency at 5, index at 9, then the NUL-ended path from
        // 13, padded to 413 bytes.
        return (BitConverter.ToInt32(data, 5), BitConverter.ToInt32(data, 9), Text(data, 13), from);
    }

    private (byte[] Data, IPEndPoint From) Receive()
    {
        var received = sim.ReceiveAsync();
        Assert.True(received.Wait(5000), "nothing reached the simulator");
        return (received.Result.Buffer, received.Result.RemoteEndPoint);
    }

    private void Answer(IPEndPoint to, params (int Index, float Value)[] pairs)
    {
        // The connector's reader does not check the fifth byte, so a comma serves there. Pairs
        // follow as an int and a float in BitConverter's byte order.
        var reply = Encoding.ASCII.GetBytes("RREF,")
            .Concat(pairs.SelectMany(p => BitConverter.GetBytes(p.Index).Concat(BitConverter.GetBytes(p.Value))))
            .ToArray();
        sim.Send(reply, reply.Length, to);
    }

    /// <summary>
    /// Reads ASCII from start up to the first NUL; the padding in these datagrams always supplies
    /// one.
    /// </summary>
    private static string Text(byte[] data, int start) =>
        Encoding.ASCII.GetString(data, start, Array.IndexOf(data, (byte)0, start) - start);
}
