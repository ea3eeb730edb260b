// Stand-in for the OPOS POS printer control object (a device's COM control, not to be had here).
// It prints into the text file that OPOS_PRINTER_PAPER names; OPOS_PRINTER_DESCRIPTION is its DeviceDescription.
// Result codes: 0 success, 103 not claimed, 112 printer off or unplugged or claimed by another, 114 paper can't be written.
// As with a real device, one claim is held at a time across the process until it is released.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace POS.Devices
{
    public class OPOSPOSPrinterClass
    {
        private static OPOSPOSPrinterClass claimant;
        private readonly string paper;

        public OPOSPOSPrinterClass()
        {
            paper = Environment.GetEnvironmentVariable("OPOS_PRINTER_PAPER");
            if (string.IsNullOrEmpty(paper))
                throw new COMException("No OPOS POS printer control is installed");
            DeviceDescription = Environment.GetEnvironmentVariable("OPOS_PRINTER_DESCRIPTION") ?? "OPOS POS printer stand-in (text file)";
        }

        public string DeviceDescription { get; private set; }
        public int State { get; private set; } = 1; // OPOS_S_CLOSED
        public bool Claimed { get { return claimant == this; } }
        public bool DeviceEnabled { get; set; }
        public int ResultCode { get; private set; }
        public int CharacterSet { get; set; } = 255;
        public string CharacterSetList { get; } = "255,867";

        public int Open(string deviceName)
        {
            State = 2; // OPOS_S_IDLE
            return ResultCode = 0;
        }

        public int Close()
        {
            State = 1;
            return ResultCode = 0;
        }

        public int ClaimDevice(int timeout)
        {
            if (claimant == null && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(paper))))
                claimant = this;
            return ResultCode = Claimed ? 0 : 112;
        }

        public int ReleaseDevice()
        {
            if (Claimed)
                claimant = null;
            return ResultCode = 0;
        }

        public int SetBitmap(int bitmapNumber, int station, string fileName, int width, int alignment)
        {
            return ResultCode = 0;
        }

        public int PrintImmediate(int station, string data)
        {
            if (!Claimed)
                return ResultCode = 103;
            try
            {
                File.AppendAllText(paper, data);
                return ResultCode = 0;
            }
            catch (Exception)
            {
                return ResultCode = 114;
            }
        }

        public int PrintBarCode(int station, string data, int symbology, int height, int width, int alignment, int textPosition)
        {
            return PrintImmediate(station, Environment.NewLine + data + Environment.NewLine);
        }
    }
}
