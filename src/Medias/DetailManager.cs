/*
 * Drives the detail screen for four kinds of content: live channels, movies, series and catch-up.
 * The isLive, isMovies, isSeries and isCatchup flags pick which panel is shown, and each
 * On…ButtonClick method sets them. A click fills the panel with placeholders, sets the poster from
 * the item's cached sprite or fetches it through ImageCacheManager, and requests details from the
 * playlist server. The endpoint for that request is chosen by the open profile's type. The
 * category panel, search box and next/previous buttons all replace the list handed to
 * contentBtnScroll and reload its scroller. Each kind hands playback to a full-screen player, and
 * the matching Back… method restores the panel and clears its previous… field so the same item can
 * load again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EnhancedUI.EnhancedScroller;
using LibVLCSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static GlobleManager;
using static ScreenManager;
using static DataFetchManager;
using static FavHisManager;

public class DetailManager : MonoBehaviour
{
    /// <summary>
    /// Each On…ButtonClick method sets its own flag and clears the other three. Every method that
    /// branches on kind tests them in this order. BackFromDetailSceen clears all four.
    /// </summary>
    [HideInInspector] public bool isLive, isMovies, isSeries, isCatchup;

    [Header("Top Header")][SerializeField] private GameObject headerObject;
    [SerializeField] private TMP_Text headerText;

    [Header("Content Scroll")]
    [Space(20)]
    [SerializeField] private TMP_Text allCategoryButton;
    [SerializeField] private TMP_InputField searchInput;

    /// <summary>
    /// Id of the category whose items fill the content list. Search, next/previous and the
    /// full-screen live player all start from it.
    /// </summary>
    public string openCategoryOnDetail = string.Empty;

    public DetailContentBtnController contentBtnScroll;
    [SerializeField] private TMP_Text emptyError;

    [Header("All Category Panel")]
    [Space(20)]
    public GameObject allCategoryPanel;
    [SerializeField] private ScrollRect allCategoryScroll;
    [SerializeField] private CategoryBtn categoryBtn;

    #region Variable

    [Header("Live Detail")][Space(20)][SerializeField] private GameObject liveDetailObject;
    [SerializeField] private Sprite liveSH;
    [SerializeField] private Texture splash;
    [SerializeField] private Image chImage;
    [SerializeField] private TMP_Text chNumber;
    [SerializeField] private TMP_Text chName;
    [SerializeField] private TMP_Text chProName;
    [SerializeField] private TMP_Text chRemainingTime;
    
    public Image unMuteImageLive;
    [SerializeField] private Image unFavImageLive;
    
    [SerializeField] private VLCPlayerExample livePlayer;
    [SerializeField] private GameObject epgDetailObj;
    [SerializeField] private TMP_Text nowProName;
    [SerializeField] private TMP_Text nowProDuration;
    [SerializeField] private Slider nowProSeek;
    [SerializeField] private TMP_Text nowProPlot;
    [SerializeField] private TMP_Text nextProName;
    [SerializeField] private TMP_Text nextProDuration;
    [SerializeField] private GameObject noEpgFoundObj;
    
    /// <summary>
    /// The live item now on screen; the EPG refresh, favorite toggle and full-screen handoff all
    /// read it.
    /// </summary>
    [HideInInspector] public LiveContentDataClass openLiveContent;
    public FSLiveTvPlayer fsLiveTvPlayer;
    
    [Header("Movie Detail")]
    [Space(20)]
    [SerializeField] private GameObject movieDetailObject;
    [SerializeField] private Sprite movieSH;
    [SerializeField] private TMP_Text movieName;
    [SerializeField] private Image movieRateingImage;
    [SerializeField] private TMP_Text movieRateingText;
    [SerializeField] private TMP_Text movieType;
    [SerializeField] private TMP_Text movieDuration;
    [SerializeField] private TMP_Text moviePlot;
    [SerializeField] private Image movieImage;
    [SerializeField] private Image unFavImageMovie;
    
    [HideInInspector] public MovieContentDataClass openMovieContent;
    /// <summary>
    /// Set from the movie info reply and nulled when that request fails, so Button_PlayTrailer then
    /// shows its toast.
    /// </summary>
    private MovieInfoDataClass movieInfo;
    public FSMoviePlayer fsMoviePlayer;
    
    [Header("Series Detail")]
    [Space(20)]
    [SerializeField] private GameObject seriesDetailObject;
    public Sprite seriesSH;
    public TMP_Text seriesName;
    public Image seriesRateingImage;
    public TMP_Text seriesRateingText;
    public Image unFavImageSeries;
    public TMP_Text seriesType;
    public TMP_Text seasonCount;
    public TMP_Text seriesPlot;
    public Image seriesImage;

    [HideInInspector] public SeriesContentDataClass openSeriesContent;
    /// <summary>
    /// Deserialized with Json.NET in PreseAllSeasonsData; only its trailer id is read, and it is
    /// nulled when the request fails.
    /// </summary>
    private RootData seriesInfo;
    [SerializeField] private GameObject playSeriesTrailer;
    public FSSeriesPlayer fsSeriesPlayer;
    
    [Header("Season Button & Episode")]
    [SerializeField] private CanvasGroup seasonsCanvasGroup;
    [SerializeField] private RectTransform seasonBtnRect;
    [SerializeField] private GameObject seasonBtnPrefab;
    [SerializeField] private EpisodeBtnController episodeBtnController;
    /// <summary>
    /// One entry per season key in the last series reply, cleared and rebuilt on each successful
    /// load.
    /// </summary>
    [HideInInspector] public List<AllSeasons> allSeasonsList = new List<AllSeasons>();
    /// <summary>
    /// Season buttons are pooled: the list only grows, surplus buttons are hidden rather than
    /// destroyed, and after a load slot i holds the button for allSeasonsList[i].
    /// </summary>
    private readonly List<Button> createdSeasonBtnPool = new List<Button>();
    
    [Header("Catchup Detail")][Space(20)][SerializeField] private GameObject catchUpDetailObject;
    [HideInInspector] public LiveContentDataClass openCatchUpContent;
    [SerializeField] private CatchUpDateBtn catchUpDateButtonPrefab;
    [SerializeField] private ScrollRect catchUpDateButtonScroll;
    [SerializeField] private CatchUpDetailBtnController catchUpDetailScroll;

    /// <summary>
    /// Archived programs grouped by day, newest day first; CatchupDateButtonClick indexes into it
    /// by date button position.
    /// </summary>
    private List<EpgGroup> groupedEpg;
    /// <summary>
    /// Pooled date buttons, reused like the season buttons; slot i shows groupedEpg[i].date.
    /// </summary>
    private List<CatchUpDateBtn> createdcatchUpDateBtnPool = new List<CatchUpDateBtn>();

    private DataFetchManager dataFetch;
    private ScreenManager screenManager;
    private ProfileManager profileManager;
    
    public static DetailManager Instance { get; private set; }
    /// <summary>
    /// Set in Awake, which Unity runs before any Start, so other scripts can reach this component
    /// from their own Start.
    /// </summary>
    private void Awake() => Instance = this;

    #endregion

    /// <summary>
    /// The other managers are cached here rather than in Awake because their Instance properties
    /// are only sure to be set once every Awake has run. The search box calls OnSearchTextChanged
    /// on every keystroke and again when editing ends.
    /// </summary>
    void Start()
    {
        dataFetch = DataFetchManager.Instance;
        screenManager = ScreenManager.Instance;
        profileManager = ProfileManager.Instance;
        searchInput.onValueChanged.AddListener(OnSearchTextChanged);
        searchInput.onEndEdit.AddListener(OnSearchTextChanged);
    }

    /// <summary>
    /// Advances the now-playing progress bar each fixed step. UpdateEpgTime does nothing unless an
    /// EPG entry is loaded and the detail screen is visible.
    /// </summary>
    private void FixedUpdate()
    {
        UpdateEpgTime();
    }

    /// <summary>
    /// Shows the category panel. For the current kind, it rebuilds the third category's items from
    /// the favorites list before drawing buttons, so favorites changed since the last visit show
    /// with the right count.
    /// </summary>
    public void Button_OpenAllCategoryPanel()
    {
        allCategoryPanel.SetActive(true);
        
        #region Get Favorite Category

        if (isLive)
        {
            // Index 2 is read directly, so the categorized list must hold at least three entries.
            // The rebuild only happens when that entry's id is "-3"; otherwise the panel opens
            // with the buttons from the last build.
            if (dataFetch.categorizedLive[2]?.category?.category_id == "-3")
            {
                // An item is included when some favorite row has content type "livetv" and a
                // content_id equal to its stream_id. Each open re-scans favoriteFromDB once per
                // live item.
                dataFetch.categorizedLive[2].content = dataFetch.liveContents.Where(c => 
                    FavHisManager.Instance.favoriteFromDB.Any(f => f.content_type == "livetv" && c.stream_id == f.content_id)).ToList();
                CreateCategory(dataFetch.categorizedLive);
                return;
            }
        } 
        if (isMovies)
        {
            if (dataFetch.categorizedMovie[2]?.category?.category_id == "-3")
            {
                dataFetch.categorizedMovie[2].content = dataFetch.movieContents.Where(c => 
                    FavHisManager.Instance.favoriteFromDB.Any(f => f.content_type == "movie" && c.stream_id == f.content_id)).ToList();
                CreateCategory(dataFetch.categorizedMovie);
                return;
            }
        } 
        if (isSeries)
        {
            if (dataFetch.categorizedSeries[2]?.category?.category_id == "-3")
            {
                // Series match on series_id rather than stream_id, with content type "series".
                dataFetch.categorizedSeries[2].content = dataFetch.seriesContents.Where(c => 
                    FavHisManager.Instance.favoriteFromDB.Any(f => f.content_type == "series" && c.series_id == f.content_id)).ToList();
                CreateCategory(dataFetch.categorizedSeries);
                return;
            }
        }
        if (isCatchup)
        {
            if (dataFetch.categorizedCatchUp[2]?.category?.category_id == "-3")
            {
                // Catch-up favorites are drawn from the live channel list and matched against
                // "livetv" rows, so a channel favorited under Live TV appears here too.
                dataFetch.categorizedCatchUp[2].content = dataFetch.liveContents.Where(c => 
                    FavHisManager.Instance.favoriteFromDB.Any(f => f.content_type == "livetv" && c.stream_id == f.content_id)).ToList();
                CreateCategory(dataFetch.categorizedCatchUp);
                return;
            }
        }

        #endregion
    }

    private readonly List<CategoryBtn> createdCategoryObjPool = new List<CategoryBtn>();
    /// <summary>
    /// Creates button slots only beyond the pool's current size. Each slot up to the list count
    /// gets its category and item count, and the remaining slots are hidden. Example: with a pool
    /// of 8 and 5 categories, buttons 0–4 show and 5–7 hide; with 10 categories, two new buttons
    /// are instantiated.
    /// </summary>
    private void CreateCategory<T>(List<Categorized<T>> categorizedList) 
    {
        for (int i = 0; i < categorizedList.Count; i++)
        {
            CategoryBtn categoryButton;
            if (i >= createdCategoryObjPool.Count)
            {
                categoryButton = Instantiate(categoryBtn, allCategoryScroll.content);
                createdCategoryObjPool.Add(categoryButton);
            }
            categoryButton = createdCategoryObjPool[i];
            categoryButton.SetValue(categorizedList[i].category, categorizedList[i].content.Count);
            categoryButton.gameObject.SetActive(true);
        }
        for (int i = categorizedList.Count; i < createdCategoryObjPool.Count; i++)
        {
            createdCategoryObjPool[i].gameObject.SetActive(false);
        }
        
        // Forces a layout rebuild so the scroll content size matches the buttons just shown or
        // hidden.
        screenManager.SetContent_ForceRebuild(allCategoryScroll.content);
    }

    /// <summary>
    /// Steps to the next or previous category with wrap-around and clears the search. If the new
    /// category has items, its first item opens.
    /// </summary>
    public void Button_Next_Previous_Category(bool isNext)
    {
        searchInput.text = "";
        
        if (isLive)
        {
            if (dataFetch.categorizedLive.Count > 0)
            {
                var currentIndex = dataFetch.categorizedLive.FindIndex(c => c.category.category_id == openCategoryOnDetail);
                // Modular step: with 5 categories, next from index 4 gives (4+1)%5 = 0, and
                // previous from 0 gives (0−1+5)%5 = 4. Adding the count before % keeps the result
                // non-negative. If the open id is not found, FindIndex gives −1, so next lands on
                // 0 and previous on 3.
                var newIndex = isNext ? ((currentIndex + 1) % dataFetch.categorizedLive.Count) : ((currentIndex - 1 + dataFetch.categorizedLive.Count) % dataFetch.categorizedLive.Count);
                var newCategory = dataFetch.categorizedLive[newIndex];
            
                openCategoryOnDetail = newCategory.category.category_id;
                allCategoryButton.text = newCategory.category.category_name;
                contentBtnScroll.liveCategoryContent = newCategory.content;
                if (contentBtnScroll.liveCategoryContent.Count > 0)
                {
                    OnLiveMediaButtonClick(contentBtnScroll.liveCategoryContent[0]);
                }
            }
        }
        else if (isMovies)
        {
            if (dataFetch.categorizedMovie.Count > 0)
            {
                var currentIndex = dataFetch.categorizedMovie.FindIndex(c => c.category.category_id == openCategoryOnDetail);
                var newIndex = isNext ? ((currentIndex + 1) % dataFetch.categorizedMovie.Count) : ((currentIndex - 1 + dataFetch.categorizedMovie.Count) % dataFetch.categorizedMovie.Count);
                var newCategory = dataFetch.categorizedMovie[newIndex];
            
                openCategoryOnDetail = newCategory.category.category_id;
                allCategoryButton.text = newCategory.category.category_name;
                contentBtnScroll.movieCategoryContent = newCategory.content;
                if (contentBtnScroll.movieCategoryContent.Count > 0)
                {
                    OnMovieButtonClick(contentBtnScroll.movieCategoryContent[0]);
                }
            }
        }
        else if (isSeries)
        {
            if (dataFetch.categorizedSeries.Count > 0)
            {
                var currentIndex = dataFetch.categorizedSeries.FindIndex(c => c.category.category_id == openCategoryOnDetail);
                var newIndex = isNext ? ((currentIndex + 1) % dataFetch.categorizedSeries.Count) : ((currentIndex - 1 + dataFetch.categorizedSeries.Count) % dataFetch.categorizedSeries.Count);
                var newCategory = dataFetch.categorizedSeries[newIndex];
            
                openCategoryOnDetail = newCategory.category.category_id;
                allCategoryButton.text = newCategory.category.category_name;
                contentBtnScroll.seriesCategoryContent = newCategory.content;
                if (contentBtnScroll.seriesCategoryContent.Count > 0)
                {
                    OnSeriesButtonClick(contentBtnScroll.seriesCategoryContent[0]);
                }
            }
        }
        else if (isCatchup)
        {
            if (dataFetch.categorizedCatchUp.Count > 0)
            {
                var currentIndex = dataFetch.categorizedCatchUp.FindIndex(c => c.category.category_id == openCategoryOnDetail);
                var newIndex = isNext ? ((currentIndex + 1) % dataFetch.categorizedCatchUp.Count) : ((currentIndex - 1 + dataFetch.categorizedCatchUp.Count) % dataFetch.categorizedCatchUp.Count);
                var newCategory = dataFetch.categorizedCatchUp[newIndex];
            
                openCategoryOnDetail = newCategory.category.category_id;
                allCategoryButton.text = newCategory.category.category_name;
                contentBtnScroll.catchUpCategoryContent = newCategory.content;
                if (contentBtnScroll.catchUpCategoryContent.Count > 0)
                {
                    OnCatchUpButtonClick(contentBtnScroll.catchUpCategoryContent[0]);
                }
            }
        }
        
        // Reloads from the top so the rows match the new list; this runs even when the category
        // had no items.
        contentBtnScroll.scroller.ReloadData(0);
    }
    
    /// <summary>
    /// Makes catId the open category and clears the search. It hands that category's full item list
    /// to the scroller, sets the search hint for the kind, and closes the category panel. catId
    /// must exist in the current kind's list, because the entry FirstOrDefault finds is
    /// dereferenced directly.
    /// </summary>
    public void SetContentBtnScroll(string catId)
    {
        openCategoryOnDetail = catId;
        // If the box held text, clearing it fires onValueChanged. OnSearchTextChanged's
        // empty-query path then calls this method once more with the same id. That second pass
        // finds the box already empty, so the recursion stops there.
        searchInput.text = "";
        
        if (isLive)
        {
            var category = dataFetch.categorizedLive.FirstOrDefault(c => c.category.category_id == openCategoryOnDetail);
            allCategoryButton.text = category.category.category_name;
            contentBtnScroll.liveCategoryContent = category.content;
            searchInput.placeholder.GetComponent<TMP_Text>().text = "Search Channels";
        }
        else if (isMovies)
        {
            var category = dataFetch.categorizedMovie.FirstOrDefault(c => c.category.category_id == openCategoryOnDetail);
            allCategoryButton.text = category.category.category_name;
            contentBtnScroll.movieCategoryContent = category.content;
            searchInput.placeholder.GetComponent<TMP_Text>().text = "Search Movies";
        }
        else if (isSeries)
        {
            var category = dataFetch.categorizedSeries.FirstOrDefault(c => c.category.category_id == openCategoryOnDetail);
            allCategoryButton.text = category.category.category_name;
            contentBtnScroll.seriesCategoryContent = category.content;
            searchInput.placeholder.GetComponent<TMP_Text>().text = "Search Series";
        }
        else if (isCatchup)
        {
            var category = dataFetch.categorizedCatchUp.FirstOrDefault(c => c.category.category_id == openCategoryOnDetail);
            allCategoryButton.text = category.category.category_name;
            contentBtnScroll.catchUpCategoryContent = category.content;
            searchInput.placeholder.GetComponent<TMP_Text>().text = "Search Channels";
        }
        
        contentBtnScroll.scroller.ReloadData(0);
        allCategoryPanel.SetActive(false);
    }

    /// <summary>
    /// Called after a category is picked in the panel and opens its first item. An empty category
    /// puts a message in emptyError instead and leaves the previous item's details on screen.
    /// </summary>
    public void AfterChangeCategoryFromAllCategoryPanel()
    {
        if (isLive)
        {
            Debug.Log("Live Category Changed");
            if (contentBtnScroll.liveCategoryContent.Count > 0)
            {
                emptyError.text = "";
                OnLiveMediaButtonClick(contentBtnScroll.liveCategoryContent[0]);
            }
            else
            {
                Debug.Log("No favorite channels found");
                emptyError.text = "No favorite channels found";
            }
        }
        else if (isMovies)
        {
            Debug.Log("Movie Category Changed");
            if (contentBtnScroll.movieCategoryContent.Count > 0)
            {
                emptyError.text = "";
                OnMovieButtonClick(contentBtnScroll.movieCategoryContent[0]);
            }
            else
            {
                Debug.Log("No favorite movies found");
                emptyError.text = "No favorite movies found";
            }
        }
        else if (isSeries)
        {
            Debug.Log("Series Category Changed");
            if (contentBtnScroll.seriesCategoryContent.Count > 0)
            {
                emptyError.text = "";
                OnSeriesButtonClick(contentBtnScroll.seriesCategoryContent[0]);
            }
            else
            {
                Debug.Log("No favorite series found");
                emptyError.text = "No favorite series found";
            }
        }
        else if (isCatchup)
        {
            Debug.Log("CatchUp Category Changed");
            if (contentBtnScroll.catchUpCategoryContent.Count > 0)
            {
                emptyError.text = "";
                OnCatchUpButtonClick(contentBtnScroll.catchUpCategoryContent[0]);
            }
            else
            {
                Debug.Log("No favorite catchup found");
                emptyError.text = "No favorite catchup found";
            }
        }
        
        // Redraws the visible rows without the jump back to the top that ReloadData(0) causes.
        contentBtnScroll.scroller.RefreshActiveCellViews();
    }
    
    /// <summary>
    /// Scrolls the content list to the item with the given id, matched on stream_id, or on
    /// series_id for series. The search runs over the scroller's current list, which may be a
    /// filtered one; an id missing from it gives index −1.
    /// </summary>
    public void ScrollJump(string id)
    {
        if (isLive)
        {
            var index = contentBtnScroll.liveCategoryContent.FindIndex(c => c.stream_id == id);
            contentBtnScroll.scroller.JumpToDataIndex(index, 1f, 1f, false, EnhancedScroller.TweenType.immediate, 2f);
            Debug.Log(index);
        }
        else if (isMovies)
        {
            var index = contentBtnScroll.movieCategoryContent.FindIndex(c => c.stream_id == id);
            contentBtnScroll.scroller.JumpToDataIndex(index, 1f, 1f, false, EnhancedScroller.TweenType.immediate, 2f);
            Debug.Log(index);
        }
        else if (isSeries)
        {
            var index = contentBtnScroll.seriesCategoryContent.FindIndex(c => c.series_id == id);
            contentBtnScroll.scroller.JumpToDataIndex(index, 1f, 1f, false, EnhancedScroller.TweenType.immediate, 2f);
            Debug.Log(index);
        }
        else if (isCatchup)
        {
            var index = contentBtnScroll.catchUpCategoryContent.FindIndex(c => c.stream_id == id);
            contentBtnScroll.scroller.JumpToDataIndex(index, 1f, 1f, false, EnhancedScroller.TweenType.immediate, 2f);
            Debug.Log(index);
        }
    }

    /// <summary>
    /// Filters the open category by name for the current kind. Example: typing "  News " searches
    /// for "news". An empty or all-space query restores the category's full list through
    /// SetContentBtnScroll.
    /// </summary>
    private void OnSearchTextChanged(string text)
    {
        emptyError.text = "";
        
        string query = text.Trim().ToLower();
    
        if (string.IsNullOrEmpty(query))
        {
            Debug.Log("Search Empty");
            SetContentBtnScroll(openCategoryOnDetail);
            return;
        }

        if (isLive)
        {
            // Filtering always starts from the category's full list in dataFetch rather than the
            // scroller's current list, so deleting characters widens the results again.
            var currentCategory = dataFetch.categorizedLive.Find(c => c.category.category_id == openCategoryOnDetail);
            List<LiveContentDataClass> filtered = FilterContent(currentCategory.content, query, item => item.name);
            if (filtered.Count == 0)
            {
                Debug.Log("No LiveTv Found");
                emptyError.text = "No LiveTv Found";
                // An empty list is handed over so the scroller shows no rows, while emptyError
                // explains why.
                contentBtnScroll.liveCategoryContent = new List<LiveContentDataClass>();
            }
            else
            {
                contentBtnScroll.liveCategoryContent = filtered;
            }
        }
        else if (isMovies)
        {
            var currentCategory = dataFetch.categorizedMovie.Find(c => c.category.category_id == openCategoryOnDetail);
            List<MovieContentDataClass> filtered = FilterContent(currentCategory.content, query, item => item.name);
            if (filtered.Count == 0)
            {
                emptyError.text = "No Movies Found";
                contentBtnScroll.movieCategoryContent = new List<MovieContentDataClass>();
            }
            else
            {
                contentBtnScroll.movieCategoryContent = filtered;
            }
        }
        else if (isSeries)
        {
            var currentCategory = dataFetch.categorizedSeries.Find(c => c.category.category_id == openCategoryOnDetail);
            List<SeriesContentDataClass> filtered = FilterContent(currentCategory.content, query, item => item.name);
            if (filtered.Count == 0)
            {
                emptyError.text = "No Series Found";
                contentBtnScroll.seriesCategoryContent = new List<SeriesContentDataClass>();
            }
            else
            {
                contentBtnScroll.seriesCategoryContent = filtered;
            }
        }
        else if(isCatchup)
        {
            var currentCategory = dataFetch.categorizedCatchUp.Find(c => c.category.category_id == openCategoryOnDetail);
            List<LiveContentDataClass> filtered = FilterContent(currentCategory.content, query, item => item.name);
            if (filtered.Count == 0)
            {
                emptyError.text = "No CatchUp Found";
                contentBtnScroll.catchUpCategoryContent = new List<LiveContentDataClass>();
            }
            else
            {
                contentBtnScroll.catchUpCategoryContent = filtered;
            }
        }

        contentBtnScroll.scroller.ReloadData(0);
    }
    
    /// <summary>
    /// Case-insensitive substring match: the query arrives lower-cased, and each name is
    /// lower-cased here. Items with a null or empty name never match.
    /// </summary>
    private List<T> FilterContent<T>(List<T> contentList, string query, System.Func<T, string> nameSelector)
    {
        return contentList
            .FindAll(item => !string.IsNullOrEmpty(nameSelector(item)) && nameSelector(item).ToLower().Contains(query))
            .ToList();
    }

    /// <summary>
    /// Clears both the query and the message, then restores the open category's full list.
    /// </summary>
    public void Button_CloseOnSearch()
    {
        searchInput.text = "";
        emptyError.text = "";
        SetContentBtnScroll(openCategoryOnDetail);
    }

    #region LIVETV

    /// <summary>
    /// The last live item opened, compared by reference; a second click on the same object returns
    /// at once. It is cleared when the EPG load fails or after full screen, so the same channel can
    /// load again.
    /// </summary>
    private LiveContentDataClass previousLive;
    /// <summary>
    /// Opens a live channel. It resets the live panel, sets the logo, starts the stream, and then
    /// loads EPG unless the playlist type is "2". The loader switched on here is switched off by
    /// GetEPGDetail's callbacks or by the type "2" branch.
    /// </summary>
    public void OnLiveMediaButtonClick(LiveContentDataClass liveContent)
    {
        if (previousLive == liveContent)
        {
            return;
        }
        
        previousLive = liveContent;
        // Halts progress updates for the previous channel's program until this channel's EPG
        // arrives.
        startTimer = false;
        
        isLive = true;
        isMovies = isSeries = isCatchup = false;
        
        screenManager.IsLoaderActive(true);
        headerObject.SetActive(true);
        liveDetailObject.SetActive(true);
        movieDetailObject.SetActive(false);
        seriesDetailObject.SetActive(false);
        catchUpDetailObject.SetActive(false);
        
        openLiveContent = liveContent;
        
        var profileData = profileManager.openPlaylist;
        // The header reads "M3U Playlist" for type "2" playlists and "Live TV" for any other type.
        headerText.text = profileData.type != "2" ? "Live TV" : "M3U Playlist";
        
        chImage.sprite = liveSH;
        chNumber.text = "";
        chName.text = "";
        chProName.text = "";
        chRemainingTime.text = "";

        // The unfavorite image shows when the item is not a favorite; the favorite toggle flips
        // it.
        unFavImageLive.enabled = !FavHisManager.Instance.IsFavorite("livetv", openLiveContent.stream_id);
        
        epgDetailObj.SetActive(false);
        noEpgFoundObj.SetActive(false);

        screenManager.SetActiveScreen(screenManager.detailScreen);

        // Logos are cached on the content objects. If this one has none, the item is found by num
        // in the full live list and its logo fetched asynchronously.
        if (openLiveContent.iconsprite != null)
        {
            chImage.sprite = openLiveContent.iconsprite;
        }
        else
        {
            chImage.sprite = liveSH;
            var contentList = dataFetch.liveContents;
            var index = contentList.FindIndex(item => item.num == openLiveContent.num);
            // If no entry in liveContents has this num, the method returns here, before the stream
            // and EPG steps below.
            if(index < 0)
                return;
            var content = contentList[index];
            ImageCacheManager.Instance.GetImage(content.stream_icon, sprite =>
            {
                if (sprite != null)
                {
                    // The sprite is stored on the list item even if another channel is open by
                    // now, so the next open of this channel uses it directly.
                    contentList[index].iconsprite = sprite;
                    // The request can finish after a different channel was opened. The nums are
                    // compared so only the still-open channel receives the image.
                    if (openLiveContent.num != content.num) return; // another item is open meanwhile
                    chImage.sprite = sprite;
                }
            });
        }
        
        chNumber.color = screenManager.theme3Color;
        chNumber.text = openLiveContent.num.ToString();
        chName.text = openLiveContent.name;
        chRemainingTime.text = "";
        nowProSeek.value = 0;

        // The previous stream is stopped and the splash texture is put on the video surface before
        // the new URL is opened.
        livePlayer.Stop();
        livePlayer.gameObject.GetComponent<RawImage>().texture = splash;
        string url = "";
        // Type "1" and "5" build a path from dns, credentials and stream_id. Type "2" uses
        // stream_id itself as the URL. Type "4" prefers links.m3u8 and falls back to links.ts. Any
        // other type leaves the URL empty, so nothing is opened.
        if (profileData.type == "1" || profileData.type == "5")
        {
            url = $"{profileData.dns}/live/{profileData.username}/{profileData.password}/{openLiveContent.stream_id}.m3u8";
        }
        else if (profileData.type == "2")
        {
            url = openLiveContent.stream_id;
        }
        else if (profileData.type == "4")
        {
            url = string.IsNullOrEmpty(openLiveContent.links?.m3u8) ? openLiveContent.links?.ts : openLiveContent.links?.m3u8;
        }

        if (!string.IsNullOrEmpty(url))
        {
            livePlayer.Open(url);
        }
        // Volume follows the mute icon: a visible unmute image means 100, a hidden one 0. This
        // carries the mute choice from one channel to the next.
        livePlayer.SetVolume(unMuteImageLive.enabled ? 100 : 0);
        Debug.Log($"PlayLive: {MaskCredentials(url)}");

        // Type "2" playlists never request EPG and show the no-EPG notice straight away.
        if (profileData.type == "2")
        {
            screenManager.IsLoaderActive(false);
            noEpgFoundObj.SetActive(true);
        }
        else
        {
            GetEPGDetail(openLiveContent.stream_id);
        }
    }

    /// <summary>
    /// Requests the short EPG for a stream and fills the now/next section. Type "4" playlists with
    /// an auth token use the token endpoint; every other case uses player_api with username and
    /// password.
    /// </summary>
    private void GetEPGDetail(string currentStreamId)
    {
        var profileData = profileManager.openPlaylist;
        string apiEndPoint = "";

        if (profileData.type == "4" && !string.IsNullOrEmpty(profileData.auth_token))
        {
            apiEndPoint = $"{profileData.dns}/play/b2c/v1/epg/{currentStreamId}/short?token={profileData.auth_token}";
        }
        else
        {
            apiEndPoint = $"{profileData.dns}/player_api.php?username={profileData.username}&password={profileData.password}&action=get_short_epg&stream_id={currentStreamId}";
        }
        
        Debug.Log($"ApiCall: {MaskCredentials(apiEndPoint)}");
    
        GlobleManager.SendApiRequest(apiEndPoint, RequestType.GET, null, null, null, OnSuccess, error =>
        {
            // Clearing previousLive lets a click on the same channel retry the whole load.
            previousLive = null;
            screenManager.IsLoaderActive(false);
            Debug.LogError(error);
        }, true);

        return;

        // Success callback, declared as a local function. It decodes the listings, keeps the
        // running and upcoming ones, and sets the fields UpdateEpgTime reads.
        void OnSuccess(string response)
        {
            var result = JsonUtility.FromJson<EpgResponse>(response);
            long now = DateTimeOffset.Now.ToUnixTimeSeconds();
            
            // Keeps entries running now (bounds inclusive) or starting later, ordered by start.
            // Example: with now = 1000, entries 900–1100 and 1200–1300 are kept in that order, and
            // 700–800 is dropped.
            var upcomingEpgs = result.epg_listings
                .Where(e => (now >= e.start_timestamp && now <= e.stop_timestamp) || e.start_timestamp > now)
                .OrderBy(e => e.start_timestamp)
                .ToList();

            Debug.Log("Get EPG Response Success: " + upcomingEpgs.Count().ToString());
            // With no current or later entry, the EPG block is hidden and the no-EPG notice shown.
            if (upcomingEpgs.Count() == 0)
            {
                screenManager.IsLoaderActive(false);
                epgDetailObj.SetActive(false);
                noEpgFoundObj.SetActive(true);
                return;
            }

            var startTimestamp = upcomingEpgs[0].start_timestamp;
            var stopTimestamp = upcomingEpgs[0].stop_timestamp;
            // Titles and descriptions arrive Base64-encoded and are decoded as UTF-8. The current
            // title also goes to the channel's program line.
            chProName.text = nowProName.text = Encoding.UTF8.GetString(Convert.FromBase64String(upcomingEpgs[0].title));
            nowProDuration.text = $"{GetFormattedTime(upcomingEpgs[0].start_timestamp)} - {GetFormattedTime(upcomingEpgs[0].stop_timestamp)}";
            var description = Encoding.UTF8.GetString(Convert.FromBase64String(upcomingEpgs[0].description));
            // Descriptions longer than 300 characters are cut to their first 300.
            if (description.Length > 300)
            {
                description = description.Substring(0, 300);
            }

            nowProPlot.text = description;

            // Stored as UTC because UpdateEpgTime compares them with DateTime.UtcNow. startTimer
            // is set only after both bounds, turning the progress bar back on.
            startTime = DateTimeOffset.FromUnixTimeSeconds(startTimestamp).UtcDateTime;
            stopTime = DateTimeOffset.FromUnixTimeSeconds(stopTimestamp).UtcDateTime;
            startTimer = true;

            // The second entry, if present, is shown as the next program. Otherwise the next
            // fields are blanked so the previous channel's values do not remain.
            if (upcomingEpgs.Count() > 1)
            {
                nextProName.text = Encoding.UTF8.GetString(Convert.FromBase64String(upcomingEpgs[1].title));
                nextProDuration.text = $"{GetFormattedTime(upcomingEpgs[1].start_timestamp)} - {GetFormattedTime(upcomingEpgs[1].stop_timestamp)}";
            }
            else
            {
                nextProName.text = nextProDuration.text = "";
            }

            // The EPG layout is rebuilt before it is shown so its text blocks size to the new
            // content.
            screenManager.SetContent_ForceRebuild(epgDetailObj.GetComponent<RectTransform>());
            
            epgDetailObj.SetActive(true);
            noEpgFoundObj.SetActive(false);
            screenManager.IsLoaderActive(false);
        }
    }

    /// <summary>
    /// Formats a Unix time in local time with "hh:mm", a 12-hour clock without AM/PM, so a program
    /// at 15:30 local shows as "03:30".
    /// </summary>
    private static string GetFormattedTime(long unixTimestamp)
    {
        DateTime time = ConvertUnixTimestamp(unixTimestamp);
        return time.ToString("hh:mm");
    }

    /// <summary>
    /// Unix seconds are turned into UTC and then into the device's local time zone.
    /// </summary>
    private static DateTime ConvertUnixTimestamp(long unixTimestamp)
    {
        DateTime convertedTime = DateTimeOffset.FromUnixTimeSeconds(unixTimestamp).UtcDateTime;
        return convertedTime.ToLocalTime();
    }

    /// <summary>
    /// startTimer gates UpdateEpgTime; startTime and stopTime bound the current program in UTC.
    /// </summary>
    private bool startTimer;
    private DateTime startTime, stopTime;

    /// <summary>
    /// Moves the progress bar and the remaining-minutes label for the current program, and requests
    /// fresh EPG once the program ends.
    /// </summary>
    private void UpdateEpgTime()
    {
        if (startTimer && screenManager.detailScreen.activeInHierarchy)
        {
            DateTime now = DateTime.UtcNow;

            // When the program ends, the bar is filled and a new EPG request is sent. The timer
            // stays off until that request's success callback sets it again, so one ended program
            // sends a single request.
            if (now >= stopTime)
            {
                Debug.Log("Next Program Start");
                nowProSeek.value = nowProSeek.maxValue;
                GetEPGDetail(openLiveContent.stream_id);
                startTimer = false;
                return;
            }

            if (now < startTime)
            {
                nowProSeek.value = 0;
                return;
            }

            // Progress is the elapsed fraction of the program. Example: for 10:00–11:00 at 10:15,
            // 900 / 3600 = 0.25, and 45 minutes left shows "~45 min".
            double elapsed = (now - startTime).TotalSeconds;
            float progress = (float)elapsed / (float)(stopTime - startTime).TotalSeconds;
            nowProSeek.value = progress;
            
            float minutesLeft = (float)(stopTime - now).TotalMinutes;
            // Partial minutes round up, so 44.2 minutes left reads "~45 min".
            chRemainingTime.text = $"~{Mathf.CeilToInt(minutesLeft)} min";
        }
    }
    
    /// <summary>
    /// The unmute image's enabled flag doubles as the mute state: shown means sound on. Toggling
    /// sets the player volume to 0 or 100 to match, and OnLiveMediaButtonClick reads the same flag
    /// for the next channel.
    /// </summary>
    public void Button_Mute_Unmute_Live()
    {
        if (unMuteImageLive.enabled)
        {
            unMuteImageLive.enabled = false;
            livePlayer.mediaPlayer.SetVolume(0);
        }
        else
        {
            unMuteImageLive.enabled = true;
            livePlayer.mediaPlayer.SetVolume(100);
        }
    }

    /// <summary>
    /// Turns sound back on and shows the unmute image.
    /// </summary>
    public void ResetPlayerSound()
    {
        unMuteImageLive.enabled = true;
        livePlayer.mediaPlayer.SetVolume(100);
    }
    
    /// <summary>
    /// Hands the open channel and category to the full-screen player. The EPG timer stops, the
    /// small player is paused if playing and then stopped if not playing, and the detail panel and
    /// header are hidden.
    /// </summary>
    public void Button_FullScreen()
    {
        startTimer = false;
        if (livePlayer.mediaPlayer != null && livePlayer.IsPlaying)
        {
            livePlayer.Pause();
        }
        if (livePlayer.mediaPlayer != null && !livePlayer.IsPlaying)
        {
            livePlayer.Stop();
        }
        
        liveDetailObject.SetActive(false);
        headerObject.SetActive(false);
        
        fsLiveTvPlayer.gameObject.SetActive(true);

        // The category id is passed before SetFullScreenPlayer runs, so the full-screen player has
        // it when it sets up.
        fsLiveTvPlayer.openCategoryOnFS = openCategoryOnDetail;
        fsLiveTvPlayer.SetFullScreenPlayer(openLiveContent);
    }

    /// <summary>
    /// Runs from the back prompt while full screen is open. It clears previousLive so the channel
    /// last chosen in full screen reloads here, even if it is the one open before. It also restores
    /// that player's category in the content list.
    /// </summary>
    private void BackFromFullScreen()
    {
        Debug.Log("Back From LiveTv Full Screen");
        previousLive = null;
        fsLiveTvPlayer.BackFromFullScreen();
        fsLiveTvPlayer.gameObject.SetActive(false);
        
        liveDetailObject.SetActive(true);
        headerObject.SetActive(true);
        
        SetContentBtnScroll(fsLiveTvPlayer.openCategoryOnFS);
        OnLiveMediaButtonClick(fsLiveTvPlayer.openLiveContentForFSPlayer);
        
        contentBtnScroll.scroller.RefreshActiveCellViews();
    }

    /// <summary>
    /// Toggles the open channel's favorite. The callback reports "added", "removed" or a string
    /// starting with "error". unfav is the image to flip; it shows when the item is not a favorite.
    /// </summary>
    public void Button_FavOnLiveTv(Image unfav)
    {
        FavHisManager.Instance.ToggleFavorite("livetv", openLiveContent.stream_id, result =>
        {
            if (result == "added")
            {
                unfav.enabled = false;
                // Visible rows are redrawn after the change without moving the scroll position.
                contentBtnScroll.scroller.RefreshActiveCellViews();
                screenManager.ShowToast("Favorite Added", 2);
                Debug.Log("✅ Favorite added and refreshed.");
            }
            else if (result == "removed")
            {
                unfav.enabled = true;
                contentBtnScroll.scroller.RefreshActiveCellViews();
                screenManager.ShowToast("Favorite Removed", 2);
                Debug.Log("❌ Favorite removed and refreshed.");
            }
            else if (result.StartsWith("error"))
            {
                Debug.LogError(result);
            }
        });
    }
    
    #endregion

    #region MOVIE

    /// <summary>
    /// Same role as previousLive for movies; cleared when the info request fails and on return from
    /// full screen.
    /// </summary>
    private MovieContentDataClass previousMovie;
    /// <summary>
    /// Opens a movie. It resets the movie panel, sets the poster from cache or fetches it, then
    /// requests the movie info. Either callback of that request switches the loader off.
    /// </summary>
    public void OnMovieButtonClick(MovieContentDataClass movieContent)
    {
        if (previousMovie == movieContent)
        {
            return;
        }
        
        previousMovie = movieContent;
        isLive = isSeries = isCatchup = false;
        isMovies = true;
        
        screenManager.IsLoaderActive(true);
        liveDetailObject.SetActive(false);
        movieDetailObject.SetActive(true);
        seriesDetailObject.SetActive(false);
        catchUpDetailObject.SetActive(false);

        openMovieContent = movieContent;
        headerText.text = "Movies";
        movieName.text = "";
        movieRateingImage.fillAmount = 0;
        movieRateingText.text = "";
        movieType.text = "";
        movieDuration.text = "";
        moviePlot.text = "";
        movieImage.sprite = movieSH;
        unFavImageMovie.enabled = !FavHisManager.Instance.IsFavorite("movie", openMovieContent.stream_id);
        
        screenManager.SetActiveScreen(screenManager.detailScreen);
        
        movieName.text = openMovieContent.name; 
        // The rating row shows only for a positive rating.
        movieRateingImage.transform.parent.gameObject.SetActive(openMovieContent.rating_5based > 0);
        
        if (openMovieContent.iconsprite != null)
        {
            movieImage.sprite = openMovieContent.iconsprite;
        }
        else
        {
            movieImage.sprite = movieSH;
            var contentList = dataFetch.movieContents;
            var index = contentList.FindIndex(item => item.num == openMovieContent.num);
            // If no entry in movieContents has this num, the method returns here, before the info
            // request below.
            if(index < 0)
                return;
            var content = contentList[index];
            ImageCacheManager.Instance.GetImage(content.stream_icon, sprite =>
            {
                if (sprite != null)
                {
                    contentList[index].iconsprite = sprite;
                    if (openMovieContent.num != content.num) return; // another item is open meanwhile
                    movieImage.sprite = sprite;
                }
            });
        }
        
        var profileData = profileManager.openPlaylist;
        string apiEndPoint = "";

        // Type "4" playlists with an auth token use the token content endpoint; all others call
        // get_vod_info with credentials.
        if (profileData.type == "4" && !string.IsNullOrEmpty(profileData.auth_token))
        {
            apiEndPoint = $"{profileData.dns}/play/b2c/v1/content/vod/{openMovieContent.stream_id}?token={profileData.auth_token}";
        }
        else
        {
            apiEndPoint = $"{profileData.dns}/player_api.php?username={profileData.username}&password={profileData.password}&action=get_vod_info&vod_id={openMovieContent.stream_id}";
        }
        
        Debug.Log($"ApiCall: {MaskCredentials(apiEndPoint)}");
        GlobleManager.SendApiRequest(apiEndPoint, RequestType.GET, null, body: null, null, success =>
            {
                Debug.Log("Get Movie Info Response Successfully" + success);
                // The five-point rating is divided by 5 to give the fill amount. The rating comes
                // from the list item, not the info reply.
                movieRateingImage.fillAmount =  openMovieContent.rating_5based / 5;
                movieRateingText.text = openMovieContent.rating_5based.ToString();
                movieInfo = JsonUtility.FromJson<MovieInfoDataClass>(success);

                // Release date and genre are joined with " | ", skipping empty parts, so a movie
                // with only a genre shows just the genre.
                var list = new[] { movieInfo.info.releasedate, movieInfo.info.genre };
                movieType.text = string.Join(" | ", list.Where(s => !string.IsNullOrEmpty(s)));

                if (!string.IsNullOrEmpty(movieInfo.info.duration))
                {
                    // Duration text is parsed as a TimeSpan: "01:45:00" shows "01h 45m", and text
                    // that does not parse shows "00h 00m". An empty duration keeps the blank set
                    // above.
                    TimeSpan time = TimeSpan.TryParse(movieInfo.info.duration, out var parsed) ? parsed : TimeSpan.Zero;
                    movieDuration.text =  $"{time.Hours:D2}h {time.Minutes:D2}m";
                }

                moviePlot.text = movieInfo.info.plot;
                screenManager.IsLoaderActive(false);
            },
            error =>
            {
                // previousMovie and movieInfo are cleared so the same movie can be retried, and
                // the trailer button falls back to its toast.
                previousMovie = null;
                movieInfo = null;
                Debug.LogError(error);
                screenManager.IsLoaderActive(false);
                moviePlot.text = movieType.text = "";
            },
            true);
    }
    
    /// <summary>
    /// Opens the full-screen movie player with the open movie and the plot text now shown; does
    /// nothing outside movie mode.
    /// </summary>
    public void Button_Play()
    {
        if (isMovies)
        {
            Debug.Log("On Click Movie Play Button");
            movieDetailObject.SetActive(false);
            headerObject.SetActive(false);
        
            fsMoviePlayer.gameObject.SetActive(true);

            fsMoviePlayer.SetFullScreenMoviePlayer(openMovieContent, moviePlot.text);
        }
    }

    /// <summary>
    /// Opens the YouTube embed for the trailer id from the last info reply. If there is no reply or
    /// no id, a toast is shown instead.
    /// </summary>
    public void Button_PlayTrailer()
    {
        if (isMovies)
        {
            Debug.Log("On Click Movie Trailer Button");
            if (movieInfo != null && !string.IsNullOrEmpty(movieInfo.info.youtube_trailer))
            {
                Application.OpenURL($"https://www.youtube.com/embed/{movieInfo.info.youtube_trailer}?autoplay=1&fs=1");
            }
            else
            {
                screenManager.ShowToast("Trailer is not available", duration: 2);
            }
        }
    }

    public void Button_FavOnMovie(Image unfav)
    {
        FavHisManager.Instance.ToggleFavorite("movie", openMovieContent.stream_id, result =>
        {
            if (result == "added")
            {
                unfav.enabled = false;
                contentBtnScroll.scroller.RefreshActiveCellViews();
                screenManager.ShowToast("Favorite Added", 2);
                Debug.Log("✅ Favorite added and refreshed.");
            }
            else if (result == "removed")
            {
                unfav.enabled = true;
                contentBtnScroll.scroller.RefreshActiveCellViews();
                screenManager.ShowToast("Favorite Removed", 2);
                Debug.Log("❌ Favorite removed and refreshed.");
            }
            else if (result.StartsWith("error"))
            {
                Debug.LogError(result);
            }
        });
    }
    
    /// <summary>
    /// Shared by movies and catch-up, which both play in fsMoviePlayer. The active flag chooses
    /// which panel comes back, and that mode's previous… field is cleared so the same item can
    /// reopen.
    /// </summary>
    public void BackFromFSMoviePlayer()
    {
        Debug.Log("Back From Full Screen Movie Player");
        
        fsMoviePlayer.BackFromFSMoviePlayer();
        fsMoviePlayer.gameObject.SetActive(false);
        
        if (isMovies)
        {
            previousMovie = null;
            movieDetailObject.SetActive(true);
        }
        else if(isCatchup)
        {
            previousCatchUp = null;
            catchUpDetailObject.SetActive(true);
        }
        
        headerObject.SetActive(true);
    }
    
    #endregion
    
    #region SERIES

    /// <summary>
    /// One season: its number, taken from the reply's episode key, and the episodes listed under
    /// it, in reply order.
    /// </summary>
    [Serializable]
    public class AllSeasons
    {
        public int seasonNumber;
        public List<EpisodeDataClass> episodes = new List<EpisodeDataClass>();
    }
    
    private SeriesContentDataClass previousSeries;
    /// <summary>
    /// Opens a series. It resets the series panel with the season row hidden, sets the cover, and
    /// then fetches series info. PreseAllSeasonsData builds the seasons from the reply. The
    /// argument is dereferenced below, so a caller must pass an item.
    /// </summary>
    public void OnSeriesButtonClick(SeriesContentDataClass seriesContent = null)
    {
        if (seriesContent == previousSeries)
        {
            return;
        }
        
        previousSeries = seriesContent;
        // The season row stays invisible (alpha 0) until PreseAllSeasonsData has rebuilt its
        // buttons.
        seasonsCanvasGroup.alpha = 0;
        isLive = isMovies = isCatchup = false;
        isSeries = true;
        
        screenManager.IsLoaderActive(true);
        liveDetailObject.SetActive(false);
        movieDetailObject.SetActive(false);
        seriesDetailObject.SetActive(true);
        catchUpDetailObject.SetActive(false);

        openSeriesContent = seriesContent;
        headerText.text = "Series";
        seriesName.text = "";
        seriesRateingImage.fillAmount = 0;
        seriesRateingText.text = "";
        unFavImageSeries.enabled = !FavHisManager.Instance.IsFavorite("series", openSeriesContent.series_id);
        seriesType.text = "";
        seasonCount.text = "";
        seriesPlot.text = "";
        seriesImage.sprite = seriesSH;
        
        screenManager.SetActiveScreen(screenManager.detailScreen);
        
        seriesName.text = openSeriesContent.name;
        seriesRateingImage.transform.parent.gameObject.SetActive(openSeriesContent.rating_5based > 0);
        // The rating text hides along with the rating image when the rating is not positive.
        seriesRateingText.gameObject.SetActive(openSeriesContent.rating_5based > 0);
        
        if (openSeriesContent.iconsprite != null)
        {
            seriesImage.sprite = openSeriesContent.iconsprite;
        }
        else
        {
            seriesImage.sprite = seriesSH;
            var contentList = dataFetch.seriesContents;
            var index = contentList.FindIndex(item => item.num == openSeriesContent.num);
            // If no entry in seriesContents has this num, the method returns here, before the info
            // request below.
            if(index < 0)
                return;
            var content = contentList[index];
            // Series take their image from the cover field rather than stream_icon.
            ImageCacheManager.Instance.GetImage(content.cover, sprite =>
            {
                if (sprite != null)
                {
                    contentList[index].iconsprite = sprite;
                    if (openSeriesContent.num != content.num) return; // another item is open meanwhile
                    seriesImage.sprite = sprite;
                }
            });
        }
        
        var profileData = profileManager.openPlaylist;
        string apiEndPoint = "";

        if (profileData.type == "4" && !string.IsNullOrEmpty(profileData.auth_token))
        {
            apiEndPoint = $"{profileData.dns}/play/b2c/v1/content/series/{openSeriesContent.series_id}?token={profileData.auth_token}";
        }
        else
        {
            apiEndPoint = $"{profileData.dns}/player_api.php?username={profileData.username}&password={profileData.password}&action=get_series_info&series_id={openSeriesContent.series_id}";
        }
        
        Debug.Log($"ApiCall: {MaskCredentials(apiEndPoint)}");
        GlobleManager.SendApiRequest(apiEndPoint, RequestType.GET, null, body: null, null,  
            success =>
            {
                Debug.Log("Get series Info Response Successfully");
                // Season buttons, rating, plot and switching the loader off are all handled in
                // PreseAllSeasonsData.
                PreseAllSeasonsData(success);
            },
            error =>
            {
                Debug.LogError(error);
                // Clearing previousSeries lets a click on the same series retry; seriesInfo is
                // nulled so the trailer button shows its toast.
                previousSeries = null;
                seriesInfo = null;
                screenManager.IsLoaderActive(false);
                seriesPlot.text = seriesType.text = "";
            },
            true);
    }
    
    /// <summary>
    /// Builds allSeasonsList from the reply, fills rating, type and plot from the list item, and
    /// rebuilds the season buttons. The reply is parsed twice: into RootData for the trailer id,
    /// and as a JObject walked field by field for the episodes.
    /// </summary>
    private void PreseAllSeasonsData(string response)
    {
        seriesInfo = JsonConvert.DeserializeObject<RootData>(response);
        // The trailer button shows only when the reply carries a trailer id.
        playSeriesTrailer.SetActive(seriesInfo != null && !string.IsNullOrEmpty(seriesInfo.info.youtube_trailer));
        allSeasonsList.Clear();
        var json = JObject.Parse(response);
        // Each child of "episodes" is one season keyed by its number, and its value is a list of
        // episode objects.
        foreach (var seasonObj in json["episodes"]) 
        {
            // The season number comes from the token path: key "2" gives path "episodes.2", whose
            // second segment parses to 2. A key that is not an integer makes int.Parse throw.
            var seasonNumber = int.Parse(seasonObj.Path.Split('.')[1]);
            var allSeason = new AllSeasons()
            {
                seasonNumber = seasonNumber
            };
            // seasonObj.First is the property's value, so this walks that season's episodes.
            foreach (var episodeObj in seasonObj.First) 
            {
                // Every field is read with null-conditional access, so a missing field becomes
                // null for text or 0 for numbers instead of throwing.
                var episode = new EpisodeDataClass()
                {
                    id = episodeObj["id"]?.ToString(),
                    episode_num = episodeObj["episode_num"]?.Value<int>() ?? 0,
                    title = episodeObj["title"]?.ToString(),
                    container_extension = episodeObj["container_extension"]?.ToString(),
                    added = episodeObj["added"]?.ToString(),
                    info = new EpisodeInfo
                    {
                        movie_image = episodeObj["info"]?["movie_image"]?.ToString(),
                        releaseDate = episodeObj["info"]?["releaseDate"]?.ToString(),
                        youtube_trailer = episodeObj["info"]?["youtube_trailer"]?.ToString(),
                        plot = episodeObj["info"]?["plot"]?.ToString(),
                        cast = episodeObj["info"]?["cast"]?.ToString(),
                        rating = episodeObj["info"]?["rating"]?.Value<int>() ?? 0,
                        rating_5based = episodeObj["info"]?["rating_5based"]?.Value<float>() ?? 0,
                        director = episodeObj["info"]?["director"]?.ToString(),
                        duration_secs = episodeObj["info"]?["duration_secs"]?.Value<int>() ?? 0,
                        duration = episodeObj["info"]?["duration"]?.ToString(),
                    },
                    links = new LinksClass()
                    {
                        mkv = episodeObj["links"]?["mkv"]?.ToString(),
                        m3u8 = episodeObj["links"]?["m3u8"]?.ToString(),
                        ts = episodeObj["links"]?["ts"]?.ToString(),
                        mp4 = episodeObj["links"]?["mp4"]?.ToString(),
                        avi = episodeObj["links"]?["avi"]?.ToString(),
                        divx = episodeObj["links"]?["divx"]?.ToString()
                    },
                    season = episodeObj["season"]?.Value<int>() ?? 0,
                    custom_sid = episodeObj["custom_sid"]?.ToString(),
                    direct_source = episodeObj["direct_source"]?.ToString()
                };
                allSeason.episodes.Add(episode);
            }
            allSeasonsList.Add(allSeason);
        }

        seriesRateingImage.fillAmount =  openSeriesContent.rating_5based / 5;
        seriesRateingText.text = openSeriesContent.rating_5based.ToString();
        // The type line joins the list item's release date and genre with " | " even when one of
        // them is empty.
        seriesType.text = openSeriesContent.releaseDate + " | " + openSeriesContent.genre;
        // The label always uses the singular, so three seasons read "3 season".
        seasonCount.text = $"{allSeasonsList.Count} season";
        seriesPlot.text = openSeriesContent.plot ?? "";

        // All pooled buttons, hidden ones included, are reset to the idle color before reuse.
        foreach (var btn in createdSeasonBtnPool)
        {
            btn.GetComponent<Image>().color = screenManager.theme2Color;
        }
        for (var i = 0; i < allSeasonsList.Count; i++)
        {
            var episodeList = allSeasonsList[i].episodes;
            Button seasonBtn;
            if (i >= createdSeasonBtnPool.Count)
            {
                seasonBtn = Instantiate(seasonBtnPrefab, seasonBtnRect).GetComponent<Button>();
                createdSeasonBtnPool.Add(seasonBtn);
            }
            seasonBtn = createdSeasonBtnPool[i];
            // Pooled buttons still carry the previous series' handler; removing it keeps one click
            // from loading two episode lists.
            seasonBtn.onClick.RemoveAllListeners();
            seasonBtn.GetComponentInChildren<TMP_Text>().text = $"Season {allSeasonsList[i].seasonNumber}";
            seasonBtn.GetComponentInChildren<TMP_Text>().color = new Color32(255, 255, 255, 150);
            seasonBtn.gameObject.SetActive(true);
            
            // episodeList and seasonBtn are declared inside the loop, so each handler captures its
            // own season rather than the last one.
            seasonBtn.onClick.AddListener(() =>
            {
                // Dims every button and its text, then highlights the clicked one with theme3Color
                // and full-opacity text.
                foreach (var btn in createdSeasonBtnPool)
                {
                    btn.GetComponent<Image>().color = screenManager.theme2Color;
                    btn.GetComponentInChildren<TMP_Text>().color = new Color32(255, 255, 255, 150);
                }
                seasonBtn.GetComponent<Image>().color = screenManager.theme3Color;
                seasonBtn.GetComponentInChildren<TMP_Text>().color = new Color32(255, 255, 255, 255);
                OnClickSeasonBtn(episodeList);
            });
        }
        // Surplus buttons are hidden but kept in the pool for a later series with more seasons.
        for (var i = allSeasonsList.Count; i < createdSeasonBtnPool.Count; i++)
        {
            createdSeasonBtnPool[i].gameObject.SetActive(false);
        }
        
        screenManager.SetContent_ForceRebuild(seasonBtnRect);
        // Invoking the first button highlights it and loads its episodes. A series with no seasons
        // gets an empty episode list, so the last series' episodes are not left showing.
        if (allSeasonsList.Count > 0)
        {
            createdSeasonBtnPool[0].onClick.Invoke(); // default First season active
        }
        else
        {
            OnClickSeasonBtn(new List<EpisodeDataClass>());
        }
        
        seasonsCanvasGroup.alpha = 1;
        screenManager.IsLoaderActive(false);
    }

    /// <summary>
    /// Hands the season's episodes to the episode scroller and reloads from the top.
    /// </summary>
    private void OnClickSeasonBtn(List<EpisodeDataClass> episodeList)
    {
        episodeBtnController.allEpisodes = episodeList;
        episodeBtnController.scroller.ReloadData(0);
    }

    /// <summary>
    /// Opens the full-screen series player at episodeIndex within episodes; ignored outside series
    /// mode or for an empty list.
    /// </summary>
    public void Button_PlaySeries(List<EpisodeDataClass> episodes, int episodeIndex)
    {
        if (isSeries)
        {
            if (episodes.Count > 0)
            {
                Debug.Log("On Click Series Play");
                seriesDetailObject.SetActive(false);
                headerObject.SetActive(false);
            
                fsSeriesPlayer.gameObject.SetActive(true);

                fsSeriesPlayer.SetFullScreenSeriesPlayer(episodes, episodeIndex);
            }
        }
    }

    public void Button_PlaySeriesTrailer()
    {
        if (isSeries)
        {
            Debug.Log("On Click Series Trailer Button");
            if (seriesInfo != null && !string.IsNullOrEmpty(seriesInfo.info.youtube_trailer))
            {
                Application.OpenURL($"https://www.youtube.com/embed/{seriesInfo.info.youtube_trailer}?autoplay=1&fs=1");
            }
            else
            {
                screenManager.ShowToast("Trailer is not available", duration: 2);
            }
        }
    }

    public void Button_FavOnSeries(Image unfav)
    {
        FavHisManager.Instance.ToggleFavorite("series", openSeriesContent.series_id, result =>
        {
            if (result == "added")
            {
                unfav.enabled = false;
                contentBtnScroll.scroller.RefreshActiveCellViews();
                screenManager.ShowToast("Favorite Added", 2);
                Debug.Log("✅ Favorite added and refreshed.");
            }
            else if (result == "removed")
            {
                unfav.enabled = true;
                contentBtnScroll.scroller.RefreshActiveCellViews();
                screenManager.ShowToast("Favorite Removed", 2);
                Debug.Log("❌ Favorite removed and refreshed.");
            }
            else if (result.StartsWith("error"))
            {
                Debug.LogError(result);
            }
        });
    }

    /// <summary>
    /// Restores the series panel and clears previousSeries so clicking the same series reloads it.
    /// </summary>
    public void BackFromFSSeriesPlayer()
    {
        Debug.Log("Back From Full Screen Series Player");
        
        fsSeriesPlayer.BackFromFSSeriesPlayer();
        fsSeriesPlayer.gameObject.SetActive(false);

        previousSeries = null;
        seriesDetailObject.SetActive(true);
        headerObject.SetActive(true);
    }
    
    #endregion

    #region Catchup

    /// <summary>
    /// Same role as previousLive for catch-up channels.
    /// </summary>
    private LiveContentDataClass previousCatchUp;
    /// <summary>
    /// Opens a catch-up channel by showing its panel and requesting the channel's full EPG table.
    /// The coroutine OnSuccess groups archived programs by day and builds the date buttons. The
    /// loader is switched off there or in the error callback.
    /// </summary>
    public void OnCatchUpButtonClick(LiveContentDataClass catchUpContent)
    {
        if (previousCatchUp == catchUpContent)
        {
            return;
        }
        
        previousCatchUp = catchUpContent;
        isCatchup = true;
        isLive = isMovies = isSeries = false;
        
        screenManager.IsLoaderActive(true);
        liveDetailObject.SetActive(false);
        movieDetailObject.SetActive(false);
        seriesDetailObject.SetActive(false);
        catchUpDetailObject.SetActive(true);

        openCatchUpContent = catchUpContent;
        headerText.text = "Catch Up";
        
        screenManager.SetActiveScreen(screenManager.detailScreen);
        
        var profileData = profileManager.openPlaylist;
        string apiEndPoint = "";

        // Type "4" playlists with an auth token use the token EPG endpoint; others call
        // get_simple_data_table with credentials.
        if (profileData.type == "4" && !string.IsNullOrEmpty(profileData.auth_token))
        {
            apiEndPoint = $"{profileData.dns}/play/b2c/v1/epg/{openCatchUpContent.stream_id}?token={profileData.auth_token}";
        }
        else
        {
            apiEndPoint = $"{profileData.dns}/player_api.php?username={profileData.username}&password={profileData.password}&action=get_simple_data_table&stream_id={openCatchUpContent.stream_id}";
        }
        
        Debug.Log($"ApiCall: {MaskCredentials(apiEndPoint)}");
        GlobleManager.SendApiRequest(apiEndPoint, RequestType.GET, null, body: null, null,  
            success =>
            {
                Debug.Log("Get Epg Response Successfully");
                // Runs as a coroutine so the button building can wait without blocking the frame.
                StartCoroutine(OnSuccess(success));
            },
            error =>
            {
                // Clearing previousCatchUp lets a click on the same channel retry.
                previousCatchUp = null;
                screenManager.IsLoaderActive(false);
                Debug.LogError(error);
            }, false);
    }

    /// <summary>
    /// Keeps only listings with has_archive == 1 and groups them by day, newest first. After a
    /// one-second wait it rebuilds the pooled date buttons and opens the first, newest day. The
    /// loader stays on through the wait.
    /// </summary>
    IEnumerator OnSuccess(string response)
    {
        var catchUp = JsonUtility.FromJson<EpgResponse>(response);
        var archiveEpgs = catchUp.epg_listings.Where(epg => epg.has_archive == 1).ToList();
        groupedEpg = ConvertGroupedToList(GroupEpgByDate(archiveEpgs));

        yield return new WaitForSeconds(1);
        
        for (int i = 0; i < groupedEpg.Count; i++)
        {
            CatchUpDateBtn dateButton;
            if (i >= createdcatchUpDateBtnPool.Count)
            {
                dateButton = Instantiate(catchUpDateButtonPrefab, catchUpDateButtonScroll.content);
                createdcatchUpDateBtnPool.Add(dateButton);
            }
            dateButton = createdcatchUpDateBtnPool[i];
            // The date text sits on a TMP_Text on the button object itself, which
            // CatchupDateButtonClick also recolors.
            dateButton.GetComponent<TMP_Text>().text = groupedEpg[i].date;
            dateButton.gameObject.SetActive(true);
        }
        for (int i = groupedEpg.Count; i < createdcatchUpDateBtnPool.Count; i++)
        {
            createdcatchUpDateBtnPool[i].gameObject.SetActive(false);
        }
        screenManager.SetContent_ForceRebuild(catchUpDateButtonScroll.content);
        // With no archived programs, the program list is emptied so the previous channel's entries
        // are not shown.
        if (groupedEpg.Count > 0)
        {
            CatchupDateButtonClick(0);
        }
        else
        {
            catchUpDetailScroll.currentDateEpgs = new List<EpgDataClass>();
            catchUpDetailScroll.scroller.ReloadData(0);
        }
        screenManager.IsLoaderActive(false);
    }

    /// <summary>
    /// One day of archived programs: its "dd-MM-yyyy" label and its programs, newest first.
    /// </summary>
    [Serializable]
    private class EpgGroup
    {
        public string date;
        public List<EpgDataClass> epgs = new List<EpgDataClass>();
    }

    /// <summary>
    /// Orders days newest first by parsing each key as "dd-MM-yyyy". The "Unknown" key fails to
    /// parse, counts as DateTime.MinValue and so comes last.
    /// </summary>
    private List<EpgGroup> ConvertGroupedToList(Dictionary<string, List<EpgDataClass>> groupedEpgs)
    {
        return groupedEpgs
            .OrderByDescending(kvp => DateTime.TryParseExact(kvp.Key, "dd-MM-yyyy", null, System.Globalization.DateTimeStyles.None, out var parsedDate) ? parsedDate : DateTime.MinValue)
            .Select(kvp => new EpgGroup
            {
                date = kvp.Key,
                epgs = kvp.Value
            })
            .ToList();
    }
    
    /// <summary>
    /// Groups programs under a day label. The day comes from TryParseUnix on start_timestamp, or
    /// else from the start string converted to local time; a program with neither goes under
    /// "Unknown". Inside each day, programs are sorted newest first by the same time, with
    /// unparsable ones last.
    /// </summary>
    private Dictionary<string, List<EpgDataClass>> GroupEpgByDate(List<EpgDataClass> archiveEpgs)
    {
        return archiveEpgs
            .GroupBy(epg =>
            {
                if (global::Extensions.TryParseUnix(epg, epg.start_timestamp.ToString(), out var dt))
                    return dt.Date.ToString("dd-MM-yyyy");
                else if (DateTime.TryParse(epg.start, out var altDt))
                    return altDt.ToLocalTime().Date.ToString("dd-MM-yyyy");
                return "Unknown";
            })
            .ToDictionary(
                g => g.Key,
                g => g.OrderByDescending(epg =>
                {
                    if (global::Extensions.TryParseUnix(epg, epg.start_timestamp.ToString(), out var dt))
                        return dt;
                    else if (DateTime.TryParse(epg.start, out var altDt))
                        return altDt.ToLocalTime();
                    return DateTime.MinValue;
                }).ToList()
            );
    }

    /// <summary>
    /// Selects a day: its button shows at full opacity and the others at alpha 150, and its
    /// programs go to the program scroller. dateIndex must be below groupedEpg.Count.
    /// </summary>
    public void CatchupDateButtonClick(int dateIndex)
    {
        Debug.Log($"CatchUp {groupedEpg[dateIndex].date} Date Button Click");
        for (var i = 0; i < createdcatchUpDateBtnPool.Count; i++)
        {
            createdcatchUpDateBtnPool[i].gameObject.GetComponent<TMP_Text>().color = i == dateIndex ? new Color32(255, 255, 255, 255) : new Color32(255, 255, 255, 150);
        }
        catchUpDetailScroll.currentDateEpgs = groupedEpg[dateIndex].epgs;
        catchUpDetailScroll.scroller.ReloadData(0);
    }

    /// <summary>
    /// Plays an archived program in the movie full-screen player with the channel's stream_id; only
    /// in catch-up mode.
    /// </summary>
    public void OnClickCatchUpDetail(EpgDataClass epg)
    {
        if (isCatchup)
        {
            catchUpDetailObject.SetActive(false);
            headerObject.SetActive(false);
        
            fsMoviePlayer.gameObject.SetActive(true);

            fsMoviePlayer.SetFullScreencatchUpPlayer(epg, openCatchUpContent.stream_id);
        }
    }
    
    #endregion
    
    #region COMMON

    /// <summary>
    /// Replaces every occurrence of the open playlist's password and auth token with "***" for log
    /// output. Empty values are skipped because string.Replace throws on an empty search string.
    /// </summary>
    private string MaskCredentials(string url)
    {
        if (string.IsNullOrEmpty(url))
            return url;
        var profileData = profileManager.openPlaylist;
        if (!string.IsNullOrEmpty(profileData.password))
            url = url.Replace(profileData.password, "***");
        if (!string.IsNullOrEmpty(profileData.auth_token))
            url = url.Replace(profileData.auth_token, "***");
        return url;
    }

    /// <summary>
    /// Handles the back action while the detail screen is showing and the announcement screen is
    /// not. In each mode, an open full-screen player gets an exit-player prompt that returns to the
    /// panel. With no full-screen player open, the prompt leaves the detail screen.
    /// </summary>
    public void CheckBackCall()
    {
        if (screenManager.detailScreen.activeInHierarchy && !screenManager.announcementScreen.activeInHierarchy)
        {
            if (isLive)
            {
                if (!fsLiveTvPlayer.gameObject.activeInHierarchy)
                {
                    screenManager.ShowExitPopup(profileManager.openPlaylist.type != "2" ? "LIVE TV" : "M3U PLAYLIST", 
                        profileManager.openPlaylist.type != "2" ? "Are you sure want to exit Live TV?" : "Are you sure want to exit M3U Playlist?", "Exit", "Cancel", 
                        () =>
                        {
                            // For type "2" playlists, confirming quits the application instead of
                            // returning to the dashboard.
                            if (profileManager.openPlaylist.type != "2")
                            {
                                BackFromDetailSceen();
                            }
                            else
                            {
                                Application.Quit();
                            }
                        });
                } 
                else if(fsLiveTvPlayer.gameObject.activeInHierarchy)
                {
                    screenManager.ShowExitPopup("EXIT", "Are you sure want to exit this player?", "Exit", "Cancel", () =>
                        {
                            BackFromFullScreen();
                        });
                }
            }
            else if (isMovies)
            {
                if (!fsMoviePlayer.gameObject.activeInHierarchy)
                {
                    screenManager.ShowExitPopup("MOVIE", "Are you sure want to exit Movies?", "Exit", "Cancel", 
                        () =>
                        {
                            BackFromDetailSceen();
                        });
                } 
                else if(fsMoviePlayer.gameObject.activeInHierarchy)
                {
                    screenManager.ShowExitPopup("EXIT", "Are you sure want to exit this player?", "Exit", "Cancel", () =>
                    {
                        BackFromFSMoviePlayer();
                    });
                }
            }
            else if (isSeries)
            {
                if (!fsSeriesPlayer.gameObject.activeInHierarchy)
                {
                    screenManager.ShowExitPopup("SERIES", "Are you sure want to exit Series?", "Exit", "Cancel", 
                        () =>
                        {
                            BackFromDetailSceen();
                        });
                } 
                else if(fsSeriesPlayer.gameObject.activeInHierarchy)
                {
                    screenManager.ShowExitPopup("EXIT", "Are you sure want to exit this player?", "Exit", "Cancel", () =>
                    {
                        BackFromFSSeriesPlayer();
                    });
                }
            }
            else if (isCatchup)
            {
                // Catch-up plays in fsMoviePlayer, so that player's visibility decides which
                // prompt is shown.
                if (!fsMoviePlayer.gameObject.activeInHierarchy)
                {
                    screenManager.ShowExitPopup("CATCH UP", "Are you sure want to exit CatchUp?", "Exit", "Cancel", 
                        () =>
                        {
                            BackFromDetailSceen();
                        });
                } 
                else if(fsMoviePlayer.gameObject.activeInHierarchy)
                {
                    screenManager.ShowExitPopup("EXIT", "Are you sure want to exit this player?", "Exit", "Cancel", () =>
                    {
                        BackFromFSMoviePlayer();
                    });
                }
            }
        }
    }
    
    /// <summary>
    /// Leaves the detail screen: it stops the EPG timer and a playing live stream, and clears every
    /// previous… field so any item loads fresh next time. With switchPlaylist true, the dashboard
    /// navigation is skipped and only this state is reset.
    /// </summary>
    public void BackFromDetailSceen(bool switchPlaylist = false)
    {
        Debug.Log("Back From Detail Screen");
        headerText.text = "";
        startTimer = false;
        
        if (livePlayer.mediaPlayer != null && livePlayer.IsPlaying)
        {
            livePlayer.Stop();
        }
        
        previousLive = null;
        previousMovie = null;
        previousSeries = null;
        previousCatchUp = null;

        if (!switchPlaylist)
        {
            screenManager.SetActiveScreen(screenManager.deshBoardScreen);
            DeshBoardManager.Instance.RefreshScrollFroFav();

            // The dashboard's back player gets 1 after live, movie or catch-up, but not after
            // series. The flags are read here, which is why they are cleared only after this
            // block.
            if (isLive || isMovies || isCatchup)
            {
                DeshBoardManager.Instance.Pause_Play_BackPlayer(1);
            }
        }
        
        isLive = isMovies = isSeries = isCatchup = false;
    }

    /// <summary>
    /// 0 pauses a playing live stream. 1 resumes it only if VLC reports Paused, so a stopped or
    /// never-opened stream is left alone. Other values do nothing.
    /// </summary>
    public void Pause_Play_LivePlayer(int num)
    {
        if (num == 0 && livePlayer.mediaPlayer != null && livePlayer.IsPlaying)
        {
            livePlayer.Pause();
        }
        else if (num == 1 && livePlayer.mediaPlayer != null && livePlayer.mediaPlayer.State == VLCState.Paused)
        {
            livePlayer.Play();
        }
    }

    /// <summary>
    /// Records at the moment the app pauses whether the live stream was playing, so only a stream
    /// interrupted by the pause is resumed.
    /// </summary>
    private bool wasPlayingBeforePause;
    /// <summary>
    /// Unity calls this with true when the app loses focus to the background and with false when it
    /// comes back.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            wasPlayingBeforePause = livePlayer != null && livePlayer.IsPlaying;
            if (wasPlayingBeforePause)
            {
                livePlayer.Pause();
            }
        }
        else
        {
            if (wasPlayingBeforePause)
            {
                livePlayer.Play();
            }
        }
    }

    #endregion
}
