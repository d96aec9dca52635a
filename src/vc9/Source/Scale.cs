/*
 * Reads weights from a scale over a serial port and exposes the latest value to COM callers. Each
 * public member forwards to the first Scale constructed, so all instances share one port, port
 * name and weight. Set COMPort before Start, which opens the port; the data handler then updates
 * Weight until Stop closes it.
 */
using System;
using System.IO.Ports;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ScaleMonitor
{
    [Guid("FAEA255E-5BE4-41ad-A8F8-4A99CB66AB48"), ComVisible(true)]
    public class Scale : IScale
    {
        private SerialPort SerialPort;
        private string _COMPort;
        private double Weight;

        public Scale()
        {
            if (CurrentScale == null)
            {
                CurrentScale = this;
            }
        }

        /// <summary>
        /// Set only by the first constructor call and never replaced, so later instances act as
        /// proxies to it.
        /// </summary>
        private static Scale CurrentScale;
        public string COMPort
        {
            get
            {
                return CurrentScale._COMPort;
            }
            set
            {
                CurrentScale._COMPort = value;
            }
        }

        public double InnerGetWeight()
        {
            return Weight;
        }

        public double GetWeight()
        {
            return CurrentScale.InnerGetWeight();
        }

        public void InnerStart()
        {
            if ((SerialPort != null) && SerialPort.IsOpen)
            {
                SerialPort.Close();
            }
            // Opening throws if _COMPort is null or names an unavailable port; an already open
            // port is closed first.
            SerialPort = new SerialPort(_COMPort, 9600, Parity.Even, 8, StopBits.One);
            SerialPort.Open();
            SerialPort.DataReceived += SerialPort_DataReceived;
        }

        public void Start()
        {
            CurrentScale.InnerStart();
        }

        private string ReadedString;
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Text arrives in arbitrary chunks, so it accumulates here until a full line ending is
            // seen.
            ReadedString += SerialPort.ReadExisting();

            int i = ReadedString.LastIndexOf("\r\n");
            if (i != -1)
            {
                // Keeps text up to the last CRLF, dropping any partial line after it.
                ReadedString = ReadedString.Substring(0, i + 2);
                // A "@C" marker anywhere in the complete lines resets the weight to zero.
                if (ReadedString.LastIndexOf("@C\r")!=-1)
                {
                    Weight = 0;
                    ReadedString = null;
                }
                else
                {
                    i = ReadedString.LastIndexOf("@B\r");
                    if (i!=-1)
                    {
                        // i+2 points at the marker's carriage return, which Trim removes along
                        // with the line ending: "@B\r 12.5\r\n" becomes "12.5".
                        ReadedString = ReadedString.Substring(i+2).Trim();
                        // A fixed culture keeps '.' as the decimal separator whatever the
                        // machine's settings; a failed parse leaves Weight at 0.
                        double.TryParse(ReadedString, NumberStyles.Number, new CultureInfo(1033), out Weight);
                        ReadedString = null;
                    }
                }
            }
        }

        public void InnerStop()
        {
            if ((SerialPort != null) && SerialPort.IsOpen)
            {
                SerialPort.Close();
            }
        }

        public void Stop()
        {
            CurrentScale.InnerStop();
        }
    }
}
