/*
 * Plays a list of episodes full screen in the VLC player. SetFullScreenSeriesPlayer stores the
 * list and a start index, and PlayNext shows and opens the episode at currentVideoIndex. The
 * end-of-episode handler and the next and previous buttons move that index and call PlayNext
 * again, and playback goes back to the detail screen once the list runs out. The stream URL
 * depends on the open playlist's type.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Collections;
using UnityEngine;
using UnityEngine.UI;
using static GlobleManager;

public class FSSeriesPlayer : MonoBehaviour
{
    #region DECLARATION Variables

    [Header("Detail")]
    [SerializeField] private TMP_Text episodeName;
    [SerializeField] private TMP_Text episodePlot;

    [Header("Controller")]
    [SerializeField] private TMP_Text timeDuration;
    [SerializeField] private Slider seekBar;
    [SerializeField] private GameObject trackGroup;
    [SerializeField] private TMP_Text aspectRationText;

    [Header("Video Player")]
    [SerializeField] private Texture splash;
    [SerializeField] private VLCPlayerExample VLCPlayer;
    [SerializeField] private RawImage videoRawImage;
    /// <summary>
    /// Index into playSeriesEpisodes of the episode playing. PlayNext reads it without a bounds
    /// check.
    /// </summary>
    [SerializeField] private int currentVideoIndex;

    private int aspectRatioMode = 0;
    /// <summary>
    /// Holds the caller's list itself, not a copy, so Clear in BackFromFSSeriesPlayer empties that
    /// same list.
    /// </summary>
    private List<EpisodeDataClass> playSeriesEpisodes = new List<EpisodeDataClass>();

    private bool wasPlayingBeforePause = false;

    #endregion

    #region SET FULLSCREEN PLAYER

    /// <summary>
    /// episodeIndex must be a valid index, because PlayNext indexes the list directly.
    /// </summary>
    public void SetFullScreenSeriesPlayer(List<EpisodeDataClass> playingEpisodes, int episodeIndex)
    {
        currentVideoIndex = episodeIndex;
        playSeriesEpisodes = playingEpisodes;
        PlayNext();
    }

    private void PlayNext()
    {
        #region Empty text

        episodeName.text = "";
        episodePlot.text = "";
        timeDuration.text = "00:00 / 00:00";
        seekBar.value = 0;

        #endregion

        episodeName.text = playSeriesEpisodes[currentVideoIndex].title;
        episodePlot.text = playSeriesEpisodes[currentVideoIndex].info.plot;

        #region Video Playing

        VLCPlayer.Stop();
        VLCPlayer.gameObject.GetComponent<RawImage>().texture = splash;

        PlaylistDataClass playData = ProfileManager.Instance.openPlaylist;

        string url = "";
        // Types "1" and "5" build dns/series/username/password/id.extension; for example id 12 and
        // extension mkv give .../12.mkv. Type "4" uses the links, and any other type leaves url
        // empty, so nothing is opened.
        if (playData.type == "1" || playData.type == "5")
        {
            url = playData.dns + "/series/" + playData.username + "/" + playData.password + "/" + playSeriesEpisodes[currentVideoIndex].id + "." + playSeriesEpisodes[currentVideoIndex].container_extension;
        }
        else if (playData.type == "4")
        {
            url = GetAvailableURL(playSeriesEpisodes[currentVideoIndex].links);
        }

        if (!string.IsNullOrEmpty(url))
        {
            VLCPlayer.Open(url);
        }

        Debug.Log("PlayEpisode: " + HideSecret(url, playData.password));

        #endregion
    }

    private static string HideSecret(string text, string secret)
    {
        return string.IsNullOrEmpty(text) || string.IsNullOrEmpty(secret) ? text : text.Replace(secret, "***");
    }

    private string GetAvailableURL(LinksClass links)
    {
        // Returns the first link that is not null, in the order mkv, m3u8, ts, mp4, avi, divx, or
        // "". A non-null empty link is returned as is.
        return (links.mkv ??
                links.m3u8 ??
                links.ts ??
                links.mp4 ??
                links.avi ??
                links.divx ?? "");
    }

    #endregion

    public void EpisodeEndReached()
    {
        OnVideoEnded();
    }

    /// <summary>
    /// Moves to the next episode or leaves the player. With 3 episodes, the end of index 1 plays
    /// index 2, and the end of index 2 gives index 3, which is out of range, so the player goes
    /// back. A single-episode list always goes back.
    /// </summary>
    private void OnVideoEnded()
    {
        Debug.Log("Episode EndReached");

        currentVideoIndex++;

        if (playSeriesEpisodes.Count > 1 && currentVideoIndex <= playSeriesEpisodes.Count - 1)
        {
            PlayNext();
        }
        else
        {
            DetailManager.Instance.BackFromFSSeriesPlayer();
        }
    }

    public void Button_NextAndPerviousEpisode(int offset)
    {
        // The range is checked before the index changes, so a rejected press leaves it as it was.
        // With 3 episodes, offset -1 at index 0 gives -1 and shows the "no previous" toast.
        int newIndex = currentVideoIndex + offset;
        #region Checking
        if (newIndex < 0)
        {
            ScreenManager.Instance.ShowToast("No previous episode available", 2f);
            return;
        }
        else if (newIndex >= playSeriesEpisodes.Count)
        {
            ScreenManager.Instance.ShowToast("No next episode available", 2f);
            return;
        }
        #endregion
        currentVideoIndex += offset;
        PlayNext();
    }

    public void Button_MoveBackForward(int direction) // + Forward / - Backward
    {
        // Adds direction × 30000 to the player's current time.
        VLCPlayer.SetTime((VLCPlayer.Time + (30000 * direction)));
    }

    public void Button_Track()
    {
        trackGroup.SetActive(true);
    }

    public void Button_aspectRatio()
    {
        // Each press resets the image to a full stretch at scale 1, then applies Fit (16:9 inside
        // the parent), Zoom (110%) or Fill in turn. The label hides 2 seconds after the last
        // press.
        CancelInvoke("OffText");
        AspectRatioFitter aspectRatioFitter = videoRawImage.GetComponent<AspectRatioFitter>();
        aspectRatioFitter.enabled = false;

        RectTransform rectTransform = videoRawImage.GetComponent<RectTransform>();
        rectTransform.anchorMin = new Vector2(0, 0);
        rectTransform.anchorMax = new Vector2(1, 1);
        rectTransform.offsetMin = new Vector2(0f, 0f);
        rectTransform.offsetMax = new Vector2(0f, 0f);
        rectTransform.localScale = new Vector3(1f, 1f, 1f);

        if (aspectRatioMode == 0)
        {
            aspectRatioFitter.enabled = true;
            aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            aspectRatioFitter.aspectRatio = (float)16 / 9;
            aspectRatioMode = 1;
            aspectRationText.text = "Fit";
            Debug.Log("Fit");
        }
        else if (aspectRatioMode == 1)
        {
            rectTransform.anchorMin = new Vector2(0, 0);
            rectTransform.anchorMax = new Vector2(1, 1);
            rectTransform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
            aspectRatioMode = 2;
            aspectRationText.text = "Zoom";
            Debug.Log("Zoom");
        }
        else if (aspectRatioMode == 2)
        {
            aspectRatioMode = 0;
            aspectRationText.text = "Fill";
            Debug.Log("fill");
        }

        aspectRationText.gameObject.SetActive(true);

        Invoke("OffText", 2f);
    }

    private void OffText()
    {
        aspectRationText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops playback, resets the texts, the slider and the index to 0, and empties the episode
    /// list.
    /// </summary>
    public void BackFromFSSeriesPlayer()
    {
        VLCPlayer.Stop();
        VLCPlayer.gameObject.GetComponent<RawImage>().texture = splash;

        episodeName.text = "";
        episodePlot.text = "";
        timeDuration.text = "00:00 / 00:00";
        seekBar.value = 0;
        currentVideoIndex = 0;

        playSeriesEpisodes.Clear();
    }

    #region VIDEO PAUSE / PLAY WHEN CHANGE SCENE

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {
            // Records whether the player was playing so that resume restarts only that case.
            wasPlayingBeforePause = (VLCPlayer != null) && (VLCPlayer.IsPlaying == true);

            if (wasPlayingBeforePause)
            {
                VLCPlayer.Pause();
            }
        }
        else if (wasPlayingBeforePause)
        {
            VLCPlayer.Play();
        }
    }

    #endregion
}
