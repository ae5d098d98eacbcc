/*
 * Runs a serial handler over a pseudo-terminal pair made by socat, so real port reads and writes
 * happen without hardware. The test writes raw text on the Panel end and waits for what the
 * handler passes to ProcessMessage. In the other direction it reads, line by line, what the
 * handler sends. Each test opens the handler's port before any traffic and closes it at the end,
 * and disposing the pair kills socat and deletes its folder.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using Xunit;

namespace RenneRia.Tests;

public class BaseSerialHandlerTests
{
    /// <summary>
    /// Queues each message so the test can wait for lines that the handler reads on another thread.
    /// A message of "boom" throws instead, which lets one test check that a failing line does not
    /// end the reading.
    /// </summary>
    private class Handler(string portName) : BaseSerialHandler(portName)
    {
        public readonly BlockingCollection<string> Lines = new();

        protected override void ProcessMessage(string message)
        {
            if (message == "boom") throw new InvalidOperationException(message);
            Lines.Add(message);
        }

        /// <summary>
        /// Waits up to 5 s and returns a marker instead of throwing, so a line that never arrives
        /// shows up as a failed equality against "(nothing)".
        /// </summary>
        public string Next() => Lines.TryTake(out var line, 5000) ? line : "(nothing)";
    }

    /// <summary>A socat pseudo-terminal pair: Program for the handler, Panel for the test.</summary>
    private sealed class PtyPair : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("pty").FullName;
        private readonly Process _socat;
        public string Program => Path.Combine(_dir, "A");
        public SerialPort Panel { get; }

        public PtyPair()
        {
            // Links two raw pseudo-terminals with echo off. A and B are symlinks that appear in
            // the temp folder only once socat is ready, which is why the loop below polls for
            // both, for up to 5 s.
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={Program} pty,raw,echo=0,link={_dir}/B");
            var deadline = DateTime.Now.AddSeconds(5);
            while (!(File.Exists(Program) && File.Exists(_dir + "/B")) && DateTime.Now < deadline) Thread.Sleep(20);
            Panel = new SerialPort(_dir + "/B") { NewLine = "\n", ReadTimeout = 5000 };
            // If the open fails, socat is killed before rethrowing, because Dispose never runs on
            // an object whose constructor threw.
            try { Panel.Open(); }
            catch { _socat.Kill(); throw; }
        }

        public void Dispose()
        {
            Panel.Dispose();
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }
    }

    [Fact]
    public void EachLineFromThePanelReachesProcessMessage()
    {
        using var pty = new PtyPair();
        // The handler is built with no port name and is then moved onto the pty by
        // ReinitializePort, which is the path this test covers.
        var handler = new Handler("");
        handler.ReinitializePort(pty.Program);
        // The first line ends in CRLF and the second in LF. Both come back without line endings,
        // so a trailing carriage return is dropped before ProcessMessage.
        pty.Panel.Write("{\"ButtonName\":\"NAV\",\"ButtonState\":\"On\"}\r\n{\"Direction\":\"Up\"}\n");

        Assert.Equal("{\"ButtonName\":\"NAV\",\"ButtonState\":\"On\"}", handler.Next());
        Assert.Equal("{\"Direction\":\"Up\"}", handler.Next());
        handler.ClosePort();
    }

    [Fact]
    public void SendsWriteOneLineEach()
    {
        using var pty = new PtyPair();
        var handler = new Handler(pty.Program);
        handler.OpenPort();
        // An object goes out as its JSON and a float as a plain number. The second argument (HBM,
        // TRW) does not appear in the line written.
        handler.SendToPort(new { ButtonState = "Off" }, "HBM");
        handler.SendToPort(850.5f, "TRW");
        handler.SendCommandToPort("Acquire");

        Assert.Equal("{\"ButtonState\":\"Off\"}", pty.Panel.ReadLine());
        Assert.Equal("850.5", pty.Panel.ReadLine());
        Assert.Equal("Acquire", pty.Panel.ReadLine());
        handler.ClosePort();
    }

    [Fact]
    public void ALineTheHandlerFailsOnDoesNotStopTheNext()
    {
        using var pty = new PtyPair();
        var handler = new Handler(pty.Program);
        handler.OpenPort();
        // "boom" makes ProcessMessage throw; the next line must still be queued.
        pty.Panel.Write("boom\n{\"Status\":1}\n");

        Assert.Equal("{\"Status\":1}", handler.Next());
        handler.ClosePort();
    }

    [Fact]
    public void WithNoPortOpenSendingAndClosingDoNothing()
    {
        // No port name and nothing open: every call must return without throwing, and the test
        // passes only by not failing.
        var handler = new Handler("");
        handler.ClosePort();
        handler.OpenPort();
        handler.ReinitializePort("/nonexistent/tty");
        handler.SendToPort(new { value = 0 }, "CMP");
        handler.SendCommandToPort("Acquire");
        handler.ClosePort();
    }

    [Fact]
    public void MapValueIsLinearAndUnclamped()
    {
        var handler = new Handler("");
        // 0.5 in 0..1 maps to 50 in 0..100. 2 in 0..1 mapped onto the reversed range 100..0 gives
        // 100 + 2·(0−100) = −100, so input outside the range is not clamped.
        Assert.Equal(50f, handler.mapValue(0.5f, 0, 1, 0, 100));
        Assert.Equal(-100f, handler.mapValue(2, 0, 1, 100, 0));
    }
}
