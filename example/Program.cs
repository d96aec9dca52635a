using System;
using System.Threading;
using ScaleMonitor;

// Does what a COM client does: example PORT COUNT prints the weight once a second, COUNT times.
IScale scale = new Scale();
scale.COMPort = args[0];
scale.Start();
// COUNT is reparsed every pass; non-numeric input throws before any output.
for (int i = 0; i < int.Parse(args[1]); i++)
{
    Thread.Sleep(1000);
    Console.WriteLine(scale.GetWeight());
}
scale.Stop();
