// J23-J28: the detail screens (live, categories, movie, series, catch-up) and the full-screen players, on the loaded
// Xtream playlist of the stub server.
using System.Text;
using System.Text.Json;
using LibVLCSharp;
using PurpleExample;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PurpleTests;

/// <summary>
/// Each test starts from Loaded, a fresh App with the Xtream playlist loaded. Most compare the
/// screens with the stub server's own EPG, fetched again through Epg.
/// </summary>
public class DetailTests
{
    [Fact]
    public void J23_Live_detail_plays_the_channel_with_epg_now_next_mute_and_favourite()
    {
        using var app = Loaded();
        // The same short EPG the app receives, used as the expected titles and times.
        var epg = Epg(app, "get_short_epg", "101");
        app.Run("call DeshBoardManager.Button_LiveTv");
        // The now-playing name is filled after the EPG reply, so it is awaited first.
        app.Until(() => app.Text("DetailManager.nowProName") == epg[0].Title);

        Assert.Equal("detailScreen", app.Screen);
        var player = (VLCPlayerExample)app.Value("DetailManager.livePlayer");
        Assert.Equal(app.Server.BaseUrl + "/live/demo/demo123/101.m3u8", player.Url);
        Assert.True(player.IsPlaying);
        Assert.Equal("Purple News", app.Text("DetailManager.chName"));
        Assert.Equal(epg[0].Title, app.Text("DetailManager.chProName"));
        // The now-playing span is the programme's start and stop in local time, formatted hh:mm.
        Assert.Equal($"{Local(epg[0].Start):hh:mm} - {Local(epg[0].Stop):hh:mm}", app.Text("DetailManager.nowProDuration"));
        Assert.Equal(epg[1].Title, app.Text("DetailManager.nextProName"));
        // A short wait before the seek slider and remaining time below are read.
        app.Wait(0.2f);
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // The slider is the elapsed share of the programme, checked with two seconds of slack
        // either side. For a 3600 s programme started 900 s ago, the range is 898/3600 to
        // 902/3600, about 0.25.
        Assert.InRange(((Slider)app.Value("DetailManager.nowProSeek")).value, (now - epg[0].Start - 2f) / (epg[0].Stop - epg[0].Start), (now - epg[0].Start + 2f) / (epg[0].Stop - epg[0].Start));
        // Trims the tilde, spaces and the letters of "min", so a text such as "~ 15 min" parses as
        // 15.
        int minutesLeft = int.Parse(app.Text("DetailManager.chRemainingTime").Trim('~', ' ', 'm', 'i', 'n'));
        // The upper bound allows the remaining minutes to be rounded up by one.
        Assert.InRange(minutesLeft, (epg[0].Stop - now) / 60, (epg[0].Stop - now) / 60 + 1);

        var unMute = (Image)app.Value("DetailManager.unMuteImageLive");
        // The first press mutes (volume 0) and hides the unmute image; the second restores volume
        // 100.
        app.Run("call DetailManager.Button_Mute_Unmute_Live");
        Assert.False(unMute.enabled);
        Assert.Equal(0, player.mediaPlayer.Volume);
        app.Run("call DetailManager.Button_Mute_Unmute_Live");
        Assert.Equal(100, player.mediaPlayer.Volume);

        app.Run("call DetailManager.Button_FavOnLiveTv @DetailManager.unFavImageLive");
        Assert.Equal("Favorite Added", app.Toast);
        Assert.False(((Image)app.Value("DetailManager.unFavImageLive")).enabled);
        // Favourites are read back as "type id" strings, so a live channel is stored as livetv.
        Assert.Equal(new[] { "livetv 101" }, Favourites());
        app.Run("call DetailManager.Button_FavOnLiveTv @DetailManager.unFavImageLive");
        Assert.Equal("Favorite Removed", app.Toast);
        Assert.Empty(Favourites());
    }

    [Fact]
    public void J24_Categories_panel_counts_switching_and_search()
    {
        using var app = Loaded();
        app.Run("call DeshBoardManager.Button_LiveTv");
        app.Run("call DetailManager.Button_OpenAllCategoryPanel");
        // Category rows with counts, in panel order.
        Assert.Equal(new[] { "All | 6", "Recently Added | 6", "Favorite | 0", "News | 2", "Sports | 2", "Kids | 2" }, Rows(app, "CategoryBtn"));
        // Press is 1-based, so 3 is Favorite, which is empty at this point.
        app.Run("press CategoryBtn 3");
        Assert.Equal("No favorite channels found", app.Text("DetailManager.emptyError"));

        app.Run("call DetailManager.Button_OpenAllCategoryPanel");
        // 5 is Sports; choosing it closes the panel and plays the first Sports channel.
        app.Run("press CategoryBtn 5");
        Assert.False(app.Active("DetailManager.allCategoryPanel"));
        Assert.Equal("Sports", app.Text("DetailManager.allCategoryButton"));
        Assert.Equal(new[] { "3 | Sports Arena", "4 | Motor Sport HD" }, Rows(app, "DetailContentBtn"));
        Assert.EndsWith("/103.m3u8", LiveUrl(app));
        // true moves to the next category and false to the previous one, each playing that
        // category's first channel.
        app.Run("call DetailManager.Button_Next_Previous_Category true");
        Assert.Equal("Kids", app.Text("DetailManager.allCategoryButton"));
        Assert.EndsWith("/105.m3u8", LiveUrl(app));
        app.Run("call DetailManager.Button_Next_Previous_Category false");
        Assert.Equal("Sports", app.Text("DetailManager.allCategoryButton"));
        Assert.EndsWith("/103.m3u8", LiveUrl(app));

        // Favourites 103, the channel now playing, so the Favorite count rises to 1.
        app.Run("call DetailManager.Button_FavOnLiveTv @DetailManager.unFavImageLive");
        app.Run("call DetailManager.Button_OpenAllCategoryPanel");
        Assert.Equal("Favorite | 1", Rows(app, "CategoryBtn")[2]);
        // Back to Sports for the search checks.
        app.Run("press CategoryBtn 5");

        // A search with no match shows the empty text and no rows; closing the search restores
        // both.
        app.Run("type DetailManager.searchInput zzz");
        Assert.Equal("No LiveTv Found", app.Text("DetailManager.emptyError"));
        Assert.Empty(Rows(app, "DetailContentBtn"));
        app.Run("call DetailManager.Button_CloseOnSearch");
        Assert.Equal("", app.Text("DetailManager.emptyError"));
        Assert.Equal(new[] { "3 | Sports Arena", "4 | Motor Sport HD" }, Rows(app, "DetailContentBtn"));
        // Search ignores case: "MOTOR" finds "Motor Sport HD".
        app.Run("type DetailManager.searchInput MOTOR");
        Assert.Equal(new[] { "4 | Motor Sport HD" }, Rows(app, "DetailContentBtn"));

        // Escape and confirming leave the live detail for the dashboard.
        app.Run("key Escape");
        app.Run("click ScreenManager.exitYesButton");
        app.Run("call DeshBoardManager.Button_Movies");
        app.Run("call DeshBoardManager.Button_Movies");
        // The movie detail starts on All even though live was left on Sports.
        Assert.Equal("All", app.Text("DetailManager.allCategoryButton"));
        Assert.DoesNotContain("NullReferenceException", app.Log);
    }

    [Fact]
    public void J25_Movie_detail_info_trailer_favourite_full_screen_and_seek()
    {
        using var app = Loaded();
        app.Run("call DeshBoardManager.Button_Movies");
        // The second press on the Movies tab opens the detail on movie 201.
        app.Run("call DeshBoardManager.Button_Movies");
        // Duration arrives with the movie info reply, so it is awaited before the info fields are
        // read.
        app.Until(() => app.Text("DetailManager.movieDuration") != "");
        Assert.Equal("The Silent Harbor", app.Text("DetailManager.movieName"));
        Assert.Equal("3.7", app.Text("DetailManager.movieRateingText"));
        Assert.Equal("2019 | Drama, Mystery", app.Text("DetailManager.movieType"));
        Assert.Equal("01h 44m", app.Text("DetailManager.movieDuration"));
        Assert.StartsWith("A harbour master finds a boat", app.Text("DetailManager.moviePlot"));
        app.Run("call DetailManager.Button_PlayTrailer");
        Assert.Equal("https://www.youtube.com/embed/PurpleTr201?autoplay=1&fs=1", UnityHost.LastOpenedUrl);
        app.Run("call DetailManager.Button_FavOnMovie @DetailManager.unFavImageMovie");
        Assert.Equal("Favorite Added", app.Toast);
        Assert.Equal(new[] { "movie 201" }, Favourites());

        // The third row is Northern Lights (203), which has no trailer.
        app.Run("press DetailContentBtn 3");
        app.Until(() => app.Text("DetailManager.movieName") == "Northern Lights" && app.Text("DetailManager.movieDuration") != "");
        app.Run("call DetailManager.Button_PlayTrailer");
        Assert.Equal("Trailer is not available", app.Toast);

        app.Run("call DetailManager.Button_Play");
        var player = (VLCPlayerExample)app.Value("FSMoviePlayer.VLCPlayer");
        // Play opens the full-screen player on the movie's Xtream URL.
        Assert.Equal(app.Server.BaseUrl + "/movie/demo/demo123/203.mp4", player.Url);
        Assert.Equal("Northern Lights", app.Text("FSMoviePlayer.movieName"));
        Assert.StartsWith("Two strangers share a cabin", app.Text("FSMoviePlayer.moviePlot"));
        // One step forward lands about 30 s in (30000 ms, with 1.5 s of slack); one step back
        // returns near the start.
        app.Run("call FSMoviePlayer.Button_MoveBackForward 1");
        Assert.InRange(player.Time, 30000, 31500);
        app.Run("call FSMoviePlayer.Button_MoveBackForward -1");
        Assert.InRange(player.Time, 0, 1500);

        // The controls show on mouse movement and hide again after 5 s without it.
        var panel = Scene.Get<GameObject>(((Component)app.Value("DetailManager.fsMoviePlayer")).GetComponent<MovieController>(), "controllerPanel");
        app.Run("mouse");
        Assert.True(panel.activeSelf);
        // 5.5 s is past the 5 s idle limit.
        app.Wait(5.5f);
        Assert.False(panel.activeSelf);
        app.Run("mouse");
        Assert.True(panel.activeSelf);
    }

    // A poster that answers late stays off the detail once another movie is open.
    [Fact]
    public void J25_Late_poster_is_not_shown_for_the_movie_opened_after_it()
    {
        using var app = Loaded();
        // The stub answers movie 201's poster after 3 seconds.
        app.Server.SlowImages["movie-201.png"] = TimeSpan.FromSeconds(3);
        app.Run("call DeshBoardManager.Button_Movies");
        app.Run("call DeshBoardManager.Button_Movies");
        // Movie 203 is opened while 201's poster is still pending.
        app.Run("press DetailContentBtn 3");
        app.UntilLog("Image cached: " + app.Server.BaseUrl + "/images/movie-201.png");
        Assert.Equal("Northern Lights", app.Text("DetailManager.movieName"));
        // The detail image must be 203's own sprite object after the late poster arrives.
        Assert.Same(DataFetchManager.Instance.movieContents.Single(m => m.stream_id == "203").iconsprite, ((Image)app.Value("DetailManager.movieImage")).sprite);
    }

    [Fact]
    public void J26_Series_detail_seasons_episodes_playback_trailer_and_favourite()
    {
        using var app = Loaded();
        app.Run("call DeshBoardManager.Button_Series");
        app.Run("call DeshBoardManager.Button_Series");
        // The season count is filled after the series info reply, so it is awaited first.
        app.Until(() => app.Text("DetailManager.seasonCount") == "2 season");
        Assert.Equal("Office Orbit", app.Text("DetailManager.seriesName"));
        Assert.Equal("2023 | Comedy", app.Text("DetailManager.seriesType"));
        Assert.Equal(new[] { "Season 1", "Season 2" }, SeasonButtons().Select(b => Label(b)));
        Assert.Equal(new[] { "S1 E1 First Shift", "S1 E2 Zero Gravity Meeting", "S1 E3 The Ticket" }, Rows(app, "EpisodeBtn"));
        // Clicking the second season button replaces the episode rows; the short wait lets them
        // redraw.
        SeasonButtons()[1].onClick.Invoke();
        app.Wait(0.1f);
        Assert.Equal(new[] { "S2 E1 Return to Orbit", "S2 E2 Password Day", "S2 E3 Launch Party" }, Rows(app, "EpisodeBtn"));

        app.Run("call DetailManager.Button_PlaySeriesTrailer");
        Assert.Equal("https://www.youtube.com/embed/PurpleTr301?autoplay=1&fs=1", UnityHost.LastOpenedUrl);
        app.Run("call DetailManager.Button_FavOnSeries @DetailManager.unFavImageSeries");
        Assert.Equal(new[] { "series 301" }, Favourites());

        // The second row of season 2 is Password Day, played at its episode URL.
        app.Run("press EpisodeBtn 2");
        var player = (VLCPlayerExample)app.Value("FSSeriesPlayer.VLCPlayer");
        string episodes = app.Server.BaseUrl + "/series/demo/demo123/";
        Assert.Equal(episodes + "3010202.mp4", player.Url);
        Assert.Equal("Password Day", app.Text("FSSeriesPlayer.episodeName"));
        // Two steps back from the first episode of season 2 cross into season 1 and land on its
        // last episode, The Ticket.
        app.Run("call FSSeriesPlayer.Button_NextAndPerviousEpisode -1");
        app.Run("call FSSeriesPlayer.Button_NextAndPerviousEpisode -1");
        Assert.Equal(episodes + "3010103.mp4", player.Url);
        Assert.Equal("The Ticket", app.Text("FSSeriesPlayer.episodeName"));
        // Reaching an episode's end plays the next one, here the first episode of season 2.
        app.Run("call FSSeriesPlayer.EpisodeEndReached");
        Assert.Equal(episodes + "3010201.mp4", player.Url);
        Assert.Equal("The team is back after the summer break.", app.Text("FSSeriesPlayer.episodePlot"));
    }

    // An episode image that answers late stays with its episode when a season change gives its cell another one.
    [Fact]
    public void J26_Late_episode_image_stays_with_its_episode_after_a_season_change()
    {
        using var app = Loaded();
        // The stub answers the image of season 1's first episode after 3 seconds.
        app.Server.SlowImages["episode-3010101.png"] = TimeSpan.FromSeconds(3);
        app.Run("call DeshBoardManager.Button_Series");
        app.Run("call DeshBoardManager.Button_Series");
        // Season 1's rows are awaited so the slow image is requested before the season change.
        app.Until(() => Rows(app, "EpisodeBtn").FirstOrDefault() == "S1 E1 First Shift");
        // The season changes while that image is still pending.
        SeasonButtons()[1].onClick.Invoke();
        app.UntilLog("Image cached: " + app.Server.BaseUrl + "/images/episode-3010101.png");
        var seasons = DetailManager.Instance.allSeasonsList;
        Assert.Equal("S2 E1 Return to Orbit", Rows(app, "EpisodeBtn")[0]);
        // The late image is kept on its own episode in season 1.
        Assert.NotNull(seasons[0].episodes[0].epSprite);
        // The reused first cell shows season 2's first-episode sprite, not the late one.
        Assert.Same(seasons[1].episodes[0].epSprite, Scene.Get<Image>(Commands.Clones("EpisodeBtn")[0], "episodeImage").sprite);
    }

    [Fact]
    public void J27_Catch_up_groups_archived_programmes_by_date_and_plays_the_timeshift()
    {
        using var app = Loaded();
        app.Run("call DeshBoardManager.Button_CatchUp");
        // The second press on the Catch Up tab opens the catch-up detail.
        app.Run("call DeshBoardManager.Button_CatchUp");
        app.Until(() => Rows(app, "CatchUpDateBtn").Length > 0);
        // Only the archive channels are listed, newest first.
        Assert.Equal(new[] { "5 | Kids Cartoon", "3 | Sports Arena", "1 | Purple News" }, Rows(app, "DetailContentBtn"));

        // Purple News keeps three days: finished programmes only, by local date, newest date and programme first.
        var days = Epg(app, "get_simple_data_table", "101").Where(p => p.Archived)
            .GroupBy(p => Local(p.Start).Date).OrderByDescending(g => g.Key).Select(g => g.OrderByDescending(p => p.Start).ToList()).ToList();
        // Third row is Purple News (101).
        app.Run("press DetailContentBtn 3");
        app.Until(() => Rows(app, "CatchUpDateBtn").Length == days.Count);
        Assert.True(days.Count >= 3);
        // One date row per local date, formatted dd-MM-yyyy.
        Assert.Equal(days.Select(d => Local(d[0].Start).ToString("dd-MM-yyyy")), Rows(app, "CatchUpDateBtn"));
        Assert.Equal(days[0].Select(Row), Rows(app, "CatchUpDetailBtn"));
        // The second date shows its own programmes in the same newest-first order.
        app.Run("press CatchUpDateBtn 2");
        Assert.Equal(days[1].Select(Row), Rows(app, "CatchUpDetailBtn"));

        app.Run("press CatchUpDetailBtn 1");
        var show = days[1][0];
        // Reformats the programme's raw start text into the yyyy-MM-dd:HH-mm form the timeshift
        // URL uses.
        string start = DateTime.ParseExact(show.StartText, "yyyy-MM-dd HH:mm:ss", null).ToString("yyyy-MM-dd:HH-mm");
        // The duration in the URL is in minutes: a 3600 s programme gives 60.
        Assert.Equal($"{app.Server.BaseUrl}/timeshift/demo/demo123/{(show.Stop - show.Start) / 60}/{start}/101.m3u8", ((VLCPlayerExample)app.Value("FSMoviePlayer.VLCPlayer")).Url);
        Assert.Equal(show.Title, app.Text("FSMoviePlayer.movieName"));
    }

    [Fact]
    public void J28_Full_screen_live_player_channels_epg_week_aspect_favourite_controls_and_pause()
    {
        using var app = Loaded();
        app.Run("call DeshBoardManager.Button_LiveTv");
        app.Run("call DetailManager.Button_FullScreen");
        var fs = (FSLiveTvPlayer)app.Value("DetailManager.fsLiveTvPlayer");
        var player = (VLCPlayerExample)app.Value("FSLiveTvPlayer.VLCPlayer");
        Assert.Equal(app.Server.BaseUrl + "/live/demo/demo123/101.m3u8", player.Url);
        Assert.Equal("Purple News", app.Text("FSLiveTvPlayer.chNameText"));
        // The full-screen programme name comes from the same short EPG as the detail.
        app.Until(() => app.Text("FSLiveTvPlayer.proNameText") == Epg(app, "get_short_epg", "101")[0].Title);

        app.Run("call FSLiveTvPlayer.Button_List");
        Assert.True(app.Active("FSLiveTvPlayer.contentBtnScrollObj"));
        // DetailContentBtn clones also exist in the detail list, so only those under the
        // full-screen scroller are counted.
        var channels = Commands.Clones("DetailContentBtn").Where(c => c.transform.parent == fs.contentBtnScroll.scroller.transform).ToList();
        Assert.Equal(6, channels.Count);
        // The third channel is Sports Arena (103).
        Scene.Get<Button>(channels[2], "contentButton").onClick.Invoke();
        Assert.EndsWith("/103.m3u8", player.Url);
        Assert.Equal("Sports Arena", app.Text("FSLiveTvPlayer.chNameText"));
        // Waiting for this channel's EPG keeps its reply from landing after the category switch
        // below.
        app.Until(() => app.Text("FSLiveTvPlayer.proNameText") != ""); // its EPG answered before the next switch
        // Next category is Recently Added, and its first channel is stream 106.
        app.Run("call FSLiveTvPlayer.ChangeCategoryOnFS true");
        Assert.Equal("Recently Added", app.Text("FSLiveTvPlayer.allCategoryButtonText"));
        Assert.EndsWith("/106.m3u8", player.Url);

        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Keeps programmes that overlap the next seven days (7 × 86400 s) from now, which the EPG
        // list is expected to show.
        var week = Epg(app, "get_simple_data_table", "106").Where(p => p.Stop >= now && p.Start <= now + 7 * 86400).ToList();
        app.Until(() => app.Text("FSLiveTvPlayer.proNameText") == week[0].Title);
        app.Run("call FSLiveTvPlayer.Button_Epgs");
        Assert.True(app.Active("FSLiveTvPlayer.epgListScrollObj"));
        Assert.False(app.Active("FSLiveTvPlayer.controllerObj"));
        // Only the title part of each EPG row, before " | ", is compared.
        Assert.Equal(week.Select(p => p.Title), Rows(app, "EpgListObj").Select(r => r.Split(" | ")[0]));

        // Each press moves to the next aspect mode, in the order Fit, Zoom, Fill.
        foreach (string mode in new[] { "Fit", "Zoom", "Fill" })
        {
            app.Run("call FSLiveTvPlayer.Button_aspectRatio");
            Assert.Equal(mode, app.Text("FSLiveTvPlayer.aspectRationText"));
        }
        app.Run("call FSLiveTvPlayer.Button_Fav_Unfav @FSLiveTvPlayer.unFavImage");
        Assert.Equal("Favorite Added", app.Toast);
        Assert.Equal(new[] { "livetv 106" }, Favourites());
        foreach (string button in new[] { "Record", "Lock", "Reminder", "Time" })
            app.Run("call FSLiveTvPlayer.Button_" + button);
        // Splitting on the toast gives one more part than it has occurrences, so 4 means each of
        // the four buttons toasted once.
        Assert.Equal(4, app.Log.Split("Toast: Coming soon...").Length - 1);

        // With the EPG list open, mouse movement keeps the controls hidden; 5 s later the lists close and it shows them.
        app.Run("mouse");
        Assert.False(app.Active("FSLiveTvPlayer.controllerObj"));
        app.Wait(5.5f);
        Assert.False(app.Active("FSLiveTvPlayer.epgListScrollObj"));
        Assert.False(app.Active("FSLiveTvPlayer.contentBtnScrollObj"));
        app.Run("mouse");
        Assert.True(app.Active("FSLiveTvPlayer.controllerObj"));

        // The pause command pauses the player and its resume restarts playback.
        app.Run("pause on");
        Assert.Equal(VLCState.Paused, player.mediaPlayer.State);
        app.Run("pause off");
        Assert.True(player.IsPlaying);

        // Leaving full screen keeps its category and channel on the detail player.
        app.Run("key Escape");
        app.Run("click ScreenManager.exitYesButton");
        Assert.False(fs.gameObject.activeSelf);
        Assert.Equal("Recently Added", app.Text("DetailManager.allCategoryButton"));
        Assert.EndsWith("/106.m3u8", LiveUrl(app));
    }

    [Fact]
    public void Frozen_full_screen_picture_restarts_the_stream()
    {
        using var app = Loaded();
        app.Run("call DeshBoardManager.Button_LiveTv");
        app.Run("call DetailManager.Button_FullScreen");
        var player = (VLCPlayerExample)app.Value("FSLiveTvPlayer.VLCPlayer");
        // Pausing stops the picture from changing, which the freeze check treats as a stall.
        player.Pause(); // the stream stalls: its picture stops changing
        // Up to 65 s is allowed for the freeze check to fire.
        app.UntilLog("Stream frozen! Restarting", 65);
        Assert.True(player.IsPlaying);
        // The restart replays the same channel URL.
        Assert.Equal(app.Server.BaseUrl + "/live/demo/demo123/101.m3u8", player.Url);
    }

    [Fact]
    public void Series_seasons_and_episodes_follow_the_open_series()
    {
        using var app = Loaded();
        app.Run("call DeshBoardManager.Button_Series");
        app.Run("call DeshBoardManager.Button_Series");
        app.Until(() => app.Text("DetailManager.seasonCount") == "2 season");
        // The second series is Wild Coasts, with one season and no trailer.
        app.Run("press DetailContentBtn 2");
        app.Until(() => app.Text("DetailManager.seasonCount") == "1 season");
        Assert.Equal("Wild Coasts", app.Text("DetailManager.seriesName"));
        Assert.Equal(new[] { "Season 1" }, SeasonButtons().Select(b => Label(b)));
        Assert.Equal(new[] { "S1 E1 Cliffs", "S1 E2 Tides", "S1 E3 Storms" }, Rows(app, "EpisodeBtn"));
        // The trailer button is hidden, and calling its handler anyway gives the not-available
        // toast.
        Assert.False(app.Active("DetailManager.playSeriesTrailer"));
        app.Run("call DetailManager.Button_PlaySeriesTrailer");
        Assert.Equal("Trailer is not available", app.Toast);
    }

    [Fact]
    public void Next_and_previous_wrap_around_categories_but_stop_at_the_episode_ends()
    {
        using var app = Loaded();
        app.Run("call DeshBoardManager.Button_LiveTv");
        // Previous from All wraps round to the last category, Kids; next from Kids wraps back to
        // All.
        app.Run("call DetailManager.Button_Next_Previous_Category false");
        Assert.Equal("Kids", app.Text("DetailManager.allCategoryButton"));
        app.Run("call DetailManager.Button_Next_Previous_Category true");
        Assert.Equal("All", app.Text("DetailManager.allCategoryButton"));
        app.Run("call DetailManager.Button_FullScreen");
        // The full-screen player wraps the same way.
        app.Run("call FSLiveTvPlayer.ChangeCategoryOnFS false");
        Assert.Equal("Kids", app.Text("FSLiveTvPlayer.allCategoryButtonText"));
        app.Run("call FSLiveTvPlayer.ChangeCategoryOnFS true");
        Assert.Equal("All", app.Text("FSLiveTvPlayer.allCategoryButtonText"));
        app.Run("key Escape");
        app.Run("click ScreenManager.exitYesButton");

        app.Run("call DeshBoardManager.Button_Series");
        app.Run("call DeshBoardManager.Button_Series");
        app.Until(() => app.Text("DetailManager.seasonCount") == "2 season");
        // Previous from the series' first category wraps round to the last one, Documentary.
        app.Run("call DetailManager.Button_Next_Previous_Category false");
        Assert.Equal("Documentary", app.Text("DetailManager.allCategoryButton"));
        app.Until(() => Rows(app, "EpisodeBtn").FirstOrDefault() == "S1 E1 Cliffs");
        app.Run("press EpisodeBtn 1");
        // Previous on the first episode is refused with a toast and nothing changes.
        app.Run("call FSSeriesPlayer.Button_NextAndPerviousEpisode -1");
        Assert.Equal("No previous episode available", app.Toast);
        // From episode 1, two steps reach Storms, the last; the third is refused.
        app.Run("call FSSeriesPlayer.Button_NextAndPerviousEpisode 1");
        app.Run("call FSSeriesPlayer.Button_NextAndPerviousEpisode 1");
        app.Run("call FSSeriesPlayer.Button_NextAndPerviousEpisode 1");
        Assert.Equal("No next episode available", app.Toast);
        Assert.Equal("Storms", app.Text("FSSeriesPlayer.episodeName"));
        // The end of the last episode closes the player and returns to the series detail.
        app.Run("call FSSeriesPlayer.EpisodeEndReached");
        Assert.False(app.Active("DetailManager.fsSeriesPlayer"));
        Assert.True(app.Active("DetailManager.seriesDetailObject"));
    }

    /// <summary>
    /// Archived holds has_archive == 1; StartText keeps the raw start string the timeshift URL is
    /// built from.
    /// </summary>
    record Programme(string Title, long Start, long Stop, bool Archived, string StartText);

    // The stub server's own EPG for a channel, as the app receives it.
    static List<Programme> Epg(App app, string action, string stream)
    {
        // The same player_api request, with the same credentials, that the app makes.
        string url = $"{app.Server.BaseUrl}/player_api.php?username=demo&password=demo123&action={action}&stream_id={stream}";
        using var http = new HttpClient();
        // Task.Run with Result blocks the test until the reply arrives.
        string json = Task.Run(() => http.GetStringAsync(url)).Result;
        // Titles arrive Base64-encoded and are decoded as UTF-8; the timestamps are Unix seconds.
        return JsonDocument.Parse(json).RootElement.GetProperty("epg_listings").EnumerateArray().Select(e => new Programme(
            Encoding.UTF8.GetString(Convert.FromBase64String(e.GetProperty("title").GetString())), e.GetProperty("start_timestamp").GetInt64(),
            e.GetProperty("stop_timestamp").GetInt64(), e.GetProperty("has_archive").GetInt32() == 1, e.GetProperty("start").GetString())).ToList();
    }

    /// <summary>
    /// The caller owns the returned App and disposes it with using.
    /// </summary>
    static App Loaded()
    {
        var app = new App();
        app.AddXtream();
        app.OpenAndLoad();
        return app;
    }

    static DateTime Local(long unix) => DateTimeOffset.FromUnixTimeSeconds(unix).LocalDateTime;

    /// <summary>
    /// A catch-up row: title, then start and stop in 12-hour local time.
    /// </summary>
    static string Row(Programme p) => $"{p.Title} | {Local(p.Start):hh:mm tt} - {Local(p.Stop):hh:mm tt}";

    /// <summary>
    /// Drops each row's numbering up to and including ". ". Returns an empty array when the list
    /// command returns null.
    /// </summary>
    static string[] Rows(App app, string component) => app.Run("list " + component)?.Split('\n', StringSplitOptions.RemoveEmptyEntries)
        .Select(l => l.Substring(l.IndexOf(". ") + 2).Trim()).ToArray() ?? new string[0];

    static string LiveUrl(App app) => ((VLCPlayerExample)app.Value("DetailManager.livePlayer")).Url;

    static string[] Favourites() => PurpleDB.Instance.GetAllFavoritesDB().Select(f => f.content_type + " " + f.content_id).ToArray();

    /// <summary>
    /// Reads the private season button pool and keeps only the active buttons, since the pool can
    /// hold hidden ones.
    /// </summary>
    static List<Button> SeasonButtons() => Scene.Get<List<Button>>(DetailManager.Instance, "createdSeasonBtnPool").Where(b => b.gameObject.activeSelf).ToList();

    static string Label(Button button) => button.GetComponentInChildren<TMP_Text>().text;
}
