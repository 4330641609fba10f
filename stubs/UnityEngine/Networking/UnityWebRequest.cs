// Stands in for UnityEngine.Networking (UnityWebRequest, download and upload handlers, UnityWebRequestAssetBundle):
// real HTTP with System.Net.Http.HttpClient, run in the background and completed on
// the frame loop. Hosts named by the code are mapped to this machine by STANDIN_HOSTS ("host=127.0.0.1:8123,...",
// a value without a scheme means http); other hosts than loopback get a network error unless STANDIN_ALLOW_NET=1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    internal static class HostMap
    {
        static string parsedFrom;
        static Dictionary<string, string> map = new Dictionary<string, string>();
        internal static Uri Map(Uri u, out string error)
        {
            error = null;
            if (u.IsFile) return u;
            var env = Environment.GetEnvironmentVariable("STANDIN_HOSTS") ?? "";
            if (env != parsedFrom)
            {
                map = env.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Split(new[] { '=' }, 2))
                    .Where(p => p.Length == 2).ToDictionary(p => p[0].Trim().ToLowerInvariant(), p => p[1].Trim());
                parsedFrom = env;
            }
            string host = u.Host.ToLowerInvariant();
            if (map.TryGetValue(host + ":" + u.Port, out var target) || map.TryGetValue(host, out target))
            {
                var t = new Uri(target.Contains("://") ? target : "http://" + target);
                return new UriBuilder(u) { Scheme = t.Scheme, Host = t.Host, Port = t.Port }.Uri;
            }
            if (u.IsLoopback || Environment.GetEnvironmentVariable("STANDIN_ALLOW_NET") == "1") return u;
            error = "Cannot resolve destination host";
            return null;
        }
    }

    public class UnityWebRequest : IDisposable
    {
        internal enum Result { InProgress, Success, ConnectionError, ProtocolError }
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        UnityWebRequestAsyncOperation op;
        Task<(long code, Dictionary<string, string> headers, byte[] body, string netError)> task;
        CancellationTokenSource cancel;

        public UnityWebRequest() { method = "GET"; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        internal UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        internal Result result { get; private set; } = Result.InProgress;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public bool isDone => op != null && op.isDone;
        /// <summary>
        /// The value stays 0 for the whole transfer and jumps to 1 only when the request completes.
        /// Unity reports the fraction of the body received so far.
        /// </summary>
        public float downloadProgress => isDone ? 1f : op == null ? -1f : 0f;

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
        public string GetResponseHeader(string name) => responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders == null ? null : new Dictionary<string, string>(responseHeaders);

        [Obsolete] public AsyncOperation Send() => SendWebRequest();
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            op = new UnityWebRequestAsyncOperation();
            op.onFinish = Apply;
            cancel = new CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var target = url;
            var body = uploadHandler?.data;
            var contentType = requestHeaders.TryGetValue("Content-Type", out var ct) ? ct : uploadHandler?.contentType;
            var headers = requestHeaders.Where(h => !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)).ToArray();
            var verb = method ?? "GET";
            var token = cancel.Token;
            task = Task.Run(() => Execute(target, verb, body, contentType, headers, token));
            Engine.AddPending(op, () => task.IsCompleted, task);
            return op;
        }

        static async Task<(long, Dictionary<string, string>, byte[], string)> Execute(string target, string verb, byte[] body, string contentType, KeyValuePair<string, string>[] headers, CancellationToken token)
        {
            Uri u;
            try { u = new Uri(target); } catch (UriFormatException) { return (0, null, null, "Cannot resolve destination host"); }
            var mapped = HostMap.Map(u, out var mapError);
            if (mapped == null) return (0, null, null, mapError);
            if (mapped.IsFile)
            {
                try { return (200, new Dictionary<string, string>(), File.ReadAllBytes(mapped.LocalPath), null); }
                catch (Exception) { return (0, null, null, "Cannot connect to destination host"); }
            }
            try
            {
                using (var msg = new HttpRequestMessage(new HttpMethod(verb), mapped))
                {
                    if (body != null)
                    {
                        msg.Content = new ByteArrayContent(body);
                        if (contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    foreach (var h in headers)
                        if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null) msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var resp = await client.SendAsync(msg, token))
                    {
                        var data = await resp.Content.ReadAsByteArrayAsync();
                        var rh = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in resp.Headers.Concat(resp.Content.Headers)) rh[h.Key] = string.Join(", ", h.Value);
                        return ((long)resp.StatusCode, rh, data, null);
                    }
                }
            }
            catch (OperationCanceledException) { return (0, null, null, "Request timeout"); }
            catch (HttpRequestException e) { return (0, null, null, e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound ? "Cannot resolve destination host" : "Cannot connect to destination host"); }
        }

        void Apply()
        {
            if (result != Result.InProgress) return;
            var r = task.Result;
            if (r.netError != null) { error = r.netError; result = Result.ConnectionError; return; }
            responseCode = r.code;
            responseHeaders = r.headers;
            downloadHandler?.Receive(r.body, url);
            if (r.code >= 400) { error = "HTTP/1.1 " + r.code + " " + ReasonPhrase(r.code); result = Result.ProtocolError; }
            else result = Result.Success;
        }
        static string ReasonPhrase(long code) => Enum.IsDefined(typeof(HttpStatusCode), (int)code) ? System.Text.RegularExpressions.Regex.Replace(((HttpStatusCode)(int)code).ToString(), "(?<=[a-z])(?=[A-Z])", " ") : "Unknown";

        public void Abort()
        {
            if (op == null || op.isDone) return;
            cancel?.Cancel();
            result = Result.ConnectionError;
            error = "Request aborted";
            op.Finish();
        }
        public void Dispose()
        {
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), formData == null ? null : new UploadHandlerRaw(formData.data));
            if (formData != null) foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            if (formFields != null) foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }
    }

    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes;
        bool done;
        public bool isDone => done;
        public byte[] data => GetData();
        public string text => GetText();
        protected virtual byte[] GetData() => bytes;
        /// <summary>
        /// Text is always decoded as UTF-8, even when the Content-Type header names a charset.
        /// Unity uses that charset when one is given.
        /// </summary>
        protected virtual string GetText() => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        internal virtual void Receive(byte[] data, string url) { bytes = data; done = true; }
        public virtual void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }
    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        AssetBundle bundle;
        string name = "";
        internal override void Receive(byte[] data, string url)
        {
            base.Receive(data, url);
            try { name = Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath); } catch (UriFormatException) { }
        }
        public AssetBundle assetBundle => bundle ?? (bundle = AssetBundle.FromBytes(bytes, name));
        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
    }
    public class UploadHandler : IDisposable
    {
        internal byte[] bytes;
        public byte[] data => bytes;
        internal string contentType { get; set; }
        /// <summary>
        /// This value is fixed at 0 and never advances. Unity reports how much of the body has been
        /// sent.
        /// </summary>
        public float progress => 0f;
        public virtual void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { bytes = data; contentType = "application/octet-stream"; }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(), null);
        /// <summary>
        /// The hash and crc arguments are ignored here, so there is no cache lookup and no CRC
        /// check. Unity uses the hash to cache the bundle and rejects a bundle whose CRC does not
        /// match.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc = 0) => new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(), null);
    }
}
