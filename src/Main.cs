/*
 * Bridges print requests to the OPOS printer and holds a few helpers. Start builds a fresh
 * OPOSPrinter for each call and returns its result string. writeAnswer sends a GET to the stored
 * Url with the given query and logs the reply, and GetValue pulls one value out of a key=value
 * list.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Printer_Driver
{
    public class Main
    {
        private string ProgVersion = "1.2";

        private string Answer = "";
        private string Url = "";
       

        internal string Start(string prms)
        {

                try
                {
                    OPOSPrinter SerialPrint = new OPOSPrinter();

                    // Passes a fixed logical device name, one copy and a 1000 ms claim timeout;
                    // Print reports device errors as strings, and this catch turns anything thrown
                    // into the same "error = " form.
                    Answer = SerialPrint.Print(prms, "IBM",1,1000);

                    return Answer;

                }
                catch (Exception ex)
                {
                    Console.WriteLine("error = " + ex.Message);
                    return "error = " + ex.Message;
                }
        }


        internal void WriteTimeInVersionFile()
        {

            DateTime dt = DateTime.Now;


            string path = "C:\\RALSADEX_TMP\\ScaleMERAV2EXE\\vers" + ProgVersion + ".txt";
            // The true argument appends, so each call adds one timestamp line and the file is
            // created on first use.
            using (StreamWriter outputFile = new StreamWriter(path, true))
            {

                outputFile.WriteLine(dt.ToString("dd/MM/yyyy HH:mm:ss"));
            }
        }

        private string Unescape(string value)
        {
            return HttpUtility.UrlDecode(value, System.Text.Encoding.Default);
        }

        internal void writeAnswer(string prms)
        {

            Console.WriteLine("writeAnswer prms=  " + prms);

            // Blocks on .Result; GetAsync buffers the body by default, so it can still be read
            // here after the client in GetResponseAsync is disposed.
            var result = GetResponseAsync(prms).Result;
            if (result.IsSuccessStatusCode)
            {
                Console.WriteLine("success in writeAnswer. response=" + result.Content.ReadAsStringAsync().Result);
            }
            else
            {
                Console.WriteLine("failed in writeAnswer.  response=" + result.Content.ReadAsStringAsync().Result);
            }
        }

        private async Task<HttpResponseMessage> GetResponseAsync(string prms)
        {
            using (var client = new HttpClient())
            {
                Console.WriteLine("GetResponseAsync Url=  " + Url);
                var uriBuilder = new UriBuilder(Url);

                uriBuilder.Query = prms;

                var response = await client.GetAsync(uriBuilder.Uri);
                Console.WriteLine("uriBuilder.Query=  " + uriBuilder.Query);
                return response;
            }
        }

        /// <summary>
        /// Pieces without '=' or with several are skipped, and the last match wins: "a=1; b=2;a=3"
        /// with key "a" gives "3", and no match gives "".
        /// </summary>
        private string GetValue(string input, string key, char c = ';')
        {
            string res = "";
            var items = input.Split(c).ToList();
            items.ForEach(pair =>
            {
                var keyValues = pair.Split('=');
                if (keyValues.Length == 2 && keyValues[0].Trim() == key)
                {
                    res = keyValues[1].Trim();
                }
            });
            return res;
        }
    }

    }
