/*
 * Starts the built Printer_Driver.exe under mono as a separate process and gives it a temp file as
 * paper. The test then talks to it over HTTP on port 4292: a status check, URL-escaped print
 * bodies including Hebrew text, an empty body and an unknown path. Finally it reads the paper to
 * confirm that the mark tag became the escape sequence expected for a non-SNBC printer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Printer_Driver.Tests
{
    // Started beside the printer tests' environment, the service would inherit it.
    [Collection("printer environment")]
    public class ServiceTests
    {
        private const string Url = "http://localhost:4292";

        private static async Task<string> Post(HttpClient client, string text)
        {
            var answer = await client.PostAsync(Url + "/print", new StringContent(Uri.EscapeDataString(text)));
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            return await answer.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task ServiceStartsAndAnswersStatusPrintsAndUnknownPaths()
        {
            // Maps the test output folder to the service's own output under src, which only
            // matches forward-slash paths.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace("/tests/bin/", "/src/bin/"), "Printer_Driver.exe");
            var paper = Path.GetTempFileName();
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Path.GetDirectoryName(exe), "libuser32.so");
            // Set only on the child process, so this process's environment stays untouched.
            start.EnvironmentVariables["OPOS_PRINTER_PAPER"] = paper;

            using (var service = Process.Start(start))
            using (var client = new HttpClient())
            {
                try
                {
                    // Reading the first stdout line blocks until the service announces it is
                    // listening, so the requests don't race its startup.
                    Assert.Equal("Listening on http://localhost:4292...", service.StandardOutput.ReadLine());
                    Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(Url + "/status")).StatusCode);
                    Assert.Equal("SUCCESS", await Post(client, "Total <V>12.50"));
                    Assert.Equal("SUCCESS", await Post(client, "שלום <V>+1"));
                    // An empty body still gets 200 OK, as Post asserts, and the answer word
                    // carries the result.
                    Assert.Equal("NO_PRINTABLE_CONTENT_FOUND", await Post(client, ""));
                    Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(Url + "/print/x")).StatusCode);

                    var printed = File.ReadAllText(paper);
                    Assert.Contains("Total \u001B|2uC\u001B|bC12.50", printed);
                    Assert.Contains("שלום \u001B|2uC\u001B|bC+1", printed);
                }
                finally
                {
                    // Runs even when an assertion fails, so the service doesn't keep holding port
                    // 4292 for later runs.
                    if (!service.HasExited)
                        service.Kill();
                    File.Delete(paper);
                }
            }
        }
    }
}
