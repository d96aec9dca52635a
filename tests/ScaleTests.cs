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

    private void Send(string Frame)
    {
        ScaleEnd.Write(Encoding.ASCII.GetBytes(Frame));
        ScaleEnd.Flush();
    }

    private static void Expect(IScale Scale, double Weight)
    {
        SpinWait.SpinUntil(() => Scale.GetWeight() == Weight, 5000);
        Assert.Equal(Weight, Scale.GetWeight());
    }

    [Fact]
    public void ReadsWeightsUntilStopped()
    {
        IScale Scale = new Scale();
        Scale.COMPort = Port;
        Scale.Start();
        Send("@B\r12.5\r\n");
        Expect(Scale, 12.5);
        Send("@B\r1,23");
        Thread.Sleep(300);
        Send("4.5\r\n");
        Expect(Scale, 1234.5);
        Assert.Equal(1234.5, new Scale().GetWeight());
        Send("@C\r\n");
        Expect(Scale, 0);
        Scale.Stop();
        Send("@B\r9\r\n");
        Thread.Sleep(1000);
        Assert.Equal(0, Scale.GetWeight());
    }

    [Fact]
    public void StartOnMissingPortThrows()
    {
        IScale Scale = new Scale();
        Scale.COMPort = Port + ".missing";
        Assert.Throws<UnauthorizedAccessException>(() => Scale.Start());
    }
}
