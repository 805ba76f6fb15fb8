// Stands in for the game server: answers the REST routes under /api/rest/v1/ on 127.0.0.1 and keeps what is
// pushed to it in memory (users and their access tokens, saves, purchases, gifts). Its starting data (products,
// quests, achievements, the asset-bundle list and bundle files, the gift a new user gets once) is read from data.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace StandIn.GameServer
{
    public class Server
    {
        class User
        {
            public string Name, Token;
            public JsonObject Save;
            public DateTimeOffset UpdatedAt;
            public JsonNode Gift;
            public readonly List<string> Purchases = new List<string>();
        }

        const string Prefix = "/api/rest/v1/";
        readonly JsonObject data;
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        HttpListener listener;

        public string Address { get; private set; }

        /// <summary>Reads the starting data from the file given, or from data.json beside the program.</summary>
        public Server(string dataFile = null)
        {
            dataFile = dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "data.json");
            data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
        }

        public void Start(int port)
        {
            Address = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            listener.Close();
        }

        async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Reply(context));
            }
        }

        void Reply(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = request.Url.AbsolutePath.ToLowerInvariant();
            int status;
            byte[] answer;
            lock (users)
            {
                (status, answer) = !path.StartsWith(Prefix) ? Error(404, "unknown route")
                    : Answer(request.HttpMethod, path.Substring(Prefix.Length).TrimEnd('/'), request.Headers["User-Id"], request.Headers["Access-Token"], body);
            }
            Console.WriteLine("game server: " + request.HttpMethod + " " + path + " -> " + status);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            try { context.Response.OutputStream.Write(answer, 0, answer.Length); context.Response.Close(); }
            catch (Exception) { }
        }

        (int, byte[]) Answer(string method, string route, string userId, string token, string body)
        {
            bool get = method == "GET", post = method == "POST";
            if (get && route == "status") return Json(new JsonObject { ["status"] = "ok" });
            if (post && route == "users/login") return Login(JsonNode.Parse(body));
            if (get && (route == "achievements" || route == "quests" || route == "assetbundles")) return Json(data[route].DeepClone());

            // Everything else is the signed-in user's own.
            if (userId == null || !users.TryGetValue(userId, out User user) || user.Token != token) return Error(401, "not signed in");
            string[] parts = route.Split('/');
            if (get && route == "userstats/timestamp")
                return Json(new JsonObject { ["updatedAt"] = user.Save == null ? "" : Timestamp(user.UpdatedAt) });
            if (get && route == "userstats")
            {
                if (user.Save == null) return Error(404, "no save");
                JsonObject save = user.Save.DeepClone().AsObject();
                save["updatedAt"] = Timestamp(user.UpdatedAt);
                return Json(save);
            }
            if (post && route == "userstats")
            {
                user.Save = JsonNode.Parse(body).AsObject();
                // Each push is later than the one before, even within the same millisecond.
                DateTimeOffset now = DateTimeOffset.UtcNow;
                user.UpdatedAt = now > user.UpdatedAt ? now : user.UpdatedAt.AddMilliseconds(1);
                return Json(new JsonObject { ["updatedAt"] = Timestamp(user.UpdatedAt) });
            }
            if (get && route == "products") return Products(user);
            if (post && parts.Length == 3 && parts[0] == "products" && parts[2] == "purchase")
            {
                if (!data["products"].AsObject().SelectMany(kind => ProductIds(kind.Value)).Contains(parts[1])) return Error(404, "unknown product");
                user.Purchases.Add(parts[1]);
                return Json(new JsonObject { ["productId"] = parts[1] });
            }
            if (get && route == "gifts")
            {
                JsonNode gift = user.Gift ?? new JsonObject();
                user.Gift = null;
                return Json(gift);
            }
            if (get && route == "ranking") return Ranking(user);
            if (get && parts.Length == 3 && parts[0] == "assetbundles")
            {
                string file = data["bundleFiles"][parts[1] + "/" + parts[2]]?.GetValue<string>();
                return file == null ? Error(404, "no such bundle") : (200, Encoding.UTF8.GetBytes(file));
            }
            return Error(404, "unknown route");
        }

        /// <summary>A valid auth code is "authcode-" and the player's id; each login issues a new access token.</summary>
        (int, byte[]) Login(JsonNode login)
        {
            string id = login["id"]?.GetValue<string>();
            if (string.IsNullOrEmpty(id) || login["authCode"]?.GetValue<string>() != "authcode-" + id) return Error(401, "invalid auth code");
            if (!users.TryGetValue(id, out User user))
            {
                user = new User { Gift = data["newUserGift"].DeepClone() };
                users[id] = user;
            }
            user.Name = login["userName"]?.GetValue<string>() ?? id;
            user.Token = Guid.NewGuid().ToString("N");
            return Json(new JsonObject { ["userId"] = id, ["accessToken"] = user.Token });
        }

        static IEnumerable<string> ProductIds(JsonNode list) => list.AsArray().Select(product => product["id"].GetValue<string>());

        (int, byte[]) Products(User user)
        {
            JsonObject products = data["products"].DeepClone().AsObject();
            var bought = new JsonArray();
            foreach (string id in user.Purchases.Intersect(ProductIds(data["products"][data["nonConsumableProducts"].GetValue<string>()]))) bought.Add(id);
            products["purchasedNonConsumables"] = bought;
            return Json(products);
        }

        /// <summary>Players with a save, by points: the sum over levels of each level's best score of any difficulty.</summary>
        (int, byte[]) Ranking(User user)
        {
            List<User> ranked = users.Values.Where(u => u.Save != null).OrderByDescending(Points).ThenBy(u => u.Name).ToList();
            var list = new JsonArray();
            for (int i = 0; i < ranked.Count && i < 100; i++)
                list.Add(new JsonObject { ["position"] = i + 1, ["name"] = ranked[i].Name, ["points"] = Points(ranked[i]) });
            return Json(new JsonObject { ["ranking"] = list, ["playerPosition"] = ranked.IndexOf(user) + 1 });
        }

        static int Points(User user) =>
            (user.Save["levels"] as JsonObject ?? new JsonObject()).Sum(level =>
                (level.Value["highscores"] as JsonObject ?? new JsonObject()).Select(score => score.Value["bestScore"]?.GetValue<int>() ?? 0).DefaultIfEmpty(0).Max());

        static string Timestamp(DateTimeOffset time) => time.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        static (int, byte[]) Json(JsonNode node) => (200, Encoding.UTF8.GetBytes(node.ToJsonString()));

        static (int, byte[]) Error(int status, string message) =>
            (status, Encoding.UTF8.GetBytes(new JsonObject { ["error"] = message }.ToJsonString()));
    }
}
