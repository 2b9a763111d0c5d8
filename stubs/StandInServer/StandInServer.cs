// Stand-in for Google's Translate v2 service and the video validation service, which cannot be reached here: a local HTTP server answering both.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    /// <summary>
    /// Listens on the loopback address and a free port. Translate v2 (POST .../v2) returns each text
    /// marked with its target language, such as "[en] text"; GetAuthParameter returns a JSON object
    /// of the contract, product or webinar it was given.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private volatile bool stopped;

        public StandInServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseAddress = "http://" + IPAddress.Loopback + ":" + port + "/";
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>The address to give as GoogleTranslateBasisAdresse and WebContentValidierungsBasisAdresse.</summary>
        public string BaseAddress { get; }

        public void Dispose()
        {
            stopped = true;
            listener.Close();
        }

        private void Serve()
        {
            while (!stopped)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (stopped)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    // HttpListener may drop a kept-alive connection that the client then reuses for its next POST.
                    response.KeepAlive = false;
                    JObject answer;
                    try
                    {
                        answer = Answer(context.Request);
                        response.StatusCode = answer == null ? 404 : 200;
                    }
                    catch (Exception ex)
                    {
                        answer = new JObject(new JProperty("error", ex.Message));
                        response.StatusCode = 400;
                    }
                    response.ContentType = "application/json; charset=utf-8";
                    byte[] body = Encoding.UTF8.GetBytes(answer?.ToString() ?? "{}");
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        private static JObject Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (path.EndsWith("/GetAuthParameter"))
                return new JObject(request.QueryString.AllKeys.Select(k => new JProperty(k, request.QueryString[k])));
            if (!path.EndsWith("/v2") || request.HttpMethod != "POST")
                return null;
            JObject query;
            Stream body = request.Headers["Content-Encoding"] == "gzip" ? new GZipStream(request.InputStream, CompressionMode.Decompress) : request.InputStream;
            using (var reader = new StreamReader(body, Encoding.UTF8))
                query = JObject.Parse(reader.ReadToEnd());
            string target = (string)query["target"];
            JToken q = query["q"];
            var texts = q is JArray array ? array.Select(t => (string)t) : new[] { (string)q };
            var translations = texts.Select(t => new JObject(new JProperty("translatedText", "[" + target + "] " + t)));
            return new JObject(new JProperty("data", new JObject(new JProperty("translations", new JArray(translations)))));
        }
    }
}
