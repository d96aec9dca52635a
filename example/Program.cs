using System;
using System.Threading;
using ScaleMonitor;

// Does what a COM client does: example PORT COUNT prints the weight once a second, COUNT times.
IScale Scale = new Scale();
Scale.COMPort = args[0];
Scale.Start();
for (int i = 0; i < int.Parse(args[1]); i++)
{
    Thread.Sleep(1000);
    Console.WriteLine(Scale.GetWeight());
}
Scale.Stop();
