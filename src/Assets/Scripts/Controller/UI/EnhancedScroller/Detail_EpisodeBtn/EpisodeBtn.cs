/*
 * Shows one episode as a recycled scroller cell: season, number and title as text, plus a
 * thumbnail scaled to cover a fixed box. The thumbnail is the sprite cached on the matching
 * DetailManager entry; otherwise a placeholder shows while ImageCacheManager loads it. A click
 * flattens every season's episodes into one list and passes it, with this episode's position, to
 * Button_PlaySeries.
 */
using EnhancedUI.EnhancedScroller;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EpisodeBtn : EnhancedScrollerCellView
{
    private MyDisposableClass myDisposable;


    private EpisodeDataClass episode;

    [Header("Components")]
    [SerializeField] private Button episodeButton;
    [SerializeField] private Image episodeImage;
    [SerializeField] private Sprite seriesSH;
    [SerializeField] private TMP_Text episodeNameText;

    private int seasonIndex;
    private int episodeIndex;

    private DetailManager detailManager;
    private void Awake()
    {
        myDisposable = new MyDisposableClass();
    }

    void Start()
    {
        episodeButton.onClick.AddListener(OnButtonClick);
    }

    /// <summary>
    /// detailManager is assigned only in SetDetail, so SetEpisodeDetail must have run before a
    /// click is handled.
    /// </summary>
    private void OnButtonClick()
    {
        Debug.Log("Episode Button Click");

        // Episodes are appended season by season in allSeasonsList order, e.g. with three episodes
        // in the first season, the second episode of the second season lands at index 4.
        var episodesList = new List<EpisodeDataClass>();

        for (int i = 0; i < detailManager.allSeasonsList.Count; i++)
        {
            var seasonEpisodes = detailManager.allSeasonsList[i].episodes;
            for (int j = 0; j < seasonEpisodes.Count; j++)
            {
                episodesList.Add(seasonEpisodes[j]);
            }
        }

        // Matches on season and episode number rather than by reference; FindIndex yields -1 when
        // nothing matches.
        var index = episodesList.FindIndex(e => e.season == episode.season && e.episode_num == episode.episode_num);

        detailManager.Button_PlaySeries(episodesList, index);
    }

    public void SetEpisodeDetail(EpisodeDataClass ep)
    {
        episode = ep;

        // Stopping first keeps a coroutine started for an earlier episode from finishing after
        // this one; the new coroutine runs synchronously up to its first yield.
        StopAllCoroutines();
        StartCoroutine(SetDetail(episode.season, episode.episode_num));
    }

    private IEnumerator SetDetail(int seasonNum, int episodeNum)
    {
        episodeNameText.text = string.Format("   S{0} E{1} {2}", episode.season, episode.episode_num, episode.title);

        detailManager = DetailManager.Instance;

        seasonIndex = detailManager.allSeasonsList.FindIndex(item => item.seasonNumber == seasonNum);

        episodeIndex = detailManager.allSeasonsList[seasonIndex].episodes.FindIndex(item => item.episode_num == episodeNum);

        var epData = detailManager.allSeasonsList[seasonIndex].episodes[episodeIndex];

        if (string.IsNullOrEmpty(epData.info.movie_image))
        {
            episodeImage.sprite = seriesSH;
            FitImageToFill();
            yield break;
        }
        else if (epData.epSprite != null)
        {
            episodeImage.sprite = epData.epSprite;
            FitImageToFill();
        }
        else if (epData.epSprite == null)
        {
            episodeImage.sprite = seriesSH;
            FitImageToFill();

            //Use The Url to Get Sprite
            ImageCacheManager.Instance.GetImage(epData.info.movie_image, (sprite) =>
            {
                if (sprite != null)
                {
                    // The sprite is kept on the stored entry even if the cell was reused, so the
                    // next cell showing this episode takes the cached branch.
                    epData.epSprite = sprite;
                    if (episode != epData) return; // the cell was given another episode meanwhile
                    episodeImage.sprite = sprite;
                    FitImageToFill();
                }
            });
        }

        yield return null;
    }

    /// <summary>
    /// Scales the sprite uniformly so it covers the 311 by 216 box and crops the overflow. For
    /// example, a 400 by 200 sprite has aspect 2, which is above 311/216 ≈ 1.44, so it is scaled by
    /// 216/200 = 1.08 to 432 by 216.
    /// </summary>
    public void FitImageToFill()
    {
        float spriteWidth = episodeImage.sprite.rect.width;
        float spriteHeight = episodeImage.sprite.rect.height;
        float spriteAspect = spriteWidth / spriteHeight;

        float targetWidth = 311f;
        float targetHeight = 216f;

        float scaleFactor;
        if (spriteAspect > targetWidth / targetHeight)
        {
            scaleFactor = targetHeight / spriteHeight;
        }
        else
        {
            scaleFactor = targetWidth / spriteWidth;
        }

        Vector2 newSize = new Vector2(spriteWidth, spriteHeight) * scaleFactor;

        episodeImage.rectTransform.sizeDelta = newSize;
        episodeImage.rectTransform.anchoredPosition = Vector2.zero;
    }

    private void OnDestroy()
    {
        myDisposable?.Dispose();

        episode = null;

        episodeButton?.onClick.RemoveListener(OnButtonClick);

        StopAllCoroutines();

        episodeNameText.text = "";
        Destroy(gameObject);
    }
}
