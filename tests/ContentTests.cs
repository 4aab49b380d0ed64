/*
 * Drives the app through text commands on an App harness backed by a stub server, then checks the
 * screen, the saved database rows, the categorized lists and the requests the server received.
 * Most tests add an Xtream playlist, press it with Open and answer the load popups with Load. Load
 * reads the log only from where it stood at the call, so a test can load more than once. Tests
 * that need a stale, broken or unreachable playlist build the server first with Serve and seed the
 * playlist in beforeStart, before the app shows its list. Db and Data are read through static
 * singletons, so the assertions see the state the running App left in them.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace PurpleTests;

public class ContentTests
{
    /// <summary>
    /// Read through the static Instance on each use, so it follows whichever database instance is
    /// current when an assertion runs.
    /// </summary>
    static PurpleDB Db => PurpleDB.Instance;

    static DataFetchManager Data => DataFetchManager.Instance;

    /// <summary>
    /// Formats each category as its name and item count, joined by commas in list order, so one
    /// string checks both the counts and the category order. For example, All with 6 items then
    /// News with 2 gives "All:6,News:2".
    /// </summary>
    static string Names<T>(List<Categorized<T>> list) => string.Join(",", list.Select(c => c.category.category_name + ":" + c.content.Count));

    // Presses the load popup's Yes and the skip popups' Start (or Skip for the kinds named) until the load is done and shown.
    static void Load(App app, string done = "XStream", string skip = "")
    {
        // The log length at the call. Every search below starts here, so a completion line left by
        // an earlier load cannot end this wait early.
        int from = app.Log.Length;
        bool Done() => app.Log.IndexOf($"All {done} Data Get completed", from) >= 0;
        // Returns on whichever comes first. That is the load prompt, a skip popup when no prompt
        // is shown, or the completion line when nothing is asked.
        app.Until(() => app.Active("ScreenManager.loadDataPopup") || app.Active("DataFetchManager.skipPopup") || Done());
        // Answers the prompt only when it is showing; a caller that already pressed Yes lands
        // straight on the skip popup.
        if (app.Active("ScreenManager.loadDataPopup")) app.Run("click ScreenManager.loadDataYesButton");
        // Handles at most two skip popups; each round waits either for another popup or for
        // completion.
        for (int i = 0; i < 2; i++)
        {
            app.Until(() => app.Active("DataFetchManager.skipPopup") || Done(), 30);
            // Picks skip when the popup's type text is contained in the skip argument, and startIn
            // otherwise. For example, skip "SERIES" skips a SERIES popup but starts a MOVIES one.
            if (app.Active("DataFetchManager.skipPopup"))
                app.Run("click DataFetchManager." + (skip.Contains(app.Text("DataFetchManager.popupTypeText")) ? "skip" : "startIn"));
        }
        // Completion alone is not enough. M3U loads are awaited until "PlayLive" is logged, the
        // others until "Set DeshBoard", both after the start point.
        app.Until(() => Done() && app.Log.IndexOf(done == "M3U" ? "PlayLive" : "Set DeshBoard", from) >= 0, 30);
        // A short pause after the marker before callers read the screen.
        app.Wait(0.3f);
    }

    /// <summary>
    /// Runs StartAsync on the thread pool and blocks until it returns, so the caller holds a
    /// started server before any App is built. Port 0 is passed for a fresh server; a real port is
    /// passed to reopen a panel at a known address.
    /// </summary>
    static PurpleStubServer.StubServer Serve(int port) => Task.Run(() => PurpleStubServer.StubServer.StartAsync(port)).GetAwaiter().GetResult();

    /// <summary>
    /// Waits until at least one playlist button exists, then presses the first; press counts from
    /// 1.
    /// </summary>
    static void Open(App app)
    {
        app.Until(() => app.Listed("PlaylistButtonPrefab").Count > 0);
        // A brief pause between the list appearing and the press.
        app.Wait(0.1f);
        app.Run("press PlaylistButtonPrefab 1");
    }

    [Fact]
    public void J18_Xtream_load_saves_content_counts_down_and_next_open_reuses_it()
    {
        // Declared outside the first using so the data folder and the server port survive into the
        // second App.
        string data;
        int port;
        using (var app = new App())
        {
            app.AddXtream();
            Open(app);
            app.Until(() => app.Active("ScreenManager.loadDataPopup"));
            app.Run("click ScreenManager.loadDataYesButton");
            app.Until(() => app.Active("DataFetchManager.skipPopup"));
            Assert.Equal("dataFetchScreen", app.Screen);
            Assert.Equal("MOVIES", app.Text("DataFetchManager.popupTypeText"));
            Assert.Equal("Start in 10", app.Text("DataFetchManager.startButtonText"));
            // The start text going from 10 to 9 within the limit shows the countdown is running.
            app.Until(() => app.Text("DataFetchManager.startButtonText") == "Start in 9", 3);
            // The prompt is already answered here, so Load's first wait ends on the skip popup it
            // then handles.
            Load(app);

            Assert.Equal("deshBoardScreen", app.Screen);
            // Category count and content count for profile "1" are compared as one tuple: 3 live
            // categories holding 6 streams.
            Assert.Equal((3, 6), (Db.GetCategoryDB("1", "live").Count, Db.GetLiveContentDB("1").Count));
            Assert.Equal((2, 4), (Db.GetCategoryDB("1", "movie").Count, Db.GetMovieContentDB("1").Count));
            Assert.Equal((2, 2), (Db.GetCategoryDB("1", "series").Count, Db.GetSeriesContentDB("1").Count));
            // All and Recently Added each hold every live stream (6), Favorite is empty, and the
            // three categories of 2 add back up to 6.
            Assert.Equal("All:6,Recently Added:6,Favorite:0,News:2,Sports:2,Kids:2", Names(Data.categorizedLive));
            // Catch-up keeps the same category layout with 3 channels, one in each category.
            Assert.Equal("All:3,Recently Added:3,Favorite:0,News:1,Sports:1,Kids:1", Names(Data.categorizedCatchUp));
            (data, port) = (app.DataPath, new Uri(app.Server.BaseUrl).Port);
        }
        // Restarted against the same panel address: the saved rows are shown and nothing is fetched again.
        using (var again = new App(dataPath: data, server: Serve(port)))
        {
            // No popup is answered here; the restart must reach the dashboard on its own.
            again.UntilLog("Set DeshBoard");
            Assert.Equal("deshBoardScreen", again.Screen);
            // The content lists are filled from the rows saved by the first run.
            Assert.Equal((6, 4, 2), (Data.liveContents.Count, Data.movieContents.Count, Data.seriesContents.Count));
            Assert.DoesNotContain("Popup", again.Log);
            // The substrings match every Xtream stream and category action, so one zero covers all
            // of them.
            Assert.Equal(0, again.CountRequests("_streams") + again.CountRequests("_categories"));
            // The dashboard still asks once for the short EPG, even with saved content.
            again.Until(() => again.CountRequests("get_short_epg") == 1);
        }
    }

    [Fact]
    public void J18_Load_prompt_answered_No_fetches_nothing_and_forgets_the_playlist()
    {
        using var app = new App();
        app.AddXtream();
        Open(app);
        app.Until(() => app.Active("ScreenManager.loadDataPopup"));
        app.Run("click ScreenManager.loadDataNoButton");
        // A fixed wait, since after No nothing is logged that could end an Until.
        app.Wait(1.5f);
        Assert.Equal("playlistScreen", app.Screen);
        // "action=get_" matches every Xtream API action, so the count covers categories, streams
        // and EPG alike.
        Assert.Equal(0, app.CountRequests("action=get_"));
        // Answering No also clears the remembered last playlist.
        Assert.Equal("", GlobleManager.GetLastPlaylist());
    }

    // A playlist saved before the panel's password changed: the panel answers each list with its auth=0 object.
    [Fact]
    public void J18_Xtream_reply_that_is_not_a_list_ends_the_load_on_the_dashboard()
    {
        // The server is started before the App so its BaseUrl can go into the playlist seeded
        // below.
        var server = Serve(0);
        // The playlist is saved with the password "old" before the app starts, so it is already
        // listed when the test presses it.
        using var app = new App(server: server, beforeStart: () => Db.AddPlaylistDB(
            new PlaylistDataClass { playlist_name = "Demo", type = "1", dns = server.BaseUrl, username = "demo", password = "old" }, true));
        Open(app);
        app.Until(() => app.Active("ScreenManager.loadDataPopup"));
        app.Run("click ScreenManager.loadDataYesButton");
        app.UntilLog("All XStream Data Get completed");
        app.UntilLog("Set DeshBoard");
        Assert.Equal("deshBoardScreen", app.Screen);
        // A single categories request shows the load is not retried after the non-list reply.
        Assert.Equal(1, app.CountRequests("action=get_live_categories"));
    }

    [Fact]
    public void Categorizing_puts_All_Recently_Added_newest_first_and_saved_Favorites_before_the_categories()
    {
        using var app = new App();
        app.AddXtream();
        // A favourite kept from an earlier session for the playlist's own profile.
        Db.AddFavoriteDB(new FavoriteDataClass { profile_id = "1", content_type = "movie", content_id = "203", content_url = "" });
        Open(app);
        Load(app);
        // Order is All, Recently Added, Favorite, then the panel's own categories.
        Assert.Equal("All:4,Recently Added:4,Favorite:1,Action:2,Drama:2", Names(Data.categorizedMovie));
        // Index 1 is Recently Added, holding every movie with the newest first: 204 down to 201.
        Assert.Equal(new[] { "204", "203", "202", "201" }, Data.categorizedMovie[1].content.Select(m => m.stream_id));
        // Index 2 is Favorite, holding only the saved movie.
        Assert.Equal("203", Data.categorizedMovie[2].content.Single().stream_id);
        // Index 3 is the first panel category, Action, whose items keep their fetched order rather
        // than newest first.
        Assert.Equal(new[] { "202", "204" }, Data.categorizedMovie[3].content.Select(m => m.stream_id));
        // Series get the same newest-first Recently Added, by series_id.
        Assert.Equal(new[] { "302", "301" }, Data.categorizedSeries[1].content.Select(s => s.series_id));
    }

    [Fact]
    public void Daily_update_on_a_new_day_refetches_only_the_kinds_set_to_auto_update()
    {
        using var app = new App();
        app.AddXtream();
        Open(app);
        Load(app);
        // Backdates the stored update date by one UTC day, so the next open counts as a new day.
        PlayerPrefs.SetString("LastUpdateDate1", DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"));
        // Live stays on auto-update while movies and series are turned off, so only live should be
        // fetched again.
        SettingManager.AutoUpdateMovie = 0;
        SettingManager.AutoUpdateSeries = 0;
        // Switching playlist and confirming the exit returns to the list, so the same playlist can
        // be opened a second time.
        app.Run("call PlaylistManager.Button_SwitchPlaylist");
        app.Run("click ScreenManager.exitYesButton");
        Open(app);
        Load(app);
        Assert.Equal("deshBoardScreen", app.Screen);
        // Live streams are requested twice, once per load, while VOD streams and series categories
        // are requested only on the first load.
        Assert.Equal((2, 1, 1), (app.CountRequests("get_live_streams"), app.CountRequests("get_vod_streams"), app.CountRequests("get_series_categories")));
        // The refetch replaces the live rows rather than adding to them, so the count stays 6.
        Assert.Equal(6, Db.GetLiveContentDB("1").Count);
        // The refetch stamps today's UTC date in place of the backdated one.
        Assert.Equal(DateTime.UtcNow.ToString("yyyy-MM-dd"), PlayerPrefs.GetString("LastUpdateDate1"));
    }

    [Fact]
    public void J19_OneStream_load_fetches_with_its_token_and_categorizes_by_category_ids()
    {
        using var app = new App();
        // Skips the account login and picks login option 4 on the playlist form.
        app.Run("call PurpleLoginManager.Button_Skip");
        app.Run("call AllLoginManager.Button_LoginOption 4");
        app.Run("type AllLoginManager.playlistNameInput One");
        app.Run("type AllLoginManager.playlistURLInput demo");
        app.Run("type AllLoginManager.passwordInput demo123");
        // The stub server's address is typed into the EPG URL field; the OneStream requests then
        // go to it.
        app.Run("type AllLoginManager.epgURLInput " + app.Server.BaseUrl);
        app.Run("call AllLoginManager.Button_Submit");
        Open(app);
        // Passing "OneStream" makes Load wait for that kind's completion line.
        Load(app, "OneStream");
        Assert.Equal("deshBoardScreen", app.Screen);
        Assert.Equal((6, 4, 2), (Db.GetLiveContentDB("1").Count, Db.GetMovieContentDB("1").Count, Db.GetSeriesContentDB("1").Count));
        Assert.Equal("All:4,Recently Added:4,Favorite:0,Action:2,Drama:2", Names(Data.categorizedMovie));
        // Content is fetched with the token query on the OneStream path, and no Xtream action is
        // used.
        Assert.Equal(1, app.CountRequests("/play/b2c/v1/content/live?token="));
        Assert.Equal(0, app.CountRequests("action=get_live_streams"));
    }

    // A OneStream playlist saved without its token, whose panel refuses the login or is a web page at that address:
    // the load stops with a message before asking for any content.
    [Theory]
    [InlineData("", "old")]
    [InlineData("/site", "demo123")]
    public void J19_OneStream_load_stops_when_the_login_gives_no_token(string path, string password)
    {
        // Both cases use a seeded playlist with an empty token. One has a refused password at the
        // server root; the other has the right password under "/site".
        var server = Serve(0);
        using var app = new App(server: server, beforeStart: () => Db.AddPlaylistDB(
            new PlaylistDataClass { playlist_name = "One", type = "4", dns = server.BaseUrl + path, username = "demo", password = password, auth_token = "" }, true));
        Open(app);
        // The load first stops with the error toast.
        app.UntilLog("Toast: Something went wrong, Please try after sometime!");
        app.Wait(1.5f);
        // If the prompt shows anyway it is answered Yes, so the counts below also prove that Yes
        // fetches nothing.
        if (app.Active("ScreenManager.loadDataPopup")) app.Run("click ScreenManager.loadDataYesButton");
        app.Wait(1.5f);
        // One login attempt is made and no category or content request follows it.
        Assert.Equal(1, app.CountRequests("/play/b2c/v1/auth"));
        Assert.Equal(0, app.CountRequests("/play/b2c/v1/categories") + app.CountRequests("/play/b2c/v1/content"));
        // After the failed load the loader is hidden and the playlist list is shown.
        Assert.False(app.Active("ScreenManager.loader"));
        Assert.Equal("playlistScreen", app.Screen);
    }

    [Fact]
    public void J20_M3U_load_turns_groups_into_categories_and_opens_the_live_detail()
    {
        using var app = new App();
        // An m3u_plus link on the stub server with the working credentials.
        string m3u = app.Server.BaseUrl + "/get.php?username=demo&password=demo123&type=m3u_plus";
        app.Run("call PurpleLoginManager.Button_Skip");
        // Login option 2 takes a playlist name and the M3U link only.
        app.Run("call AllLoginManager.Button_LoginOption 2");
        app.Run("type AllLoginManager.playlistNameInput Tv");
        app.Run("type AllLoginManager.playlistURLInput " + m3u);
        app.Run("call AllLoginManager.Button_Submit");
        Open(app);
        Load(app, "M3U");
        // After an M3U load the live detail opens by itself, which Load already waited for through
        // "PlayLive".
        app.Until(() => app.Screen == "detailScreen");
        // Groups become live categories in the order News, Sports, Kids.
        Assert.Equal(new[] { "News", "Sports", "Kids" }, Db.GetCategoryDB("1", "live").Select(c => c.category_name));
        Assert.Equal("All:6,Recently Added:6,Favorite:0,News:2,Sports:2,Kids:2", Names(Data.categorizedLive));
        Assert.Equal("Purple News", app.Text("DetailManager.chName"));
        // The detail plays the first channel at its Xtream-style live URL on the same server.
        Assert.Equal(app.Server.BaseUrl + "/live/demo/demo123/101.m3u8", ((VLCPlayerExample)app.Value("DetailManager.livePlayer")).Url);
    }

    // An M3U playlist saved before its password changed: the download fails and the user is back at the playlists.
    [Fact]
    public void J20_M3U_load_that_gets_no_channels_goes_back_to_the_playlists()
    {
        var server = Serve(0);
        using var app = new App(server: server, beforeStart: () => Db.AddPlaylistDB(
            new PlaylistDataClass { playlist_name = "Tv", type = "2", m3u_url = server.BaseUrl + "/get.php?username=demo&password=old&type=m3u_plus" }, true));
        Open(app);
        app.Until(() => app.Active("ScreenManager.loadDataPopup"));
        app.Run("click ScreenManager.loadDataYesButton");
        // The completion line is logged even though no channels came back.
        app.UntilLog("All M3U Data Get completed");
        app.Until(() => app.Screen == "playlistScreen" && !app.Active("ScreenManager.loader"));
        // The link is downloaded once and not retried.
        Assert.Equal(1, app.CountRequests("/get.php"));
        // The playlist is kept; the list still shows one button.
        Assert.Single(app.Listed("PlaylistButtonPrefab"));
    }

    /// <summary>
    /// Enters a login code through option 5, where the code goes into the URL field.
    /// </summary>
    static void CodeLogin(App app, string code)
    {
        app.Run("call PurpleLoginManager.Button_Skip");
        app.Run("call AllLoginManager.Button_LoginOption 5");
        app.Run("type AllLoginManager.playlistURLInput " + code);
        app.Run("call AllLoginManager.Button_Submit");
    }

    [Fact]
    public void J21_Code_playlist_decodes_its_code_again_and_loads_from_the_chosen_server()
    {
        using var app = new App();
        CodeLogin(app, "PURPLE");
        // The login-code button appears only once the code has been accepted.
        app.Until(() => app.Active("AllLoginManager.loginCodeButton"));
        app.Run("type AllLoginManager.playlistNameInput Code");
        // After the code, the URL field is reused for the username.
        app.Run("type AllLoginManager.playlistURLInput demo");
        app.Run("type AllLoginManager.passwordInput demo123");
        app.Run("call AllLoginManager.Button_LoginCode");
        Load(app);
        Assert.Equal("deshBoardScreen", app.Screen);
        PlaylistDataClass playlist = Db.GetAllPlaylistsDB().Single();
        // The saved playlist keeps type "5", the code and the server address it resolved to.
        Assert.Equal(("5", "PURPLE", app.Server.BaseUrl), (playlist.type, playlist.reseller_code, playlist.dns));
        // The code is looked up at login and again when the playlist loads.
        Assert.Equal(2, app.CountRequests("/app/PURPLE"));
        Assert.Equal(6, Data.liveContents.Count);
    }

    // The backend is out of reach when a saved code playlist is opened: its error shows and the loader goes.
    [Fact]
    public void J21_Code_playlist_open_without_the_backend_hides_the_loader()
    {
        var server = Serve(0);
        // The code playlist is seeded with working credentials, so only the stopped backend can
        // make it fail.
        using var app = new App(server: server, beforeStart: () => Db.AddPlaylistDB(
            new PlaylistDataClass { playlist_name = "Code", type = "5", reseller_code = "PURPLE", dns = server.BaseUrl, username = "demo", password = "demo123" }, true));
        app.Until(() => app.Listed("PlaylistButtonPrefab").Count > 0);
        // The server is stopped only after the list is shown, so the seeded playlist is listed but
        // its open cannot reach the backend.
        Task.Run(() => server.StopAsync()).GetAwaiter().GetResult();
        Open(app);
        // Any toast counts, since the test checks only that an error shows and the loader goes
        // away.
        app.UntilLog("Toast: ");
        app.Wait(0.5f);
        Assert.False(app.Active("ScreenManager.loader"));
        Assert.Equal("playlistScreen", app.Screen);
    }

    [Fact]
    public void Unknown_login_code_is_refused_and_adds_nothing()
    {
        using var app = new App();
        CodeLogin(app, "NOPE");
        // The refusal arrives as a toast.
        app.Until(() => app.Toast == "Code not Valid");
        // The login-code button stays hidden and the database stays empty.
        Assert.False(app.Active("AllLoginManager.loginCodeButton"));
        Assert.Empty(Db.GetAllPlaylistsDB());
    }

    [Fact]
    public void J22_Dashboard_tabs_show_latest_items_open_the_detail_and_offer_to_load_what_is_missing()
    {
        using var app = new App();
        app.AddXtream();
        Open(app);
        // Series is skipped on its popup, so the Series tab has nothing to show.
        Load(app, skip: "SERIES");
        // Six live cells, one per stream.
        Assert.Equal(6, app.Listed("LiveMediaButton").Count);
        Assert.Equal("Kids Learn", app.Text("DeshBoardManager.chName"));
        // Next is waited for because the EPG arrives after the tab is drawn.
        app.Until(() => app.Text("DeshBoardManager.nextName") != "");
        Assert.NotEqual("", app.Text("DeshBoardManager.nowName"));
        app.Run("call DeshBoardManager.Button_Movies");
        // Movie details are filled asynchronously, so the name is awaited before the type line is
        // read.
        app.Until(() => app.Text("DeshBoardManager.movieName") == "Iron Canyon");
        // The type line is year, genres and duration joined by " | ".
        Assert.Equal("2024 | Action, Western | 01h 29m", app.Text("DeshBoardManager.movieType"));
        app.Run("call DeshBoardManager.Button_CatchUp");
        Assert.Equal(3, app.Listed("LiveMediaButton").Count);
        Assert.Equal("Kids Cartoon", app.Text("DeshBoardManager.chName"));
        app.Run("call DeshBoardManager.Button_Series");
        // The first press on an empty tab only shows the not-found text.
        Assert.Equal("No Series Data Found", app.Text("DeshBoardManager.dataNotFound"));
        // A second press on the same tab acts on its content. With no series it offers to load
        // them; once they are loaded it opens the detail.
        app.Run("call DeshBoardManager.Button_Series");
        Assert.Equal("Would you like to load Series?", app.Text("ScreenManager.exitMessageText"));
        app.Run("click ScreenManager.exitYesButton");
        // Load answers the series popup with Start, since skip defaults to empty.
        Load(app);
        app.Run("call DeshBoardManager.Button_Series");
        Assert.Equal("Wild Coasts", app.Text("DeshBoardManager.movieName"));
        Assert.Equal("2025 | Documentary, Nature", app.Text("DeshBoardManager.movieType"));
        app.Run("call DeshBoardManager.Button_Series");
        Assert.Equal("detailScreen", app.Screen);
        Assert.Equal("Office Orbit", app.Text("DetailManager.seriesName"));
    }

    // A channel icon that answers late stays off the cell (and header) that the Catch Up tab gave to another channel.
    [Fact]
    public void J22_Late_channel_icon_is_not_shown_for_the_channel_the_catch_up_tab_put_in_its_place()
    {
        using var app = new App();
        // The stub answers this icon after 3 seconds.
        app.Server.SlowImages["channel-106.png"] = TimeSpan.FromSeconds(3);
        app.AddXtream();
        Open(app);
        Load(app);
        app.Run("call DeshBoardManager.Button_CatchUp");
        // Waits until the late icon has arrived and been cached, after the Catch Up tab has
        // redrawn the cells.
        app.UntilLog("Image cached: " + app.Server.BaseUrl + "/images/channel-106.png");
        // Stream 105 is the channel the Catch Up tab puts in the first cell.
        LiveContentDataClass kidsCartoon = Data.liveContents.Single(c => c.stream_id == "105");
        Component first = PurpleExample.Commands.Clones("LiveMediaButton")[0];
        // Substring(3) drops a three-character list prefix such as "1. " before comparing the row
        // text.
        Assert.Equal("5 | Kids Cartoon", app.Run("list LiveMediaButton").Split('\n')[0].Substring(3));
        // The cell and the header must hold the sprite object of the channel now shown there, not
        // the late icon.
        Assert.Same(kidsCartoon.iconsprite, PurpleExample.Scene.Get<Image>(first, "mediaButtonImage").sprite);
        Assert.Same(kidsCartoon.iconsprite, ((Image)app.Value("DeshBoardManager.chImage")).sprite);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J29_Favourite_is_saved_locally_or_in_the_cloud_profile_and_the_Favorite_category_follows(bool cloud)
    {
        using var app = new App();
        // The cloud case logs in to an account first.
        if (cloud) app.Login();
        app.AddXtream();
        Open(app);
        // In the cloud case a new profile is opened after the playlist is chosen.
        if (cloud) app.OpenNewProfile("Ada");
        Load(app);
        app.Run("call DeshBoardManager.Button_Movies");
        // The second press on the Movies tab opens the detail on its first movie, 201.
        app.Run("call DeshBoardManager.Button_Movies");
        // The '@' argument passes the named image object to the button handler.
        app.Run("call DetailManager.Button_FavOnMovie @DetailManager.unFavImageMovie");
        app.Until(() => app.Toast == "Favorite Added");
        Assert.False(((Image)app.Value("DetailManager.unFavImageMovie")).enabled);
        app.Run("call DetailManager.Button_OpenAllCategoryPanel");
        // The category panel's Favorite count follows the new favourite in both cases.
        Assert.Contains("Favorite | 1", app.Run("list CategoryBtn"));
        List<FavoriteDataClass> local = Db.GetAllFavoritesDB();
        if (cloud)
        {
            Assert.Empty(local);
            // The favourite is posted to the cloud endpoint instead of the local table.
            Assert.Contains(app.Server.Received, r => r.Method == "POST" && r.Path == "/cloud/favorites" && r.Body.Contains("\"content_id\":\"201\""));
        }
        else
        {
            // Stored locally under profile "1" as a movie, with no cloud request made.
            Assert.Equal(("1", "movie", "201"), (local.Single().profile_id, local.Single().content_type, local.Single().content_id));
            Assert.Equal(0, app.CountRequests("/cloud/favorites"));
        }
    }

    // The reseller-code case adds a code playlist and declines its load, which leaves it open.
    [Theory]
    [InlineData(null, 2, "Welcome to Purple Player")]
    [InlineData("PURPLE", 1, "New sports channel")]
    public void J30_Announcements_come_from_the_endpoints_or_the_playlists_code_and_open(string code, int count, string first)
    {
        using var app = new App();
        // With a code, the announcements come from the code; without one, they come from the
        // endpoints.
        if (code != null)
        {
            CodeLogin(app, code);
            app.Until(() => app.Active("AllLoginManager.loginCodeButton"));
            app.Run("type AllLoginManager.playlistNameInput Code");
            app.Run("type AllLoginManager.playlistURLInput demo");
            app.Run("type AllLoginManager.passwordInput demo123");
            app.Run("call AllLoginManager.Button_LoginCode");
            // The load prompt is declined so the playlist stays open without fetching content.
            app.Until(() => app.Active("ScreenManager.loadDataPopup"));
            app.Run("click ScreenManager.loadDataNoButton");
        }
        app.Run("call AnnouncementManager.Button_Announcement");
        // Waits for the expected count: 2 from the endpoints or 1 from the code.
        app.Until(() => app.Listed("AnnounceObj").Count == count);
        Assert.True(app.Active("ScreenManager.announcementScreen"));
        app.Wait(0.1f);
        // Opens the first announcement and checks its title in the open panel.
        app.Run("press AnnounceObj 1");
        Assert.Equal(first, app.Text("AnnouncementManager.titleText"));
        Assert.True(app.Active("AnnouncementManager.openAnnouncePanel"));
    }

    [Theory]
    [InlineData(1, "HH:mm")]
    [InlineData(0, "hh:mm tt")]
    public void J31_Clock_on_data_fetch_and_announcement_screens_follows_the_time_format(int format, string pattern)
    {
        using var app = new App();
        // Format 1 expects a 24-hour clock and format 0 a 12-hour clock with AM/PM, as the two
        // patterns show.
        SettingManager.TimeFormat = format;
        // Switches to the data fetch screen directly, with no load running.
        app.Run("call ScreenManager.SetActiveScreen @ScreenManager.dataFetchScreen");
        // Until is used because the clock text is set after the screen appears.
        app.Until(() => app.Text("DataFetchManager.timeText") == DateTime.Now.ToString(pattern));
        app.Run("call AnnouncementManager.Button_Announcement");
        app.Until(() => app.Text("AnnouncementManager.timeText") == DateTime.Now.ToString(pattern));
    }

    [Fact]
    public void J34_Images_are_downloaded_once_and_then_served_from_the_cache()
    {
        using var app = new App();
        // Opening, leaving and reopening announcements gives the images time to download and be
        // cached.
        app.Run("call AnnouncementManager.Button_Announcement");
        app.Run("call AnnouncementManager.Button_Back");
        app.Run("call AnnouncementManager.Button_Announcement");
        // Two "Image cached" lines mean both announcement images were downloaded and stored.
        app.Until(() => Regex.Matches(app.Log, "Image cached").Count == 2);
        app.Run("call AnnouncementManager.Button_Back");
        // A third open after the cache is filled should not reach the server.
        app.Run("call AnnouncementManager.Button_Announcement");
        app.Wait(0.5f);
        // Each image is requested once across all three opens.
        Assert.Equal((1, 1), (app.CountRequests("/images/announce-welcome.png"), app.CountRequests("/images/announce-catchup.png")));
        // No other image was requested at all.
        Assert.Equal(2, app.CountRequests("/images/"));
    }
}
