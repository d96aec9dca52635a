/*
 * Exercises Scale against a simulated scale: the constructor has socat link two pseudo-terminals,
 * Scale opens one path, and tests write ASCII frames into the other. Expect polls GetWeight for up
 * to five seconds before asserting, since readings arrive asynchronously. Dispose closes the
 * writer and kills socat.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using ScaleMonitor;
using Xunit;

public class ScaleTests : IDisposable
{
    private string Port = Path.GetTempPath() + "ScaleMonitorTest";
    private Process Socat;
    private FileStream ScaleEnd;

    public ScaleTests()
    {
        // Removing a stale link makes the wait below block until this run's socat has created it.
        File.Delete(Port + ".scale");
        Socat = Process.Start("socat", $"pty,rawer,link={Port} pty,rawer,link={Port}.scale");
        SpinWait.SpinUntil(() => File.Exists(Port + ".scale"), 5000);
        ScaleEnd = new FileStream(Port + ".scale", FileMode.Open, FileAccess.Write);
    }

    public void Dispose()
    {
        ScaleEnd.Dispose();
        Socat.Kill();
    }

    private void Send(string frame)
    {
        ScaleEnd.Write(Encoding.ASCII.GetBytes(frame));
        ScaleEnd.Flush();
    }

    private static void Expect(IScale scale, double weight)
    {
        SpinWait.SpinUntil(() => scale.GetWeight() == weight, 5000);
        Assert.Equal(weight, scale.GetWeight());
    }

    [Fact]
    public void ReadsWeightsUntilStopped()
    {
        IScale scale = new Scale();
        scale.COMPort = Port;
        scale.Start();
        Send("@B\r12.5\r\n");
        Expect(scale, 12.5);
        // One frame is split across two writes with a pause, and the comma is expected to be
        // dropped, giving 1234.5.
        Send("@B\r1,23");
        Thread.Sleep(300);
        Send("4.5\r\n");
        Expect(scale, 1234.5);
        // A fresh, unstarted instance is expected to report the same reading.
        Assert.Equal(1234.5, new Scale().GetWeight());
        Send("@C\r\n");
        Expect(scale, 0);
        scale.Stop();
        Send("@B\r9\r\n");
        // Leaves time for a frame to be read after Stop, so the check shows the weight stayed 0.
        Thread.Sleep(1000);
        Assert.Equal(0, scale.GetWeight());
    }

    [Fact]
    public void StartOnMissingPortThrows()
    {
        IScale scale = new Scale();
        scale.COMPort = Port + ".missing";
        Assert.Throws<UnauthorizedAccessException>(() => scale.Start());
    }
}
