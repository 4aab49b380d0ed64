/*
 * Runs a full-screen live channel view. SetFullScreenPlayer builds a stream URL from the open
 * playlist's type, opens it in the VLC player and then requests the channel's program guide. The
 * first current-or-upcoming guide entry fills the detail texts and sets the start and stop times
 * that FixedUpdate uses to move the progress slider; when that program ends, the guide is
 * requested again. A repeating check downsamples the video to 8×8 pixels every 10 seconds, hashes
 * its center, and reopens the channel when the hash has stayed the same for over 30 seconds.
 * Buttons switch or list categories, toggle the favorite, cycle aspect modes and open overlays.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class FSLiveTvPlayer : MonoBehaviour
{
    /// <summary>
    /// Category id of the category on screen. ChangeCategoryOnFS looks it up in categorizedLive, so
    /// an id that is not in the list gives index -1.
    /// </summary>
    public string openCategoryOnFS = string.Empty;
    [HideInInspector]
    public LiveContentDataClass openLiveContentForFSPlayer = null;

    private DataFetchManager dataFetch;
    /// <summary>
    /// Guide entries from the last successful response, filtered and sorted by start. Button_Epgs
    /// passes this same list to the list scroller.
    /// </summary>
    private List<EpgDataClass> oneWeekEpgs = new List<EpgDataClass>();



    #region DECLARATION Variables

    [Header("Detail")]
    [SerializeField] private TMP_Text chNameText;
    [SerializeField] private TMP_Text proNameText;
    [SerializeField] private TMP_Text proTimeText;
    [SerializeField] private TMP_Text proPlotText;
    [SerializeField] private GameObject noEpgFound;
    [SerializeField] private Slider seekBar;
    [SerializeField] private Image unFavImage;

    [Header("Category Content Scroll")]
    [SerializeField] private GameObject contentBtnScrollObj;
    public DetailContentBtnController contentBtnScroll;
    [SerializeField] private TMP_Text allCategoryButtonText;

    [Header("EpgList Scroll")]
    [SerializeField] private GameObject epgListScrollObj;
    [SerializeField] private EpgListScrollController epgListScroll;

    [Header("Video Player")]
    [SerializeField] private GameObject controllerObj;
    [SerializeField] private Texture splash;
    [SerializeField] private VLCPlayerExample VLCPlayer;
    [SerializeField] private RawImage videoRawImage;

    [Header("Other Control")]
    [SerializeField] private TMP_Text aspectRationText;
    [SerializeField] private GameObject trackGroup;

    /// <summary>
    /// startTimer decides whether UpdateEpgTime moves the slider. startTime and stopTime are the
    /// UTC bounds of the entry shown.
    /// </summary>
    private bool startTimer;
    private DateTime startTime;
    private DateTime stopTime;

    /// <summary>
    /// Mode that the next aspect press applies: 0 Fit, 1 Zoom, 2 Fill, then back to 0.
    /// </summary>
    private int aspectRatioMode = 0;

    /// <summary>
    /// An 8×8 copy of the video frame used by the freeze check. lastHash and lastFrameTime record
    /// the last center hash that differed from the one before it, and when that happened.
    /// </summary>
    private RenderTexture downsampleRT;
    private int lastHash = 0;
    private float lastFrameTime = 0;

    /// <summary>
    /// Set on pause so that resume only restarts playback that was running before.
    /// </summary>
    private bool wasPlayingBeforePause = false;

    #endregion

    private void Start()
    {
        // The category methods read dataFetch, so they depend on Start having run first.
        dataFetch = DataFetchManager.Instance;
    }

    private void FixedUpdate()
    {
        // Runs at the fixed timestep, so the slider moves at that rate and not once per frame.
        UpdateEpgTime();
    }

    #region SET FULLSCREEN PLAYER

    /// <summary>
    /// Resets the detail texts and slider, opens the channel's stream, sets the volume from the
    /// mute icon, then requests the guide. For playlist type "2" it shows "no EPG" instead.
    /// </summary>
    public void SetFullScreenPlayer(LiveContentDataClass liveContent)
    {
        openLiveContentForFSPlayer = liveContent;

        #region Reset epg And Video

        startTimer = false;
        chNameText.text = "";
        proNameText.text = "";
        proTimeText.text = "";
        proPlotText.text = "";
        seekBar.value = 0;
        // The unfilled heart shows only when the channel is not a favorite.
        unFavImage.enabled = !FavHisManager.Instance.IsFavorite("livetv", openLiveContentForFSPlayer.stream_id);
        IsDataAvailable(true);

        #endregion

        chNameText.text = liveContent.name;

        #region EPG Detail GET

        // The old check is stopped and its texture released before the player stops. A new check
        // starts only if a URL is opened.
        StopFrameChech();
        VLCPlayer.Stop();
        VLCPlayer.gameObject.GetComponent<RawImage>().texture = splash;

        PlaylistDataClass playData = ProfileManager.Instance.openPlaylist;

        string url = "";
        // Types "1" and "5" build dns/live/username/password/stream_id.m3u8; for example user u,
        // password p and stream 42 give dns/live/u/p/42.m3u8. Type "2" uses stream_id itself as
        // the URL. Type "4" uses the m3u8 link, or the ts link when m3u8 is null or empty. Any
        // other type leaves url empty, so nothing is opened.
        if (playData.type == "1" || playData.type == "5")
        {
            url = playData.dns + "/live/" + playData.username + "/" + playData.password + "/" + liveContent.stream_id + ".m3u8";
        }
        else if (playData.type == "2")
        {
            url = liveContent.stream_id;
        }
        else if (playData.type == "4")
        {
            url = string.IsNullOrEmpty(liveContent.links?.m3u8) ? liveContent.links?.ts : liveContent.links?.m3u8;
        }

        Debug.Log("PlayLive: " + HideSecret(url, playData.password));

        if (!string.IsNullOrEmpty(url))
        {
            VLCPlayer.Open(url);

            #region Video Error Check

            StartFrameChech();

            #endregion
        }

        #endregion

        VLCPlayer.SetVolume(DetailManager.Instance.unMuteImageLive.enabled ? 100 : 0);

        if (playData.type == "2")
        {
            IsDataAvailable(false);
            return;
        }

        GetEPGDetail(liveContent.stream_id);
    }

    private static string HideSecret(string text, string secret)
    {
        // Returns text unchanged when either argument is empty, because string.Replace throws on
        // an empty search value. Otherwise every occurrence of the secret becomes "***".
        return string.IsNullOrEmpty(text) || string.IsNullOrEmpty(secret) ? text : text.Replace(secret, "***");
    }

    #region GET EPG DETAIL

    /// <summary>
    /// Requests get_simple_data_table for the stream. On success it shows entry 0 and starts the
    /// timer; on an empty result or an error it shows "no EPG".
    /// </summary>
    private void GetEPGDetail(string currentStreamId)
    {
        PlaylistDataClass playData = ProfileManager.Instance.openPlaylist;

        GlobleManager.SendApiRequest(playData.dns + "/player_api.php?username=" + playData.username + "&password=" + playData.password + "&action=get_simple_data_table&stream_id=" + currentStreamId,
            GlobleManager.RequestType.GET, null, null, null,
            response =>
            {
                EpgResponse epgResponse = JsonUtility.FromJson<EpgResponse>(response);
                long now = DateTimeOffset.Now.ToUnixTimeSeconds();
                // Keeps entries airing now (bounds inclusive) or starting within the next 604800
                // seconds. Sorting by start puts the current program at index 0, or the next one
                // if nothing is airing. With now = 1000, the entries 900–1100 and 1200–1300 are
                // kept and 500–900 is dropped.
                long oneWeekLater = now + (7 * 24 * 60 * 60);
                oneWeekEpgs = epgResponse.epg_listings
                                .Where(e => (now >= e.start_timestamp && now <= e.stop_timestamp) || (e.start_timestamp > now && e.start_timestamp <= oneWeekLater))
                                .OrderBy(e => e.start_timestamp).ToList();


                if (oneWeekEpgs.Count == 0)
                {
                    IsDataAvailable(false);
                    return;
                }

                // Title and description arrive as base64 UTF-8. Convert.FromBase64String throws
                // FormatException on text that is not base64.
                proNameText.text = Encoding.UTF8.GetString(Convert.FromBase64String(oneWeekEpgs[0].title));
                proTimeText.text = GetFormattedTime(oneWeekEpgs[0].start_timestamp) + " - " + GetFormattedTime(oneWeekEpgs[0].stop_timestamp);
                proPlotText.text = Encoding.UTF8.GetString(Convert.FromBase64String(oneWeekEpgs[0].description));

                // Stored as UTC because UpdateEpgTime compares them with DateTime.UtcNow.
                startTime = DateTimeOffset.FromUnixTimeSeconds(oneWeekEpgs[0].start_timestamp).UtcDateTime;
                stopTime = DateTimeOffset.FromUnixTimeSeconds(oneWeekEpgs[0].stop_timestamp).UtcDateTime;
                // Must come before IsDataAvailable(true), which ANDs startTimer with its argument
                // and so keeps it true.
                startTimer = true;
                IsDataAvailable(true);

                return;
            },
            error =>
            {
                Debug.LogError(error);
                IsDataAvailable(false);
                return;
            }, false);
    }

    private static string GetFormattedTime(long unixTimestamp)
    {
        // Formats the time as 12-hour local time, so 13:05 local shows as 01:05 with the culture's
        // PM designator.
        return ConvertUnixTimestamp(unixTimestamp).ToString("hh:mm tt");
    }

    private static DateTime ConvertUnixTimestamp(long unixTimestamp)
    {
        DateTime utcDateTime = DateTimeOffset.FromUnixTimeSeconds(unixTimestamp).UtcDateTime;
        return utcDateTime.ToLocalTime();
    }

    /// <summary>
    /// Sets the slider to the elapsed fraction of the program. For start 10:00, stop 11:00 and now
    /// 10:15, the value is 900 / 3600 = 0.25.
    /// </summary>
    private void UpdateEpgTime()
    {

        if (startTimer)
        {
            DateTime currentTime = DateTime.UtcNow;

            if (currentTime >= stopTime)
            {
                // The program is over: the slider is filled and the guide requested again.
                // Clearing startTimer stops later ticks from sending more requests until a
                // response sets it again.
                seekBar.value = seekBar.maxValue;
                GetEPGDetail(openLiveContentForFSPlayer.stream_id);
                startTimer = false;
                return;
            }
            else if (currentTime < startTime)
            {
                // Entry 0 can be an upcoming program when nothing is airing, so the slider waits
                // at 0.
                seekBar.value = 0;
                return;
            }

            float elapsed = (float)(currentTime - startTime).TotalSeconds;
            seekBar.value = elapsed / (float)(stopTime - startTime).TotalSeconds;
        }
    }

    private void IsDataAvailable(bool dataAvailable)
    {
        // Shows the program panel when data is available and the "no EPG" notice when it is not.
        proNameText.transform.parent.gameObject.SetActive(dataAvailable);
        proPlotText.gameObject.SetActive(dataAvailable);

        noEpgFound.SetActive(!dataAvailable);

        startTimer &= dataAvailable; // only the EPG answer starts it, with its own times

        if (!dataAvailable)
        {
            // With no guide data the slider is shown full.
            seekBar.value = 1;
        }
    }

    #endregion


    /// <summary>
    /// Moves to the next or previous category, wrapping around, and plays its first channel. With 5
    /// categories, next from 4 gives 0 and previous from 0 gives 4. An unknown id (-1) gives 0 for
    /// next and 3 for previous. An empty category only updates the list and keeps the current
    /// stream.
    /// </summary>
    public void ChangeCategoryOnFS(bool isNext)
    {
        if (dataFetch.categorizedLive.Count > 0)
        {
            int current = dataFetch.categorizedLive.FindIndex(c => c.category.category_id == openCategoryOnFS);

            int next = isNext
                  ? (current + 1) % dataFetch.categorizedLive.Count
                  : (current - 1 + dataFetch.categorizedLive.Count) % dataFetch.categorizedLive.Count;

            Categorized<LiveContentDataClass> nextCategory = dataFetch.categorizedLive[next];

            openCategoryOnFS = nextCategory.category.category_id;
            allCategoryButtonText.text = nextCategory.category.category_name;
            contentBtnScroll.liveCategoryContent = nextCategory.content;

            if (contentBtnScroll.liveCategoryContent.Count > 0)
            {
                SetFullScreenPlayer(contentBtnScroll.liveCategoryContent[0]);
            }
        }
    }

    /// <summary>
    /// Shows the category's channels in the scroller and hides the all-categories panel.
    /// </summary>
    public void SetContentScrollOnFS(string catId)
    {
        openCategoryOnFS = catId;

        Categorized<LiveContentDataClass> openCategory = dataFetch.categorizedLive.FirstOrDefault(c => c.category.category_id == catId);

        allCategoryButtonText.text = openCategory.category.category_name;
        contentBtnScroll.liveCategoryContent = openCategory.content;
        contentBtnScroll.scroller.ReloadData();
        DetailManager.Instance.allCategoryPanel.SetActive(false);
    }

    public void Button_List()
    {
        contentBtnScrollObj.SetActive(true);
        SetContentScrollOnFS(openCategoryOnFS);
    }

    public void Button_Record()
    {
        ScreenManager.Instance.ShowToast("Coming soon...", 1f);
    }

    public void Button_Lock()
    {
        ScreenManager.Instance.ShowToast("Coming soon...", 1f);
    }

    public void Button_Track()
    {
        trackGroup.SetActive(true);
    }

    public void Button_Reminder()
    {
        ScreenManager.Instance.ShowToast("Coming soon...", 1f);
    }

    public void Button_Time()
    {
        ScreenManager.Instance.ShowToast("Coming soon...", 1f);
    }

    public void Button_aspectRatio()
    {
        // Cancelling the pending hide makes rapid presses keep the label visible for a full 2
        // seconds after the last press.
        CancelInvoke("OffText");
        // Each press first resets the image to stretch over its parent at scale 1 with the fitter
        // off. Mode 0 then fits a 16:9 box inside the parent, mode 1 keeps the stretch at 110%
        // scale, and mode 2 leaves the plain stretch.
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
    /// The callback's result is "added", "removed" or a string starting with "error". The unfilled
    /// heart hides on "added", and the visible list cells are refreshed so their icons match.
    /// </summary>
    public void Button_Fav_Unfav(Image unfav)
    {
        FavHisManager.Instance.ToggleFavorite("livetv", openLiveContentForFSPlayer.stream_id, result =>
        {
            if (result == "added")
            {
                unfav.enabled = false;
                contentBtnScroll.scroller.RefreshActiveCellViews();
                ScreenManager.Instance.ShowToast("Favorite Added", 2f);
                Debug.Log("✅ Favorite added and refreshed.");
            }
            else if (result == "removed")
            {
                unfav.enabled = true;
                contentBtnScroll.scroller.RefreshActiveCellViews();
                ScreenManager.Instance.ShowToast("Favorite Removed", 2f);
                Debug.Log("❌ Favorite removed and refreshed.");
            }
            else if (result.StartsWith("error"))
            {
                Debug.LogError(result);
            }
        });
    }

    public void Button_Epgs()
    {
        // oneWeekEpgs is filled only by a guide response, so the list opens only after at least
        // one response has returned entries.
        if (oneWeekEpgs.Count == 0)
        {
            ScreenManager.Instance.ShowToast("No epg info available", 1f);
            return;
        }

        controllerObj.SetActive(false);
        epgListScrollObj.SetActive(true);

        epgListScroll.currentChannelAllEpgs = oneWeekEpgs;
        epgListScroll.scroller.ReloadData();
    }

    #endregion

    /// <summary>
    /// A new 8×8 target is created on each start. The first check runs after 10 seconds and then
    /// every 10 seconds, and lastFrameTime is reset so freeze time counts from the open.
    /// </summary>
    private void StartFrameChech()
    {
        downsampleRT = new RenderTexture(8, 8, 0, RenderTextureFormat.ARGB32);
        downsampleRT.Create();

        lastFrameTime = Time.time;
        InvokeRepeating("CheckFrame", 10f, 10f);
    }

    private void StopFrameChech()
    {
        // Stop checking

        CancelInvoke("CheckFrame");

        if (downsampleRT != null)
        {
            downsampleRT.Release();
            Destroy(downsampleRT);
            downsampleRT = null;
        }
    }

    private void CheckFrame()
    {
        // Skips the check until the player's texture exists, without changing lastFrameTime.
        if (VLCPlayer.texture == null || !VLCPlayer.texture.IsCreated())
        {
            Debug.LogWarning("Video RT not ready");
            return;
        }

        // 1. Copy video to small RT (downsampled for performance)
        Graphics.Blit(VLCPlayer.texture, downsampleRT);

        // 2. GPU readback (async)
        AsyncGPUReadback.Request(downsampleRT, 0, TextureFormat.RGB24, OnReadback);
    }

    /// <summary>
    /// Hashes the center of the downsampled frame and compares it with the last hash.
    /// </summary>
    private void OnReadback(AsyncGPUReadbackRequest req)
    {
        if (req.hasError)
        {
            Debug.LogWarning("GPU readback failed");
            return;
        }
        // Readback finishes later, so the check may have been stopped and its texture destroyed in
        // the meantime.
        if (downsampleRT == null)
            return; // the frame check was stopped meanwhile

        // 3. Read raw pixels as Color32
        NativeArray<Color32> pixels = req.GetData<Color32>();
        int w = downsampleRT.width;
        int h = downsampleRT.height;

        // 4. Hash only center region (middle 50%)
        int startX = w / 4, endX = 3 * w / 4;
        int startY = h / 4, endY = 3 * h / 4;

        int hash = 17;
        for (int y = startY; y < endY; y++)
        {
            for (int x = startX; x < endX; x++)
            {
                int idx = y * w + x;
                hash = hash * 31 + pixels[idx].GetHashCode();
            }
        }

        // 5. Compare hash
        if (hash != lastHash)
        {
            Debug.Log($"✅ Frame updated! {hash}");
            lastHash = hash;
            lastFrameTime = Time.time;
        }
        else
        {
            Debug.LogWarning("⚠️ Same center hash — possible freeze?");
        }

        // 6. Check frozen for > 30s
        if (Time.time - lastFrameTime > 30f)
        {
            Debug.LogWarning("❌ Stream frozen! Restarting...");
            RestartStream();
        }
    }

    /// <summary>
    /// Reopens the channel through SetFullScreenPlayer, which also restarts the frame check and the
    /// guide request. lastHash is cleared so the next frame counts as a change. Without network
    /// nothing happens and lastFrameTime stays old, so the next check tries again.
    /// </summary>
    private void RestartStream()
    {
        // Stop and restart player

        if (IsInternetAvailable())
        {
            SetFullScreenPlayer(openLiveContentForFSPlayer);
            lastHash = 0;
            lastFrameTime = Time.time;
        }
    }

    private bool IsInternetAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    /// <summary>
    /// Stops playback, shows the splash image and clears the texts and timer.
    /// </summary>
    public void BackFromFullScreen()
    {
        VLCPlayer.Stop();
        VLCPlayer.gameObject.GetComponent<RawImage>().texture = splash;

        startTimer = false;
        chNameText.text = "";
        proNameText.text = "";
        proTimeText.text = "";
        proPlotText.text = "";
        seekBar.value = 0;
    }

    #region VIDEO PAUSE / PLAY WHEN CHANGE SCENE

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {
            // Only a player that was playing when the pause happened is resumed.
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
