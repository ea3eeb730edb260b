/*
 * Runs a local HTTP service that hides its console unless SwDebug is "1", then serves one request
 * at a time in an endless loop. Bodies sent to /print are read whole, URL-decoded as UTF-8 and
 * passed to HandleRequest. HandleRequest prints through Main.Start and writes the result string as
 * the reply. /status just answers 200, and any other path gets 404. Each response is closed before
 * the next GetContext, so a slow print or a debug pause holds up later callers.
 */
using System;
using System.Configuration;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;

namespace Printer_Driver
{
    class Program
    {

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetConsoleWindow();
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        static void Main()
        {
            string swDebug = ConfigurationManager.AppSettings["SwDebug"];
            if (swDebug != "1")
            {
                var handle = GetConsoleWindow();

                // Hide
                ShowWindow(handle, 0);
            }

            string address = "http://localhost:4292";

            var listener = new HttpListener();
            // Paths are matched exactly below, so "/print/" with a trailing slash passes the
            // prefix but falls to 404.
            listener.Prefixes.Add(address + "/print/");
            listener.Prefixes.Add(address + "/status/");
            listener.Start();
            Console.WriteLine("Listening on " + address + "...");

            while (true)
            {
                var context = listener.GetContext(); // wait for request
                var request = context.Request;
                var response = context.Response;

                // The wildcard origin lets browser pages from any site read the reply.
                response.AddHeader("Access-Control-Allow-Origin", "*"); // Must set headers before writing to the response
                if (request.Url.AbsolutePath.Equals("/print", StringComparison.OrdinalIgnoreCase))
                {
                    var htmlContent = new System.IO.StreamReader(request.InputStream).ReadToEnd();
                    // UrlDecode turns '+' into a space and %XX sequences into UTF-8 text before
                    // printing.
                    htmlContent = HttpUtility.UrlDecode(htmlContent, Encoding.UTF8);
                    response.StatusCode = (int)HttpStatusCode.OK;
                    HandleRequest(response, htmlContent);  // do the work and send response
                }
                else if (request.Url.AbsolutePath.Equals("/status", StringComparison.OrdinalIgnoreCase))
                {
                    response.StatusCode = (int)HttpStatusCode.OK;
                }
                else // 404!
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                }

                // Closing sends the reply, with an empty body for /status and for 404.
                response.Close();
            }
        }

        /// <summary>
        /// Reads the body with the request's declared encoding and disposes the reader afterwards.
        /// </summary>
        private static string ExtractFromBody(HttpListenerRequest request)
        {
            using (var inputStream = new System.IO.StreamReader(request.InputStream, request.ContentEncoding))
            {
                return inputStream.ReadToEnd();
            }
        }

        private static void HandleRequest(HttpListenerResponse response, string htmlContent)
        {
            var ResultCodeExtended = ErrorMessage.SUCCESS.ToString();
            //sw for debug
            string swDebug = ConfigurationManager.AppSettings["SwDebug"];
            Main MM = new Main(); 

            try
            {
                Console.WriteLine("htmlContent.Length=" + htmlContent.Length.ToString());


                // An empty body skips the printer entirely and replies with
                // NO_PRINTABLE_CONTENT_FOUND.
                if (string.IsNullOrEmpty(htmlContent))
                    ResultCodeExtended=ErrorMessage.NO_PRINTABLE_CONTENT_FOUND.ToString();
                else
                {
                    Console.WriteLine("htmlContent=" + htmlContent + Environment.NewLine + "SwDebug=" + swDebug);

                    ResultCodeExtended = MM.Start(htmlContent);
                }
                
            }
            catch (Exception ex)
            {

                ResultCodeExtended = "error = " + ex.Message;
                Console.WriteLine("error = " + ex.Message);
            }

            if (swDebug == "1")// for debug mode
            {
                Console.WriteLine("press enter to close the program");
                // Waits for console input before replying, so in debug mode the client gets no
                // answer until Enter is pressed.
                Console.Read();
            }


            byte[] buffer = Encoding.UTF8.GetBytes(ResultCodeExtended);
            // The length counts UTF-8 bytes, not characters, so non-ASCII text in the result is
            // sized correctly.
            response.ContentLength64 = buffer.Length;
            response.OutputStream.Write(buffer, 0, buffer.Length); // send response
        }

    }
}
