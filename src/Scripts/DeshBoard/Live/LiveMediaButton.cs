/*
 * Binds one live TV channel to a recycled scroller cell. SetLiveData stores the channel, writes
 * its number and name, sets the favourite marker and picks an icon. The icon is either the sprite
 * already cached on the data or a dimmed placeholder shown while ImageCacheManager fetches it. A
 * click hands the channel to DetailManager as catch-up or live, depending on tv_archive.
 * RefreshCellView rechecks only the favourite marker.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LiveMediaButton : EnhancedScrollerCellView
{
    #region Values

    private MyDisposableClass myDisposable;


    [SerializeField] private LiveContentDataClass liveContent;

    [Header("Components")]
    [SerializeField] private Button mediaButton;
    [SerializeField] private Image mediaButtonImage;
    [SerializeField] private TMP_Text mediaNameText;
    [SerializeField] private Sprite liveSplashHolder;


    [SerializeField] private GameObject favIcon;

    #endregion

    #region Awake_Start

    private void Awake()
    {
        myDisposable = new MyDisposableClass();
    }

    private void Start()
    {
        // The listener added here is removed again in OnDestroy.
        mediaButton.onClick.AddListener(OnButtonClick);
    }

    #endregion

    #region OnButtonClick

    private void OnButtonClick()
    {
        // tv_archive picks the path: 1 opens catch-up and 0 opens live playback. Any other value
        // makes the click do nothing.
        if (liveContent.tv_archive == 1)
        {
            Debug.Log("CatchUp Media Button CLick");

            DeshBoardManager.Instance.Pause_Play_BackPlayer(0);
            DetailManager.Instance.OnCatchUpButtonClick(liveContent);
            DetailManager.Instance.SetContentBtnScroll("-2");
            DetailManager.Instance.ScrollJump(liveContent.stream_id);
        }
        else if (liveContent.tv_archive == 0)
        {
            Debug.Log("Live Media Button CLick");

            DeshBoardManager.Instance.Pause_Play_BackPlayer(0);
            DetailManager.Instance.OnLiveMediaButtonClick(liveContent);
            DetailManager.Instance.SetContentBtnScroll("-2");
            DetailManager.Instance.ScrollJump(liveContent.stream_id);
        }
    }

    #endregion

    #region Settings

    public void SetLiveData(LiveContentDataClass data)
    {
        liveContent = data;
        // For example, num 12 with name News gives "12 | News".
        mediaNameText.text = string.Format("{0} | {1}", liveContent.num, liveContent.name);

        // The favourite lookup uses the "livetv" key with stream_id. RefreshCellView repeats it
        // with the same pair.
        favIcon.SetActive(FavHisManager.Instance.IsFavorite("livetv", liveContent.stream_id));
        SetImage();
    }

    private void SetImage()
    {

        if (liveContent.iconsprite != null)
        {
            mediaButtonImage.color = new Color32(255, 255, 255, 255);
            mediaButtonImage.sprite = liveContent.iconsprite;
            return;
        }
        else
        {
            // Alpha 100 of 255 shows the placeholder at about 40 percent opacity until a real icon
            // arrives. The callback below restores full opacity.
            mediaButtonImage.color = new Color32(255, 255, 255, 100);
            mediaButtonImage.sprite = liveSplashHolder;
        }

        List<LiveContentDataClass> contentList = DataFetchManager.Instance.liveContents;
        // Finds the first entry in the shared list with the same num. With no match the
        // placeholder stays and no image is requested.
        int indx = contentList.FindIndex(item => item.num == liveContent.num);
        if (indx < 0)
            return;

        LiveContentDataClass content = contentList[indx];

        ImageCacheManager.Instance.GetImage(content.stream_icon, (sprite) =>
        {
            if (sprite != null)
            {
                // Saving the sprite on the shared entry lets the early return above reuse it the
                // next time any cell binds this channel, even when this cell has moved on.
                contentList[indx].iconsprite = sprite;
                if (liveContent != content) return; // the cell was given another channel meanwhile
                mediaButtonImage.color = new Color32(255, 255, 255, 255);
                mediaButtonImage.sprite = sprite;
            }
        });

    }

    public override void RefreshCellView()
    {
        // Refreshes only the favourite marker, so a toggle shows without rebinding. Text and icon
        // keep what SetLiveData last set.
        favIcon.SetActive(FavHisManager.Instance.IsFavorite("livetv", liveContent.stream_id));
        base.RefreshCellView();
    }

    #endregion

    #region OnDestroy
    private void OnDestroy()
    {
        myDisposable?.Dispose();

        mediaButton?.onClick.RemoveListener(OnButtonClick);

        StopAllCoroutines();

        // References are cleared before the cell's own GameObject is destroyed.
        liveContent = null;

        mediaButtonImage.sprite = null;
        mediaNameText.text = "";

        Destroy(gameObject);
    }
    #endregion
}
