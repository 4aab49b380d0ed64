// Stand-in for the IPTV panel: Xtream Codes player_api.php, OneStream /play/b2c/v1 and the M3U playlist, served from catalog.json.
using System.Globalization;
using System.Text;

namespace PurpleStubServer;

public partial class StubServer
{
    readonly Dictionary<string, long> streamTokens = new();

    void MapPanel()
    {
        app.MapMethods("/player_api.php", new[] { "GET", "POST" }, async (HttpRequest req) =>
        {
            var form = await Form(req);
            string Param(string key) => req.Query.ContainsKey(key) ? req.Query[key].ToString() : Get(form, key);

            string user = Param("username"), pass = Param("password"), b = Base(req);
            if (!IsPanelUser(user, pass))
            {
                return Json(new { user_info = new { auth = 0 } });
            }
            switch (Param("action"))
            {
                case "":
                    // The account details are fixed: exp_date is always one year after the
                    // request, active_cons always 0 and max_connections always 2, where a real
                    // Xtream Codes panel reports the account's stored expiry and its current
                    // connection count.
                    return Json(new
                    {
                        user_info = new
                        {
                            username = user, password = pass, message = "Welcome to Purple TV", auth = 1, status = "Active",
                            exp_date = (Now + 365 * 86400L).ToString(), is_trial = "0", active_cons = "0",
                            created_at = Unix(catalog.Panel.Created), max_connections = "2"
                        }
                    });
                case "get_live_categories": return Json(CategoryList("live"));
                case "get_vod_categories": return Json(CategoryList("vod"));
                case "get_series_categories": return Json(CategoryList("series"));
                case "get_live_streams": return Json(catalog.Live.Select((c, i) => LiveItem(b, c, i, null)));
                case "get_vod_streams": return Json(catalog.Movies.Select((m, i) => MovieItem(b, m, i, null)));
                case "get_series": return Json(catalog.Series.Select((s, i) => SeriesItem(b, s, i, null)));
                case "get_short_epg": return ShortEpg(Param("stream_id"), Param("limit"));
                case "get_simple_data_table": return EpgTable(Param("stream_id"));
                case "get_vod_info": return MovieInfo(b, Param("vod_id"));
                case "get_series_info": return SeriesInfo(b, Param("series_id"), null);
                default: return Json(new { message = "Unknown action" }, 400);
            }
        });

        app.MapPost("/play/b2c/v1/auth", async (HttpRequest req) =>
        {
            var form = await Form(req);
            if (!IsPanelUser(Get(form, "username"), Get(form, "password")))
            {
                return Json(new { message = "Invalid username or password" }, 401);
            }
            string token = NewToken();
            long exp = Now + 86400;
            lock (gate)
            {
                streamTokens[token] = exp;
            }
            return Json(new { auth_token = token, exp });
        });
        app.MapGet("/play/b2c/v1/categories/{type}", (HttpRequest req, string type) =>
            TokenError(req) ?? (catalog.Categories.ContainsKey(type) ? Json(new { content = CategoryList(type) }) : NotFound()));
        app.MapGet("/play/b2c/v1/content/{type}", (HttpRequest req, string type) =>
        {
            string b = Base(req), token = req.Query["token"], category = req.Query["category_id"];
            var items = type switch
            {
                "live" => catalog.Live.Select((c, i) => (c.Category, Item: (object)LiveItem(b, c, i, token))),
                "vod" => catalog.Movies.Select((m, i) => (m.Category, Item: (object)MovieItem(b, m, i, token))),
                "series" => catalog.Series.Select((s, i) => (s.Category, Item: (object)SeriesItem(b, s, i, token))),
                _ => null
            };
            bool all = string.IsNullOrEmpty(category) || category == "all";
            return TokenError(req) ?? (items == null ? NotFound() : Json(new { content = items.Where(x => all || x.Category == category).Select(x => x.Item) }));
        });
        app.MapGet("/play/b2c/v1/content/{type}/{id}", (HttpRequest req, string type, string id) =>
            TokenError(req) ?? (type == "vod" ? MovieInfo(Base(req), id) : type == "series" ? SeriesInfo(Base(req), id, req.Query["token"]) : NotFound()));
        app.MapGet("/play/b2c/v1/epg/{id}/short", (HttpRequest req, string id) => TokenError(req) ?? ShortEpg(id, req.Query["limit"]));
        app.MapGet("/play/b2c/v1/epg/{id}", (HttpRequest req, string id) => TokenError(req) ?? EpgTable(id));

        // A web site at a mistyped panel address: every path answers with its page.
        app.MapMethods("/site/{*path}", new[] { "GET", "POST" }, () => Results.Text("<html><body>Welcome</body></html>", "text/html"));

        app.MapGet("/get.php", (HttpRequest req) =>
        {
            string user = req.Query["username"], pass = req.Query["password"], b = Base(req);
            if (!IsPanelUser(user, pass))
            {
                return Results.Text("Invalid username or password", statusCode: 401);
            }
            var text = new StringBuilder("#EXTM3U\n");
            // Only live channels are written; a real Xtream Codes m3u_plus playlist also lists the
            // panel's movies and series.
            foreach (var c in catalog.Live)
            {
                string group = catalog.Categories["live"].Find(x => x.Id == c.Category)?.Name;
                text.Append($"#EXTINF:-1 tvg-id=\"{EpgId(c)}\" tvg-name=\"{c.Name}\" tvg-logo=\"{b}/images/channel-{c.Id}.png\" group-title=\"{group}\",{c.Name}\n");
                text.Append($"{b}/live/{user}/{pass}/{c.Id}.m3u8\n");
            }
            return Results.Text(text.ToString(), "audio/x-mpegurl");
        });
    }

    bool IsPanelUser(string user, string pass) => user == catalog.Panel.Username && pass == catalog.Panel.Password;

    static IResult NotFound() => Json(new { message = "Not found" }, 404);

    IResult TokenError(HttpRequest req)
    {
        lock (gate)
        {
            bool valid = streamTokens.TryGetValue(req.Query["token"].ToString(), out long exp) && exp > Now;
            return valid ? null : Json(new { message = "Invalid or expired token" }, 401);
        }
    }

    List<object> CategoryList(string kind) =>
        catalog.Categories[kind].Select(c => (object)new { category_id = c.Id, category_name = c.Name, parent_id = 0 }).ToList();

    static string EpgId(Channel c) => c.Name.ToLowerInvariant().Replace(' ', '.');

    static string Rating(double rating) => rating.ToString("0.0", CultureInfo.InvariantCulture);

    static string StreamLink(string b, string kind, string id, string ext, string token) => $"{b}/play/b2c/v1/stream/{kind}/{id}.{ext}?token={token}";

    Dictionary<string, object> LiveItem(string b, Channel c, int index, string token)
    {
        var item = new Dictionary<string, object>
        {
            ["num"] = index + 1, ["name"] = c.Name, ["stream_type"] = "live", ["stream_id"] = c.Id.ToString(),
            ["stream_icon"] = $"{b}/images/channel-{c.Id}.png", ["epg_channel_id"] = EpgId(c), ["added"] = Unix(c.Added),
            ["is_adult"] = "0", ["category_id"] = c.Category, ["custom_sid"] = "", ["tv_archive"] = c.Archive > 0 ? 1 : 0,
            ["direct_source"] = "", ["tv_archive_duration"] = c.Archive
        };
        if (token != null)
        {
            item["categories"] = new[] { int.Parse(c.Category) };
            item["links"] = new { m3u8 = StreamLink(b, "live", c.Id.ToString(), "m3u8", token), ts = StreamLink(b, "live", c.Id.ToString(), "ts", token) };
        }
        return item;
    }

    Dictionary<string, object> MovieItem(string b, Movie m, int index, string token)
    {
        var item = new Dictionary<string, object>
        {
            ["num"] = index + 1, ["name"] = m.Name, ["stream_type"] = "movie", ["stream_id"] = m.Id.ToString(),
            ["stream_icon"] = $"{b}/images/movie-{m.Id}.png", ["rating"] = Rating(m.Rating), ["rating_5based"] = Math.Round(m.Rating / 2, 2),
            ["added"] = Unix(m.Added), ["is_adult"] = "0", ["category_id"] = m.Category, ["container_extension"] = m.Ext,
            ["custom_sid"] = "", ["direct_source"] = ""
        };
        if (token != null)
        {
            item["categories"] = new[] { int.Parse(m.Category) };
            item["links"] = new Dictionary<string, string> { [m.Ext] = StreamLink(b, "movie", m.Id.ToString(), m.Ext, token) };
        }
        return item;
    }

    Dictionary<string, object> SeriesItem(string b, Show s, int index, string token)
    {
        var item = new Dictionary<string, object>
        {
            ["num"] = index + 1, ["name"] = s.Name, ["series_id"] = s.Id.ToString(), ["cover"] = $"{b}/images/series-{s.Id}.png",
            ["plot"] = s.Plot, ["cast"] = s.Cast, ["director"] = s.Director, ["genre"] = s.Genre, ["releaseDate"] = s.Year,
            ["last_modified"] = Unix(s.Added), ["rating"] = Rating(s.Rating), ["rating_5based"] = Math.Round(s.Rating / 2, 2),
            ["backdrop_path"] = new[] { $"{b}/images/series-{s.Id}-backdrop.png" }, ["youtube_trailer"] = s.Trailer,
            ["episode_run_time"] = s.Minutes.ToString(), ["category_id"] = s.Category
        };
        if (token != null)
        {
            item["categories"] = new[] { int.Parse(s.Category) };
        }
        return item;
    }

    IResult MovieInfo(string b, string id)
    {
        var m = catalog.Movies.Find(x => x.Id.ToString() == id);
        if (m == null)
        {
            return Json(new { message = "Movie not found" }, 404);
        }
        return Json(new
        {
            info = new
            {
                movie_image = $"{b}/images/movie-{m.Id}.png", name = m.Name, backdrop = $"{b}/images/movie-{m.Id}-backdrop.png",
                youtube_trailer = m.Trailer, genre = m.Genre, plot = m.Plot, cast = m.Cast, rating = Rating(m.Rating), director = m.Director,
                releasedate = m.Year, backdrop_path = new[] { $"{b}/images/movie-{m.Id}-backdrop.png" }, duration_secs = m.Minutes * 60,
                duration = TimeSpan.FromMinutes(m.Minutes).ToString(@"hh\:mm\:ss")
            }
        });
    }

    IResult SeriesInfo(string b, string id, string token)
    {
        var s = catalog.Series.Find(x => x.Id.ToString() == id);
        if (s == null)
        {
            return Json(new { message = "Series not found" }, 404);
        }
        var episodes = new Dictionary<string, object>();
        for (int season = 1; season <= s.Seasons.Count; season++)
        {
            episodes[season.ToString()] = s.Seasons[season - 1].Select((e, i) =>
            {
                string episodeId = $"{s.Id}{season:00}{i + 1:00}";
                var item = new Dictionary<string, object>
                {
                    ["id"] = episodeId, ["episode_num"] = i + 1, ["title"] = e.Title, ["container_extension"] = "mp4", ["added"] = Unix(s.Added),
                    ["info"] = new
                    {
                        movie_image = $"{b}/images/episode-{episodeId}.png", releaseDate = s.Year, plot = e.Plot,
                        rating = (int)Math.Round(s.Rating), rating_5based = Math.Round(s.Rating / 2, 2),
                        duration_secs = s.Minutes * 60, duration = TimeSpan.FromMinutes(s.Minutes).ToString(@"hh\:mm\:ss")
                    },
                    ["season"] = season, ["custom_sid"] = "", ["direct_source"] = ""
                };
                if (token != null)
                {
                    item["links"] = new { mp4 = StreamLink(b, "series", episodeId, "mp4", token) };
                }
                return item;
            }).ToList();
        }
        return Json(new
        {
            seasons = s.Seasons.Select((eps, i) => new
            {
                air_date = s.Year + "-01-01", episode_count = eps.Count, id = $"{s.Id}{i + 1:00}", name = $"Season {i + 1}",
                season_number = (i + 1).ToString(), overview = s.Plot, cover = $"{b}/images/series-{s.Id}.png", cover_big = $"{b}/images/series-{s.Id}.png"
            }),
            info = new
            {
                name = s.Name, cover = $"{b}/images/series-{s.Id}.png", youtube_trailer = s.Trailer, genre = s.Genre, releaseDate = s.Year,
                plot = s.Plot, cast = s.Cast, rating = Rating(s.Rating), rating_5based = Math.Round(s.Rating / 2, 2), director = s.Director,
                backdrop_path = new[] { $"{b}/images/series-{s.Id}-backdrop.png" }, last_modified = Unix(s.Added),
                episode_run_time = s.Minutes.ToString(), category_id = s.Category
            },
            episodes
        });
    }

    // Now and the next few programmes.
    IResult ShortEpg(string streamId, string limit)
    {
        var c = catalog.Live.Find(x => x.Id.ToString() == streamId);
        long now = Now;
        int take = int.TryParse(limit, out int n) && n > 0 ? n : 4;
        return Json(new { epg_listings = c == null ? new List<object>() : Programmes(c, now, now + 86400, now).Take(take).ToList() });
    }

    // The archived past days (at least one), now, and the next week.
    IResult EpgTable(string streamId)
    {
        var c = catalog.Live.Find(x => x.Id.ToString() == streamId);
        long now = Now;
        return Json(new { epg_listings = c == null ? new List<object>() : Programmes(c, now - Math.Max(c.Archive, 1) * 86400L, now + 7 * 86400L, now).ToList() });
    }

    // The channel's programme list laid back-to-back from the Unix epoch, repeating, clipped to [from, to).
    static IEnumerable<object> Programmes(Channel c, long from, long to, long now)
    {
        long cycle = c.Epg.Sum(p => p.Minutes) * 60L;
        long start = from - from % cycle;
        for (int i = 0; start < to; i = (i + 1) % c.Epg.Count)
        {
            var p = c.Epg[i];
            long stop = start + p.Minutes * 60L;
            if (stop > from)
            {
                yield return new
                {
                    id = $"{c.Id}{start}", epg_id = c.Id.ToString(), title = Base64(p.Title), lang = "en", start = Text(start), end = Text(stop),
                    description = Base64(p.Description), channel_id = EpgId(c), start_timestamp = start, stop_timestamp = stop,
                    now_playing = start <= now && now < stop ? 1 : 0,
                    has_archive = c.Archive > 0 && stop <= now && start >= now - c.Archive * 86400L ? 1 : 0
                };
            }
            start = stop;
        }
    }

    static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    static string Text(long unix) => DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
}
