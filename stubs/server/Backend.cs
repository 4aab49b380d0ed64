// Stand-in for the app's backend: account API, cloud profiles and favourites, login codes, device activation and avatars (state in memory).
using System.Text;
using System.Text.Json;

namespace PurpleStubServer;

public partial class StubServer
{
    readonly List<Account> accounts = new();
    readonly Dictionary<string, Account> accountTokens = new();
    readonly List<Dictionary<string, string>> playlists = new();
    readonly HashSet<string> cloudUsers = new();
    readonly Dictionary<string, string> cloudTokens = new();
    readonly List<Profile> profiles = new();
    readonly List<Favorite> favorites = new();
    readonly Dictionary<string, DateTime> verifiedDevices = new();

    static readonly string[] PlaylistFields = { "playlist_name", "type", "dns", "username", "password", "m3u_url", "reseller_code", "epg" };

    void MapBackend()
    {
        MapAccount();
        MapCloud();

        app.MapGet("/app/{code}", (HttpRequest req, string code) =>
        {
            var c = catalog.Codes.Find(x => string.Equals(x.Code, code, StringComparison.OrdinalIgnoreCase));
            if (c == null)
            {
                return Json(new { status = false, message = "App not found" });
            }
            string b = Base(req);
            string text = JsonSerializer.Serialize(new
            {
                app_mode = c.Mode,
                app_conf = new { multi_profile = c.MultiProfile, server_selection = c.ServerSelection },
                app_dns = c.Dns.Select((d, i) => new { dns_id = i + 1, dns_title = d.Title, url = b + d.Path }),
                app_announce = c.Announce.Select(a => new { title = a.Title, created_at = a.Date, short_description = a.Text, image = $"{b}/images/{a.Image}.png" })
            }, JsonOut);
            for (int i = 0; i < 4; i++)
            {
                text = Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
            return Results.Text(text, "text/plain");
        });

        app.MapGet("/avatars", (HttpRequest req) => Json(new
        {
            categories = catalog.Avatars.Select(g => new
            {
                name = g.Name,
                items = g.Items.Select(i => new { title = i.Title, imageUrl = $"{Base(req)}/images/{i.Image}.png" })
            })
        }));

        // The app reads a 200 without the success message as "Authentication failed!".
        app.MapPost("/device/verify", async (HttpRequest req) =>
        {
            string code = Get(await Form(req), "device_code");
            var device = catalog.Devices.Find(d => d.Code == code);
            if (device == null)
            {
                return Json(new { success = false, message = "Invalid device code" });
            }
            lock (gate)
            {
                verifiedDevices[device.Code] = DateTime.UtcNow;
            }
            return Json(new { success = true, message = "Code Verified successfully" });
        });
        app.MapPost("/device/playlists", async (HttpRequest req) =>
        {
            string code = Get(await Form(req), "device_code");
            var device = catalog.Devices.Find(d => d.Code == code);
            DateTime verified;
            lock (gate)
            {
                if (device == null || !verifiedDevices.TryGetValue(device.Code, out verified))
                {
                    return Json(new { success = false, message = "Device not verified", data = new List<object>() });
                }
            }
            string b = Base(req), date = verified.ToString("yyyy-MM-dd HH:mm:ss");
            var data = device.Playlists.Select((p, i) => new
            {
                id = i + 1, user_id = device.UserId, playlist_id = p.Id, device_id = device.Code, created_at = date, updated_at = date,
                deleted_at = (string)null,
                playlist = new Dictionary<string, string>
                {
                    ["id"] = p.Id, ["user_id"] = device.UserId, ["playlist_name"] = p.Name, ["type"] = p.Type,
                    ["dns"] = p.Type == "2" ? "" : b, ["username"] = p.Type == "2" ? "" : catalog.Panel.Username,
                    ["password"] = p.Type == "2" ? "" : catalog.Panel.Password, ["reseller_code"] = "", ["epg"] = "", ["auth_token"] = "",
                    ["m3u_url"] = p.Type == "2" ? $"{b}/get.php?username={catalog.Panel.Username}&password={catalog.Panel.Password}&type=m3u_plus" : ""
                }
            });
            return Json(new { success = true, message = "Get Playlist successfully", data });
        });
    }

    void MapAccount()
    {
        app.MapPost("/account/api/register", async (HttpRequest req) =>
        {
            var form = await Form(req);
            string email = Get(form, "email"), password = Get(form, "password");
            if (email == "" || password == "")
            {
                return Json(new { success = false, message = "The email and password fields are required." }, 422);
            }
            lock (gate)
            {
                if (FindAccount(email) != null)
                {
                    return Json(new { success = false, message = "The email has already been taken." }, 422);
                }
                accounts.Add(new Account { Id = NextId(), FirstName = Get(form, "first_name"), LastName = Get(form, "last_name"), Email = email, Password = password, Active = true });
            }
            return Json(new { success = true, message = "User registered successfully" });
        });
        app.MapPost("/account/api/login", async (HttpRequest req) =>
        {
            var form = await Form(req);
            lock (gate)
            {
                var a = FindAccount(Get(form, "email"));
                if (a == null)
                {
                    return Json(new { success = false, message = "Email not registered" }, 404);
                }
                if (a.Password != Get(form, "password"))
                {
                    return Json(new { success = false, message = "Invalid email or password" }, 401);
                }
                if (!a.Active)
                {
                    return Json(new { success = false, message = "Your account is inactive" }, 403);
                }
                string token = NewToken();
                accountTokens[token] = a;
                return Json(new
                {
                    success = true, message = "Login Successfully",
                    data = new
                    {
                        token,
                        user = new
                        {
                            user_id = a.Id, customer_id = "C" + a.Id, first_name = a.FirstName, last_name = a.LastName, email = a.Email,
                            profile_picture = "", phone_no = "", status = 1, deleted_at = (string)null
                        }
                    }
                });
            }
        });
        app.MapPost("/account/api/forgot-password", async (HttpRequest req) =>
        {
            string email = Get(await Form(req), "email");
            lock (gate)
            {
                // This only checks that the email is registered and mails nothing, though the
                // reply, like the real service's, says a reset link was sent.
                return FindAccount(email) == null
                    ? Json(new { success = false, message = "No User Is asoociated with this account" }, 404)
                    : Json(new { success = true, message = "Password Reset link has been sent to  User Email id" });
            }
        });
        app.MapGet("/account/api/get-playlists", (HttpRequest req) =>
        {
            lock (gate)
            {
                var a = AccountOf(req);
                return a == null ? Unauthenticated() : Json(new { success = true, message = "Playlists found", data = playlists.Where(p => p["user_id"] == a.Id).ToList() });
            }
        });
        app.MapPost("/account/api/add-playlists", async (HttpRequest req) =>
        {
            var form = await Form(req);
            string id = Get(form, "playlist_id");
            lock (gate)
            {
                var a = AccountOf(req);
                if (a == null)
                {
                    return Unauthenticated();
                }
                var playlist = playlists.Find(p => p["id"] == id && p["user_id"] == a.Id);
                if (id != "" && playlist == null)
                {
                    return Json(new { success = false, message = "Playlist not found" }, 404);
                }
                if (id == "" && (Get(form, "playlist_name") == "" || Get(form, "type") == ""))
                {
                    return Json(new { success = false, message = "The playlist name and type fields are required." }, 422);
                }
                if (playlist == null)
                {
                    playlist = new Dictionary<string, string> { ["id"] = NextId(), ["user_id"] = a.Id };
                    foreach (string field in PlaylistFields)
                    {
                        playlist[field] = "";
                    }
                    playlists.Add(playlist);
                }
                foreach (string field in PlaylistFields.Where(form.ContainsKey))
                {
                    playlist[field] = Get(form, field);
                }
                string message = id == "" ? "Playlist added successfully" : "Playlist updated successfully";
                return Json(new { success = true, message, data = new Dictionary<string, string>(playlist) });
            }
        });
        app.MapDelete("/account/api/delete-playlist", (HttpRequest req) =>
        {
            lock (gate)
            {
                var a = AccountOf(req);
                if (a == null)
                {
                    return Unauthenticated();
                }
                int removed = playlists.RemoveAll(p => p["id"] == req.Query["playlist_id"] && p["user_id"] == a.Id);
                return removed == 0
                    ? Json(new { success = false, message = "Playlist not found" }, 404)
                    : Json(new { success = true, message = "Playlist deleted successfully" });
            }
        });
    }

    Account FindAccount(string email) => accounts.Find(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

    Account AccountOf(HttpRequest req) => accountTokens.GetValueOrDefault(Bearer(req));

    static IResult Unauthenticated() => Json(new { message = "Unauthenticated." }, 401);

    void MapCloud()
    {
        // The app sends one fixed app password whose value is not in its source, so only the username is checked.
        app.MapPost("/cloud/register", (HttpContext context) =>
        {
            string user = Get(BodyJson(context), "username");
            lock (gate)
            {
                if (user == "")
                {
                    return Json(new { msg = "Missing username" }, 400);
                }
                return cloudUsers.Add(user) ? Json(new { message = "User registered successfully" }) : Json(new { msg = "User already exists" }, 409);
            }
        });
        app.MapPost("/cloud/login", (HttpContext context) =>
        {
            string user = Get(BodyJson(context), "username");
            lock (gate)
            {
                if (!cloudUsers.Contains(user))
                {
                    return Json(new { msg = "Bad username or password" }, 401);
                }
                string token = NewToken();
                cloudTokens[token] = user;
                return Json(new { access_token = token });
            }
        });

        app.MapGet("/cloud/profiles", (HttpRequest req) => Cloud(req, user => Json(profiles.Where(p => p.user_id == user)
            .GroupBy(p => p.playlist_id)
            .ToDictionary(g => g.Key, g => g.Select(p => new
            {
                favorite_counts = new { live_tv = FavoriteCount(p, "livetv"), movie = FavoriteCount(p, "movie"), show = FavoriteCount(p, "series") },
                history_counts = new { live_tv = 0, movie = 0, show = 0 },
                profile = p
            }).ToList()))));
        app.MapPost("/cloud/profiles", (HttpContext context) => Cloud(context.Request, user =>
        {
            var body = BodyJson(context);
            if (Get(body, "playlist_id") == "" || Get(body, "profile_name") == "")
            {
                return Json(new { msg = "playlist_id and profile_name are required" }, 400);
            }
            var profile = new Profile
            {
                _id = NewToken().Substring(0, 24), profile_id = NextId(), user_id = user, playlist_id = Get(body, "playlist_id"),
                profile_name = Get(body, "profile_name"), pin = Get(body, "pin"), parental_pin = Get(body, "parental_pin"),
                profile_image = Get(body, "profile_image"), deviceId = "", last_used = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
            };
            profiles.Add(profile);
            return Json(profile);
        }));
        app.MapDelete("/cloud/profiles/delete", (HttpRequest req) => Cloud(req, user =>
            WithProfile(user, req.Query["profile_id"], p =>
            {
                profiles.Remove(p);
                favorites.RemoveAll(f => f.profile_id == p.profile_id);
                return Json(new { message = "Profile deleted successfully" });
            })));
        app.MapPut("/cloud/profiles/rename", (HttpContext context) => Cloud(context.Request, user =>
        {
            var body = BodyJson(context);
            return WithProfile(user, Get(body, "profile_id"), p =>
            {
                p.profile_name = Get(body, "profile_name");
                p.profile_image = Get(body, "profile_image") == "" ? p.profile_image : Get(body, "profile_image");
                return Json(new { message = "Profile renamed successfully" });
            });
        }));
        app.MapPut("/cloud/profiles/{id}/change_profile_image", (HttpContext context, string id) => Cloud(context.Request, user =>
            WithProfile(user, id, p =>
            {
                p.profile_image = Get(BodyJson(context), "new_profile_image");
                return Json(new { message = "Profile Image changed successfully" });
            })));
        app.MapPut("/cloud/profiles/{id}/change_pin", (HttpContext context, string id) => Cloud(context.Request, user =>
            WithProfile(user, id, p =>
            {
                p.pin = Get(BodyJson(context), "new_pin");
                return Json(new { message = "PIN changed successfully" });
            })));

        app.MapGet("/cloud/favorites", (HttpRequest req) => Cloud(req, user =>
            WithProfile(user, req.Query["profile_id"], p => Json(favorites.Where(f => f.profile_id == p.profile_id).ToList()))));
        app.MapPost("/cloud/favorites", (HttpContext context) => Cloud(context.Request, user =>
        {
            var body = BodyJson(context);
            return WithProfile(user, Get(body, "profile_id"), p =>
            {
                string type = Get(body, "content_type"), id = Get(body, "content_id");
                if (type == "" || id == "")
                {
                    return Json(new { msg = "content_type and content_id are required" }, 400);
                }
                var favorite = favorites.Find(f => f.profile_id == p.profile_id && f.content_type == type && f.content_id == id);
                if (favorite == null)
                {
                    favorite = new Favorite
                    {
                        _id = NewToken().Substring(0, 24), favorite_id = NextId(), profile_id = p.profile_id, content_type = type,
                        content_id = id, content_url = Get(body, "content_url"), episode = "", season = "", imdb = "", tmdb = ""
                    };
                    favorites.Add(favorite);
                }
                return Json(favorite);
            });
        }));
        app.MapDelete("/cloud/favorites", (HttpRequest req) => Cloud(req, user =>
        {
            var favorite = favorites.Find(f => f.favorite_id == req.Query["favorite_id"]);
            if (favorite == null)
            {
                return Json(new { msg = "Favorite not found" }, 404);
            }
            return WithProfile(user, favorite.profile_id, p =>
            {
                favorites.Remove(favorite);
                return Json(new { message = "Favorite deleted successfully" });
            });
        }));
    }

    // Runs a cloud call for the user of the bearer token, under the state lock; an unknown token reads as expired so the app logs in again.
    IResult Cloud(HttpRequest req, Func<string, IResult> call)
    {
        lock (gate)
        {
            return cloudTokens.TryGetValue(Bearer(req), out string user) ? call(user) : Json(new { msg = "Token has expired" }, 401);
        }
    }

    IResult WithProfile(string user, string profileId, Func<Profile, IResult> call)
    {
        var profile = profiles.Find(p => p.profile_id == profileId && p.user_id == user);
        return profile == null ? Json(new { msg = "Profile not found" }, 404) : call(profile);
    }

    int FavoriteCount(Profile p, string type) => favorites.Count(f => f.profile_id == p.profile_id && f.content_type == type);
}

class Profile { public string _id, profile_id, user_id, playlist_id, profile_name, pin, parental_pin, profile_image, deviceId, last_used; }

class Favorite { public string _id, favorite_id, profile_id, content_type, content_id, content_url, episode, season, imdb, tmdb; }
