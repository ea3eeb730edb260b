/*
 * Drives an OPOS receipt printer for one job. Print creates the device object, then opens, claims
 * and enables it, and adjusts character set and emphasis codes by the reported device description.
 * It prints either the whole text or a text, barcode, text sequence. Once the object exists,
 * finally disables, releases and closes it. Errors inside the try come back as strings, either
 * ErrorMessage names from checkResultCodePrinter or "error = " plus the message. Start makes a new
 * instance per request, so the fields begin from their initializers each time.
 */
using POS.Devices;
using System;

namespace Printer_Driver
{
    public class OPOSPrinter
    {

        OPOSPOSPrinterClass printer = null;
        int station = 2; // PTR_S_RECEIPT
        /// <summary>
        /// Gets the alternate value for one device description and is reset for unknown devices;
        /// only printData applies it, so the non-barcode path prints in whatever set the device
        /// already uses.
        /// </summary>
        int CharacterSet = 255;
        int oposAlign = -2;
        /// <summary>
        /// Cleared for one device description so printData leaves that device's character set
        /// alone; nothing sets it back within an instance.
        /// </summary>
        bool isChangeCharacterSet = true;
        int y = 2;

        public string Print(string data, string PrinterName, int Copies, int Timeout = 1000)
        {
            try
            {
                printer = new OPOSPOSPrinterClass();
            }
            catch (Exception)
            {
                // Returns before the try below, so finally never touches a printer that was never
                // created.
                return ErrorMessage.PRINTER_CONNECTION_ERROR.ToString();
            }

            try
            {
                if (printer.Claimed == false)
                {
                    // Open, ClaimDevice and enabling must happen in this order before any print
                    // call; finally undoes them in reverse.
                    OpenClaimEnable_Click(PrinterName, Timeout);
                }

                Console.WriteLine("printer open state=" + printer.State.ToString());

                printer.SetBitmap(1, station, "", 570, -1);
                if (printer.DeviceDescription == "IBM 4610 Single Station Point of Sale Printer") //IBM printer
                    CharacterSet = 867;
                else if (printer.DeviceDescription == "The Device Of SNBC POS Printer")//SNBC printer 
                {
                    isChangeCharacterSet = false;
                }
                else
                {
                    CharacterSet = 255;
                }

                var ESC = char.ConvertFromUtf32(27);


                var mask = ESC + "|2uC" +
                    ESC + "|bC";

                if (printer.DeviceDescription == "The Device Of SNBC POS Printer")//SNBC printer 
                    mask = ESC + "|rvC";

                // Every "<V>" marker in the text becomes the escape sequence chosen just above.
                data = data.Replace("<V>", mask);

                int curCharacterSet = printer.CharacterSet;
                string curCharacterSetList = printer.CharacterSetList;
                Console.WriteLine("CharacterSet = " + curCharacterSet.ToString());
                Console.WriteLine("CharacterSetList = " + curCharacterSetList);
                Console.WriteLine("printer.DeviceDescription = " + printer.DeviceDescription);
                Console.WriteLine("isChangeCharacterSet = " + (isChangeCharacterSet ? "YES" : "NO"));



                var withBarcodeData = "";
                var withBarWidthData = "";
                var Barcode = "";
                if (data.IndexOf("<BARCODE>") == -1)
                {
                    withBarcodeData = data;
                }
                else
                {
                    // "A<BARCODE>123</BARCODE>B" gives text "A", barcode "123" and text "B".
                    // Without a closing tag the length goes negative, Substring throws and the
                    // catch returns an error string. An empty tag pair leaves Barcode empty, so
                    // the else branch prints the raw data, tags included.
                    withBarcodeData = data.Substring(0, data.IndexOf("<BARCODE>"));
                    Barcode = data.Substring(data.IndexOf("<BARCODE>") + "<BARCODE>".Length,
                        (data.IndexOf("</BARCODE>")) - (data.IndexOf("<BARCODE>") + "<BARCODE>".Length));
                    withBarWidthData = data.Substring(data.IndexOf("</BARCODE>") + "</BARCODE>".Length);
                }

                var ResultCodeExtended = ErrorMessage.SUCCESS.ToString();
                for (int currentCopy = 0; currentCopy < Copies; currentCopy++)
                {
                
                    if (Barcode != "")
                    {
                        withBarcodeData = "\u001B|2B\u001B|N" + withBarcodeData + "\u001B|N";
                        printData(withBarcodeData);
                        // Prints the barcode between the two text parts, using fixed symbology,
                        // height, width, alignment and text-position arguments.
                        printer.PrintBarCode(station, Barcode, 110, 50, 5, oposAlign, -13);
                        withBarWidthData = "\u001B|2B\u001B|N" + withBarWidthData + "\n\u001B|4fP";
                        printData(withBarWidthData);
                    }
                    else
                    {
                        data = "\u001B|2B\u001B|N" + data + "\u001B|4fP\u001B|N";
                        printer.PrintImmediate(station, data);
                    }

                    // ResultCode reflects only the last call; a non-zero code replaces the result,
                    // and a later zero does not reset it.
                    int resultCode = printer.ResultCode;
                Console.WriteLine("resultCode=" + resultCode.ToString());

                if (resultCode != 0)
                ResultCodeExtended = checkResultCodePrinter(resultCode);
            }

            return ResultCodeExtended;
            }
            catch (Exception ex)
            {
                return "error = " + ex.Message;
            }
            finally
            {
                // Runs after success and after a caught exception, so the device is released
                // before the next request's new instance opens it.
                printer.DeviceEnabled = false;
                printer.ReleaseDevice();
                printer.Close();
            }

        }

        private void printData(string data)
        {
            if (isChangeCharacterSet)
                printer.CharacterSet = CharacterSet;
            Console.WriteLine("current CharacterSet = " + printer.CharacterSet.ToString());
            printer.PrintImmediate(station, data);
        }

        private void OpenClaimEnable_Click(string printerName = "IBM", int timeout = 1000)
        {
            printer.Open(printerName);
            printer.ClaimDevice(timeout);
            printer.DeviceEnabled = true;
        }


        /// <summary>
        /// Maps 114 and 103 to specific messages. 101, 102 and any other code give PRINTER_ERROR
        /// and CALL_SUPPORT with the code between, joined by underscores, so 106 yields
        /// PRINTER_ERROR + "_106_" + CALL_SUPPORT.
        /// </summary>
        private string checkResultCodePrinter(int resultCode)
        {
            var err = ErrorMessage.SUCCESS.ToString();
            switch (resultCode)
            {
                case 114:
                    err = ErrorMessage.COVER_IS_OPEN_OR_THE_PRINTER_IS_OUT_OF_PAPER.ToString();
                    break;

                case 103:
                    err = ErrorMessage.PRINTER_CABLE_IS_DISCONNECTED_OR_THERE_IS_NO_POWER.ToString();
                    break;


                default:
                case 101:
                    err = ErrorMessage.PRINTER_ERROR.ToString() + "_" + resultCode.ToString() + "_" + ErrorMessage.CALL_SUPPORT.ToString();
                    break;
                case 102:
                    err = ErrorMessage.PRINTER_ERROR.ToString() + "_" + resultCode.ToString() + "_" + ErrorMessage.CALL_SUPPORT.ToString();
                    break;
            }


            return (err);
        }
    }
}
