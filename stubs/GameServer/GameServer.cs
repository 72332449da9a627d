// Stand-in for the game's own server (the "River" server the game's RiverServer talks to):
// HTTP on 127.0.0.1 with /version, /sync (cloud save per identity), /log (analytics) and
// /games/... (the file CDN). Records persist in records.json in the data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    public class Server : IDisposable
    {
        class Store
        {
            public Dictionary<string, Identity> Identities { get; set; } = new();
            public Dictionary<string, string> Logins { get; set; } = new();
        }

        class Identity
        {
            public long SyncCount { get; set; }
            public Dictionary<string, string> Records { get; set; } = new();
        }

        readonly string dataFile, filesFolder;
        readonly Store store;
        HttpListener listener;

        public string Version { get; set; }
        public string Url { get; private set; }
        // Every analytics call, one line each (lock it while reading from another thread).
        public List<string> Log { get; } = new();

        public Server(string dataFolder, string filesFolder, string version)
        {
            Directory.CreateDirectory(dataFolder);
            dataFile = Path.Combine(dataFolder, "records.json");
            this.filesFolder = Path.GetFullPath(filesFolder);
            Version = version;
            store = File.Exists(dataFile) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(dataFile)) : new Store();
        }

        public string Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Loop);
            return Url;
        }

        public void Stop()
        {
            var l = listener;
            listener = null;
            if (l != null) l.Close();
        }

        public void Dispose() => Stop();

        async Task Loop()
        {
            var l = listener;
            while (l != null && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            int status = 200;
            byte[] body;
            try
            {
                string path = req.Url.AbsolutePath, text = null;
                if (req.HttpMethod == "POST")
                    using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
                if (req.HttpMethod == "GET" && path == "/version")
                    body = Json(new JsonObject { ["Item"] = new JsonObject { ["Version"] = Version }, ["Time"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture) });
                else if (req.HttpMethod == "POST" && path == "/sync")
                    body = Json(Sync(JsonNode.Parse(text).AsObject()));
                else if (req.HttpMethod == "POST" && path == "/log")
                {
                    string line = "[server log] " + text.Replace('\n', ' ').Replace('\r', ' ');
                    lock (Log) Log.Add(line);
                    Console.WriteLine(line);
                    body = Json(new JsonObject { ["Result"] = "ok" });
                }
                else if (req.HttpMethod == "GET" && path.StartsWith("/games/"))
                {
                    string file = Path.GetFullPath(Path.Combine(filesFolder, Uri.UnescapeDataString(path.Substring(7))));
                    if (file.StartsWith(filesFolder + Path.DirectorySeparatorChar) && File.Exists(file)) body = File.ReadAllBytes(file);
                    else { status = 404; body = Encoding.UTF8.GetBytes("not found"); }
                }
                else { status = 404; body = Encoding.UTF8.GetBytes("not found"); }
            }
            catch (Exception e)
            {
                status = 400;
                body = Encoding.UTF8.GetBytes("bad request: " + e.Message);
            }
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        static byte[] Json(JsonNode node) => Encoding.UTF8.GetBytes(node.ToJsonString());

        // Dataset.SynchronizeAsync's request: {"IdentityId","IdentityPoolId","Token"?,
        // "Dataset":{"DatasetSyncCount","Name","RecordPatches":{key:value}}}. A client whose count
        // is behind the server's gets the server's records back and its patches are not applied
        // (only keys the server lacks are added); otherwise the patches are applied and the count raised.
        JsonObject Sync(JsonObject req)
        {
            lock (store)
            {
                string id = (string)req["IdentityId"] ?? "";
                string token = (string)req["Token"];
                if (id == "" && token != null) store.Logins.TryGetValue(token, out id);
                if (string.IsNullOrEmpty(id)) id = "us-east-1:" + Guid.NewGuid();
                if (token != null) store.Logins[token] = id;
                if (!store.Identities.TryGetValue(id, out var ident)) store.Identities[id] = ident = new Identity();

                var ds = req["Dataset"] as JsonObject;
                long clientCount = ds?["DatasetSyncCount"] is JsonNode c ? c.GetValue<long>() : 0;
                bool current = clientCount >= ident.SyncCount;
                if (ds?["RecordPatches"] is JsonObject patches)
                    foreach (var p in patches)
                        if (current || !ident.Records.ContainsKey(p.Key))
                            ident.Records[p.Key] = p.Value == null ? null : p.Value.GetValueKind() == JsonValueKind.String ? (string)p.Value : p.Value.ToJsonString();
                if (current) ident.SyncCount = clientCount + 1;

                File.WriteAllText(dataFile, JsonSerializer.Serialize(store));

                var records = new JsonArray();
                foreach (var r in ident.Records) records.Add(new JsonObject { ["Key"] = r.Key, ["Value"] = r.Value });
                return new JsonObject { ["IdentityId"] = id, ["DatasetSyncCount"] = ident.SyncCount, ["Records"] = records };
            }
        }
    }
}
