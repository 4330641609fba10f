// Stands in for UnityEngine.WWW and WWWForm: WWW runs on the UnityWebRequest stand-in (real HTTP, host mapping);
// WWWForm builds a url-encoded body.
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
        readonly List<(string name, string value)> fields = new List<(string, string)>();
        public void AddField(string fieldName, string value) => fields.Add((fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(f.value))));
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest req;
        Texture2D tex;
        AssetBundle bundle;
        public WWW(string url) { req = UnityWebRequest.Get(url); req.SendWebRequest(); }
        public WWW(string url, WWWForm form) { req = UnityWebRequest.Post(url, form); req.SendWebRequest(); }
        public override bool keepWaiting => !req.isDone;
        public bool isDone => req.isDone;
        public string url => req.url;
        public string error => !req.isDone ? null : req.isNetworkError ? req.error : req.responseCode >= 400 ? req.error.Substring(req.error.IndexOf(' ') + 1) : null;
        public byte[] bytes => req.isDone ? req.downloadHandler?.data ?? new byte[0] : new byte[0];
        public string text => req.isDone ? req.downloadHandler?.text ?? "" : "";
        public Texture2D texture { get { if (tex == null) { tex = new Texture2D(0, 0); tex.LoadImage(bytes); } return tex; } }
        public AssetBundle assetBundle => bundle ?? (bundle = req.isDone && error == null ? AssetBundle.FromBytes(bytes, Path.GetFileNameWithoutExtension(url)) : null);
        public void Dispose() => req.Dispose();
    }
}
