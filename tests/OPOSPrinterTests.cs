/*
 * Exercises OPOSPrinter.Print against the POS printer control, which writes into the file named by
 * OPOS_PRINTER_PAPER and reports OPOS_PRINTER_DESCRIPTION as its device description. Each test
 * sets both variables through Print. It then either reads the paper file back to check ordering
 * and escape sequences, or compares the answer word returned for a fault.
 */
using System;
using System.IO;
using Xunit;

namespace Printer_Driver.Tests
{
    // The stand-in printer reads its paper and description from the environment, so these share one collection.
    [Collection("printer environment")]
    public class OPOSPrinterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temp folder, which
        /// Dispose deletes along with its contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public OPOSPrinterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Cleared so that a later test doesn't inherit this test's paper or description.
            Environment.SetEnvironmentVariable("OPOS_PRINTER_PAPER", null);
            Environment.SetEnvironmentVariable("OPOS_PRINTER_DESCRIPTION", null);
            Directory.Delete(folder, true);
        }

        private string Print(string data, string paper, string description = null)
        {
            Environment.SetEnvironmentVariable("OPOS_PRINTER_PAPER", paper);
            Environment.SetEnvironmentVariable("OPOS_PRINTER_DESCRIPTION", description);
            return new OPOSPrinter().Print(data, "IBM", 1, 1000);
        }

        [Fact]
        public void BarcodeReceiptPrintsTextBeforeBarcodeThenTextAfter()
        {
            var paper = Path.Combine(folder, "paper.txt");

            Assert.Equal("SUCCESS", Print("Total 12.50<BARCODE>4006381333931</BARCODE>Thank you", paper));

            var printed = File.ReadAllText(paper);
            var before = printed.IndexOf("Total 12.50");
            var barcode = printed.IndexOf("4006381333931");
            var after = printed.IndexOf("Thank you");
            Assert.True(before >= 0 && before < barcode && barcode < after, printed);
        }

        [Fact]
        public void MarkBecomesReverseVideoOnSnbcAndUnderlinedBoldElsewhere()
        {
            var snbc = Path.Combine(folder, "snbc.txt");
            var other = Path.Combine(folder, "other.txt");

            Assert.Equal("SUCCESS", Print("a<V>b", snbc, "The Device Of SNBC POS Printer"));
            Assert.Equal("SUCCESS", Print("a<V>b", other, "IBM 4610 Single Station Point of Sale Printer"));

            Assert.Contains("a\u001B|rvCb", File.ReadAllText(snbc));
            Assert.Contains("a\u001B|2uC\u001B|bCb", File.ReadAllText(other));
        }

        [Fact]
        public void PrinterFaultsAnswerTheirErrorWords()
        {
            // With no paper set, creating the control throws a COMException.
            Assert.Equal("PRINTER_CONNECTION_ERROR", Print("x", null));
            // The missing subfolder makes ClaimDevice answer 112. Using the folder itself as
            // paper, on the next line, claims but can't be appended to, which gives 114.
            Assert.Equal("PRINTER_CABLE_IS_DISCONNECTED_OR_THERE_IS_NO_POWER", Print("x", Path.Combine(folder, "missing", "paper.txt")));
            Assert.Equal("COVER_IS_OPEN_OR_THE_PRINTER_IS_OUT_OF_PAPER", Print("x", folder));

            // A receipt that fails midway still gives the printer back for the next one.
            var paper = Path.Combine(folder, "paper.txt");
            Assert.StartsWith("error = ", Print("x<BARCODE>1", paper));
            // The control allows one claim per process, so this print would get 112 if the failed
            // receipt had kept its claim.
            Assert.Equal("SUCCESS", Print("x", paper));
        }
    }
}
