// Stands in for the back-office "middleware" server that the kiosk's MiddlewareClient talks to
// (Kiosk.Core/Service.Middleware/MiddlewareClient.cs).
// It answers every route the client calls, checks x-api-key, grants a key on provisioning, serves the
// catalogue kept in a JSON data file and stores in that file what the kiosk posts.
// Usage: dotnet MiddlewareServer.dll http://127.0.0.1:5080/ sample-data.json
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace MiddlewareServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string dataFile;
        private readonly JsonObject data;
        private readonly Random random = new Random();

        public Server(string url, string dataFile)
        {
            this.dataFile = dataFile;
            data = File.Exists(dataFile) ? JsonNode.Parse(File.ReadAllText(dataFile)).AsObject() : new JsonObject();
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: MiddlewareServer <url, e.g. http://127.0.0.1:5080/> <data file.json>");
                return;
            }
            new Server(args[0], args[1]).Start();
            Console.WriteLine($"Middleware stand-in listening on {args[0]} with data in {args[1]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            listener.Close();
        }

        private async Task Listen()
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
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                int status;
                string text;
                lock (data)
                {
                    status = Answer(context.Request, body, out text);
                }
                response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
                response.ContentType = text != null && (text.StartsWith("[") || text.StartsWith("{")) ? "application/json" : "text/plain";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        // Returns the status code; text is the body. Routes are api/<route>[/<equipment name>], matched case-insensitively;
        // the lists served and stored are kept in the data file under the lower-case route name.
        private int Answer(HttpListenerRequest request, string body, out string text)
        {
            text = string.Empty;
            var segments = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            if (segments.Length < 2 || !segments[0].Equals("api", StringComparison.OrdinalIgnoreCase))
            {
                return 404;
            }
            var route = segments[1].ToLowerInvariant();
            var name = segments.Length > 2 ? segments[2] : null;
            var post = request.HttpMethod == "POST";

            if (route == "ping")
            {
                text = "PONG";
                return 200;
            }
            if (route == "provision" && post)
            {
                text = Provision(JsonNode.Parse(body)?["tag"]?.GetValue<string>());
                return 200;
            }

            var apiKey = request.Headers["x-api-key"];
            var equipment = List("equipment").OfType<JsonObject>().FirstOrDefault(e => !string.IsNullOrEmpty(apiKey) && (string)e["ApiKey"] == apiKey);
            if (equipment == null)
            {
                return 401;
            }

            if (post)
            {
                switch (route)
                {
                    case "sales":
                    case "reloads":
                    case "messages":
                    case "events":
                        foreach (var item in JsonNode.Parse(body).AsArray())
                        {
                            Store(route, item.DeepClone(), name);
                        }
                        text = "true";
                        return 200;
                    case "cash":
                        Store("collections", JsonNode.Parse(body), name);
                        text = "true";
                        return 200;
                    case "metadataupdate":
                        equipment["Metadata"] = JsonNode.Parse(body);
                        Save();
                        text = "true";
                        return 200;
                }
                return 404;
            }

            switch (route)
            {
                case "products":
                case "planogram":
                case "displayograms":
                case "productimages":
                case "promotions":
                case "advertisements":
                case "networkusage":
                    text = List(route).ToJsonString();
                    return 200;
                case "productimage":
                    return Find("productimages", "ProductCode", request.QueryString["productCode"], "ImageType", request.QueryString["imageType"], out text);
                case "datafile":
                    return Find("datafiles", "Id", request.QueryString["dataFileGuid"], null, null, out text);
                case "weather":
                    text = data["weather"]?.ToJsonString() ?? string.Empty;
                    return 200;
                case "heartbeat":
                    // The body is the command for the kiosk (SoftReboot, Reboot, UpdateProducts, ...), given once.
                    text = (string)equipment["Command"] ?? string.Empty;
                    equipment["Command"] = null;
                    equipment["LastHeartbeat"] = DateTime.UtcNow;
                    Save();
                    return 200;
            }
            return 404;
        }

        // One kiosk per tag: the first request creates it with its name, key and activation code.
        private string Provision(string tag)
        {
            var equipment = List("equipment");
            var kiosk = equipment.OfType<JsonObject>().FirstOrDefault(e => tag != null && (string)e["Tag"] == tag);
            if (kiosk == null)
            {
                kiosk = new JsonObject
                {
                    ["Name"] = $"KIOSK-{equipment.Count + 1:000}",
                    ["Tag"] = tag,
                    ["ApiKey"] = Guid.NewGuid().ToString("N"),
                    ["ActivationCode"] = random.Next(100000, 1000000).ToString()
                };
                equipment.Add(kiosk);
                Save();
            }
            return new JsonObject
            {
                ["ActivationCode"] = (string)kiosk["ActivationCode"],
                ["ApiKey"] = (string)kiosk["ApiKey"],
                ["Name"] = (string)kiosk["Name"]
            }.ToJsonString();
        }

        private int Find(string list, string key1, string value1, string key2, string value2, out string text)
        {
            var item = List(list).OfType<JsonObject>().FirstOrDefault(i =>
                string.Equals((string)i[key1], value1, StringComparison.OrdinalIgnoreCase)
                && (key2 == null || string.Equals((string)i[key2], value2, StringComparison.OrdinalIgnoreCase)));
            text = item?.ToJsonString() ?? string.Empty;
            return item == null ? 404 : 200;
        }

        private void Store(string list, JsonNode item, string equipmentName)
        {
            item["Equipment"] = equipmentName;
            item["Received"] = DateTime.UtcNow;
            List(list).Add(item);
            Save();
        }

        private JsonArray List(string key)
        {
            if (!(data[key] is JsonArray))
            {
                data[key] = new JsonArray();
            }
            return data[key].AsArray();
        }

        private void Save()
        {
            // Written beside and moved over, so a reader never sees half a file.
            File.WriteAllText(dataFile + ".tmp", data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(dataFile + ".tmp", dataFile, true);
        }
    }
}
