// Stand-in for the LearnApps game server (engine host, not the real server): in-process HttpListener on 127.0.0.1.
// Wire format:
//   POST <base>api/  body {"task": <int TypeTask>, "token": "...", "params": {...}}
//   answer (HTTP 200) {"success": true|false, "error": "<code or empty>", "data": {...}}
//   errors: "unauthorized" (token not registered; every task but TASK_SUPPORT).
//   kid: {"id": "<string>", "firstname": "...", "state": <opaque: kept and returned as sent>, "flag": <int KidFlagUpdate, client to server only>}
//   TASK_FETCH (2): data {"email", "kids": [...]}.  TASK_CHAIN (12): params {"kids": [...]}: flag 2 (STATE_DELETE) removes
//   the kid with that id, any other flag adds or replaces it; data {"kids": [...]}.  TASK_SUPPORT (15): any params, data {}.
//   TASK_LOGOUT (8): data {}.  TASK_LOGIN (5): no token, params {"email", "password"} of an account added with a
//   password; data {"token"}, else error "wrong_login".
//   GET <base>embed/spot/en/<platform>/<appName> -> {"game": {"image": "<base>embed/icon.png", "url": "<base>store/<platform>/spotlight", "name": "Spotlight"}}
//   GET <base>embed/icon.png -> blank 1x1 PNG. Repeated slashes in paths are collapsed.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace LearnApps
{
    public static class LearnAppsServer
    {
        public class Kid
        {
            public string firstname;
        }

        private class Account
        {
            public string Email;
            public string Password;
            public readonly List<JsonObject> Kids = new List<JsonObject>();
        }

        private static readonly object Lock = new object();
        private static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        private static readonly List<string> RequestLog = new List<string>();
        private static readonly List<string> GetLog = new List<string>();
        private static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static HttpListener _listener;

        public static string BaseUrl { get; private set; }

        // Bodies of the api requests received, oldest first (a copy).
        public static List<string> Requests { get { lock (Lock) return new List<string>(RequestLog); } }

        // Paths of the GET requests received (spotlight, icon).
        public static List<string> Gets { get { lock (Lock) return new List<string>(GetLog); } }

        public static string Start()
        {
            lock (Lock)
            {
                if (_listener != null) return BaseUrl;
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseUrl = "http://127.0.0.1:" + port + "/";
                _listener = new HttpListener();
                _listener.Prefixes.Add(BaseUrl);
                _listener.Start();
                HttpListener listener = _listener;
                new Thread(() => Serve(listener)) { IsBackground = true, Name = "LearnAppsServer" }.Start();
                return BaseUrl;
            }
        }

        public static void Stop()
        {
            lock (Lock)
            {
                if (_listener == null) return;
                _listener.Close();
                _listener = null;
            }
        }

        // Forgets accounts, kids and the request record (the listener keeps running).
        public static void Reset()
        {
            lock (Lock)
            {
                Accounts.Clear();
                RequestLog.Clear();
                GetLog.Clear();
            }
        }

        public static void AddAccount(string email, string token, string password = null)
        {
            lock (Lock) Accounts[token] = new Account { Email = email, Password = password };
        }

        public static void AddKid(string token, string id, string firstname, string state)
        {
            lock (Lock) Accounts[token].Kids.Add(new JsonObject { ["id"] = id, ["firstname"] = firstname, ["state"] = state });
        }

        public static List<Kid> Kids(string token)
        {
            lock (Lock)
            {
                if (!Accounts.TryGetValue(token, out Account account)) return new List<Kid>();
                return account.Kids.Select(k => new Kid { firstname = (string)k["firstname"] }).ToList();
            }
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            try
            {
                string path = "/" + string.Join("/", context.Request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries));
                string root = "http://" + context.Request.Url.Authority + "/";
                if (context.Request.HttpMethod == "POST" && path == "/api")
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    lock (Lock) RequestLog.Add(body);
                    Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(Answer(body).ToJsonString(Relaxed)));
                    return;
                }
                lock (Lock) GetLog.Add(path);
                string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (path == "/embed/icon.png")
                    Reply(context, 200, "image/png", BlankPng());
                else if (parts.Length == 5 && parts[0] == "embed" && parts[1] == "spot")
                {
                    var game = new JsonObject
                    {
                        ["image"] = root + "embed/icon.png",
                        ["url"] = root + "store/" + parts[3] + "/spotlight",
                        ["name"] = "Spotlight"
                    };
                    Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(new JsonObject { ["game"] = game }.ToJsonString(Relaxed)));
                }
                else
                    Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            }
            catch (Exception e)
            {
                try { Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
            }
        }

        private static void Reply(HttpListenerContext context, int status, string contentType, byte[] bytes)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JsonObject Result(bool success, string error, JsonObject data = null)
        {
            return new JsonObject { ["success"] = success, ["error"] = error, ["data"] = data ?? new JsonObject() };
        }

        private static JsonObject Answer(string body)
        {
            JsonObject request = (JsonObject)JsonNode.Parse(body);
            int task = (int)request["task"];

            const int login = 5, fetch = 2, chain = 12, support = 15;
            if (task == support) return Result(true, "");
            if (task == login)
            {
                string email = (string)request["params"]["email"], password = (string)request["params"]["password"];
                lock (Lock)
                    foreach (KeyValuePair<string, Account> pair in Accounts)
                        if (pair.Value.Password != null && pair.Value.Email == email && pair.Value.Password == password)
                            return Result(true, "", new JsonObject { ["token"] = pair.Key });
                return Result(false, "wrong_login");
            }

            string token = request["token"]?.GetValue<string>() ?? "";
            lock (Lock)
            {
                if (!Accounts.TryGetValue(token, out Account account)) return Result(false, "unauthorized");
                switch (task)
                {
                    case fetch:
                        return Result(true, "", new JsonObject { ["email"] = account.Email, ["kids"] = KidsArray(account) });
                    case chain:
                        foreach (JsonObject kid in (JsonArray)request["params"]["kids"])
                        {
                            string id = kid["id"]?.ToString();
                            int flag = (int)kid["flag"];
                            int index = account.Kids.FindIndex(k => (string)k["id"] == id);
                            if (index >= 0) account.Kids.RemoveAt(index);
                            if (flag == 2) continue;
                            var stored = new JsonObject { ["id"] = id, ["firstname"] = kid["firstname"]?.DeepClone(), ["state"] = kid["state"]?.DeepClone() };
                            if (index >= 0) account.Kids.Insert(index, stored); else account.Kids.Add(stored);
                        }
                        return Result(true, "", new JsonObject { ["kids"] = KidsArray(account) });
                    default: // TASK_LOGOUT
                        return Result(true, "");
                }
            }
        }

        private static JsonArray KidsArray(Account account)
        {
            var array = new JsonArray();
            foreach (JsonObject kid in account.Kids) array.Add(kid.DeepClone());
            return array;
        }

        private static byte[] BlankPng()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0 });
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(new byte[] { 0, 255, 255, 255, 0 });
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream png, string kind, byte[] data)
        {
            byte[] typed = Encoding.ASCII.GetBytes(kind).Concat(data).ToArray();
            WriteInt(png, (uint)data.Length);
            png.Write(typed);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typed)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(png, crc ^ 0xFFFFFFFF);
        }

        private static void WriteInt(Stream s, uint v)
        {
            s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        }
    }
}
