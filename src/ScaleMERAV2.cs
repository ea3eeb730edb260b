/*
 * Reads one reply from a serial scale: opens "COM" plus the given port number with fixed line
 * settings, sends the command and returns the first data that arrives.
 */
namespace Printer_Driver
{
    public class ScaleMERAV2
    {

        internal string ReadScaleData(string portName, string command)
        {
            var temp = "";
            using (System.IO.Ports.SerialPort _serialPort = new System.IO.Ports.SerialPort("COM" + portName))
            {
                _serialPort.BaudRate = 9600;
                _serialPort.Parity = System.IO.Ports.Parity.None;
                _serialPort.DataBits = 8;
                _serialPort.StopBits = System.IO.Ports.StopBits.One;
                _serialPort.Handshake = System.IO.Ports.Handshake.None;

                var ll = 0;
                var t = "";
                _serialPort.Open();
                _serialPort.Write(command);
                // Busy-polls until something arrives or the counter passes its limit; a reply
                // split across reads returns only its first part, and silence yields "".
                while (ll <= 1000000000 && t == "")
                {
                    ll++;
                    t = _serialPort.ReadExisting();
                }
                temp = t;
                _serialPort.Close();
            }

            return temp;
        }
    }
}
