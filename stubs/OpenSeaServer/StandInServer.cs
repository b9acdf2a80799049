// Stands in for the OpenSea v1 API, the CryptoKitties API, the Google News RSS feed and the media they link to.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace OpenSeaServer
{
    public static class StandInServer
    {
        #region Data Objects
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly Dictionary<string, string> TypesByExtension = new Dictionary<string, string>
        {
            [".png"] = "image/png", [".jpg"] = "image/jpeg", [".svg"] = "image/svg+xml",
            [".mp3"] = "audio/mpeg", [".mp4"] = "video/mp4", [".html"] = "text/html",
        };
        private record Item(string Owner, JsonObject Asset, JsonObject Contract);
        public static ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();
        #endregion

        #region Public Methods
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            int keyAt = Array.IndexOf(args, "--require-key");
            string key = keyAt >= 0 && keyAt + 1 < args.Length ? args[keyAt + 1] : (args.Length > 1 && keyAt < 0 ? args[1] : null);
            var app = Start(port, key);
            Console.WriteLine($"Stand-in server listening on {BaseUrl(app)}");
            app.WaitForShutdown();
            return 0;
        }

        public static string BaseUrl(WebApplication app)
        {
            return app.Urls.First();
        }

        public static WebApplication Start(int port, string requiredKey = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            var app = builder.Build();
            app.Use((context, next) =>
            {
                Requests.Enqueue(context.Request.Path + context.Request.QueryString);
                return next(context);
            });

            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "data.json")));
            var contracts = data["contracts"].AsObject();
            var items = data["owners"].AsObject()
                .SelectMany(o => o.Value.AsArray().Select(a => new Item(o.Key, a.AsObject(), contracts[(string)a["contract"]].AsObject())))
                .ToList();
            var mediaNames = items.SelectMany(i => new[] { "image_url", "animation_url", "image_original_url" }.Select(k => (string)i.Asset[k]))
                .Concat(data["news"].AsArray().Select(n => (string)n["link"]))
                .Where(u => u != null).ToHashSet();

            app.MapGet("/api/v1/assets", (HttpRequest req) =>
            {
                string key = req.Headers["X-API-KEY"];
                // Any request with an X-API-KEY header passes when the server was started without
                // a required key, whereas the real OpenSea API rejects keys it did not issue.
                if (key == null || (requiredKey != null && key != requiredKey))
                {
                    return Results.StatusCode(401);
                }
                string owner = req.Query["owner"];
                var addresses = req.Query["asset_contract_addresses"].ToArray();
                var tokens = req.Query["token_ids"].ToArray();
                int offset = int.TryParse(req.Query["offset"], out var o) ? o : 0;
                int limit = int.TryParse(req.Query["limit"], out var l) ? Math.Min(l, 50) : 20;
                var found = items.Where(i => owner == null || Same(i.Owner, owner))
                    .Where(i => addresses.Length == 0 || addresses.Where((a, n) => Same((string)i.Contract["address"], a) && (n >= tokens.Length || tokens[n] == (string)i.Asset["token_id"])).Any());
                found = req.Query["order_direction"] == "asc" ? found.OrderBy(i => (int)i.Asset["id"]) : found.OrderByDescending(i => (int)i.Asset["id"]);
                var page = found.Skip(offset).Take(limit).Select(i => (JsonNode)ToOpenSea(i, Base(req)));
                return Json(new JsonObject { ["assets"] = new JsonArray(page.ToArray()) });
            });

            app.MapGet("/api/v1/events", (HttpRequest req) =>
            {
                string address = req.Query["asset_contract_address"], token = req.Query["token_id"];
                // Each transaction hash is a SHA-256 of the event's own JSON. It stays the same
                // from run to run but names no real transaction, unlike the chain hashes OpenSea
                // returns.
                var events = data["events"].AsArray()
                    .Where(e => Same((string)contracts[(string)e["contract"]]["address"], address) && (string)e["token_id"] == token)
                    .Select(e => (JsonNode)new JsonObject
                    {
                        ["id"] = data["events"].AsArray().IndexOf(e) + 1,
                        ["event_type"] = (string)e["event_type"],
                        ["event_timestamp"] = (string)e["event_timestamp"],
                        ["total_price"] = (string)e["total_price"],
                        ["transaction"] = new JsonObject
                        {
                            ["from_account"] = new JsonObject { ["address"] = (string)e["from"] },
                            ["to_account"] = new JsonObject { ["address"] = (string)e["to"] },
                            ["created_date"] = (string)e["event_timestamp"],
                            ["transaction_hash"] = "0x" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(e.ToJsonString()))).ToLowerInvariant(),
                        },
                    });
                return Json(new JsonObject { ["asset_events"] = new JsonArray(events.ToArray()) });
            });

            app.MapGet("/v1/kitties/{id}", (HttpRequest req, string id) =>
            {
                var kitty = items.FirstOrDefault(i => ((string)i.Contract["name"]).Contains("Kitties") && (string)i.Asset["token_id"] == id);
                return kitty == null ? Results.NotFound() : Json(new JsonObject { ["assets"] = new JsonArray(ToOpenSea(kitty, Base(req))) });
            });

            app.MapGet("/rss/search", (HttpRequest req) =>
            {
                string query = req.Query["q"];
                var words = (query ?? "").Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
                // Publication times are rebuilt on every request from days_ago against the current
                // clock, so they shift with the day of the run. The Google News feed gives each
                // item a fixed time.
                var news = data["news"].AsArray()
                    .Where(n => words.Length == 0 || words.Any(w => ((string)n["title"]).Contains(w, StringComparison.OrdinalIgnoreCase)))
                    .Select(n => new XElement("item",
                        new XElement("title", (string)n["title"]),
                        new XElement("link", Base(req) + (string)n["link"]),
                        new XElement("pubDate", DateTimeOffset.UtcNow.AddDays(-(double)n["days_ago"]).ToString("r"))));
                var rss = new XElement("rss", new XAttribute("version", "2.0"),
                    new XElement("channel", new XElement("title", $"{query} - News"), new XElement("link", Base(req)), new XElement("description", $"News about {query}"), news));
                return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + rss, "application/rss+xml");
            });

            app.MapGet("/media/{name}", (string name) =>
            {
                string path = "/media/" + name;
                if (!mediaNames.Contains(path))
                {
                    Logger.Info($"No media {path}");
                    return Results.NotFound();
                }
                var info = data["media"][path];
                if (info?["status"] != null)
                {
                    return Results.StatusCode((int)info["status"]);
                }
                string type = (string)info?["type"] ?? TypesByExtension.GetValueOrDefault(Path.GetExtension(name), "application/octet-stream");
                int width = (int?)info?["w"] ?? (int)data["media_size"][0], height = (int?)info?["h"] ?? (int)data["media_size"][1];
                return Results.Bytes(MakeMedia(name, type, width, height), type);
            });

            app.Start();
            return app;
        }
        #endregion

        #region Private Methods
        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static string Base(HttpRequest req)
        {
            return $"{req.Scheme}://{req.Host}";
        }

        private static IResult Json(JsonNode node)
        {
            return Results.Text(node.ToJsonString(), "application/json");
        }

        private static JsonObject ToOpenSea(Item item, string baseUrl)
        {
            string Url(string key) => item.Asset[key] == null ? null : baseUrl + (string)item.Asset[key];
            var contract = item.Contract.DeepClone().AsObject();
            contract.Remove("collection");
            var traits = (item.Asset["traits"]?.AsObject() ?? new JsonObject())
                .Select(t => (JsonNode)new JsonObject { ["trait_type"] = t.Key, ["value"] = t.Value.DeepClone() });
            return new JsonObject
            {
                ["id"] = (int)item.Asset["id"],
                ["token_id"] = (string)item.Asset["token_id"],
                ["name"] = (string)item.Asset["name"],
                ["description"] = (string)item.Asset["description"],
                ["image_url"] = Url("image_url"),
                ["image_preview_url"] = Url("image_url"),
                ["image_thumbnail_url"] = Url("image_url"),
                ["image_original_url"] = Url("image_original_url") ?? Url("image_url"),
                ["animation_url"] = Url("animation_url"),
                ["animation_original_url"] = Url("animation_url"),
                ["asset_contract"] = contract,
                ["collection"] = item.Contract["collection"].DeepClone(),
                ["owner"] = new JsonObject { ["address"] = item.Owner },
                ["traits"] = new JsonArray(traits.ToArray()),
            };
        }

        /// <summary>
        /// Media is made up from the name alone. A SHA-256 of the name picks one colour, so images
        /// are a flat fill of it and the SVG is a filled rect with the name. Audio and video are
        /// fixed short byte runs, so none of it is the linked file's real content.
        /// </summary>
        private static byte[] MakeMedia(string name, string type, int width, int height)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(name));
            var colour = new SKColor(hash[0], hash[1], hash[2]);
            switch (type)
            {
                case "image/png":
                case "image/jpeg":
                    using (var bitmap = new SKBitmap(width, height))
                    {
                        using (var canvas = new SKCanvas(bitmap))
                        {
                            canvas.Clear(colour);
                        }
                        using var encoded = bitmap.Encode(type == "image/png" ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 80);
                        return encoded.ToArray();
                    }
                case "image/svg+xml":
                    return Encoding.UTF8.GetBytes($"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 {width} {height}\" width=\"{width}\" height=\"{height}\">"
                        + $"<rect width=\"{width}\" height=\"{height}\" fill=\"#{colour.Red:x2}{colour.Green:x2}{colour.Blue:x2}\"/>"
                        + $"<text x=\"{width / 2}\" y=\"{height / 2}\" text-anchor=\"middle\" font-size=\"{height / 10}\">{name}</text></svg>");
                case "audio/mpeg":
                    var frame = new byte[417];
                    new byte[] { 0xFF, 0xFB, 0x90, 0x64 }.CopyTo(frame, 0);
                    return Enumerable.Repeat(frame, 38).SelectMany(f => f).ToArray();
                case "video/mp4":
                    return new byte[] { 0, 0, 0, 0x18 }.Concat(Encoding.ASCII.GetBytes("ftypisom")).Concat(new byte[] { 0, 0, 2, 0 })
                        .Concat(Encoding.ASCII.GetBytes("isommp41")).Concat(new byte[] { 0, 0, 0, 8 }).Concat(Encoding.ASCII.GetBytes("mdat")).ToArray();
                default:
                    return Encoding.UTF8.GetBytes($"<!DOCTYPE html><html><body><h1>{name}</h1></body></html>");
            }
        }
        #endregion
    }
}
