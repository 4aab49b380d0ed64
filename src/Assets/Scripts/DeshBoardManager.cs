/*
 * Drives the dashboard screen, where four bottom buttons switch between live TV, movies, series
 * and catch-up tabs. Each tab shows up to 50 newest items in a scroller, plus a detail panel for
 * the first item. A first press on a tab selects it and fills its scroller from DataFetchManager's
 * lists; a second press on the already selected tab passes the first categorized item to
 * DetailManager, or offers to fetch the playlist when none is loaded. Live and catch-up details
 * come from a short EPG request and movie details from a VOD info request, while series details
 * are read from the list entry itself. Each detail kind caches its last fetched id and texts,
 * which ResetDeshBoard clears before a fresh fill.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using UnityEngine.Events;

public class DeshBoardManager : MonoBehaviour
{
    [Header("Top Header")]
    [SerializeField] private TMP_Text headerText;
    [SerializeField] private GameObject headerObject;
    [SerializeField] private Image headerObjectLogo;

    [SerializeField] private GameObject switchBtnObj;
    [SerializeField] private GameObject logoutBtnObj;

    [SerializeField] private Texture videoSplash;
    /// <summary>
    /// Placeholder icon shown in the channel header while the channel has no loaded icon sprite.
    /// </summary>
    [SerializeField] private Sprite liveSH;

    [Space(20)]
    [Header("BackGround")]
    [SerializeField] private VLCPlayerExample backPlayer;
    [SerializeField] private Image backDropImage;

    [Space(20)]
    [Header("Live Details")]
    [SerializeField] private GameObject LC_DetailObj;

    [Space]
    [SerializeField] private Image chImage;
    [SerializeField] private TMP_Text chNum;
    [SerializeField] private TMP_Text chName;

    [Space]
    [SerializeField] private GameObject nowImage;
    [SerializeField] private TMP_Text nowName;
    [SerializeField] private TMP_Text nowPlot;

    [Space]
    [SerializeField] private GameObject nextImage;
    [SerializeField] private TMP_Text nextName;
    [SerializeField] private TMP_Text nextPlot;


    [Space(20)]
    [Header("Movie/Series Details")]
    [SerializeField] private GameObject MS_DetailObj;

    [Space]
    [SerializeField] private TMP_Text movieName;
    [SerializeField] private TMP_Text moviePlot;
    [SerializeField] private TMP_Text movieType;

    [Space(20)]
    [Header("Data Scroll")]
    [SerializeField] LiveMediaScroll liveScroll;
    [SerializeField] MovieMediaScroll movieScroll;
    [SerializeField] SeriesMediaScroll seriesScroll;
    /// <summary>
    /// One shared label: each tab rewrites its text before showing it for an empty list, so the
    /// text always belongs to the tab that was filled last.
    /// </summary>
    [SerializeField] private TMP_Text dataNotFound;

    [Space(20)]
    [Header("Bottom Buttons")]
    [SerializeField] List<Button> dataScrollButtons;

    //ReferenceClass
    private ScreenManager screenManager;
    private DataFetchManager dataFetchManager;
    private DetailManager detailManager;

    /// <summary>
    /// Assigned in Awake, so other components can reach the dashboard from their Start; a second
    /// instance would overwrite it.
    /// </summary>
    public static DeshBoardManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Read in Start, which Unity runs after the Awake of every object active at scene load.
        // ResetDeshBoard and the tab buttons dereference these, so they must not run before this.
        screenManager = ScreenManager.Instance;
        dataFetchManager = DataFetchManager.Instance;
        detailManager = DetailManager.Instance;
    }

    /// <summary>
    /// Shows exactly one of the switch and logout buttons and forwards the same flag to the
    /// settings screen, so both places agree.
    /// </summary>
    public void SetLogoutButton(bool showLogout)
    {
        switchBtnObj.SetActive(!showLogout);
        logoutBtnObj.SetActive(showLogout);
        SettingManager.Instance.SetLogoutButtonInSetting(showLogout);
    }

    /// <summary>
    /// Redraws only the cells currently visible in all three scrollers from their existing lists,
    /// without reloading data or changing cell counts.
    /// </summary>
    public void RefreshScrollFroFav()
    {
        liveScroll.scroller.RefreshActiveCellViews();
        movieScroll.scroller.RefreshActiveCellViews();
        seriesScroll.scroller.RefreshActiveCellViews();
    }

    public void Pause_Play_BackPlayer(int num) { }

    /// <summary>
    /// Per-kind caches. last*Id is the stream id whose details were last requested; the other
    /// strings hold the decoded now/next titles and plots (live, catch-up) or the title, plot and
    /// type line (movie). A matching id skips the request, and a failed request blanks the id so
    /// the next selection retries.
    /// </summary>
    private string lastLId = "", nName = "", nPlot = "", nxName = "", nxPlot = "";
    private string lastMId = "", mTitle = "", mPlot = "", mType = "";
    private string lastCId = "", ncName = "", ncPlot = "", nxcName = "", nxcPlot = "";
    private bool wasbackPlayingBeforePause = false;

    /// <summary>
    /// Returns the screen to an empty state: lists are cleared and reloaded so the scrollers show
    /// zero cells, caches are blanked, scrollers are hidden and every button gets the unselected
    /// material. Because CheckOrnageSprite reads that material, every tab button takes its fill
    /// path on its next press.
    /// </summary>
    public void ResetDeshBoard()
    {
        headerText.text = "";
        headerObject.SetActive(false);

        //ResetScroller
        //Live
        liveScroll.allLive.Clear();
        liveScroll.scroller.ReloadData();
        //Movie
        movieScroll.allMovie.Clear();
        movieScroll.scroller.ReloadData();
        //Series
        seriesScroll.allSeries.Clear();
        seriesScroll.scroller.ReloadData();

        //Clear Live Data
        lastLId = nName = nPlot = nxName = nxPlot = "";
        //Clear Movie Data
        lastMId = mTitle = mPlot = mType = "";
        //Clear CatchUp Data
        lastCId = ncName = ncPlot = nxcName = nxcPlot = "";

        //Reset Scroller & Button
        liveScroll.gameObject.SetActive(false);
        movieScroll.gameObject.SetActive(false);
        seriesScroll.gameObject.SetActive(false);
        for (int i = 0; i < dataScrollButtons.Count; i++)
        {
            // Only the material is reset here; each child icon and label keeps the alpha
            // ChangeButtonSprite last gave it until the next tab selection.
            dataScrollButtons[i].image.material = screenManager.theme2Mat;
        }
    }

    /// <summary>
    /// Entry point for showing the dashboard. Resetting first leaves the live button unselected, so
    /// Button_LiveTv below fills the live tab instead of opening the detail screen. The loader
    /// switched on here is switched off by that fill path, directly for an empty list or by
    /// GetLiveInfo.
    /// </summary>
    public void SetDataOnDeshBoard()
    {
        Debug.Log("Set DeshBoard");
        ResetDeshBoard();
        screenManager.IsLoaderActive(true);
        if (screenManager.isReBrand)
        {
            // Without rebranding the logo sprite set in the scene stays.
            headerObjectLogo.sprite = screenManager.reBrandAppLogo;
        }
        screenManager.SetActiveScreen(screenManager.deshBoardScreen);

        headerObject.SetActive(true);               //Header With Logout Button

        //Live Tv
        Button_LiveTv();
    }

    /// <summary>
    /// Live tab button. When this tab is already selected, the first content of the first live
    /// category goes to DetailManager and player sound is reset. With no categorized live content,
    /// a popup offers to fetch instead. Otherwise the tab is selected and filled, e.g. 120 channels
    /// give the 50 with the largest added values, newest first.
    /// </summary>
    public void Button_LiveTv()
    {
        if (CheckOrnageSprite(0))
        {
            Pause_Play_BackPlayer(0);
            if (dataFetchManager.categorizedLive.Count > 0 && dataFetchManager.categorizedLive[0].content.Count > 0)
            {
                detailManager.OnLiveMediaButtonClick(dataFetchManager.categorizedLive[0].content[0]);
                detailManager.ResetPlayerSound();
            }
            else
            {
                // The confirm action passes the open playlist to DataFetch, the same call all four
                // tabs use; the decline action is null.
                screenManager.ShowExitPopup("LIVE TV", "Would you like to load Live Tv?", "Yes", "No",
                () =>
                {
                    dataFetchManager.DataFetch(ProfileManager.Instance.openPlaylist);
                },
                null);
            }
            detailManager.SetContentBtnScroll("-1");
        }
        else
        {
            ChangeButtonSprite(0);
            // OrderByDescending is a stable sort, so channels with equal added values keep their
            // order from liveContents.
            liveScroll.allLive = dataFetchManager.liveContents.OrderByDescending(item => item.added).Take(50).ToList();
            liveScroll.scroller.ReloadData();
            // setData decides every visibility below: the live panel, scroller and not-found label
            // swap as a group, while the movie panel is hidden either way.
            bool setData = liveScroll.allLive.Count > 0;
            MS_DetailObj.SetActive(false);
            LC_DetailObj.SetActive(setData);
            dataNotFound.text = "No LiveTv Channel Found";
            dataNotFound.gameObject.SetActive(!setData);
            liveScroll.gameObject.SetActive(setData);
            if (setData)
            {
                GetLiveInfo(liveScroll.allLive[0]);
            }
            else
            {
                // With no channels GetLiveInfo never runs, so the loader is switched off here.
                screenManager.IsLoaderActive(false);
            }
        }
    }

    /// <summary>
    /// Movie tab: the same two-press pattern as Button_LiveTv, using categorizedMovie for the
    /// detail screen and the 50 newest movieContents by added for the scroller.
    /// </summary>
    public void Button_Movies()
    {
        if (CheckOrnageSprite(1))
        {
            Pause_Play_BackPlayer(0);
            if (dataFetchManager.categorizedMovie.Count > 0 && dataFetchManager.categorizedMovie[0].content.Count > 0)
            {
                detailManager.OnMovieButtonClick(dataFetchManager.categorizedMovie[0].content[0]);
            }
            else
            {
                screenManager.ShowExitPopup("MOVIES", "Would you like to load Movies?", "Yes", "No",
                () =>
                {
                    dataFetchManager.DataFetch(ProfileManager.Instance.openPlaylist);
                },
                null);
            }
            detailManager.SetContentBtnScroll("-1");
        }
        else
        {
            ChangeButtonSprite(1);
            movieScroll.allMovie = dataFetchManager.movieContents.OrderByDescending(item => item.added).Take(50).ToList();
            movieScroll.scroller.ReloadData();
            bool setData = movieScroll.allMovie.Count > 0;
            LC_DetailObj.SetActive(false);
            MS_DetailObj.SetActive(setData);
            dataNotFound.text = "No Movies Data Found";
            dataNotFound.gameObject.SetActive(!setData);
            movieScroll.gameObject.SetActive(setData);
            if (setData)
            {
                // GetMovieInfo switches the loader on and off itself.
                GetMovieInfo(movieScroll.allMovie[0]);
            }
        }
    }

    /// <summary>
    /// Series tab: the same pattern, ranked by last_modified instead of added. It reuses the movie
    /// panel because GetSeriesInfo writes to the movie labels.
    /// </summary>
    public void Button_Series()
    {
        if (CheckOrnageSprite(2))
        {
            Pause_Play_BackPlayer(0);
            if (dataFetchManager.categorizedSeries.Count > 0 && dataFetchManager.categorizedSeries[0].content.Count > 0)
            {
                detailManager.OnSeriesButtonClick(dataFetchManager.categorizedSeries[0].content[0]);
            }
            else
            {
                screenManager.ShowExitPopup("SERIES", "Would you like to load Series?", "Yes", "No",
                () =>
                {
                    dataFetchManager.DataFetch(ProfileManager.Instance.openPlaylist);
                },
                null);
            }
            detailManager.SetContentBtnScroll("-1");
        }
        else
        {
            ChangeButtonSprite(2);
            seriesScroll.allSeries = dataFetchManager.seriesContents.OrderByDescending(item => item.last_modified).Take(50).ToList();
            seriesScroll.scroller.ReloadData();
            bool setData = seriesScroll.allSeries.Count > 0;
            LC_DetailObj.SetActive(false);
            MS_DetailObj.SetActive(setData);
            dataNotFound.text = "No Series Data Found";
            dataNotFound.gameObject.SetActive(!setData);
            seriesScroll.gameObject.SetActive(setData);
            if (setData)
            {
                GetSeriesInfo(seriesScroll.allSeries[0]);
            }
        }
    }

    /// <summary>
    /// Catch-up tab: the same pattern, but the list holds only live channels whose tv_archive
    /// equals 1, placed in liveScroll and shown with the live panel. For example, if 80 of 300
    /// channels have tv_archive 1, the 50 newest of those 80 are listed.
    /// </summary>
    public void Button_CatchUp()
    {
        if (CheckOrnageSprite(3))
        {
            Pause_Play_BackPlayer(0);
            if (dataFetchManager.categorizedCatchUp.Count > 0 && dataFetchManager.categorizedCatchUp[0].content.Count > 0)
            {
                detailManager.OnCatchUpButtonClick(dataFetchManager.categorizedCatchUp[0].content[0]);
            }
            else
            {
                screenManager.ShowExitPopup("CATCH UP", "Would you like to load Catch Up?", "Yes", "No",
                () =>
                {
                    dataFetchManager.DataFetch(ProfileManager.Instance.openPlaylist);
                },
                null);
            }
            detailManager.SetContentBtnScroll("-1");
        }
        else
        {
            ChangeButtonSprite(3);
            // Filtering comes before ordering and Take, so the result is the 50 newest archived
            // channels, not the archived ones among the 50 newest channels.
            liveScroll.allLive = dataFetchManager.liveContents.Where(c => c.tv_archive == 1).OrderByDescending(item => item.added).Take(50).ToList();
            liveScroll.scroller.ReloadData();
            bool setData = liveScroll.allLive.Count > 0;
            MS_DetailObj.SetActive(false);
            LC_DetailObj.SetActive(setData);
            dataNotFound.text = "No CatchUp Channel Found";
            dataNotFound.gameObject.SetActive(!setData);
            liveScroll.gameObject.SetActive(setData);
            if (setData)
            {
                GetCatchUpInfo(liveScroll.allLive[0]);
            }
        }
    }

    //Button Color Management
    private void ChangeButtonSprite(int selectedIndex)
    {
        liveScroll.gameObject.SetActive(false);
        movieScroll.gameObject.SetActive(false);
        seriesScroll.gameObject.SetActive(false);

        for (int i = 0; i < dataScrollButtons.Count; i++)
        {
            dataScrollButtons[i].image.material = (i == selectedIndex) ? screenManager.theme3Mat : screenManager.theme2Mat;
            dataScrollButtons[i].transform.GetChild(0).GetComponent<Image>().color = (i == selectedIndex) ? new Color32(255, 255, 255, 255) : new Color32(255, 255, 255, 150);
            dataScrollButtons[i].transform.GetChild(1).GetComponent<TMP_Text>().color = (i == selectedIndex) ? new Color32(255, 255, 255, 255) : new Color32(255, 255, 255, 150);
        }
    }

    /// <summary>
    /// True when the button at buttonIndex has the selected material; this comparison is the only
    /// record of which tab is active. buttonIndex must lie within dataScrollButtons.
    /// </summary>
    private bool CheckOrnageSprite(int buttonIndex)
    {
        return dataScrollButtons[buttonIndex].image.material == screenManager.theme3Mat;
    }

    /// <summary>
    /// Fills the channel header and the now/next EPG panel. The loader goes on at once. A new
    /// stream id blanks the panels, loads the icon if needed and sends a short EPG request whose
    /// callbacks fill the cache and panels; the same id redraws from the cache. Number, name and
    /// icon are written at the end, after the request is started.
    /// </summary>
    private void GetLiveInfo(LiveContentDataClass liveContent)
    {
        screenManager.IsLoaderActive(true);

        // Reset current info while fetching new one
        if (string.IsNullOrEmpty(nName))
        {
            nowImage.SetActive(false);
            nowName.text = "";
            nowPlot.text = "";
        }

        if (string.IsNullOrEmpty(nxName))
        {
            nextImage.SetActive(false);
            nextName.text = "";
            nextPlot.text = "";
        }

        PlaylistDataClass playlist = ProfileManager.Instance.openPlaylist;
        if (lastLId != liveContent.stream_id)
        {
            lastLId = liveContent.stream_id;
            // Reset current info while fetching new one
            nName = nPlot = nxName = nxPlot = "";
            nowImage.SetActive(false);
            nextImage.SetActive(false);
            nowName.text = nextName.text = nowPlot.text = nextPlot.text = "";

            // Update image
            if (liveContent.iconsprite != null)
            {
                chImage.sprite = liveContent.iconsprite;
            }
            else
            {
                chImage.sprite = liveSH;
                List<LiveContentDataClass> contentList = dataFetchManager.liveContents;
                // Looks up liveScroll.allLive[0] in the full live list by num, so a loaded sprite
                // can be stored on that shared entry. With no match the method returns here,
                // before the EPG request and the header text update.
                int index = contentList.FindIndex(item => item.num == liveScroll.allLive[0].num);
                if (index < 0)
                    return;

                LiveContentDataClass content = contentList[index];
                ImageCacheManager.Instance.GetImage(content.stream_icon,
                (Sprite sprite) =>
                {
                    if (sprite != null)
                    {
                        // Stored on the shared list entry, so later calls find iconsprite set and
                        // skip the load.
                        contentList[index].iconsprite = sprite;
                        if (chNum.text != content.num.ToString()) return; // the header shows another channel meanwhile
                        chImage.sprite = sprite;
                    }
                });
            }

            // Build API URL
            string apiUrl = "";
            // Type "4" playlists that have a token use the token EPG endpoint; any other type, or
            // type 4 without a token, uses player_api.php with username and password as query
            // parameters.
            if (playlist.type == "4" && !string.IsNullOrEmpty(playlist.auth_token))
            {
                apiUrl = playlist.dns + "/play/b2c/v1/epg/" + liveContent.stream_id + "/short?token=" + playlist.auth_token;
            }
            else
            {
                apiUrl = playlist.dns + "/player_api.php?username=" + playlist.username + "&password=" + playlist.password + "&action=get_short_epg&stream_id=" + liveContent.stream_id;
            }

            Debug.Log("ApiCall: " + playlist.dns + " short epg, stream_id=" + liveContent.stream_id);
            GlobleManager.SendApiRequest(apiUrl, GlobleManager.RequestType.GET, null, null, null,
            (response) =>
            {
                EpgResponse epgResult = JsonUtility.FromJson<EpgResponse>(response);
                long nowTime = DateTimeOffset.Now.ToUnixTimeSeconds();

                // Keeps listings airing now (start ≤ now ≤ stop, inclusive) or starting later,
                // earliest first, by device-clock Unix seconds. Example with now 1000: entries
                // 500–800, 900–1100 and 1100–1200 leave 900–1100 as now and 1100–1200 as next.
                List<EpgDataClass> epgList = epgResult.epg_listings
                    .Where(e => (nowTime >= e.start_timestamp && nowTime <= e.stop_timestamp) || e.start_timestamp > nowTime)
                    .OrderBy(e => e.start_timestamp)
                    .ToList();

                // With no current or future listing the caches stay blank from the reset above, so
                // both panels stay hidden. lastLId keeps this id, so reselecting the channel
                // redraws the empty cache without a new request.
                if (epgList.Count() == 0)
                {
                    screenManager.IsLoaderActive(false);
                    return;
                }

                // Titles and descriptions arrive Base64-encoded and are decoded as UTF-8; a
                // malformed value makes Convert.FromBase64String throw inside this callback.
                string base64NowName = epgList[0].title;
                nName = Encoding.UTF8.GetString(Convert.FromBase64String(base64NowName));

                string base64NowDesc = epgList[0].description;
                nPlot = Encoding.UTF8.GetString(Convert.FromBase64String(base64NowDesc));

                // A single listing leaves next blank, so only the now panel shows.
                if (epgList.Count() > 1)
                {
                    string base64NextName = epgList[1].title;
                    nxName = Encoding.UTF8.GetString(Convert.FromBase64String(base64NextName));

                    string base64NextDesc = epgList[1].description;
                    nxPlot = Encoding.UTF8.GetString(Convert.FromBase64String(base64NextDesc));
                }

                if (!string.IsNullOrEmpty(nName))
                {
                    nowImage.SetActive(true);
                    nowName.text = nName;
                    nowPlot.text = nPlot;
                }
                if (!string.IsNullOrEmpty(nxName))
                {
                    nextImage.SetActive(true);
                    nextName.text = nxName;
                    nextPlot.text = nxPlot;
                }

                screenManager.IsLoaderActive(false);
            },
            (error) =>
            {
                Debug.LogError(error);
                // Blanking lastLId lets the next selection of this channel retry instead of
                // reading the empty cache.
                lastLId = "";
                nowImage.SetActive(false);
                nextImage.SetActive(false);
                nowName.text = nextName.text = nowPlot.text = nextPlot.text = "";
                screenManager.IsLoaderActive(false);
            }, true);
        }
        else
        {
            // Same channel as last fetched: no request is sent, the cached texts are redrawn and
            // the loader is switched off at once.
            screenManager.IsLoaderActive(false);

            if (!string.IsNullOrEmpty(nName))
            {
                nowImage.SetActive(true);
                nowName.text = nName;
                nowPlot.text = nPlot;
            }
            if (!string.IsNullOrEmpty(nxName))
            {
                nextImage.SetActive(true);
                nextName.text = nxName;
                nextPlot.text = nxPlot;
            }

            Debug.Log("Same Live stream_id, skipping API call.");
        }
        // Falls back to the placeholder while no icon is loaded; a pending icon callback replaces
        // it later only if chNum still shows that channel.
        chImage.sprite = (liveContent.iconsprite != null) ? liveContent.iconsprite : liveSH;
        chNum.text = liveContent.num.ToString();
        chName.text = liveContent.name;
    }

    /// <summary>
    /// Fills the movie labels from a VOD info request for a new stream id, or from the cached
    /// title, plot and type for the same id. The endpoint choice mirrors GetLiveInfo: the token
    /// path for type "4" with a token, get_vod_info through player_api.php otherwise.
    /// </summary>
    private void GetMovieInfo(MovieContentDataClass movieContent)
    {
        screenManager.IsLoaderActive(true);
        
        PlaylistDataClass playlist = ProfileManager.Instance.openPlaylist;
        if (lastMId != movieContent.stream_id)
        {
            lastMId = movieContent.stream_id;

            string apiUrl = "";
            if (playlist.type == "4" && !string.IsNullOrEmpty(playlist.auth_token))
            {
                apiUrl = playlist.dns + "/play/b2c/v1/content/vod/" + movieContent.stream_id + "?token=" + playlist.auth_token;
            }
            else
            {
                apiUrl = playlist.dns + "/player_api.php?username=" + playlist.username + "&password=" + playlist.password + "&action=get_vod_info&vod_id=" + movieContent.stream_id;
            }

            Debug.Log("ApiCall: " + playlist.dns + " vod info, stream_id=" + movieContent.stream_id);
            GlobleManager.SendApiRequest(apiUrl, GlobleManager.RequestType.GET, null, null, null,
            (response) =>
            {
                MovieInfoDataClass movieResult = JsonUtility.FromJson<MovieInfoDataClass>(response);

                // For playlist types "1" and "5" the title comes from the server's info record;
                // any other type keeps the list entry's own name.
                mTitle = (playlist.type == "1" || playlist.type == "5") ? movieResult.info.name : movieContent.name;
                mPlot = movieResult.info.plot;
                if (!string.IsNullOrEmpty(movieResult.info.duration))
                {
                    // An unparsable duration becomes zero. "01:45:30" gives "01h 45m",
                    // "1.02:00:00" gives "02h 00m" because Hours excludes whole days, and a bare
                    // "90" parses as 90 days and gives "00h 00m".
                    TimeSpan timeSpan = TimeSpan.TryParse(movieResult.info.duration, out var result) ? result : TimeSpan.Zero;
                    string formattedDuration = $"{timeSpan.Hours:D2}h {timeSpan.Minutes:D2}m";
                    mType = $"{movieResult.info.releasedate} | {movieResult.info.genre} | {formattedDuration}";
                }
                else
                {
                    mType = $"{movieResult.info.releasedate} | {movieResult.info.genre}";
                }

                movieName.text = mTitle;
                moviePlot.text = mPlot;
                movieType.text = mType;
                screenManager.IsLoaderActive(false);
            },
            (error) =>
            {
                Debug.LogError(error);
                // Blanking lastMId lets the next selection of this movie retry.
                lastMId = "";
                movieName.text = moviePlot.text = movieType.text = "";
                screenManager.IsLoaderActive(false);
            }, true);
        }
        else
        {
            screenManager.IsLoaderActive(false);
            movieName.text = mTitle;
            moviePlot.text = mPlot;
            movieType.text = mType;
            
            Debug.Log("Same Movie stream_id, skipping API call.");
        }
    }

    /// <summary>
    /// No request: name, plot and a "releaseDate | genre" line go straight from the list entry into
    /// the movie labels, and the movie cache is left untouched.
    /// </summary>
    private void GetSeriesInfo(SeriesContentDataClass seriesContent)
    {
        movieName.text = seriesContent.name;
        moviePlot.text = seriesContent.plot;
        movieType.text = seriesContent.releaseDate + " | " + seriesContent.genre;
    }

    /// <summary>
    /// Same flow as GetLiveInfo, but with its own id and text caches, so the live and catch-up
    /// tabs, which share one set of labels, each keep their last EPG. The icon lookup likewise
    /// reads liveScroll.allLive[0], which holds the catch-up list when this runs.
    /// </summary>
    private void GetCatchUpInfo(LiveContentDataClass catchUpContent)
    {
        screenManager.IsLoaderActive(true);

        // Reset current info while fetching new one
        if (string.IsNullOrEmpty(ncName))
        {
            nowImage.SetActive(false);
            nowName.text = "";
            nowPlot.text = "";
        }

        if (string.IsNullOrEmpty(nxcName))
        {
            nextImage.SetActive(false);
            nextName.text = "";
            nextPlot.text = "";
        }

        PlaylistDataClass playlist = ProfileManager.Instance.openPlaylist;
        if (lastCId != catchUpContent.stream_id)
        {
            lastCId = catchUpContent.stream_id;
            // Reset current info while fetching new one
            ncName = ncPlot = nxcName = nxcPlot = "";
            nowImage.SetActive(false);
            nextImage.SetActive(false);
            nowName.text = nextName.text = nowPlot.text = nextPlot.text = "";

            // Update image
            if (catchUpContent.iconsprite != null)
            {
                chImage.sprite = catchUpContent.iconsprite;
            }
            else
            {
                chImage.sprite = liveSH;
                List<LiveContentDataClass> contentList = dataFetchManager.liveContents;
                int index = contentList.FindIndex(item => item.num == liveScroll.allLive[0].num);
                if (index < 0)
                    return;

                LiveContentDataClass content = contentList[index];
                ImageCacheManager.Instance.GetImage(content.stream_icon,
                (Sprite sprite) =>
                {
                    if (sprite != null)
                    {
                        contentList[index].iconsprite = sprite;
                        if (chNum.text != content.num.ToString()) return; // the header shows another channel meanwhile
                        chImage.sprite = sprite;
                    }
                });
            }

            // Build API URL
            string apiUrl = "";
            if (playlist.type == "4" && !string.IsNullOrEmpty(playlist.auth_token))
            {
                apiUrl = playlist.dns + "/play/b2c/v1/epg/" + catchUpContent.stream_id + "/short?token=" + playlist.auth_token;
            }
            else
            {
                apiUrl = playlist.dns + "/player_api.php?username=" + playlist.username + "&password=" + playlist.password + "&action=get_short_epg&stream_id=" + catchUpContent.stream_id;
            }

            Debug.Log("ApiCall: " + playlist.dns + " short epg, stream_id=" + catchUpContent.stream_id);
            GlobleManager.SendApiRequest(apiUrl, GlobleManager.RequestType.GET, null, null, null,
            (response) =>
            {
                EpgResponse epgResult = JsonUtility.FromJson<EpgResponse>(response);
                long nowTime = DateTimeOffset.Now.ToUnixTimeSeconds();

                // Same window as the live EPG: listings airing now or starting later, earliest
                // first, with the first shown as now and the second as next.
                List<EpgDataClass> epgList = epgResult.epg_listings
                    .Where(e => (nowTime >= e.start_timestamp && nowTime <= e.stop_timestamp) || e.start_timestamp > nowTime)
                    .OrderBy(e => e.start_timestamp)
                    .ToList();

                if (epgList.Count() == 0)
                {
                    screenManager.IsLoaderActive(false);
                    return;
                }

                string base64NowName = epgList[0].title;
                ncName = Encoding.UTF8.GetString(Convert.FromBase64String(base64NowName));

                string base64NowDesc = epgList[0].description;
                ncPlot = Encoding.UTF8.GetString(Convert.FromBase64String(base64NowDesc));

                if (epgList.Count() > 1)
                {
                    string base64NextName = epgList[1].title;
                    nxcName = Encoding.UTF8.GetString(Convert.FromBase64String(base64NextName));

                    string base64NextDesc = epgList[1].description;
                    nxcPlot = Encoding.UTF8.GetString(Convert.FromBase64String(base64NextDesc));
                }

                if (!string.IsNullOrEmpty(ncName))
                {
                    nowImage.SetActive(true);
                    nowName.text = ncName;
                    nowPlot.text = ncPlot;
                }
                if (!string.IsNullOrEmpty(nxcName))
                {
                    nextImage.SetActive(true);
                    nextName.text = nxcName;
                    nextPlot.text = nxcPlot;
                }

                screenManager.IsLoaderActive(false);
            },
            (error) =>
            {
                Debug.LogError(error);
                // Blanking lastCId lets the next selection of this channel retry.
                lastCId = "";
                nowImage.SetActive(false);
                nextImage.SetActive(false);
                nowName.text = nextName.text = nowPlot.text = nextPlot.text = "";
                screenManager.IsLoaderActive(false);
            }, true);
        }
        else
        {
            screenManager.IsLoaderActive(false);

            if (!string.IsNullOrEmpty(ncName))
            {
                nowImage.SetActive(true);
                nowName.text = ncName;
                nowPlot.text = ncPlot;
            }
            if (!string.IsNullOrEmpty(nxcName))
            {
                nextImage.SetActive(true);
                nextName.text = nxcName;
                nextPlot.text = nxcPlot;
            }

            Debug.Log("Same Live stream_id, skipping API call.");
        }
        chImage.sprite = (catchUpContent.iconsprite != null) ? catchUpContent.iconsprite : liveSH;
        chNum.text = catchUpContent.num.ToString();
        chName.text = catchUpContent.name;
    }

    /// <summary>
    /// Returns the first non-null link in the fixed order mkv, m3u8, ts, mp4, avi, divx, or an
    /// empty string when all are null. An empty-string link counts as present, since ?? skips only
    /// null.
    /// </summary>
    private string GetAvailableURL(LinksClass links)
    {
        return links.mkv ?? links.m3u8 ?? links.ts ?? links.mp4 ?? links.avi ?? links.divx ?? "";
    }

    /// <summary>
    /// The exit confirmation appears only while the dashboard is active in the hierarchy and the
    /// announcement screen is not; in any other state this call does nothing. Confirming calls
    /// Application.Quit, and Cancel passes null as its action.
    /// </summary>
    public void CheckBackCall()
    {
        if (screenManager.deshBoardScreen.activeInHierarchy && !screenManager.announcementScreen.activeInHierarchy)
        {
            screenManager.ShowExitPopup("Exit", "Are you sure want to exit?", "Exit", "Cancel",
            () =>
            {
                Debug.Log("Application Quit");
                Application.Quit();
            },
            null);
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    { }
}
