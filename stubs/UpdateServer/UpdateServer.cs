// Stand-in for the vendor's update server (the real one can't be had): answers
// GET /productinfo/{product} on 127.0.0.1 with the product's entry from products.json
// (ProductName, Version, ProductInstallUri, ReleaseNotesUri) and 404 for an unknown product.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UpdateServerStub
{
    public sealed class UpdateServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly JArray products;

        public UpdateServer(int port)
        {
            var folder = Path.GetDirectoryName(new Uri(typeof(UpdateServer).Assembly.CodeBase).LocalPath);
            products = JArray.Parse(File.ReadAllText(Path.Combine(folder, "products.json")));
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                const string prefix = "/productinfo/";
                var path = context.Request.RawUrl;
                var name = path.StartsWith(prefix) ? Uri.UnescapeDataString(path.Substring(prefix.Length)) : null;
                var product = products.FirstOrDefault(p => (string)p["ProductName"] == name);
                using (var response = context.Response)
                {
                    if (context.Request.HttpMethod != "GET" || product == null)
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    var body = Encoding.UTF8.GetBytes(product.ToString());
                    response.ContentType = "application/json; charset=utf-8";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
