// Stand-in for the factory's IMS web service: a small HTTP server on this machine that answers FormMain's
// three lookups from its own data file, data.json: 200 OK with the matching rows, 404 Not Found when none match.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Ims
{
    public class ImsServer
    {
        // Path, table of data.json, query key, the field it is matched against
        static readonly string[][] Routes =
        {
            new[] { "/shopfloor/gift/", "gifts", "GiftId", "GiftId" },
            new[] { "/shopfloor/productsn/", "serials", "serialnumber", "SerialNumber" },
            new[] { "/shopfloor/products/", "products", "sku_code", "SkuCode" },
        };
        readonly HttpListener listener = new HttpListener();
        readonly JObject data;

        public ImsServer(string baseUrl, string dataFile)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
            listener.Prefixes.Add(baseUrl.TrimEnd('/') + "/");
        }

        // Start
        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    Answer(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
        }

        // Answer
        void Answer(HttpListenerContext context)
        {
            string[] route = Routes.FirstOrDefault(r => r[0] == context.Request.Url.AbsolutePath);
            JArray results = new JArray();
            if (route != null)
            {
                foreach (JObject row in data[route[1]].Where(row => (string)row[route[3]] == context.Request.QueryString[route[2]]))
                {
                    JObject result = (JObject)row.DeepClone();
                    result.Remove(route[3]);
                    results.Add(result);
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(new JObject(new JProperty("results", results)).ToString());
            context.Response.StatusCode = results.Count > 0 ? 200 : 404;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        // Main
        static void Main(string[] args)
        {
            string baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:8085";
            new ImsServer(baseUrl, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")).Start();
            Console.WriteLine("IMS stand-in listening on " + baseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
