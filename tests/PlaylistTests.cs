/*
 * Tests drive the app through text commands passed to App.Run, such as call, type, press, click,
 * pick, list and show. They wait with Until or UntilLog, then check three things: the playlists
 * stored in the local database, the requests the test server recorded, and the text of the
 * rendered list. Fill and Settle are shared steps: Fill reaches the add form and types its fields,
 * and Settle waits until background work has finished. Cloud and AddCloudPlaylist call the
 * server's account API directly, so the app only sees those changes at its next sync. Load answers
 * the popups after a playlist is opened until the dashboard shows. Each test builds its own App in
 * a using block.
 */
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json.Nodes;
using PurpleExample;

namespace PurpleTests;

public class PlaylistTests
{
    /// <summary>
    /// Shortcut to the shared database instance, which tests use to seed or read cached categories,
    /// channels and favourites directly.
    /// </summary>
    static PurpleDB Db => PurpleDB.Instance;

    /// <summary>
    /// Re-reads every playlist from the database on each access, so a lambda passed to Until sees
    /// the current rows. Two uses of Playlists in one expression are two separate reads.
    /// </summary>
    static List<PlaylistDataClass> Playlists => PurpleDB.Instance.GetAllPlaylistsDB();

    // Opens the add form of a playlist type (1 Xtream, 2 M3U, 4 OneStream, 5 code) and fills its fields.
    internal static void Fill(App app, int type, string name, string url, string password = "", string dns = "")
    {
        // From the login screen the test first skips login, and from the playlist list it opens
        // the add form. On any other screen it goes straight to choosing the type.
        if (app.Screen == "purpleLogInScreen") app.Run("call PurpleLoginManager.Button_Skip");
        if (app.Screen == "playlistScreen") app.Run("call PlaylistManager.Button_AddPlaylist");
        // The same four inputs serve every type with different meanings. For types 1 and 4 the URL
        // input holds the username and the EPG input the DNS, as the J10 and J13 calls show. For
        // type 5 the URL input holds the code.
        app.Run("call AllLoginManager.Button_LoginOption " + type);
        app.Run("type AllLoginManager.playlistNameInput " + name);
        app.Run("type AllLoginManager.playlistURLInput " + url);
        // Password and dns default to empty; for type 1 an empty password makes the form report
        // missing details.
        app.Run("type AllLoginManager.passwordInput " + password);
        app.Run("type AllLoginManager.epgURLInput " + dns);
    }

    static void Settle(App app)
    {
        // The short pause lets the loader appear before the wait for it to vanish; without it
        // Until could pass before the work has even started.
        app.Wait(0.2f);
        app.Until(() => !app.Active("ScreenManager.loader"));
    }


    // The account's playlists changed from another device: the backend's own API with the account's token.
    static string Cloud(App app, HttpMethod method, string path, Dictionary<string, string> form = null)
    {
        // Each call logs in afresh with fixed account credentials, so no token is cached between
        // calls.
        using var http = new HttpClient();
        var login = new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = "ada@purple.test", ["password"] = "secret123" });
        // The blocking .Result calls keep the helper synchronous. A reply without data.token
        // throws here and fails the test.
        string token = JsonNode.Parse(http.PostAsync(app.Server.BaseUrl + "/account/api/login", login).Result.Content.ReadAsStringAsync().Result)["data"]["token"].ToString();
        // Without a form the request has no body, which is how the GET and DELETE calls are made.
        // The raw reply text is returned unparsed, so callers can either parse it or search it.
        var request = new HttpRequestMessage(method, app.Server.BaseUrl + "/account/api/" + path) { Content = form == null ? null : new FormUrlEncodedContent(form) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return http.Send(request).Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// Creates an Xtream playlist (type 1) on the account, pointing at the test server with the
    /// demo credentials. It returns data.id, which J15 later uses to delete it.
    /// </summary>
    static string AddCloudPlaylist(App app, string name) => JsonNode.Parse(Cloud(app, HttpMethod.Post, "add-playlists", new()
    {
        ["playlist_name"] = name, ["type"] = "1", ["dns"] = app.Server.BaseUrl, ["username"] = "demo", ["password"] = "demo123"
    }))["data"]["id"].ToString();

    [Fact]
    public void J8_Add_Xtream_checks_user_info_and_saves_playlist()
    {
        using var app = new App();
        app.AddXtream();
        app.Until(() => app.Screen == "playlistScreen");
        PlaylistDataClass saved = Assert.Single(Playlists);
        // The stored tuple must match exactly; dns holds the server base URL that AddXtream
        // entered.
        Assert.Equal(("Demo", "1", "demo", "demo123", app.Server.BaseUrl), (saved.playlist_name, saved.type, saved.username, saved.password, saved.dns));
        // Requests holds "METHOD path" entries, and this needs one entry equal to the whole
        // string. This proves that the credential check used the typed username and password.
        Assert.Contains("GET /player_api.php?username=demo&password=demo123", app.Server.Requests);
        // The row ends in Local because no account is logged in.
        Assert.Equal("1. Demo | " + app.Server.BaseUrl + " | Local", app.Run("list PlaylistButtonPrefab"));
    }

    [Fact]
    public void J9_Add_M3U_checks_the_file_and_saves_playlist()
    {
        using var app = new App();
        // For type 2 the URL is the M3U file itself, and the EPG input takes the xmltv URL, which
        // is stored as epg.
        string url = app.Server.BaseUrl + "/get.php?username=demo&password=demo123&type=m3u_plus";
        Fill(app, 2, "Tv", url, dns: app.Server.BaseUrl + "/xmltv.php");
        app.Run("call AllLoginManager.Button_Submit");
        app.Until(() => app.Screen == "playlistScreen");
        PlaylistDataClass saved = Assert.Single(Playlists);
        Assert.Equal(("Tv", "2", url, app.Server.BaseUrl + "/xmltv.php"), (saved.playlist_name, saved.type, saved.m3u_url, saved.epg));
        // The file is fetched exactly once to validate it before saving.
        Assert.Equal(1, app.CountRequests("GET /get.php"));
    }

    [Fact]
    public void J10_Add_OneStream_keeps_the_auth_token()
    {
        using var app = new App();
        Fill(app, 4, "One", "demo", "demo123", app.Server.BaseUrl);
        app.Run("call AllLoginManager.Button_Submit");
        app.Until(() => app.Screen == "playlistScreen");
        PlaylistDataClass saved = Assert.Single(Playlists);
        Assert.Equal(("One", "4", "demo"), (saved.playlist_name, saved.type, saved.username));
        // The saved auth token must be exactly 32 lowercase hex characters, obtained from a single
        // auth POST.
        Assert.Matches("^[0-9a-f]{32}$", saved.auth_token);
        Assert.Equal(1, app.CountRequests("POST /play/b2c/v1/auth"));
    }

    [Theory]
    [InlineData("PURPLE", "Home", false)]        // server picked in the dropdown: only that DNS is asked
    [InlineData("SOLO", "Purple Player", true)]  // no server selection: each DNS in turn, the offline one first
    public void J11_Login_with_code_Xstream_mode(string code, string name, bool triesEachDns)
    {
        using var app = new App();
        // The name is left empty, and the code goes in the URL input.
        Fill(app, 5, "", code);
        app.Run("call AllLoginManager.Button_Submit");
        // The login-code button appears once the code is accepted; only then do the credential
        // inputs belong to the code login.
        app.Until(() => app.Active("AllLoginManager.loginCodeButton"));
        Assert.Equal(!triesEachDns, app.Active("AllLoginManager.serverSelectDropdown"));
        if (!triesEachDns)
        {
            // The dropdown opens on index 0 with two servers listed, and the test picks the first.
            Assert.StartsWith("value=0 options=[Purple Main, Purple Backup]", app.Run("show AllLoginManager.serverSelectDropdown"));
            app.Run("pick AllLoginManager.serverSelectDropdown 0");
        }
        app.Run("type AllLoginManager.playlistNameInput Home");
        app.Run("type AllLoginManager.playlistURLInput demo");
        app.Run("type AllLoginManager.passwordInput demo123");
        app.Run("call AllLoginManager.Button_LoginCode");
        // The Until waits for the row to be stored rather than for a screen, because a load-data
        // popup follows the save.
        app.Until(() => Playlists.Count == 1);
        PlaylistDataClass saved = Playlists[0];
        // In the SOLO row the stored name differs from the typed "Home", while in the dropdown row
        // it matches. The DNS is always the server base URL, and the code is kept as
        // reseller_code.
        Assert.Equal((name, "5", app.Server.BaseUrl, code), (saved.playlist_name, saved.type, saved.dns, saved.reseller_code));
        // Exactly two requests to the offline DNS mark the row that tries each DNS; the dropdown
        // path must not reach it twice.
        Assert.Equal(triesEachDns, app.CountRequests("/offline/player_api.php") == 2);
        app.Until(() => app.Active("ScreenManager.loadDataPopup"));
        // Declines loading, so the test ends without fetching content.
        app.Run("click ScreenManager.loadDataNoButton");
    }

    [Fact]
    public void J11_Activate_code_adds_the_device_playlists_as_activated()
    {
        using var app = new App();
        Fill(app, 5, "", "ACTIVATE");
        app.Run("call AllLoginManager.Button_Submit");
        app.Until(() => app.Active("AllLoginManager.activateCodePanel"));
        // The device code 112233 is accepted, and the activation adds both of the device's
        // playlists.
        app.Run("type AllLoginManager.deviceCodeInput 112233");
        app.Run("call AllLoginManager.Button_Activate");
        app.Until(() => app.Screen == "playlistScreen");
        Settle(app);
        // Server ids 701 and 702 are kept, in that order, and each row is flagged as activated.
        Assert.Equal(new[] { "701 Living Room true", "702 Living Room M3U true" }, Playlists.Select(p => $"{p.id} {p.playlist_name} {p.activate}"));
        // These rows show a masked URL and stay Local even though they came from activation.
        Assert.Equal("1. Living Room | https://**************** | Local\n2. Living Room M3U | https://**************** | Local", app.Run("list PlaylistButtonPrefab"));
    }

    [Theory]
    [InlineData("", null, "Please Enter Code")]
    [InlineData("NOPE", null, "Code not Valid")]
    [InlineData("ACTIVATE", "", "Please enter activation code")]
    [InlineData("ACTIVATE", "999999", "Authentication failed!")]
    public void Login_code_errors_become_toasts(string code, string device, string toast)
    {
        using var app = new App();
        Fill(app, 5, "", code);
        app.Run("call AllLoginManager.Button_Submit");
        // A null device means the error comes straight from submitting the code; otherwise the
        // code opens the activation panel, and the error comes from activating.
        if (device != null)
        {
            app.Until(() => app.Active("AllLoginManager.activateCodePanel"));
            app.Run("type AllLoginManager.deviceCodeInput " + device);
            app.Run("call AllLoginManager.Button_Activate");
        }
        // Toasts are also written to the log, so the test waits on that line instead of reading
        // the toast once.
        app.UntilLog("Toast: " + toast);
        Assert.Empty(Playlists);
    }

    [Fact]
    public void J12_Playlist_list_shows_or_masks_the_url_and_opens_one()
    {
        using var app = new App();
        app.AddXtream();
        app.Until(() => app.Screen == "playlistScreen");
        Assert.Equal("1. Demo | " + app.Server.BaseUrl + " | Local", app.Run("list PlaylistButtonPrefab"));
        // With ShowDNS at 0, rebuilding the list shows the masked URL in place of the DNS.
        SettingManager.ShowDNS = 0;
        app.Run("call PlaylistManager.CreatePlaylistObj");
        Settle(app);
        Assert.Equal("1. Demo | https://**************** | Local", app.Run("list PlaylistButtonPrefab"));
        // Pressing a row opens that playlist and records its local_id as the last playlist.
        app.Run("press PlaylistButtonPrefab 1");
        app.Until(() => app.Active("ScreenManager.loadDataPopup"));
        Assert.Equal("Demo", ProfileManager.Instance.openPlaylist.playlist_name);
        Assert.Equal(Playlists[0].local_id.ToString(), GlobleManager.GetLastPlaylist());
    }

    [Theory]
    [InlineData(true)]   // new DNS: cached categories, channels and favourites go
    [InlineData(false)]  // only a new name: they stay
    public void J13_Edit_prefills_the_form_and_new_credentials_drop_cached_content(bool newDns)
    {
        using var app = new App();
        app.AddXtream();
        app.Until(() => app.Screen == "playlistScreen");
        string id = Playlists[0].local_id.ToString();
        // Categories, channels and favourites are keyed by the playlist's local_id as a string, so
        // the edit can be checked against each cache.
        Db.SaveCategoryDB(id, "live", new List<CategoryDataClass> { new() { category_id = "1", category_name = "News" } });
        Db.SaveLiveContentDB(id, new List<LiveContentDataClass> { new() { stream_id = "101", name = "Purple News", category_id = "1" } });
        Db.AddFavoriteDB(new FavoriteDataClass { profile_id = id, content_id = "101", content_type = "livetv" });

        app.Run("call PlaylistManager.Button_Edit");
        app.Run("press PlaylistButtonPrefab 1");
        // Entering edit mode and pressing row 1 fills the form from the saved playlist, in the
        // same input layout that Fill uses.
        Assert.Equal(new[] { "Demo", "demo", "demo123", app.Server.BaseUrl },
            new[] { "playlistNameInput", "playlistURLInput", "passwordInput", "epgURLInput" }.Select(f => app.Text("AllLoginManager." + f)));
        app.Run("type AllLoginManager.playlistNameInput Home");
        string dns = newDns ? app.Server.BaseUrl.Replace("127.0.0.1", "localhost") : app.Server.BaseUrl;
        app.Run("type AllLoginManager.epgURLInput " + dns);
        app.Run("call AllLoginManager.Button_Submit");
        // Waits for both the rename and the return to the list, so the cache clearing has finished
        // before the counts are read.
        app.Until(() => Playlists[0].playlist_name == "Home" && app.Screen == "playlistScreen");

        Assert.Equal(dns, Assert.Single(Playlists).dns);
        // When the DNS changes, each cache drops from 1 to 0; a rename alone leaves 1 in each.
        Assert.Equal(newDns ? 0 : 1, Db.GetCategoryDB(id, "live").Count);
        Assert.Equal(newDns ? 0 : 1, Db.GetLiveContentDB(id).Count);
        Assert.Equal(newDns ? 0 : 1, Db.GetAllFavoritesDB().Count);
    }

    [Fact]
    public void Cloud_edit_with_a_new_M3U_url_drops_cached_content()
    {
        using var app = new App();
        app.Login();
        string url = app.Server.BaseUrl + "/get.php?username=demo&password=demo123&type=m3u_plus";
        Fill(app, 2, "Tv", url);
        app.Run("call AllLoginManager.Button_Submit");
        // Logging in first makes the new playlist upload, and a non-empty id shows it reached the
        // account.
        app.Until(() => Playlists.Count == 1 && !string.IsNullOrEmpty(Playlists[0].id) && app.Screen == "playlistScreen");
        Settle(app);
        string id = Playlists[0].local_id.ToString();
        Db.SaveLiveContentDB(id, new List<LiveContentDataClass> { new() { stream_id = "101", name = "Purple News", category_id = "1" } });

        app.Run("call PlaylistManager.Button_Edit");
        app.Run("press PlaylistButtonPrefab 1");
        // Only the host of the M3U URL changes, and that is enough to count as a new URL.
        app.Run("type AllLoginManager.playlistURLInput " + url.Replace("127.0.0.1", "localhost"));
        app.Run("call AllLoginManager.Button_Submit");
        app.Until(() => Playlists[0].m3u_url.Contains("localhost") && app.Screen == "playlistScreen");
        Assert.Empty(Db.GetLiveContentDB(id));

        // Only the URL changed on another device: the next sync takes it and drops the cached content.
        Settle(app);
        Db.SaveLiveContentDB(id, new List<LiveContentDataClass> { new() { stream_id = "101", name = "Purple News", category_id = "1" } });
        // Posting add-playlists with an existing playlist_id updates that playlist on the account,
        // setting the M3U URL back to the original.
        Cloud(app, HttpMethod.Post, "add-playlists", new() { ["playlist_id"] = Playlists[0].id, ["m3u_url"] = url });
        // Rebuilding the list runs the sync that pulls in the cloud change.
        app.Run("call PlaylistManager.CreatePlaylistObj");
        Settle(app);
        Assert.Equal(url, Playlists[0].m3u_url);
        Assert.Empty(Db.GetLiveContentDB(id));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J14_Delete_playlist_locally_or_in_the_cloud(bool cloud)
    {
        using var app = new App();
        if (cloud) app.Login();
        app.AddXtream();
        app.Until(() => Playlists.Count == 1 && app.Screen == "playlistScreen");
        Settle(app);
        // A playlist only has a server id when it was uploaded, which happens only while logged
        // in.
        Assert.Equal(cloud, !string.IsNullOrEmpty(Playlists[0].id));
        app.Run("call PlaylistManager.Button_Delete");
        app.Run("press PlaylistButtonPrefab 1");
        // The delete confirmation reuses the exit dialog with a different title.
        Assert.Equal("DELETE PLAYLIST", app.Text("ScreenManager.exitTitleText"));
        app.Run("click ScreenManager.exitYesButton");
        app.UntilLog("Toast: Playlist Deleted successfully");
        Settle(app);
        Assert.Empty(Playlists);
        // A local playlist is deleted without any call to the server; a cloud one sends exactly
        // one DELETE.
        Assert.Equal(cloud ? 1 : 0, app.CountRequests("DELETE /account/api/delete-playlist"));
        // The account itself now holds no playlists, not just the local list.
        if (cloud) Assert.Contains("\"data\":[]", Cloud(app, HttpMethod.Get, "get-playlists"));
    }

    [Fact]
    public void J15_Login_syncs_cloud_playlists_and_send_to_cloud_moves_a_local_one()
    {
        using var app = new App();
        app.AddXtream();
        app.Until(() => app.Screen == "playlistScreen");
        // Office exists only on the account, while Demo was added locally before login.
        string office = AddCloudPlaylist(app, "Office");
        app.Login();
        // After login, local playlists are listed first and cloud ones after, each marked with
        // where it lives.
        Assert.Equal("1. Demo | " + app.Server.BaseUrl + " | Local\n2. Office | " + app.Server.BaseUrl + " | Cloud", app.Run("list PlaylistButtonPrefab"));

        app.Run("call PlaylistManager.Button_SendToCloud");
        app.Run("press PlaylistButtonPrefab 1");
        Assert.Equal("MOVE TO CLOUD", app.Text("ScreenManager.exitTitleText"));
        app.Run("click ScreenManager.exitYesButton");
        // The move is complete once Demo receives a server id.
        app.Until(() => !string.IsNullOrEmpty(Playlists.Find(p => p.playlist_name == "Demo").id));
        Settle(app);
        // Only the first row is checked, and it now ends in Cloud.
        Assert.EndsWith("Demo | " + app.Server.BaseUrl + " | Cloud", app.Run("list PlaylistButtonPrefab").Split('\n')[0]);

        // Removed from the cloud elsewhere: gone from the list at the next sync.
        Cloud(app, HttpMethod.Delete, "delete-playlist?playlist_id=" + office);
        app.Run("call PlaylistManager.CreatePlaylistObj");
        Settle(app);
        // Demo survives the sync because it was moved to the account.
        Assert.Equal("Demo", Assert.Single(Playlists).playlist_name);
    }

    // Loads the playlist just opened: yes to loading, skip movies and series (J18 covers them).
    internal static void Load(App app)
    {
        // Up to three rounds cover the load popup followed by skip popups. A round where the
        // completion log line matched clicks nothing.
        for (int popups = 0; popups < 3; popups++)
        {
            // The 30 is a longer timeout than the default, given because loading fetches content.
            app.Until(() => app.Active("ScreenManager.loadDataPopup") || app.Active("DataFetchManager.skipPopup") || app.Log.Contains("All XStream Data Get completed"), 30);
            if (app.Active("ScreenManager.loadDataPopup")) app.Run("click ScreenManager.loadDataYesButton");
            else if (app.Active("DataFetchManager.skipPopup")) app.Run("click DataFetchManager.skip");
        }
        // The dashboard screen's name is spelled deshBoardScreen, and the wait must use that exact
        // name.
        app.Until(() => app.Screen == "deshBoardScreen", 30);
        Settle(app);
    }

    [Theory]
    [InlineData(false)]  // a local playlist: back to the playlists
    [InlineData(true)]   // a cloud playlist: back to its profiles
    public void J16_Switch_playlist_or_profile_after_a_load(bool cloud)
    {
        using var app = new App();
        if (cloud) app.Login();
        app.AddXtream();
        app.Until(() => app.Screen == "playlistScreen" && Playlists.Count == 1);
        Settle(app);
        app.Run("press PlaylistButtonPrefab 1");
        // A cloud playlist opens into profile selection, so a profile is created before loading.
        if (cloud) app.OpenNewProfile("Ada");
        Load(app);
        app.Run("call PlaylistManager.Button_SwitchPlaylist");
        Assert.Equal(cloud ? "SWITCH PROFILE" : "SWITCH PLAYLIST", app.Text("ScreenManager.exitTitleText"));
        app.Run("click ScreenManager.exitYesButton");
        app.Until(() => app.Screen == (cloud ? "profileScreen" : "playlistScreen"));
        Settle(app);
        // Switching profile keeps the open playlist's local_id as the last playlist, while
        // switching playlist clears it.
        Assert.Equal(cloud ? Playlists[0].local_id.ToString() : "", GlobleManager.GetLastPlaylist());
        Assert.Single(app.Listed(cloud ? "ProfileButtonPrefab" : "PlaylistButtonPrefab"));
    }

    [Fact]
    public void J16_Logout_playlist_of_a_code_login()
    {
        using var app = new App();
        // A code login without a name, which the dashboard offers to log out of.
        Fill(app, 5, "", "SOLO");
        app.Run("call AllLoginManager.Button_Submit");
        app.Until(() => app.Active("AllLoginManager.loginCodeButton"));
        app.Run("type AllLoginManager.playlistURLInput demo");
        app.Run("type AllLoginManager.passwordInput demo123");
        app.Run("call AllLoginManager.Button_LoginCode");
        Load(app);
        // The logout button shows on the dashboard for this playlist.
        Assert.True(app.Active("DeshBoardManager.logoutBtnObj"));
        app.Run("call PlaylistManager.Button_LogoutPlaylist");
        Assert.Equal("LOGOUT", app.Text("ScreenManager.exitTitleText"));
        app.Run("click ScreenManager.exitYesButton");
        app.Until(() => app.Screen == "playlistScreen");
        // Logging out removes the code playlist entirely.
        Assert.Empty(Playlists);
    }

    [Fact]
    public void Cloud_holds_at_most_five_playlists()
    {
        using var app = new App();
        // Five playlists are created on the account before login, filling the account.
        for (int i = 1; i <= 5; i++) AddCloudPlaylist(app, "Cloud " + i);
        app.Login();
        Assert.Equal(5, app.Listed("PlaylistButtonPrefab").Count);
        app.AddXtream();
        app.Until(() => Playlists.Count == 6 && app.Screen == "playlistScreen");
        Settle(app);
        // With the account full, the new local playlist gets no id, and no upload carrying its
        // name is sent.
        Assert.True(string.IsNullOrEmpty(Playlists.Find(p => p.playlist_name == "Demo").id));
        Assert.DoesNotContain(app.Server.Received, r => r.Path == "/account/api/add-playlists" && r.Body.Contains("Demo"));
        app.Run("call PlaylistManager.Button_SendToCloud");
        Assert.Equal("Maximum 5 playlists can be added to cloud", app.Toast);
        // Commands.Clones returns the rendered rows; none of them may show an active send-to-cloud
        // button.
        Assert.DoesNotContain(Commands.Clones("PlaylistButtonPrefab"), b => ((PlaylistButtonPrefab)b).sendToCloudButton.activeSelf);
    }

    [Theory]
    [InlineData(1, "Demo", "demo", "", "{b}", true)]
    [InlineData(2, "", "http://x/a.m3u", "", "", true)]
    [InlineData(4, "One", "demo", "", "{b}", true)]
    [InlineData(1, "Demo", "demo", "wrong", "{b}", false)]                       // user_info auth=0
    [InlineData(1, "Demo", "demo", "demo123", "{b}/offline", false)]             // GET fails, then POST fails
    [InlineData(2, "Tv", "{b}/player_api.php", "", "", false)]                   // no #EXTINF in the answer
    [InlineData(2, "Tv", "{b}/get.php?username=demo&password=x", "", "", false)] // 401
    [InlineData(4, "One", "demo", "wrong", "{b}", false)]                        // no auth token
    public void Playlist_form_rejects_missing_fields_and_failed_checks(int type, string name, string url, string password, string dns, bool missing)
    {
        using var app = new App();
        // In both url and dns, {b} stands for the test server's base URL.
        Fill(app, type, name, url.Replace("{b}", app.Server.BaseUrl), password, dns.Replace("{b}", app.Server.BaseUrl));
        app.Run("call AllLoginManager.Button_Submit");
        app.UntilLog("Toast: " + (missing ? "Please fill all details!" : "Something went wrong please try again later!"));
        Assert.Empty(Playlists);
        // Missing details are rejected before any request; a failed check has made at least one
        // request.
        Assert.Equal(missing, app.Server.Requests.Count == 0);
        // A GET to an unreachable DNS is retried as a POST before the form gives up.
        if (dns.EndsWith("/offline")) Assert.Equal(new[] { "GET", "POST" }, app.Server.Received.Where(r => r.Path == "/offline/player_api.php").Select(r => r.Method));
    }

    [Fact]
    public void Playlist_name_must_be_unique()
    {
        using var app = new App();
        // Adding a second playlist with the same name keeps a single row.
        Db.AddPlaylistDB(new PlaylistDataClass { playlist_name = "Demo", type = "1" }, true);
        Db.AddPlaylistDB(new PlaylistDataClass { playlist_name = "Demo", type = "1" }, true);
        Assert.Single(Playlists);
        app.AddXtream();
        // The duplicate name is refused before any credential check is sent.
        Assert.Equal("Playlist name should be unique", app.Toast);
        Assert.Equal(0, app.CountRequests("player_api.php"));
    }

    [Theory]
    [InlineData("#EXTM3U\n#EXTINF:-1 group-title=\"News\",One\nhttp://h/1\r\n#EXTINF:-1 group-title=\"Kids\",Two\nhttp://h/2\n#EXTINF:-1 group-title=\"News\",Three\nhttp://h/3", true, "News,Kids", "One http://h/1|Two http://h/2|Three http://h/3")]
    [InlineData("#EXTINF:-1,One\n#EXTVLCOPT:http-user-agent=x\nhttp://h/1", false, "", "One ")]
    [InlineData("#EXTINF:-1 group-title=\"News\"\nhttp://h/1", true, "", "")]
    [InlineData("#EXTM3U\nhttp://h/1", false, "", "")]
    [InlineData("  ", false, "", "")]
    public void M3U_validation_and_parsing(string text, bool valid, string groups, string channels)
    {
        // Reads the non-public static validator by reflection and invokes it with a null target,
        // since it has no instance.
        var check = typeof(AllLoginManager).GetMethod("IsValidM3UContent", BindingFlags.NonPublic | BindingFlags.Static);
        // Validity and parsing are separate. The third row is valid but parses nothing. The second
        // row is invalid, yet the test expects one channel "One" with an empty stream id, because
        // an option line sits between the #EXTINF line and the URL.
        Assert.Equal(valid, (bool)check.Invoke(null, new object[] { text }));
        var (categories, content) = DataFetchManager.ParseM3UContent(text);
        // In the first row, groups appear in first-seen order without repeats, so News, Kids, News
        // gives "News,Kids".
        Assert.Equal(groups, string.Join(",", categories.Select(c => c.category_name)));
        Assert.Equal(channels, string.Join("|", content.Select(c => c.name + " " + c.stream_id)));
    }
}
