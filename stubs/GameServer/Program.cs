// Stands in for the game's server and the hosts the game fetches from: the endpoints CDN, the game
// server that ServerManager posts to, the game-data (json) and asset-bundle places, the log address
// and the geo-IP address. One plain HTTP listener on 127.0.0.1 that routes by path (the engine
// stand-in's STANDIN_HOSTS maps the code's fixed hosts here); the files come from the data folder.
// Usage: GameServer [port] [data folder]; or GAMESERVER_PORT, GAME_DATA; the player's state is kept
// in GAMESERVER_STATE (default: <temp>/standin/gameserver-state.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class Program
    {
        static string dataDir;
        static GameMessages messages;

        // The message handlers of the running server (for a test that runs it in its own process).
        public static GameMessages Messages => messages;

        // Set once the listener listens (or could not): a test that runs the server in its own process connects only then,
        // since .NET's listener on Linux fails on a connection that comes in while Start() runs.
        public static readonly System.Threading.ManualResetEventSlim Started = new System.Threading.ManualResetEventSlim();

        public static int Main(string[] args)
        {
            string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAMESERVER_PORT");
            int port = int.TryParse(portText, out int p) ? p : 8123;
            dataDir = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_DATA");
            if (string.IsNullOrEmpty(dataDir))
            {
                dataDir = FindDataDir(Directory.GetCurrentDirectory()) ?? FindDataDir(AppContext.BaseDirectory);
            }
            if (dataDir == null || !Directory.Exists(dataDir))
            {
                Console.Error.WriteLine("GameServer: no data folder (give it as the second argument or in GAME_DATA)");
                return 1;
            }
            dataDir = Path.GetFullPath(dataDir);

            string statePath = Environment.GetEnvironmentVariable("GAMESERVER_STATE");
            if (string.IsNullOrEmpty(statePath))
            {
                statePath = Path.Combine(Path.GetTempPath(), "standin", "gameserver-state.json");
            }
            messages = new GameMessages(new PlayerStore(statePath, dataDir));

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException e)
            {
                Console.Error.WriteLine("GameServer: cannot listen on 127.0.0.1:" + port + ": " + e.Message);
                return 1;
            }
            finally
            {
                Started.Set();
            }
            Console.WriteLine("GameServer: listening on http://127.0.0.1:" + port + "/ with data from " + dataDir);

            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Handle(ctx);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GameServer: " + ctx.Request.Url.AbsolutePath + ": " + e);
                    TrySend(ctx.Response, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
                }
            }
        }

        static string FindDataDir(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "data");
                if (Directory.Exists(Path.Combine(candidate, "endpoints")))
                {
                    return candidate;
                }
            }
            return null;
        }

        static void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
            Console.WriteLine("GameServer: " + req.HttpMethod + " " + path);

            if (path == "/game" && req.HttpMethod == "POST")
            {
                messages.Handle(ctx);
            }
            else if (path.EndsWith("endpoint.json", StringComparison.Ordinal))
            {
                ServeEndpoints(ctx, path);
            }
            else if (path.StartsWith("/bundles/", StringComparison.Ordinal))
            {
                ServeBundle(ctx, path.Substring("/bundles/".Length));
            }
            else if (path.StartsWith("/json/", StringComparison.Ordinal))
            {
                ServeFile(ctx, SafeCombine(Path.Combine(dataDir, "Resources", "json"), path.Substring("/json/".Length)), "application/json");
            }
            else if (path == "/json")
            {
                ServeGeo(ctx);
            }
            else if (path.StartsWith("/phpTools/", StringComparison.Ordinal) || path == "/analytics")
            {
                Record(ctx, path);
            }
            else
            {
                TrySend(ctx.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            }
        }

        // The endpoints file names the other places by path; they are made absolute with the
        // address this request came in on.
        static void ServeEndpoints(HttpListenerContext ctx, string path)
        {
            string file = SafeCombine(Path.Combine(dataDir, "endpoints"), path.TrimStart('/'));
            if (file == null || !File.Exists(file))
            {
                TrySend(ctx.Response, 404, "text/plain", Encoding.UTF8.GetBytes("no endpoints file " + path));
                return;
            }
            JObject obj = JObject.Parse(File.ReadAllText(file));
            string root = "http://" + ctx.Request.Url.Authority;
            foreach (JProperty prop in obj.Properties())
            {
                if (prop.Value.Type == JTokenType.String && ((string)prop.Value).StartsWith("/", StringComparison.Ordinal))
                {
                    prop.Value = root + (string)prop.Value;
                }
            }
            TrySend(ctx.Response, 200, "application/json", Encoding.UTF8.GetBytes(obj.ToString(Formatting.None)));
        }

        // A bundle is served as a zip of its folder's files (each file one asset, named by its file
        // name without extension). data/bundles/<dir>/bundles.txt lists every bundle of that place;
        // a listed bundle with no folder has no assets. sizes_<dir> is made from that list.
        static void ServeBundle(HttpListenerContext ctx, string rest)
        {
            int slash = rest.LastIndexOf('/');
            string dir = slash < 0 ? string.Empty : rest.Substring(0, slash);
            string name = rest.Substring(slash + 1);
            string placeDir = SafeCombine(Path.Combine(dataDir, "bundles"), dir);
            if (placeDir == null || !Directory.Exists(placeDir) || name.Length == 0)
            {
                TrySend(ctx.Response, 404, "text/plain", Encoding.UTF8.GetBytes("no bundle place " + dir));
                return;
            }
            List<string> names = BundleNames(placeDir);
            byte[] body;
            if (name == "sizes_" + Path.GetFileName(placeDir))
            {
                var sizes = new Dictionary<string, long>();
                foreach (string n in names)
                {
                    sizes[n] = ZipBundle(placeDir, n, null).Length;
                }
                body = ZipBundle(placeDir, name, new Dictionary<string, string> { { "sizes.json", JsonConvert.SerializeObject(sizes) } });
            }
            else if (names.Contains(name))
            {
                body = ZipBundle(placeDir, name, null);
            }
            else
            {
                TrySend(ctx.Response, 404, "text/plain", Encoding.UTF8.GetBytes("no bundle " + name + " in " + dir));
                return;
            }
            TrySend(ctx.Response, 200, "application/octet-stream", body);
        }

        static List<string> BundleNames(string placeDir)
        {
            string list = Path.Combine(placeDir, "bundles.txt");
            var names = File.Exists(list)
                ? File.ReadAllLines(list).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList()
                : new List<string>();
            foreach (string d in Directory.GetDirectories(placeDir))
            {
                string n = Path.GetFileName(d);
                if (!names.Contains(n))
                {
                    names.Add(n);
                }
            }
            return names;
        }

        static byte[] ZipBundle(string placeDir, string name, Dictionary<string, string> extra)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    string folder = Path.Combine(placeDir, name);
                    if (Directory.Exists(folder))
                    {
                        foreach (string f in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
                        {
                            string file = Path.GetFileName(f);
                            bool part = file.EndsWith(".json", StringComparison.Ordinal) && file.IndexOf('.') < file.Length - 5;
                            if (part)
                            {
                                continue;
                            }
                            ZipArchiveEntry e = zip.CreateEntry(file);
                            e.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
                            using (Stream s = e.Open())
                            {
                                byte[] bytes = file.EndsWith(".json", StringComparison.Ordinal)
                                    ? Encoding.UTF8.GetBytes(ReadJson(f).ToString(Formatting.Indented))
                                    : File.ReadAllBytes(f);
                                s.Write(bytes, 0, bytes.Length);
                            }
                        }
                    }
                    if (extra != null)
                    {
                        foreach (var kv in extra)
                        {
                            ZipArchiveEntry e = zip.CreateEntry(kv.Key);
                            e.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
                            using (var w = new StreamWriter(e.Open(), new UTF8Encoding(false)))
                            {
                                w.Write(kv.Value);
                            }
                        }
                    }
                }
                return ms.ToArray();
            }
        }

        // A data set may stand in several files: <Name>.json and <Name>.<part>.json beside it (each job
        // ships its own records in its own part). They are read as one: objects joined by property
        // (arrays of the same property joined), arrays joined.
        public static JToken ReadJson(string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            JToken data = JToken.Parse(File.ReadAllText(file));
            string name = Path.GetFileNameWithoutExtension(file);
            foreach (string partFile in Directory.GetFiles(Path.GetDirectoryName(file), name + ".*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                data = Join(data, JToken.Parse(File.ReadAllText(partFile)));
            }
            return data;
        }

        static JToken Join(JToken a, JToken b)
        {
            if (a is JArray aa && b is JArray ba)
            {
                return new JArray(aa.Concat(ba));
            }
            if (a is JObject ao && b is JObject bo)
            {
                foreach (JProperty prop in bo.Properties())
                {
                    ao[prop.Name] = ao[prop.Name] is JArray have && prop.Value is JArray more ? new JArray(have.Concat(more)) : prop.Value;
                }
            }
            return a;
        }

        // The geo-IP service answers for the caller's address; a loopback or private caller has no
        // country, which the service reports as a failed lookup.
        static void ServeGeo(HttpListenerContext ctx)
        {
            IPAddress ip = ctx.Request.RemoteEndPoint.Address;
            var answer = new JObject
            {
                ["status"] = "fail",
                ["message"] = IPAddress.IsLoopback(ip) ? "reserved range" : "private range",
                ["query"] = ip.ToString(),
            };
            TrySend(ctx.Response, 200, "application/json", Encoding.UTF8.GetBytes(answer.ToString(Formatting.None)));
        }

        // Log and analytics posts are kept in a file beside the player's state; nothing is answered.
        static void Record(HttpListenerContext ctx, string path)
        {
            string body;
            using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
            {
                body = r.ReadToEnd();
            }
            string logFile = Path.Combine(messages.Store.Folder, "gameserver-logs.txt");
            File.AppendAllText(logFile, DateTime.UtcNow.ToString("o") + " " + path + " " + body + Environment.NewLine);
            TrySend(ctx.Response, 200, "text/plain", new byte[0]);
        }

        static void ServeFile(HttpListenerContext ctx, string file, string type)
        {
            if (file == null || !File.Exists(file))
            {
                TrySend(ctx.Response, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            TrySend(ctx.Response, 200, type, File.ReadAllBytes(file));
        }

        static string SafeCombine(string root, string rel)
        {
            string full = Path.GetFullPath(Path.Combine(root, rel));
            string rootFull = Path.GetFullPath(root);
            return full == rootFull || full.StartsWith(rootFull + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
        }

        internal static void TrySend(HttpListenerResponse res, int code, string type, byte[] body)
        {
            try
            {
                res.StatusCode = code;
                res.ContentType = type;
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
                res.OutputStream.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: could not answer: " + e.Message);
            }
        }
    }
}
