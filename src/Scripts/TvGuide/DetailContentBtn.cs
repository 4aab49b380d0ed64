/*
 * A recycled scroller cell in the detail screen's content list that can hold a live channel,
 * movie, series or catch-up channel. Which one is decided by DetailManager's isLive, isMovies,
 * isSeries and isCatchup flags, tested in that order, both when SetDetailContent fills the cell
 * and when RefreshCellView recolours it. The cell shows a favourite icon, a "num | name" label,
 * and theme3Color highlighting when its id matches the item DetailManager has open. A click opens
 * the item, or in the fullscreen live player switches channel, then refreshes the visible cells so
 * the highlight moves.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DetailContentBtn : EnhancedScrollerCellView
{
    #region Values

    private MyDisposableClass myDisposable;

    private LiveContentDataClass liveContent;
    private MovieContentDataClass movieContent;
    private SeriesContentDataClass seriesContent;
    /// <summary>
    /// Catch-up entries reuse the live channel data type and are looked up as "livetv" favourites.
    /// </summary>
    private LiveContentDataClass catchUpContent;

    [Header("Components")]
    [SerializeField] private Button contentButton;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private GameObject favIcon;

    /// <summary>
    /// Assigned only in SetDetailContent; OnButtonClick and RefreshCellView read it, so the cell
    /// must be filled before either runs.
    /// </summary>
    private DetailManager detail;
    #endregion

    #region Awake_Start

    private void Awake()
    {
        myDisposable = new MyDisposableClass();
    }

    private void Start()
    {
        contentButton.onClick.AddListener(OnButtonClick);
    }

    #endregion

    #region OnButtonClick

    private void OnButtonClick()
    {
        // The fullscreen check comes before the content-type flags and uses liveContent, which is
        // set only if isLive was true when the cell was filled.
        if (detail.fsLiveTvPlayer.gameObject.activeSelf)
        {
            Debug.Log("Update Full Screen Player for LiveTv");

            detail.fsLiveTvPlayer.SetFullScreenPlayer(liveContent);
            detail.fsLiveTvPlayer.contentBtnScroll.scroller.RefreshActiveCellViews();
            // Highlights this cell's own label directly after refreshing the fullscreen player's
            // list.
            nameText.color = ScreenManager.Instance.theme3Color;
        }
        else
        {
            if (detail.isLive)
            {
                Debug.Log("Live Detail Content Button Click");
                detail.OnLiveMediaButtonClick(liveContent);
            }
            else if (detail.isMovies)
            {
                Debug.Log("Movie Detail Content Button Click");
                detail.OnMovieButtonClick(movieContent);
            }
            else if (detail.isSeries)
            {
                Debug.Log("Series Detail Content Button Click");
                detail.OnSeriesButtonClick(seriesContent);
            }
            else if (detail.isCatchup)
            {
                Debug.Log("CatchUp Detail Content Button Click");
                detail.OnCatchUpButtonClick(catchUpContent);
            }

            // Refreshing after the open call lets each visible cell compare its id against the
            // newly opened item and update its highlight and favourite icon.
            detail.contentBtnScroll.scroller.RefreshActiveCellViews();
        }

    }

    #endregion

    #region Settings

    /// <summary>
    /// Only the argument matching the active flag is read; the others are ignored, and the fields
    /// for other types keep whatever a previous fill stored. Example: with isMovies true,
    /// SetDetailContent(mData: m) sets movieContent to m only.
    /// </summary>
    public void SetDetailContent(LiveContentDataClass lData = null, MovieContentDataClass mData = null, SeriesContentDataClass sData = null, LiveContentDataClass cData = null)
    {
        detail = DetailManager.Instance;

        if (detail.isLive)
        {
            liveContent = lData;
            favIcon.SetActive(FavHisManager.Instance.IsFavorite("livetv", liveContent.stream_id));

            if (detail.fsLiveTvPlayer.gameObject.activeSelf)
            {
                // In fullscreen the highlight follows the fullscreen player's open channel instead
                // of detail.openLiveContent; with stream 42 open there, only the cell for stream
                // 42 turns theme3Color and the rest stay white.
                nameText.color = liveContent.stream_id == detail.fsLiveTvPlayer.openLiveContentForFSPlayer.stream_id ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
            }
            else
            {
                nameText.color = liveContent.stream_id == detail.openLiveContent.stream_id ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
            }
            // Label example: num 7 and name "Sports" give "7 | Sports".
            nameText.text = string.Format("{0} | {1}", liveContent.num, liveContent.name);
        }
        else if (detail.isMovies)
        {
            movieContent = mData;
            favIcon.SetActive(FavHisManager.Instance.IsFavorite("movie", movieContent.stream_id));

            nameText.color = movieContent.stream_id == detail.openMovieContent.stream_id ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
            nameText.text = string.Format("{0} | {1}", movieContent.num, movieContent.name);
        }
        else if (detail.isSeries)
        {
            seriesContent = sData;
            // Series are matched and looked up as favourites by series_id, not stream_id.
            favIcon.SetActive(FavHisManager.Instance.IsFavorite("series", seriesContent.series_id));

            nameText.color = seriesContent.series_id == detail.openSeriesContent.series_id ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
            nameText.text = string.Format("{0} | {1}", seriesContent.num, seriesContent.name);
        }
        else if (detail.isCatchup)
        {
            catchUpContent = cData;

            favIcon.SetActive(FavHisManager.Instance.IsFavorite("livetv", catchUpContent.stream_id));


            nameText.color = catchUpContent.stream_id == detail.openCatchUpContent.stream_id ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
            nameText.text = string.Format("{0} | {1}", catchUpContent.num, catchUpContent.name);
        }
    }


    /// <summary>
    /// Called by RefreshActiveCellViews for each visible cell; it re-evaluates the favourite icon
    /// and highlight colour with the same flag order as SetDetailContent but leaves the label text
    /// unchanged.
    /// </summary>
    public override void RefreshCellView()
    {
        if (detail.isLive)
        {
            favIcon.SetActive(FavHisManager.Instance.IsFavorite("livetv", liveContent.stream_id));

            if (detail.fsLiveTvPlayer.gameObject.activeSelf)
            {
                nameText.color = liveContent.stream_id == detail.fsLiveTvPlayer.openLiveContentForFSPlayer.stream_id ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
            }
            else
                nameText.color = liveContent.stream_id == detail.openLiveContent.stream_id ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
        }
        else if (detail.isMovies)
        {
            favIcon.SetActive(FavHisManager.Instance.IsFavorite("movie", movieContent.stream_id));
            nameText.color = movieContent.stream_id == detail.openMovieContent.stream_id ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);

        }
        else if (detail.isSeries)
        {
            favIcon.SetActive(FavHisManager.Instance.IsFavorite("series", seriesContent.series_id));
            nameText.color = seriesContent.series_id == detail.openSeriesContent.series_id ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
        }
        else if (detail.isCatchup)
        {
            favIcon.SetActive(FavHisManager.Instance.IsFavorite("livetv", catchUpContent.stream_id));
            nameText.color = catchUpContent.stream_id == detail.openCatchUpContent.stream_id ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
        }

        base.RefreshCellView();
    }
    #endregion

    #region OnDestroy
    private void OnDestroy()
    {
        myDisposable?.Dispose();

        contentButton?.onClick.RemoveListener(OnButtonClick);

        StopAllCoroutines();

        liveContent = null;
        movieContent = null;
        seriesContent = null;
        catchUpContent = null;

        nameText.text = "";

        Destroy(gameObject);
    }
    #endregion
}
