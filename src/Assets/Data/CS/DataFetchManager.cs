/*
 * Loads a playlist's live, movie and series catalogs, reading each section from the local database
 * first and calling a remote API only for sections that come back empty. DataFetch picks a path by
 * playlist type: Xstream query URLs, a token-based Onestream API, an M3U text file parsed locally,
 * or a code lookup whose decoded reply then runs the Xstream path. Each path applies any requested
 * clear and the once-per-UTC-day auto-update clear, reads the database, asks the user through
 * popups where needed, then downloads and saves the missing sections. It finally groups content by
 * category, adding All, Recently Added and Favorite groups, and hands off to the dashboard or the
 * player. The data lists and dataFetchPlaylist are shared instance state, overwritten by each
 * fetch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Instance is set in Awake and the other managers are cached in Start, so DataFetch must not be
/// called before this component's Start has run.
/// </summary>
public class DataFetchManager : MonoBehaviour
{
    #region Api Request Format

    /// <summary>
    /// Onestream replies wrap each list in a "content" field; these classes let JsonConvert read
    /// that envelope, and only the inner list is kept afterwards.
    /// </summary>
    [System.Serializable]
    public class CategoryContent
    {
        public List<CategoryDataClass> content;
    }

    [System.Serializable]
    public class LiveContent
    {
        public List<LiveContentDataClass> content;
    }

    /// <summary>
    /// Envelope for the Onestream "vod" endpoints.
    /// </summary>
    [System.Serializable]
    public class MovieContent
    {
        public List<MovieContentDataClass> content;
    }

    [System.Serializable]
    public class SeriesContent
    {
        public List<SeriesContentDataClass> content;
    }

    #endregion

    /// <summary>
    /// Assigned in Awake without checking for an existing instance, so a later instance replaces
    /// the reference.
    /// </summary>
    public static DataFetchManager Instance { get; private set; }

    /// <summary>
    /// Its sprite is replaced by the rebrand logo at the start of DataFetch when rebranding is on.
    /// </summary>
    [Header("Re-Brand Component")] [SerializeField]
    Image dataFatchScreenLogo;


    /// <summary>
    /// Written only from FixedUpdate, and only while the data fetch screen is active.
    /// </summary>
    [Header("Clock")] [SerializeField] private TMP_Text dateText;
    [SerializeField] private TMP_Text timeText;


    /// <summary>
    /// One progress panel per section; the M3U path uses only m3uLoaderUI, the other two paths use
    /// the three section loaders.
    /// </summary>
    [Header("UI Loaders")] [SerializeField]
    private LoaderUI liveLoaderUI;

    [SerializeField] private LoaderUI movieLoaderUI;
    [SerializeField] private LoaderUI seriesLoaderUI;
    [SerializeField] private LoaderUI m3uLoaderUI;


    /// <summary>
    /// Raw lists as read from the database or the API; each fetch assigns new list objects rather
    /// than refilling the old ones.
    /// </summary>
    [Header("Data Containers")] [HideInInspector]
    public List<CategoryDataClass> liveCategories;

    [HideInInspector] public List<LiveContentDataClass> liveContents;
    [HideInInspector] public List<CategoryDataClass> movieCategories;
    [HideInInspector] public List<MovieContentDataClass> movieContents;
    [HideInInspector] public List<CategoryDataClass> seriesCategories;
    [HideInInspector] public List<SeriesContentDataClass> seriesContents;

    /// <summary>
    /// Built at the end of each fetch: index 0 is All, 1 is Recently Added, 2 is Favorite, and real
    /// categories holding at least one item follow from index 3.
    /// </summary>
    [Header("Categorized Content")]
    [HideInInspector]
    public List<Categorized<LiveContentDataClass>> categorizedLive;

    [HideInInspector] public List<Categorized<MovieContentDataClass>> categorizedMovie;
    [HideInInspector] public List<Categorized<SeriesContentDataClass>> categorizedSeries;
    /// <summary>
    /// Live items whose tv_archive equals 1, grouped the same way as categorizedLive.
    /// </summary>
    [HideInInspector] public List<Categorized<LiveContentDataClass>> categorizedCatchUp;


    /// <summary>
    /// Shown on first-time fetches before the movie and series sections; startIn or the countdown
    /// ending means fetch, skip means leave the section empty.
    /// </summary>
    [Header("Skip Popup")] [SerializeField]
    private GameObject skipPopup;

    [SerializeField] private TMP_Text popupTypeText;
    [SerializeField] private TMP_Text startButtonText;
    [SerializeField] private Button skip;
    [SerializeField] private Button startIn;


    private ScreenManager screenManager;
    private DeshBoardManager deshBoardManager;
    private DetailManager detailManager;
    private PurpleDB purpleDB;


    /// <summary>
    /// The playlist being fetched; the URL builders and GetAuthToken read its dns, username,
    /// password and auth_token, and the Onestream path writes auth_token back to it.
    /// </summary>
    private PlaylistDataClass dataFetchPlaylist;
    /// <summary>
    /// Prefix of a per-playlist PlayerPrefs key; a local id of 7 gives "LastUpdateDate7".
    /// </summary>
    private const string LastUpdateKey = "LastUpdateDate";
    /// <summary>
    /// Result of the code login; stays null when that request fails.
    /// </summary>
    [HideInInspector] public CodeDataParse codeData;

    /// <summary>
    /// Set in Awake so scripts running their Start can already read Instance.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Read in Start rather than Awake so every Awake, including the other managers', has already
    /// run and their Instance values are set.
    /// </summary>
    void Start()
    {
        screenManager = ScreenManager.Instance;
        deshBoardManager = DeshBoardManager.Instance;
        detailManager = DetailManager.Instance;
        purpleDB = PurpleDB.Instance;
    }

    /// <summary>
    /// With TimeFormat 1 the time reads as 24-hour, so 14:05 shows "14:05"; any other value shows
    /// "02:05" plus the culture's AM/PM designator. The date shows the abbreviated weekday on one
    /// line and day plus abbreviated month on the next.
    /// </summary>
    void FixedUpdate()
    {
        if (screenManager.dataFetchScreen.activeInHierarchy)
        {
            DateTime now = DateTime.Now;
            dateText.text = string.Format("{0:ddd}\n{0:dd MMM}", now);
            timeText.text = (SettingManager.TimeFormat == 1) ? string.Format("{0:HH:mm}", now) : string.Format("{0:hh:mm} {0:tt}", now);
        }
    }

    /// <summary>
    /// Empties all ten lists in place; every one of them must be non-null when this is called.
    /// </summary>
    public void ClearDataLists()
    {
        liveCategories.Clear();
        liveContents.Clear();
        movieCategories.Clear();
        movieContents.Clear();
        seriesCategories.Clear();
        seriesContents.Clear();

        categorizedLive.Clear();
        categorizedMovie.Clear();
        categorizedSeries.Clear();
        categorizedCatchUp.Clear();
    }


    #region DataFetch Orchestration

    //Data Fetch Orchestration according to content type
    public void DataFetch(PlaylistDataClass playlist, int dataClear = -1, bool firstTime = false)
    {
        // The rebrand logo is applied before any fetch starts, so it is visible while the loaders
        // run.
        if (screenManager.isReBrand)
        {
            dataFatchScreenLogo.sprite = screenManager.reBrandAppLogo;
        }

        // Stored before dispatch because the fetch methods and URL builders read the current
        // playlist from this field instead of taking it as a parameter.
        dataFetchPlaylist = playlist;
        screenManager.IsLoaderActive(true);
        // The logout button is shown when the playlist's activate string equals "true"; the
        // code-login path can turn it on again later.
        deshBoardManager.SetLogoutButton(playlist.activate == "true");

        // Type codes: "1" Xstream, "2" M3U, "4" Onestream, "5" code login; any other value starts
        // no fetch.
        if (dataFetchPlaylist.type == "1")
        {
            Debug.Log("Xstream DataFetch");
            DataFetch_Xstream(dataClear, firstTime); //Xstream
        }
        else if (playlist.type == "2")
        {
            Debug.Log("M3U DataFetch");
            DataFetch_M3U(dataClear); //M3u
        }
        else if (playlist.type == "4")
        {
            Debug.Log("Onestream DataFetch");
            DataFetch_Onestream(dataClear, firstTime); //Onestream
        }
        else if (playlist.type == "5")
        {
            Debug.Log("LoginWithCode DataFetch");
            // The login request runs asynchronously, so this callback fires after the header below
            // has already been hidden; on success it continues with the Xstream fetch for the same
            // playlist.
            LogingWithCode(playlist.reseller_code, result =>
            {
                Debug.Log(result);
                codeData = result;

                if (codeData != null)
                {
                    // A single-profile Xstream code result with no Purple login also shows the
                    // logout button.
                    if (codeData.app_mode == "Xstream" && codeData.app_conf.multi_profile == "false" && !GlobleManager.HasPurpleLogin())
                    {
                        deshBoardManager.SetLogoutButton(true);
                    }

                    DataFetch_Xstream(dataClear, firstTime); //LogingWithCode
                }
                else
                {
                    // A null result means the request failed, so only the loader is hidden and no
                    // fetch runs.
                    screenManager.IsLoaderActive(false);
                }
            });
        }

        // Runs right after dispatch; the fetch methods are async void and the code-login callback
        // is deferred, so none of them has finished at this point.
        screenManager.headerObject.SetActive(false);
    }

    #endregion


    #region Xstream Api function

    //Xstream DataFetch
    private async void DataFetch_Xstream(int dataClear, bool isFirstTime)
    {
        // Async void, so callers cannot await it and learn nothing of its outcome. dataClear
        // selects sections to delete first (see ClearDatabase), and isFirstTime makes movie and
        // series downloads wait on the skip popup.
        Debug.Log("Xstream Data-Fetch");
        // The local id, not the remote id, keys every database read, save and delete for this
        // playlist.
        string playlistId = dataFetchPlaylist.local_id.ToString();

        bool userCanceled = false;
        try
        {
            // Each short Task.Delay yields back to Unity so loader and screen changes can render
            // between steps.
            ResetLoaders();
            await Task.Delay(100);

            // The explicit clear runs first and the daily clear second; both only empty sections,
            // which the reads below then treat as missing.
            await ClearDatabase(playlistId, dataClear);
            await CheckForDailyUpdate(playlistId);


            liveCategories = purpleDB.GetCategoryDB(playlistId, "live");
            await System.Threading.Tasks.Task.Delay(100);

            liveContents = purpleDB.GetLiveContentDB(playlistId);
            await System.Threading.Tasks.Task.Delay(100);

            // A section counts as present only when both its categories and its content are
            // non-empty; if either is empty the whole section is fetched again. Its loader panel
            // stays visible only when a fetch is coming.
            bool hasLive = liveCategories != null && liveCategories.Count > 0 && liveContents != null && liveContents.Count > 0;
            liveLoaderUI.SetParentActive(!hasLive);


            movieCategories = purpleDB.GetCategoryDB(playlistId, "movie");
            await System.Threading.Tasks.Task.Delay(100);

            movieContents = purpleDB.GetMovieContentDB(playlistId);
            await System.Threading.Tasks.Task.Delay(100);

            bool hasMovies = movieCategories != null && movieCategories.Count > 0 && movieContents != null && movieContents.Count > 0;

            movieLoaderUI.SetParentActive(!hasMovies);


            seriesCategories = purpleDB.GetCategoryDB(playlistId, "series");
            await System.Threading.Tasks.Task.Delay(100);

            seriesContents = purpleDB.GetSeriesContentDB(playlistId);
            await System.Threading.Tasks.Task.Delay(100);

            bool hasSeries = seriesCategories != null && seriesCategories.Count > 0 && seriesContents != null && seriesContents.Count > 0;

            seriesLoaderUI.SetParentActive(!hasSeries);

            // The load confirmation appears only when all three sections are empty, no Purple
            // login exists, dataClear is -1 (a plain load, not a refresh) and rebranding is off.
            // Cancelling removes the last playlist and returns; the finally block still runs but
            // skips the dashboard.
            if (!hasLive && !hasMovies && !hasSeries && !GlobleManager.HasPurpleLogin() && dataClear == -1)
            {
                if (!screenManager.isReBrand)
                {
                    screenManager.IsLoaderActive(false);
                    bool confirmed = await ShowConfirmation();
                    if (!confirmed)
                    {
                        userCanceled = true;
                        Debug.Log("❌ User canceled loading playlist data.");
                        GlobleManager.RemoveLastPlaylist();
                        return;
                    }
                }
            }

            // If any section is missing, the global loader gives way to the data fetch screen with
            // its per-section loaders.
            if (!hasLive || !hasMovies || !hasSeries)
            {
                screenManager.IsLoaderActive(false);
                screenManager.SetActiveScreen(screenManager.dataFetchScreen);
            }

            if (!hasLive)
            {
                Debug.Log("➡️ Live DB empty — fetching from API");

                liveLoaderUI.ShowLoader();
                await System.Threading.Tasks.Task.Delay(100);

                // Categories and streams are fetched one after the other and saved only after both
                // have arrived; if either request throws, control jumps to the catch and this
                // section's stored data is left unchanged.
                liveCategories = await GetApiData<List<CategoryDataClass>>(AppendUrl("get_live_categories"));
                await System.Threading.Tasks.Task.Delay(500);

                liveContents = await GetApiData<List<LiveContentDataClass>>(AppendUrl("get_live_streams"));
                await System.Threading.Tasks.Task.Delay(500);

                purpleDB.SaveCategoryDB(playlistId, "live", liveCategories);
                await System.Threading.Tasks.Task.Delay(200);
                purpleDB.SaveLiveContentDB(playlistId, liveContents, 500);
                await System.Threading.Tasks.Task.Delay(200);

                liveLoaderUI.ShowComplete();
                await System.Threading.Tasks.Task.Delay(100);
            }

            // Movie decision: first-time with no movies asks the popup and fetches on start or
            // timeout, not on skip; a later run with no movies fetches without asking; stored
            // movies are never refetched here.
            await Task.Delay(1000);
            // The && short-circuits, so the popup appears only when it is a first-time run and the
            // movie section is empty.
            bool skipt = (isFirstTime && !hasMovies) && await ShowSkipPopup("MOVIES");
            if (skipt || (!isFirstTime && !hasMovies))
            {
                Debug.Log("➡️ Movie DB empty — fetching from API");

                movieLoaderUI.ShowLoader();
                await System.Threading.Tasks.Task.Delay(100);

                movieCategories = await GetApiData<List<CategoryDataClass>>(AppendUrl("get_vod_categories"));
                await Task.Delay(500);

                movieContents = await GetApiData<List<MovieContentDataClass>>(AppendUrl("get_vod_streams"));
                await Task.Delay(500);

                purpleDB.SaveCategoryDB(playlistId, "movie", movieCategories);
                await System.Threading.Tasks.Task.Delay(200);
                purpleDB.SaveMovieContentDB(playlistId, movieContents, 500);
                await System.Threading.Tasks.Task.Delay(200);

                movieLoaderUI.ShowComplete();
                await System.Threading.Tasks.Task.Delay(100);
            }


            await Task.Delay(1000);
            // Same decision as movies, applied to the series section.
            bool skips = (isFirstTime && !hasSeries) && await ShowSkipPopup("SERIES");
            if (skips || (!isFirstTime && !hasSeries))
            {
                Debug.Log("➡️ Series DB empty — fetching from API");

                seriesLoaderUI.ShowLoader();
                await System.Threading.Tasks.Task.Delay(100);

                seriesCategories = await GetApiData<List<CategoryDataClass>>(AppendUrl("get_series_categories"));
                await Task.Delay(500);

                seriesContents = await GetApiData<List<SeriesContentDataClass>>(AppendUrl("get_series"));
                await Task.Delay(500);

                purpleDB.SaveCategoryDB(playlistId, "series", seriesCategories);
                await System.Threading.Tasks.Task.Delay(200);
                purpleDB.SaveSeriesContentDB(playlistId, seriesContents, 500);
                await System.Threading.Tasks.Task.Delay(200);

                seriesLoaderUI.ShowComplete();
                await System.Threading.Tasks.Task.Delay(100);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"❌ Error while fetching Xstream data: {ex}");
        }
        finally
        {
            // Runs on normal completion, after an exception and after the cancel return, so
            // userCanceled is what keeps a cancelled load from reaching the dashboard.
            if (!userCanceled)
            {
                Debug.Log("✅ All XStream Data Get completed:->\n" +
                          $"Category: Live-{liveCategories.Count} || Movie-{movieCategories.Count} || Series-{seriesCategories.Count}     " +
                          $"Content: Live-{liveContents.Count} || Movie-{movieContents.Count} || Series-{seriesContents.Count}");

                await System.Threading.Tasks.Task.Delay(50);
                // Live and movie items are grouped by category_id, ordered for Recently Added by
                // added and matched to favorites by stream_id; series use last_modified and
                // series_id instead.
                categorizedLive = GetCategorizedContent<LiveContentDataClass>(liveCategories, liveContents,
                    c => c.category_id, c => c.added, c => c.stream_id);
                await System.Threading.Tasks.Task.Delay(50);
                categorizedMovie = GetCategorizedContent(movieCategories, movieContents,
                    c => c.category_id, c => c.added, c => c.stream_id);
                await System.Threading.Tasks.Task.Delay(50);
                categorizedSeries = GetCategorizedContent(seriesCategories, seriesContents,
                    c => c.category_id, c => c.last_modified, c => c.series_id);

                await System.Threading.Tasks.Task.Delay(50);
                // Catch-up channels are live items with tv_archive equal to 1, newest first by the
                // added string, then grouped like the full live list.
                List<LiveContentDataClass> catchUpChannels = liveContents
                    .Where(c => c.tv_archive == 1)
                    .OrderByDescending(item => item.added)
                    .ToList();
                categorizedCatchUp = GetCategorizedContent<LiveContentDataClass>(liveCategories, catchUpChannels,
                    c => c.category_id, c => c.added, c => c.stream_id);

                await System.Threading.Tasks.Task.Delay(100);
                // The dashboard is filled only after all four grouped lists are assigned.
                deshBoardManager.SetDataOnDeshBoard();
            }
        }
    }

    #endregion



    #region Onestream Api function

    //Onestream DataFetch
    private async void DataFetch_Onestream(int dataClear, bool isFirstTime)
    {
        // Same section flow as the Xstream path, but the API needs an auth token, requested first
        // when the playlist has none and kept on the playlist for later calls. A token failure
        // shows a toast and returns before any database work.
        Debug.Log("Onestream Data-Fetch");


        if (string.IsNullOrEmpty(dataFetchPlaylist.auth_token))
        {
            var (isSuccess, result) = await GetAuthToken(dataFetchPlaylist.dns);
            if (isSuccess)
            {
                Debug.Log("Auth token received");
                dataFetchPlaylist.auth_token = result;
            }
            else
            {
                Debug.LogError("Failed to get auth token.");
                screenManager.ShowToast("Something went wrong, Please try after sometime!", 3f);
                screenManager.IsLoaderActive(false);
                return;
            }
        }


        // The local id keys the database, as in the Xstream path.
        string playlistId = dataFetchPlaylist.local_id.ToString();

        bool userCanceled = false;
        try
        {
            ResetLoaders();
            await Task.Delay(100);

            await ClearDatabase(playlistId, dataClear);
            await CheckForDailyUpdate(playlistId);


            liveCategories = purpleDB.GetCategoryDB(playlistId, "live");
            await System.Threading.Tasks.Task.Delay(100);
            liveContents = purpleDB.GetLiveContentDB(playlistId);
            await System.Threading.Tasks.Task.Delay(100);

            bool hasLive = liveCategories != null && liveCategories.Count > 0 && liveContents != null &&
                           liveContents.Count > 0;
            liveLoaderUI.SetParentActive(!hasLive);


            movieCategories = purpleDB.GetCategoryDB(playlistId, "movie");
            await System.Threading.Tasks.Task.Delay(100);
            movieContents = purpleDB.GetMovieContentDB(playlistId);
            await System.Threading.Tasks.Task.Delay(100);

            bool hasMovies = movieCategories != null && movieCategories.Count > 0 && movieContents != null &&
                             movieContents.Count > 0;
            movieLoaderUI.SetParentActive(!hasMovies);


            seriesCategories = purpleDB.GetCategoryDB(playlistId, "series");
            await System.Threading.Tasks.Task.Delay(100);
            seriesContents = purpleDB.GetSeriesContentDB(playlistId);
            await System.Threading.Tasks.Task.Delay(100);
            bool hasSeries = seriesCategories != null && seriesCategories.Count > 0 && seriesContents != null &&
                             seriesContents.Count > 0;

            seriesLoaderUI.SetParentActive(!hasSeries);


            // The confirmation condition differs from the Xstream path: all sections empty, and
            // either no remote id or an activated playlist, on a plain load with rebranding off;
            // no Purple-login check is made here.
            if (!hasLive && !hasMovies && !hasSeries)
            {
                if (string.IsNullOrEmpty(dataFetchPlaylist.id) || dataFetchPlaylist.activate == "true")
                {
                    if (dataClear == -1)
                    {
                        if (!screenManager.isReBrand)
                        {
                            screenManager.IsLoaderActive(false);
                            bool confirmed = await ShowConfirmation();
                            if (!confirmed)
                            {
                                userCanceled = true;
                                Debug.Log("❌ User canceled loading playlist data.");
                                GlobleManager.RemoveLastPlaylist();
                                return;
                            }
                        }
                    }
                }
            }

            // Any missing section switches to the data fetch screen with its per-section loaders.
            if (!hasLive || !hasMovies || !hasSeries)
            {
                screenManager.IsLoaderActive(false);
                screenManager.SetActiveScreen(screenManager.dataFetchScreen);
            }


            if (!hasLive)
            {
                Debug.Log("➡️ Live DB empty — fetching from API");
                liveLoaderUI.ShowLoader();
                await System.Threading.Tasks.Task.Delay(100);

                // Each reply is read into its envelope class and unwrapped just below; saving
                // happens only after both requests have succeeded.
                CategoryContent liveCate =
                    await GetApiData<CategoryContent>(AppendUrlOneStream("categories", "live") ?? "");
                await System.Threading.Tasks.Task.Delay(500);
                LiveContent liveCont = await GetApiData<LiveContent>(AppendUrlOneStream("content", "live") +
                                                                     "&category_id=all");
                await System.Threading.Tasks.Task.Delay(500);
                // The envelope's content list replaces the section lists read from the database.
                liveCategories = liveCate.content;
                liveContents = liveCont.content;

                purpleDB.SaveCategoryDB(playlistId, "live", liveCategories);
                await System.Threading.Tasks.Task.Delay(200);
                purpleDB.SaveLiveContentDB(playlistId, liveContents, 500);
                await System.Threading.Tasks.Task.Delay(200);

                liveLoaderUI.ShowComplete();
                await System.Threading.Tasks.Task.Delay(100);
            }


            await Task.Delay(1000);
            // Same first-time skip decision as the Xstream path; skipt is reused for the series
            // step below.
            bool skipt = (isFirstTime && !hasMovies) && await ShowSkipPopup("MOVIES");
            if (skipt || (!isFirstTime && !hasMovies))
            {
                Debug.Log("➡️ Movie DB empty — fetching from API");

                movieLoaderUI.ShowLoader();
                await System.Threading.Tasks.Task.Delay(100);

                CategoryContent movieCate =
                    await GetApiData<CategoryContent>(AppendUrlOneStream("categories", "vod") ?? "");
                await Task.Delay(500);
                MovieContent movieCont = await GetApiData<MovieContent>(AppendUrlOneStream("content", "vod") ?? "");
                await Task.Delay(500);
                movieCategories = movieCate.content;
                movieContents = movieCont.content;

                purpleDB.SaveCategoryDB(playlistId, "movie", movieCategories);
                await System.Threading.Tasks.Task.Delay(200);
                purpleDB.SaveMovieContentDB(playlistId, movieContents, 500);
                await System.Threading.Tasks.Task.Delay(200);

                movieLoaderUI.ShowComplete();
                await System.Threading.Tasks.Task.Delay(100);
            }

            await Task.Delay(1000);
            // Series follow the same rule: popup on first-time runs, direct fetch on later runs
            // when empty.
            skipt = (isFirstTime && !hasSeries) && await ShowSkipPopup("SERIES");
            if (skipt || (!isFirstTime && !hasSeries))
            {
                Debug.Log("➡️ Series DB empty — fetching from API");

                seriesLoaderUI.ShowLoader();
                await System.Threading.Tasks.Task.Delay(100);

                CategoryContent seriesCate =
                    await GetApiData<CategoryContent>(AppendUrlOneStream("categories", "series") ?? "");
                await Task.Delay(500);
                SeriesContent seriesCont = await GetApiData<SeriesContent>(AppendUrlOneStream("content", "series") +
                                                                           "&category_id=all");
                await Task.Delay(500);

                seriesCategories = seriesCate.content;
                seriesContents = seriesCont.content;

                purpleDB.SaveCategoryDB(playlistId, "series", seriesCategories);
                await System.Threading.Tasks.Task.Delay(200);
                purpleDB.SaveSeriesContentDB(playlistId, seriesContents, 500);
                await System.Threading.Tasks.Task.Delay(200);

                seriesLoaderUI.ShowComplete();
                await System.Threading.Tasks.Task.Delay(100);
            }
        }
        catch (Exception ex)
        {
            // Logs the failure; sections already loaded or fetched are still grouped in the
            // finally block.
            Debug.LogError($"❌ Error while fetching Xstream data: {ex}");
        }
        finally
        {
            // Skipped only when the user cancelled the confirmation.
            if (!userCanceled)
            {
                Debug.Log("✅ All OneStream Data Get completed:->\n" +
                          $"Category: Live-{liveCategories.Count} || Movie-{movieCategories.Count} || Series-{seriesCategories.Count}\n" +
                          $"Content: Live-{liveContents.Count} || Movie-{movieContents.Count} || Series-{seriesContents.Count}");

                await System.Threading.Tasks.Task.Delay(50);
                // Onestream items carry a list of categories and only the first is used as the
                // group key; an item with none gets "-99", which matches no real category here, so
                // it appears only in All, Recently Added and Favorite.
                categorizedLive = GetCategorizedContent<LiveContentDataClass>(liveCategories, liveContents,
                    c => (c.categories != null && c.categories.Count > 0) ? c.categories[0].ToString() : "-99",
                    c => c.added, c => c.stream_id);
                await System.Threading.Tasks.Task.Delay(50);
                categorizedMovie = GetCategorizedContent(movieCategories, movieContents,
                    c => (c.categories != null && c.categories.Count > 0) ? c.categories[0].ToString() : "-99",
                    c => c.added, c => c.stream_id);
                await System.Threading.Tasks.Task.Delay(50);
                categorizedSeries = GetCategorizedContent(seriesCategories, seriesContents,
                    c => (c.categories != null && c.categories.Count > 0) ? c.categories[0].ToString() : "-99",
                    c => c.last_modified, c => c.series_id);
                await System.Threading.Tasks.Task.Delay(50);

                // Catch-up uses the same first-category rule as the live grouping.
                List<LiveContentDataClass> catchUpChannels = liveContents
                    .Where(c => c.tv_archive == 1)
                    .OrderByDescending(item => item.added)
                    .ToList();
                categorizedCatchUp = GetCategorizedContent<LiveContentDataClass>(liveCategories, catchUpChannels,
                    c => (c.categories != null && c.categories.Count > 0) ? c.categories[0].ToString() : "-99",
                    c => c.added, c => c.stream_id);

                await System.Threading.Tasks.Task.Delay(100);
                deshBoardManager.SetDataOnDeshBoard();
            }
        }
    }

    #endregion

    #region M3U Api Function

    //M3U DataFetch
    private async void DataFetch_M3U(int dataClear)
    {
        // Handles only the live section, with a single loader; instead of filling the dashboard it
        // finally opens the first channel in the player.
        Debug.Log("M3U Data-Fetch");
        string playlistId = dataFetchPlaylist.local_id.ToString();

        bool userCanceled = false;
        try
        {
            ResetLoaders();
            await System.Threading.Tasks.Task.Delay(100);

            await ClearDatabase(playlistId, dataClear);
            await CheckForDailyUpdate(playlistId);


            liveCategories = purpleDB.GetCategoryDB(playlistId, "live");
            await System.Threading.Tasks.Task.Delay(100);
            liveContents = purpleDB.GetLiveContentDB(playlistId);
            await System.Threading.Tasks.Task.Delay(100);
            // Present only when both stored categories and stored channels are non-empty.
            bool hasLive = liveCategories != null && liveCategories.Count > 0 && liveContents != null &&
                           liveContents.Count > 0;
            m3uLoaderUI.SetParentActive(!hasLive);

            // The confirmation appears when nothing is stored, the playlist has no remote id, this
            // is a plain load and rebranding is off.
            if (!hasLive && string.IsNullOrEmpty(dataFetchPlaylist.id))
            {
                if (dataClear == -1)
                {
                    if (!screenManager.isReBrand)
                    {
                        screenManager.IsLoaderActive(false);
                        bool confirmed = await ShowConfirmation();
                        if (!confirmed)
                        {
                            userCanceled = true;
                            Debug.Log("❌ User canceled loading playlist data.");
                            GlobleManager.RemoveLastPlaylist();
                            return;
                        }
                    }
                }
            }

            if (!hasLive)
            {
                screenManager.IsLoaderActive(false);
                screenManager.SetActiveScreen(screenManager.dataFetchScreen);
            }

            // The whole M3U file is downloaded and parsed in one call; the parsed lists are then
            // saved like an API result.
            if (!hasLive)
            {
                Debug.Log("➡️ M3U DB empty — fetching from API");
                m3uLoaderUI.ShowLoader();
                await System.Threading.Tasks.Task.Delay(100);

                (liveCategories, liveContents) = await FetchM3UAsync(dataFetchPlaylist.m3u_url);
                await Task.Delay(1000);

                purpleDB.SaveCategoryDB(playlistId, "live", liveCategories);
                await System.Threading.Tasks.Task.Delay(200);
                purpleDB.SaveLiveContentDB(playlistId, liveContents, 500);
                await System.Threading.Tasks.Task.Delay(200);

                m3uLoaderUI.ShowComplete();
                await System.Threading.Tasks.Task.Delay(100);
            }
        }
        catch (Exception ex)
        {
            // Logs the failure; grouping below still runs with whatever lists are held.
            Debug.LogError($"❌ Error while fetching Xstream data: {ex}");
        }
        finally
        {
            if (!userCanceled)
            {
                Debug.Log(
                    $"✅ All M3U Data Get completed:-> LiveCategory-{liveCategories.Count} || LiveContent-{liveContents.Count}");

                await System.Threading.Tasks.Task.Delay(50);

                // The parser stores each entry's group title in stream_type, so grouping compares
                // stream_type with category_name instead of using ids; empty groups are dropped.
                categorizedLive = liveCategories
                    .Select(category => new Categorized<LiveContentDataClass>
                    {
                        category = category,
                        content = liveContents.Where(c => c.stream_type == category.category_name).ToList()
                    })
                    .Where(c => c.content.Count > 0)
                    .ToList();
                await System.Threading.Tasks.Task.Delay(50);
                categorizedLive.Insert(0, new Categorized<LiveContentDataClass>
                {
                    category = new CategoryDataClass { category_id = "-1", category_name = "All", parent_id = 0 },
                    content = new List<LiveContentDataClass>(liveContents),
                });
                await System.Threading.Tasks.Task.Delay(50);
                // M3U entries carry no timestamp, so Recently Added is simply the first 50 entries
                // in file order.
                categorizedLive.Insert(1, new Categorized<LiveContentDataClass>
                {
                    category = new CategoryDataClass
                        { category_id = "-2", category_name = "Recently Added", parent_id = 0 },
                    content = liveContents.Take(50).ToList(),
                });
                await System.Threading.Tasks.Task.Delay(50);
                // For M3U entries stream_id holds the stream URL, so favorites match when a stored
                // content_id equals that URL.
                categorizedLive.Insert(2, new Categorized<LiveContentDataClass>
                {
                    category = new CategoryDataClass { category_id = "-3", category_name = "Favorite", parent_id = 0 },
                    content = liveContents.Where(c =>
                        FavHisManager.Instance.favoriteFromDB.Any(f => c.stream_id == f.content_id)).ToList(),
                });

                await System.Threading.Tasks.Task.Delay(50);
                // With channels present, the global loader is shown, the background player is
                // called with 0, and the first channel of the All group opens; an empty playlist
                // returns to the playlist screen.
                if (liveContents.Count > 0)
                {
                    screenManager.IsLoaderActive(true);
                    deshBoardManager.Pause_Play_BackPlayer(0);
                    detailManager.OnLiveMediaButtonClick(categorizedLive[0].content[0]);
                    detailManager.SetContentBtnScroll("-1");
                }
                else
                {
                    screenManager.IsLoaderActive(false);
                    screenManager.SetActiveScreen(screenManager.playlistScreen);
                }
            }
        }
    }


    /// <summary>
    /// Turns the callback-based request into an awaitable Task; parse errors and request errors
    /// both fault the task, so the awaiting fetch method's catch receives them.
    /// </summary>
    private static async Task<(List<CategoryDataClass> categories, List<LiveContentDataClass> content)>
        FetchM3UAsync(string url)
    {
        var tcs =
            new TaskCompletionSource<(List<CategoryDataClass> categories, List<LiveContentDataClass> content)>();

        Debug.Log("ApiCall: " + url);
        GlobleManager.SendApiRequest(
            url,
            GlobleManager.RequestType.GET,
            null,
            null,
            null,
            response =>
            {
                try
                {
                    tcs.SetResult(ParseM3UContent(response));
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            },
            error =>
            {
                Debug.LogError(error);
                tcs.SetException(new Exception(error));
            }
        );

        return await tcs.Task;
    }


    /// <summary>
    /// Splitting on both '\n' and '\r' with empty entries removed handles CRLF files and drops
    /// blank lines. Only lines starting with "#EXTINF" create entries. Example: an "#EXTINF" line
    /// with tvg-logo="a.png", group-title="News" and ",Channel A" at the end, followed by a stream
    /// line, gives entry num 1, name "Channel A", stream_id set to that stream line, icon "a.png",
    /// stream_type "News", plus category "News" with id "1" if that group is new.
    /// </summary>
    public static (List<CategoryDataClass> categories, List<LiveContentDataClass> content) ParseM3UContent(
        string content)
    {
        List<CategoryDataClass> categories = new List<CategoryDataClass>();
        List<LiveContentDataClass> entries = new List<LiveContentDataClass>();

        string[] lines = content.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.StartsWith("#EXTINF"))
            {
                // A missing attribute gives an empty string, since an unmatched group's Value is
                // empty.
                string logoText = System.Text.RegularExpressions.Regex.Match(line, @"tvg-logo=""([^""]+)""")
                    .Groups[1].Value;
                string groupTitle = System.Text.RegularExpressions.Regex.Match(line, @"group-title=""([^""]+)""")
                    .Groups[1].Value;
                // The repeated group consumes characters that are neither quote nor comma, or
                // whole quoted strings, so commas inside attribute values are passed over and the
                // title is everything after the first comma outside quotes.
                string title = System.Text.RegularExpressions.Regex.Match(line, @"^#EXTINF(?:[^"",]|""[^""]*"")*,(.*)$")
                    .Groups[1].Value.Trim();

                // The URL is the next line only if that line exists and does not start with '#';
                // otherwise the entry is kept with an empty stream_id.
                string url = (i + 1 < lines.Length && !lines[i + 1].Trim().StartsWith("#"))
                    ? lines[i + 1].Trim()
                    : "";


                // Entries with an empty title are dropped, so num counts only kept entries and
                // stays 1-based and gap-free.
                if (!string.IsNullOrEmpty(title))
                {
                    entries.Add(new LiveContentDataClass
                    {
                        num = entries.Count + 1,
                        name = title,
                        stream_id = url,
                        stream_icon = logoText,
                        stream_type = groupTitle
                    });

                    // A category is created the first time its group title appears, with ids "1",
                    // "2" and so on in order of first appearance; a missing group-title yields a
                    // category with an empty name.
                    if (categories.Where(c => c.category_name == groupTitle).ToList().Count == 0)
                    {
                        CategoryDataClass category = new CategoryDataClass
                        {
                            category_id = (categories.Count + 1).ToString(),
                            category_name = groupTitle
                        };

                        categories.Add(category);
                    }
                }
            }
        }

        return (categories, entries);
    }

    #endregion

    #region LoginWithCode API Function

    /// <summary>
    /// Accepts the URL-safe alphabet by mapping '-' to '+' and '_' to '/', then pads: a length of 6
    /// gets "==" to reach 8. A length leaving remainder 1 gets no padding and fails; any failure
    /// returns the input unchanged.
    /// </summary>
    private static string DecodeBase64(string encodedUrl)
    {
        if (string.IsNullOrEmpty(encodedUrl))
            return string.Empty;

        try
        {
            // Add padding if needed
            string padded = encodedUrl
                .Replace('-', '+')
                .Replace('_', '/');

            switch (padded.Length % 4)
            {
                case 2: padded += "=="; break;
                case 3: padded += "="; break;
            }

            byte[] data = Convert.FromBase64String(padded);
            return System.Text.Encoding.UTF8.GetString(data);
        }
        catch
        {
            return encodedUrl;
        }
    }

    /// <summary>
    /// Requests the endpoint with the code appended, decodes the body four times in a row and
    /// parses the result with JsonUtility. A layer that fails to decode is passed on unchanged; a
    /// request error calls back with null.
    /// </summary>
    private void LogingWithCode(string code, Action<CodeDataParse> callback)
    {
        var url = screenManager.endPointData.endpoint.app_api_endpoint + code;
        Debug.Log("ApiCall: " + url);
        GlobleManager.SendApiRequest(url, GlobleManager.RequestType.GET, null, null, null,
            response =>
            {
                var result = JsonUtility.FromJson<CodeDataParse>
                (
                    DecodeBase64
                    (
                        DecodeBase64
                        (
                            DecodeBase64
                            (
                                DecodeBase64(response)
                            )
                        )
                    )
                );

                callback?.Invoke(result);
            },
            error =>
            {
                Debug.LogError("LogingWithCode: " + error);
                callback?.Invoke(null);
            },
            true
        );
    }

    #endregion

    #region DataBase Related

    //Loaders Reset
    private void ResetLoaders()
    {
        // Returns all four loaders to their start state before a fetch decides which ones to show.
        liveLoaderUI.Reset();
        movieLoaderUI.Reset();
        seriesLoaderUI.Reset();
        m3uLoaderUI.Reset();
    }

    /// <summary>
    /// dataClear codes: 0 deletes all three sections, 1 live, 2 movies, 3 series; -1 or any other
    /// value deletes nothing. A deleted section reads back empty afterwards and is therefore
    /// fetched again.
    /// </summary>
    private async Task ClearDatabase(string playlistId, int dataClear)
    {
        switch (dataClear)
        {
            case 0:
                purpleDB.DeleteCategoryDB(playlistId, "live");
                purpleDB.DeleteLiveContentDB(playlistId);
                await System.Threading.Tasks.Task.Delay(100);
                purpleDB.DeleteCategoryDB(playlistId, "movie");
                purpleDB.DeleteMovieContentDB(playlistId);
                await System.Threading.Tasks.Task.Delay(100);
                purpleDB.DeleteCategoryDB(playlistId, "series");
                purpleDB.DeleteSeriesContentDB(playlistId);
                await System.Threading.Tasks.Task.Delay(100);
                break;
            case 1:
                purpleDB.DeleteCategoryDB(playlistId, "live");
                purpleDB.DeleteLiveContentDB(playlistId);
                await System.Threading.Tasks.Task.Delay(100);
                break;
            case 2:
                purpleDB.DeleteCategoryDB(playlistId, "movie");
                purpleDB.DeleteMovieContentDB(playlistId);
                await System.Threading.Tasks.Task.Delay(100);
                break;
            case 3:
                purpleDB.DeleteCategoryDB(playlistId, "series");
                purpleDB.DeleteSeriesContentDB(playlistId);
                await System.Threading.Tasks.Task.Delay(100);
                break;
            default: break;
        }
    }

    /// <summary>
    /// Compares the stored UTC date string for this playlist with today's; a missing key gives "",
    /// so the first run counts as a new day. Sections whose auto-update setting is 1 are cleared,
    /// and today's date is saved even when none is set, so this runs at most once per UTC day per
    /// playlist.
    /// </summary>
    private async Task CheckForDailyUpdate(string playlistId)
    {
        string lastUpdateDate = PlayerPrefs.GetString(LastUpdateKey + playlistId, "");
        string today = DateTime.UtcNow.ToString("yyyy-MM-dd");

        if (lastUpdateDate != today)
        {
            Debug.Log("New Day Arrived");
            if (SettingManager.AutoUpdateChannel == 1)
            {
                await ClearDatabase(playlistId, 1);
            }

            if (SettingManager.AutoUpdateMovie == 1)
            {
                await ClearDatabase(playlistId, 2);
            }

            if (SettingManager.AutoUpdateSeries == 1)
            {
                await ClearDatabase(playlistId, 3);
            }

            PlayerPrefs.SetString(LastUpdateKey + playlistId, today);
            PlayerPrefs.Save();
        }
        else
        {
            Debug.Log("Running old Day");
        }
    }

    #endregion

    #region Comman Function

    /// <summary>
    /// Waits for the user's choice with no timeout; TrySetResult ignores any click after the first.
    /// </summary>
    private Task<bool> ShowConfirmation()
    {
        var tcs = new TaskCompletionSource<bool>();

        screenManager.ShowLoadDataPopup(
            onConfirm: () => tcs.TrySetResult(true),
            onCancel: () => tcs.TrySetResult(false)
        );

        return tcs.Task;
    }

    /// <summary>
    /// Removing old listeners first keeps handlers bound to an earlier popup's task from firing.
    /// Resolves true on "start" or when the countdown ends and false on "skip", closing the popup
    /// in each case.
    /// </summary>
    private Task<bool> ShowSkipPopup(string type)
    {
        var tcs = new TaskCompletionSource<bool>();
        popupTypeText.text = type;
        skipPopup.SetActive(true);
        startButtonText.text = string.Format("Start in {0}", 10);

        startIn.onClick.RemoveAllListeners();
        skip.onClick.RemoveAllListeners();

        startIn.onClick.AddListener(() =>
        {
            if (!tcs.Task.IsCompleted)
            {
                CloseSkipPopup();
                tcs.TrySetResult(true);
            }
        });

        skip.onClick.AddListener(() =>
        {
            if (!tcs.Task.IsCompleted)
            {
                CloseSkipPopup();
                tcs.TrySetResult(false);
            }
        });

        StartCoroutine(SkipCountdownCoroutine(10, tcs));
        return tcs.Task;
    }

    /// <summary>
    /// Shows 10 down to 1, one second apart; the loop ends early once a button has resolved the
    /// task, otherwise the popup closes and resolves true. WaitForSeconds uses scaled time, so the
    /// countdown halts while Time.timeScale is 0.
    /// </summary>
    private IEnumerator SkipCountdownCoroutine(int seconds, TaskCompletionSource<bool> tcs)
    {
        for (int remaining = seconds; remaining > 0 && !tcs.Task.IsCompleted; remaining--)
        {
            startButtonText.text = $"Start in {remaining}";
            yield return new WaitForSeconds(1f);
        }

        if (!tcs.Task.IsCompleted)
        {
            CloseSkipPopup();
            tcs.TrySetResult(true);
        }
    }


    private void CloseSkipPopup()
    {
        skipPopup.SetActive(false);
    }


    //Get Data From Api return Anonymous
    private Task<T> GetApiData<T>(string url)
    {
        // Logs only the text before '?', so the query string is not written to the log. JSON
        // errors and request errors both fault the returned task for the awaiting caller.
        var tcs = new TaskCompletionSource<T>();

        Debug.Log(url?.Split('?')[0]);
        GlobleManager.SendApiRequest(
            url,
            GlobleManager.RequestType.GET,
            null, null, null,
            onSuccess: response =>
            {
                try
                {
                    T parsed = JsonConvert.DeserializeObject<T>(response);
                    tcs.SetResult(parsed);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            },
            onError: error =>
            {
                Debug.LogError(error);
                tcs.SetException(new Exception(error));
            }
        );

        return tcs.Task;
    }

    //Categories Content Mapping
    private List<Categorized<TContent>> GetCategorizedContent<TContent>(
        List<CategoryDataClass> categories,
        List<TContent> contents,
        Func<TContent, string> getCategoryId,
        Func<TContent, string> getSortTimestamp, // like added, last_modified, etc.
        Func<TContent, string> getStreamId
    )
    {
        // Each category keeps only the items whose key equals its category_id, and categories left
        // empty are dropped; this scans all contents once per category. Example: categories "5"
        // and "8" with items only in "5" give [All, Recently Added, Favorite, "5"].
        var categorized = categories.Select(category => new Categorized<TContent>
            {
                category = category,
                content = contents.Where(c => getCategoryId(c) == category.category_id).ToList()
            })
            .Where(c => c.content.Count > 0)
            .ToList();

        categorized.Insert(0, new Categorized<TContent>
        {
            category = new CategoryDataClass { category_id = "-1", category_name = "All", parent_id = 0 },
            content = new List<TContent>(contents) // shallow copy
        });

        // Ordering compares the timestamps as strings, so numeric order holds only when they have
        // the same number of digits; at most 50 items are kept.
        categorized.Insert(1, new Categorized<TContent>
        {
            category = new CategoryDataClass { category_id = "-2", category_name = "Recently Added", parent_id = 0 },
            content = contents
                .OrderByDescending(getSortTimestamp)
                .Take(50) //Limit so data-load speed
                .ToList()
        });

        // Keeps content order and includes an item when its stream id equals any stored favorite's
        // content_id.
        categorized.Insert(2, new Categorized<TContent>
        {
            category = new CategoryDataClass { category_id = "-3", category_name = "Favorite", parent_id = 0 },
            content = contents.Where(c =>
                FavHisManager.Instance.favoriteFromDB.Any(f => getStreamId(c) == f.content_id)).ToList(),
        });

        return categorized;
    }

    #endregion

    #region OneStream API Function

    /// <summary>
    /// Builds an Xstream request from the playlist's dns and credentials, for example dns +
    /// "/player_api.php?username=U&amp;password=P&amp;action=get_vod_streams".
    /// </summary>
    private string AppendUrl(string action)
    {
        return dataFetchPlaylist.dns +
               "/player_api.php?username=" + dataFetchPlaylist.username +
               "&password=" + dataFetchPlaylist.password +
               "&action=" + action;
    }

    /// <summary>
    /// For ("categories", "vod") this gives dns + "/play/b2c/v1/categories/vod?token=" plus the
    /// stored token.
    /// </summary>
    private string AppendUrlOneStream(string action, string mediaType)
    {
        return dataFetchPlaylist.dns +
               "/play/b2c/v1/" + action +
               "/" + mediaType +
               "?token=" + dataFetchPlaylist.auth_token;
    }

    /// <summary>
    /// Posts the credentials as a form and reads "auth_token" from the JSON reply. A missing field
    /// or bad JSON throws inside the handler and yields (false, ""), as does a request error, so
    /// the returned task itself does not fault in those cases.
    /// </summary>
    private async Task<(bool success, string result)> GetAuthToken(string dns)
    {
        var tcs = new TaskCompletionSource<(bool, string)>();

        WWWForm form = new WWWForm();
        form.AddField("username", dataFetchPlaylist.username);
        form.AddField("password", dataFetchPlaylist.password);

        string url = dns + "/play/b2c/v1/auth";
        Debug.Log("ApiCall: " + url);

        GlobleManager.SendApiRequest(url, GlobleManager.RequestType.POST, null, null, form,
            response =>
            {
                try
                {
                    string authToken = JObject.Parse(response)["auth_token"].ToString();
                    tcs.TrySetResult((true, authToken));
                }
                catch (Exception)
                {
                    tcs.TrySetResult((false, ""));
                }
            },
            error =>
            {
                tcs.TrySetResult((false, ""));
            },
            true
        );

        return await tcs.Task;
    }

    #endregion
}
