// Stand-in for the maker's servers and the payment and login providers that the code calls by fixed
// https URLs. An HttpListener on 127.0.0.1 (a free port) answers each request from the request and
// its own state; WebRequest.RegisterPrefix points every host the code names at it, so the product's
// code runs unchanged (RestSharp 106 and HttpWebRequest both create requests through WebRequest.Create).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class ServerRequest
    {
        public string Host;
        public string Path;
        public NameValueCollection Query;
        public NameValueCollection Headers;
        public byte[] RawBody;
        public string Body;

        /// <summary> The body as JSON; a body sent as a JSON string that holds JSON is read through. </summary>
        public JObject Json
        {
            get
            {
                try
                {
                    JToken token = JToken.Parse(Body);
                    if (token.Type == JTokenType.String) token = JToken.Parse((string)token);
                    return token as JObject ?? new JObject();
                }
                catch (JsonException)
                {
                    return new JObject();
                }
            }
        }
    }

    public class ServerResponse
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public string Body = "";

        public static ServerResponse Json(object value) => new ServerResponse { Body = JsonConvert.SerializeObject(value) };
        public static ServerResponse Xml(string xml) => new ServerResponse { ContentType = "text/xml; charset=utf-8", Body = xml };
        public static ServerResponse Error(int status, string message) => new ServerResponse { Status = status, Body = JsonConvert.SerializeObject(new { succ = false, msg = message }) };
    }

    public partial class AppServer : IDisposable
    {
        /// <summary> Every host that the code names; each is pointed at this server. </summary>
        public static readonly string[] Hosts =
        {
            "pay.appservice.example", "testpay.appservice.example", "appother.appservice.example",
            "test-appother.appservice.example", "publicaccount.appservice.example", "cloud-rest.lenovomm.com",
            "api.mch.weixin.qq.com", "openapi.alipay.com",
            "warehouse.example", "pay.vendor.example", "files.vendor.example", "scannerfeedback.vendor.example",
            "config.example", "feedback.example",
        };

        private static readonly Redirect redirect = new Redirect();
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<ServerRequest, ServerResponse>> routes = new Dictionary<string, Func<ServerRequest, ServerResponse>>(StringComparer.OrdinalIgnoreCase);

        public int Port { get; }
        public string DataFolder { get; }
        /// <summary> Every request received, in order. </summary>
        public ConcurrentQueue<ServerRequest> Requests { get; } = new ConcurrentQueue<ServerRequest>();

        public AppServer(string dataFolder = null)
        {
            DataFolder = dataFolder ?? Path.Combine(AppContext.BaseDirectory, "AppServerData");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            AddPayRoutes();
            AddTelemetryRoutes();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        }

        /// <summary> Starts a server and points every host the code names at it. </summary>
        public static AppServer Start(string dataFolder = null)
        {
            var server = new AppServer(dataFolder);
            server.listener.Start();
            Task.Run(server.Loop);
            redirect.Port = server.Port;
            foreach (string host in Hosts)
            {
                WebRequest.RegisterPrefix("https://" + host + "/", redirect);
                WebRequest.RegisterPrefix("http://" + host + "/", redirect);
            }
            return server;
        }

        public void Dispose()
        {
            listener.Close();
        }

        private class Redirect : IWebRequestCreate
        {
            public int Port;

            public WebRequest Create(Uri uri)
            {
                // Unlike the default WebRequest creator, an https or http address of a listed host
                // becomes plain http to the loopback port, and the host name survives only in
                // X-Original-Host.
                var request = WebRequest.CreateHttp($"http://127.0.0.1:{Port}{uri.PathAndQuery}");
                request.Headers["X-Original-Host"] = uri.Host;
                return request;
            }
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var raw = new MemoryStream();
            context.Request.InputStream.CopyTo(raw);
            var request = new ServerRequest
            {
                Host = context.Request.Headers["X-Original-Host"],
                Path = context.Request.Url.AbsolutePath,
                Query = HttpUtility.ParseQueryString(context.Request.Url.Query),
                Headers = context.Request.Headers,
                RawBody = raw.ToArray(),
                Body = Encoding.UTF8.GetString(raw.ToArray()),
            };
            Requests.Enqueue(request);
            ServerResponse response;
            try
            {
                response = routes.TryGetValue(request.Path, out var route) ? route(request) : StaticFile(request.Path);
            }
            catch (Exception ex)
            {
                response = ServerResponse.Error(500, ex.Message);
            }
            byte[] body = Encoding.UTF8.GetBytes(response.Body);
            context.Response.StatusCode = response.Status;
            context.Response.ContentType = response.ContentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary> Files of the data folder's files/ (config files, coupon XML) by name. </summary>
        private ServerResponse StaticFile(string path)
        {
            string file = Path.Combine(DataFolder, "files", Path.GetFileName(path));
            if (!File.Exists(file)) return ServerResponse.Error(404, "no such path");
            string type = file.EndsWith(".xml") ? "text/xml; charset=utf-8" : "application/json; charset=utf-8";
            return new ServerResponse { ContentType = type, Body = File.ReadAllText(file) };
        }

        public static string Md5Upper(string text)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToUpperInvariant();
        }

        internal static long UnixMilliseconds() => DateTimeOffset.Now.ToUnixTimeMilliseconds();
    }
}
