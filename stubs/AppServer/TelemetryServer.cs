// Stand-in for the telemetry receiver (warehouse.example /api/log/gzip/receive): it unpacks the
// multipart upload, gunzips its one part and keeps each event; a test can make it refuse uploads.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public partial class AppServer
    {
        /// <summary> Events received, in order of arrival. </summary>
        public ConcurrentQueue<JObject> TelemetryEvents { get; } = new ConcurrentQueue<JObject>();
        /// <summary> While set, uploads are answered 503 and not kept. </summary>
        public bool RefuseTelemetry { get; set; }

        private void AddTelemetryRoutes()
        {
            routes["/api/log/gzip/receive"] = ReceiveTelemetry;
        }

        private ServerResponse ReceiveTelemetry(ServerRequest request)
        {
            if (RefuseTelemetry) return ServerResponse.Error(503, "receiver unavailable");
            string contentType = request.Headers["Content-Type"] ?? "";
            string boundary = contentType.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("boundary="))?.Substring(9).Trim('"');
            if (boundary == null) return ServerResponse.Error(400, "not multipart");
            byte[] body = request.RawBody;
            int start = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), IndexOf(body, Encoding.ASCII.GetBytes("--" + boundary), 0)) + 4;
            int end = IndexOf(body, Encoding.ASCII.GetBytes("\r\n--" + boundary), start);
            if (start < 4 || end < 0) return ServerResponse.Error(400, "no part");
            using (var gzip = new GZipStream(new MemoryStream(body, start, end - start), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
                TelemetryEvents.Enqueue(JObject.Parse(reader.ReadToEnd()));
            return ServerResponse.Json(new { code = 0 });
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            if (from < 0) return -1;
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
