/*
 * COM-visible contract for a serial scale: set the port name, start and stop reading, and get the
 * weight.
 */
using System.Runtime.InteropServices;

namespace ScaleMonitor
{
    [Guid("7BE7F636-D972-417b-8602-83FB2B1DA91C"), ComVisible(true)]
    public interface IScale
    {
        string COMPort { get; set; }
        void Start();
        void Stop();
        double GetWeight();
    }
}
