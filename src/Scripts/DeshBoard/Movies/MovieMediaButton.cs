/*
 * Binds one movie to a recycled scroller cell. SetMovieData stores it, sets the favourite marker
 * and shows the poster: either the sprite cached on the data or a placeholder while stream_icon is
 * fetched. The fetched sprite is saved on the matching entry of DataFetchManager.movieContents and
 * applied only if the cell still holds that movie. A click calls Pause_Play_BackPlayer(0) and then
 * opens the movie in DetailManager.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MovieMediaButton : EnhancedScrollerCellView
{
    #region Values

    private MyDisposableClass myDisposable;


    private MovieContentDataClass movieContent;

    [Header("Components")]
    [SerializeField] private Button mediaButton;
    [SerializeField] private Image mediaButtonImage;
    /// <summary>
    /// Unlike the live cell, this placeholder is drawn at the image's current color with no
    /// dimming.
    /// </summary>
    [SerializeField] private Sprite movieSplashHolder;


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
        Debug.Log("Movie Media Button CLick");
        DeshBoardManager.Instance.Pause_Play_BackPlayer(0);

        DetailManager.Instance.OnMovieButtonClick(movieContent);
        DetailManager.Instance.SetContentBtnScroll("-2");
        DetailManager.Instance.ScrollJump(movieContent.stream_id);
    }
    #endregion

    #region Settings

    public void SetMovieData(MovieContentDataClass data)
    {
        movieContent = data;
        // The favourite lookup uses the "movie" key with stream_id, the same pair RefreshCellView
        // checks.
        favIcon.SetActive(FavHisManager.Instance.IsFavorite("movie", movieContent.stream_id));

        SetImage();
    }
    private void SetImage()
    {

        if (movieContent.iconsprite != null)
        {
            mediaButtonImage.sprite = movieContent.iconsprite;
            return;
        }
        else { mediaButtonImage.sprite = movieSplashHolder; }

        List<MovieContentDataClass> contentList = DataFetchManager.Instance.movieContents;
        // Matches by num, and the first hit wins. With no match the placeholder stays and nothing
        // is fetched.
        int indx = contentList.FindIndex(item => item.num == movieContent.num);
        if (indx < 0)
            return;

        MovieContentDataClass content = contentList[indx];

        ImageCacheManager.Instance.GetImage(content.stream_icon, (sprite) =>
        {
            if (sprite != null)
            {
                // Cached on the shared entry so the next bind of this movie takes the early return
                // and skips the fetch.
                contentList[indx].iconsprite = sprite;
                if (movieContent != content) return; // the cell was given another movie meanwhile
                mediaButtonImage.sprite = sprite;
            }
        });

    }

    public override void RefreshCellView()
    {
        // Re-reads only the favourite state, so a toggle shows on visible cells without a rebind.
        favIcon.SetActive(FavHisManager.Instance.IsFavorite("movie", movieContent.stream_id));
        base.RefreshCellView();
    }

    #endregion

    #region OnDestroy
    private void OnDestroy()
    {
        myDisposable?.Dispose();

        mediaButton?.onClick.RemoveListener(OnButtonClick);

        StopAllCoroutines();

        movieContent = null;

        mediaButtonImage.sprite = null;

        Destroy(gameObject);
    }
    #endregion
}
