/*
 * Binds one series to a recycled scroller cell. SetSeriesData stores it, sets the favourite marker
 * from series_id and shows the cover art: either the sprite cached on the data or a placeholder
 * while the cover URL is fetched. A fetched sprite is saved on the matching
 * DataFetchManager.seriesContents entry and shown only if the cell still holds that series. A
 * click opens the series in DetailManager and scrolls to series_id.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SeriesMediaButton : EnhancedScrollerCellView
{
    #region Values

    private MyDisposableClass myDisposable;

    private SeriesContentDataClass seriesContent;

    [Header("Components")]
    [SerializeField] private Button mediaButton;
    [SerializeField] private Image mediaButtonImage;
    [SerializeField] private Sprite seriesSplashHolder;

    [SerializeField] private GameObject favIcon;

    #endregion

    #region Awake_Start

    private void Awake()
    {
        myDisposable = new MyDisposableClass();
    }

    private void Start()
    {
        mediaButton.onClick.AddListener(OnButtonClick);
    }

    #endregion

    #region OnButtonClick

    private void OnButtonClick()
    {
        Debug.Log("Series Media Button CLick");
        DeshBoardManager.Instance.Pause_Play_BackPlayer(0);

        DetailManager.Instance.OnSeriesButtonClick(seriesContent);
        DetailManager.Instance.SetContentBtnScroll("-2");
        // Series are addressed by series_id, not stream_id, both for the scroll target and for the
        // "series" favourite key.
        DetailManager.Instance.ScrollJump(seriesContent.series_id);
    }
    #endregion

    #region Settings

    public void SetSeriesData(SeriesContentDataClass data)
    {
        seriesContent = data;
        favIcon.SetActive(FavHisManager.Instance.IsFavorite("series", seriesContent.series_id));
        SetImage();
    }

    private void SetImage()
    {

        if (seriesContent.iconsprite != null)
        {
            mediaButtonImage.sprite = seriesContent.iconsprite;
            return;
        }
        else { mediaButtonImage.sprite = seriesSplashHolder; }

        List<SeriesContentDataClass> contentList = DataFetchManager.Instance.seriesContents;
        // The lookup is by num with the first match winning. A miss leaves the placeholder and
        // requests nothing.
        int indx = contentList.FindIndex(item => item.num == seriesContent.num);
        if (indx < 0)
            return;

        SeriesContentDataClass content = contentList[indx];

        // The image source here is cover, where the movie and live cells use stream_icon.
        ImageCacheManager.Instance.GetImage(content.cover, (sprite) =>
        {
            if (sprite != null)
            {
                // Storing the sprite on the shared entry means later binds of this series take the
                // early return.
                contentList[indx].iconsprite = sprite;
                if (seriesContent != content) return; // the cell was given another series meanwhile
                mediaButtonImage.sprite = sprite;
            }
        });
    }

    public override void RefreshCellView()
    {
        // Only the favourite marker is refreshed; the cover keeps what SetSeriesData set.
        favIcon.SetActive(FavHisManager.Instance.IsFavorite("series", seriesContent.series_id));
        base.RefreshCellView();
    }

    #endregion

    #region OnDestroy
    private void OnDestroy()
    {
        myDisposable?.Dispose();

        mediaButton?.onClick.RemoveListener(OnButtonClick);

        StopAllCoroutines();

        seriesContent = null;
        mediaButtonImage.sprite = null;

        Destroy(gameObject);
    }
    #endregion
}
