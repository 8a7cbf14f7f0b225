// Stand-in for Unity's UnityWebRequest and its handlers (engine): real HTTP through one shared HttpClient, run
// off the loop thread; the outcome is applied on the loop thread (isDone, result, completed change there only).
// Only hosts named in the environment variable WEB_HOST_MAP ("host=127.0.0.1:port,...") are reached, at
// http://127.0.0.1:port with the same path and query (header X-Original-Host = the original host); a request to
// any other host is not sent and fails with ConnectionError "Cannot resolve destination host".
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    static partial class PlayerLoop
    {
        internal static int WebGeneration;
        internal static CancellationTokenSource WebCancel = new CancellationTokenSource();
        // Requests still in flight belong to the run before the reset: cancel them and drop their outcome.
        static partial void ResetServices()
        {
            WebGeneration++;
            WebCancel.Cancel();
            WebCancel = new CancellationTokenSource();
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// Redirects are not followed, so a 3xx reply ends the request as Success with that code
        /// and its body; Unity follows redirects by default.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UnityWebRequestAsyncOperation operation;
        CancellationTokenSource cancel;

        public string url { get; set; }
        public string method { get; set; }
        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => operation != null && operation.isDone;

        public UnityWebRequest(string url) : this(url, "GET") { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        // Unity's older form: the string is URL-escaped and sent as a form body.
        public static UnityWebRequest Post(string uri, string postData)
            => Post(uri, Uri.EscapeDataString(postData ?? ""), "application/x-www-form-urlencoded");
        public static UnityWebRequest Post(string uri, string postData, string contentType)
            => new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });

        /// <summary>
        /// Any name and value are stored, even after SendWebRequest; Unity rejects header changes
        /// once the request has been sent.
        /// </summary>
        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public string GetRequestHeader(string name) => headers.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            operation = new UnityWebRequestAsyncOperation(this);
            result = Result.InProgress;
            int generation = PlayerLoop.WebGeneration;
            var target = MapToLocal(url, out string host);
            if (target == null)
            {
                PlayerLoop.Post(() => Finish(generation, Result.ConnectionError, "Cannot resolve destination host", 0, null));
                return operation;
            }
            var msg = new HttpRequestMessage(new HttpMethod(method ?? "GET"), target);
            byte[] body = uploadHandler?.data;
            if (body != null)
            {
                msg.Content = new ByteArrayContent(body);
                if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var h in headers)
            {
                if (msg.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    msg.Content.Headers.Remove(h.Key);
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            msg.Headers.TryAddWithoutValidation("X-Original-Host", host);
            cancel = CancellationTokenSource.CreateLinkedTokenSource(PlayerLoop.WebCancel.Token);
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var token = cancel.Token;
            Task.Run(async () =>
            {
                Result r; string err = null; long code = 0; byte[] data = null;
                try
                {
                    using (msg)
                    using (var resp = await client.SendAsync(msg, token).ConfigureAwait(false))
                    {
                        code = (long)resp.StatusCode;
                        data = await resp.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                        r = code >= 400 ? Result.ProtocolError : Result.Success;
                        if (code >= 400) err = $"HTTP/1.1 {code} {resp.ReasonPhrase}";
                    }
                }
                catch (OperationCanceledException) { r = Result.ConnectionError; err = timeout > 0 ? "Request timeout" : "Request aborted"; }
                catch (Exception) { r = Result.ConnectionError; err = "Cannot connect to destination host"; }
                PlayerLoop.Post(() => Finish(generation, r, err, code, data));
            });
            return operation;
        }

        void Finish(int generation, Result r, string err, long code, byte[] data)
        {
            if (generation != PlayerLoop.WebGeneration) return;
            result = r; error = err; responseCode = code;
            if (data != null) downloadHandler?.Receive(data);
            operation.SetDone();
        }

        // The mapped loopback address for a URL whose host is in WEB_HOST_MAP; null for any other host.
        static string MapToLocal(string url, out string host)
        {
            host = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https")) return null;
            host = uri.Host;
            foreach (var entry in (Environment.GetEnvironmentVariable("WEB_HOST_MAP") ?? "").Split(','))
            {
                var pair = entry.Split('=');
                if (pair.Length != 2 || !string.Equals(pair[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                var to = pair[1].Trim();
                if (!Uri.TryCreate("http://" + to, UriKind.Absolute, out var local) || !IPAddress.TryParse(local.Host.Trim('[', ']'), out var ip) || !IPAddress.IsLoopback(ip)) return null;
                return "http://" + to + uri.PathAndQuery;
            }
            return null;
        }

        public void Dispose()
        {
            cancel?.Cancel();
            uploadHandler?.Dispose(); downloadHandler?.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
        internal void Receive(byte[] bytes) => data = bytes;
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
