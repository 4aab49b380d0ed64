// Stand-in for the user's IPTV panel (Xtream Codes, OneStream, M3U) and the app's backend (account, cloud, login codes, devices, avatars).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PurpleStubServer;

public record StubRequest(string Method, string Path, string Query, string Body)
{
    public override string ToString() => Method + " " + Path + Query;
}

public partial class StubServer : IAsyncDisposable
{
    static readonly JsonSerializerOptions JsonOut = new() { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAEElEQVR42mNocDgARwzEcQBsUhgB7V7jEAAAAABJRU5ErkJggg==");

    readonly WebApplication app;
    readonly Catalog catalog;
    readonly List<StubRequest> received = new();
    readonly object gate = new();
    int nextId = 5001;

    public string BaseUrl { get; private set; }

    // Images (by name, e.g. "channel-106.png") answered only after this delay, as a slow download is.
    public Dictionary<string, TimeSpan> SlowImages { get; } = new();

    // "METHOD /path?query" of every request received so far.
    public List<string> Requests
    {
        get { lock (received) { return received.Select(r => r.ToString()).ToList(); } }
    }

    // Every request received so far, with its body (form or JSON text).
    public List<StubRequest> Received
    {
        get { lock (received) { return received.ToList(); } }
    }

    StubServer(int port)
    {
        string dir = AppContext.BaseDirectory;
        var readOptions = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
        catalog = JsonSerializer.Deserialize<Catalog>(File.ReadAllText(Path.Combine(dir, "catalog.json")), readOptions);
        accounts.AddRange(catalog.Accounts);

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = dir });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        app = builder.Build();
        // Each request body is read into memory and the stream rewound so handlers can still read
        // the form, then the request is logged for Requests and Received; a real panel or backend
        // keeps no such log for callers to read.
        app.Use(async (context, next) =>
        {
            var req = context.Request;
            req.EnableBuffering();
            string body = await new StreamReader(req.Body, Encoding.UTF8, false, 1024, true).ReadToEndAsync();
            req.Body.Position = 0;
            context.Items["body"] = body;
            lock (received)
            {
                received.Add(new StubRequest(req.Method, req.Path.Value, req.QueryString.Value, body));
            }
            await next();
        });
        app.MapGet("/images/{*name}", async (string name) =>
        {
            // Every name, known or not, gets the same PNG bytes after the SlowImages delay, which
            // is zero when the name is absent; a real image host answers each name with its own
            // image.
            await Task.Delay(SlowImages.GetValueOrDefault(name));
            return Results.Bytes(Png, "image/png");
        });
        MapPanel();
        MapBackend();
    }

    public static async Task<StubServer> StartAsync(int port)
    {
        var server = new StubServer(port);
        await server.app.StartAsync();
        server.BaseUrl = server.app.Urls.First().TrimEnd('/');
        return server;
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public Task StopAsync() => app.StopAsync();

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }

    static string Base(HttpRequest req) => req.Scheme + "://" + req.Host;

    static IResult Json(object value, int status = 200) => Results.Json(value, JsonOut, statusCode: status);

    static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    string NextId()
    {
        lock (gate)
        {
            return (nextId++).ToString();
        }
    }

    static string Unix(string date) =>
        new DateTimeOffset(DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture), TimeSpan.Zero).ToUnixTimeSeconds().ToString();

    static async Task<IFormCollection> Form(HttpRequest req) => req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;

    static string Get(IFormCollection form, string key) => form[key].ToString().Trim();

    static JsonObject BodyJson(HttpContext context)
    {
        try
        {
            return JsonNode.Parse((string)context.Items["body"]) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static string Get(JsonObject body, string key) => body?[key]?.ToString() ?? "";

    static string Bearer(HttpRequest req)
    {
        string header = req.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ") ? header.Substring(7).Trim() : "";
    }
}

class Catalog
{
    public PanelUser Panel;
    public Dictionary<string, List<Category>> Categories;
    public List<Channel> Live;
    public List<Movie> Movies;
    public List<Show> Series;
    public List<Account> Accounts;
    public List<LoginCode> Codes;
    public List<Device> Devices;
    public List<AvatarGroup> Avatars;
}

class PanelUser { public string Username, Password, Created; }

class Category { public string Id, Name; }

class Programme { public string Title, Description; public int Minutes; }

class Channel { public int Id, Archive; public string Name, Category, Added; public List<Programme> Epg; }

class Movie { public int Id, Minutes; public double Rating; public string Name, Category, Added, Year, Genre, Plot, Cast, Director, Trailer, Ext; }

class Episode { public string Title, Plot; }

class Show { public int Id, Minutes; public double Rating; public string Name, Category, Added, Year, Genre, Plot, Cast, Director, Trailer; public List<List<Episode>> Seasons; }

class Account { public string Id, FirstName, LastName, Email, Password; public bool Active; }

class DnsEntry { public string Title, Path; }

class Announcement { public string Title, Date, Text, Image; }

class LoginCode { public string Code, Mode, MultiProfile, ServerSelection; public List<DnsEntry> Dns; public List<Announcement> Announce; }

class DevicePlaylist { public string Id, Name, Type; }

class Device { public string Code, UserId; public List<DevicePlaylist> Playlists; }

class AvatarItem { public string Title, Image; }

class AvatarGroup { public string Name; public List<AvatarItem> Items; }
