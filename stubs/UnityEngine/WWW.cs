// Stands in for UnityEngine.WWW and WWWForm: WWW runs on the UnityWebRequest stand-in (real HTTP, host mapping);
// WWWForm builds a url-encoded body, or multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string file, string mime)> fields = new List<(string, byte[], string, string)>();
        bool multipart;
        readonly string boundary = "standin" + Guid.NewGuid().ToString("N").Substring(0, 24);
        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => fields.Add((fieldName, e.GetBytes(value ?? ""), null, "text/plain; charset=\"" + e.WebName + "\""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            multipart = true;
            fields.Add((fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }
        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            { "Content-Type", multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" }
        };
        public byte[] data
        {
            get
            {
                if (!multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.data)))));
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in fields)
                {
                    W("--" + boundary + "\r\nContent-Type: " + f.mime + "\r\nContent-disposition: form-data; name=\"" + f.name + "\"");
                    if (f.file != null) W("; filename=\"" + f.file + "\"");
                    W("\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest req;
        Texture2D tex;
        AssetBundle bundle;
        public WWW(string url) { req = UnityWebRequest.Get(url); req.SendWebRequest(); }
        public WWW(string url, WWWForm form) { req = UnityWebRequest.Post(url, form); req.SendWebRequest(); }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            req = new UnityWebRequest(url, postData == null ? "GET" : "POST", new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData));
            req.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            if (headers != null) foreach (var h in headers) req.SetRequestHeader(h.Key, h.Value);
            req.SendWebRequest();
        }
        public override bool keepWaiting => !req.isDone;
        public bool isDone => req.isDone;
        public string url => req.url;
        public float progress => req.downloadProgress < 0 ? 0 : req.downloadProgress;
        public float uploadProgress => req.uploadProgress < 0 ? 0 : req.uploadProgress;
        public int bytesDownloaded => (int)req.downloadedBytes;
        public string error => !req.isDone ? null : req.isNetworkError ? req.error : req.responseCode >= 400 ? req.responseCode + " " + req.error.Substring(req.error.IndexOf(' ', 9) + 1) : null;
        public byte[] bytes => req.isDone ? req.downloadHandler?.data ?? new byte[0] : new byte[0];
        public string text => req.isDone ? req.downloadHandler?.text ?? "" : "";
        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var h = req.GetResponseHeaders() ?? new Dictionary<string, string>();
                if (req.isDone && req.responseCode > 0) h["STATUS"] = "HTTP/1.1 " + req.responseCode;
                return h;
            }
        }
        public Texture2D texture { get { if (tex == null) { tex = new Texture2D(0, 0); tex.LoadImage(bytes); } return tex; } }
        public Texture2D textureNonReadable => texture;
        public AssetBundle assetBundle => bundle ?? (bundle = req.isDone && error == null ? AssetBundle.FromBytes(bytes, Path.GetFileNameWithoutExtension(url)) : null);
        public void LoadImageIntoTexture(Texture2D t) => t.LoadImage(bytes);
        public void Dispose() => req.Dispose();
        public static string EscapeURL(string s) => UnityWebRequest.EscapeURL(s);
        public static string EscapeURL(string s, Encoding e) => UnityWebRequest.EscapeURL(s, e);
        public static string UnEscapeURL(string s) => UnityWebRequest.UnEscapeURL(s);
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => new WWW(url);
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc = 0) => new WWW(url);
    }
}
