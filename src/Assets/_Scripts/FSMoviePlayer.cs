/*
 * Plays a movie or a catch-up recording full screen in the VLC player. SetFullScreenMoviePlayer
 * builds a VOD URL from the open playlist's type, opens it, and fills the plot from its argument
 * or, when that is empty, from an info request. SetFullScreencatchUpPlayer builds a timeshift URL
 * from a guide entry's start time and length. Buttons seek by a fixed step, show the track group
 * and cycle aspect modes, and OnApplicationPause pauses and resumes playback.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FSMoviePlayer : MonoBehaviour
{
    #region DECLARATION Variables

    [Header("Detail")]
    [SerializeField] private TMP_Text movieName;
    [SerializeField] private TMP_Text movieText;
    [SerializeField] private TMP_Text moviePlot;

    [Header("Controller")]
    [SerializeField] private TMP_Text timeDuration;
    [SerializeField] private Slider seekBar;
    [SerializeField] private GameObject trackGroup;
    [SerializeField] private TMP_Text aspectRationText;

    [Header("Video Player")]
    [SerializeField] private Texture splash;
    [SerializeField] private VLCPlayerExample VLCPlayer;
    [SerializeField] private RawImage videoRawImage;

    private int aspectRatioMode = 0;
    private bool wasPlayingBeforePause = false;

    #endregion

    #region SET FULLSCREEN PLAYER

    /// <summary>
    /// Clears the texts, opens the movie's stream, then sets the plot. A null or empty plot
    /// argument causes a request for it.
    /// </summary>
    public void SetFullScreenMoviePlayer(MovieContentDataClass movieContent, string plot)
    {
        #region Empty text

        movieName.text = "";
        movieText.text = "Movie";
        moviePlot.text = "";
        timeDuration.text = "00:00 / 00:00";
        seekBar.value = 0;

        #endregion

        movieName.text = movieContent.name;

        #region Video Playing

        VLCPlayer.Stop();
        VLCPlayer.gameObject.GetComponent<RawImage>().texture = splash;

        PlaylistDataClass playData = ProfileManager.Instance.openPlaylist;

        string url = "";
        // Types "1" and "5" build dns/movie/username/password/stream_id.mp4; for example user u,
        // password p and id 7 give dns/movie/u/p/7.mp4. Type "4" uses the links, and any other
        // type leaves url empty, so nothing is opened.
        if (playData.type == "1" || playData.type == "5")
        {
            url = playData.dns + "/movie/" + playData.username + "/" + playData.password + "/" + movieContent.stream_id + ".mp4";
        }
        else if (playData.type == "4")
        {
            url = GetAvailableURL(movieContent.links);
        }

        Debug.Log("PlayMovie: " + HideSecret(url, playData.password));

        if (!String.IsNullOrEmpty(url))
        {
            VLCPlayer.Open(url);
        }

        #endregion

        if (string.IsNullOrEmpty(plot))
        {
            #region API Call Set Plot

            string apiUrl = "";
            // Type "4" with an auth token uses the token endpoint; every other case uses
            // get_vod_info with username and password.
            if (playData.type == "4" && !string.IsNullOrEmpty(playData.auth_token))
            {
                apiUrl = (playData.dns + "/play/b2c/v1/content/vod/" + movieContent.stream_id + "?token=" + playData.auth_token);
            }
            else
            {
                apiUrl = (playData.dns + "/player_api.php?username=" + playData.username + "&password=" + playData.password
                               + "&action=get_vod_info&vod_id=" + movieContent.stream_id);
            }
            // Masks both the password and the token before logging.
            Debug.Log("ApiCall: " + HideSecret(HideSecret(apiUrl, playData.password), playData.auth_token));

            GlobleManager.SendApiRequest(apiUrl,
                GlobleManager.RequestType.GET, null, null, null,
                response =>
                {
                    JObject movieInfo = JObject.Parse(response);
                    // Reads info.plot. A missing or non-object info, or a missing plot, gives "".
                    // JObject.Parse throws on a response that is not valid JSON.
                    moviePlot.text = (string)(movieInfo["info"] as JObject)?["plot"] ?? "";

                    return;
                },
                error =>
                {
                    Debug.LogError(error);
                    moviePlot.text = "";
                    return;
                }, false);

            #endregion
        }
        else
        {
            moviePlot.text = plot;
        }
    }

    private static string HideSecret(string text, string secret)
    {
        return string.IsNullOrEmpty(text) || string.IsNullOrEmpty(secret) ? text : text.Replace(secret, "***");
    }

    /// <summary>
    /// Returns the first link that is not null, in the order mkv, m3u8, ts, mp4, avi, divx, or ""
    /// if all are null. An empty string is not skipped: a non-null empty mkv is returned as is.
    /// </summary>
    private string GetAvailableURL(LinksClass links)
    {
        return (links.mkv ??
                links.m3u8 ??
                links.ts ??
                links.mp4 ??
                links.avi ??
                links.divx ?? "");
    }

    #endregion

    #region SET FULLSCREEN CATCHUP PLAYER

    /// <summary>
    /// Plays the part of streamId recorded during the guide entry, using the timeshift path.
    /// </summary>
    public void SetFullScreencatchUpPlayer(EpgDataClass epgData, string streamId)
    {
        #region Empty text

        movieName.text = "";
        movieText.text = "";
        moviePlot.text = "";
        timeDuration.text = "00:00 / 00:00";
        seekBar.value = 0;

        #endregion

        movieName.text = Encoding.UTF8.GetString(Convert.FromBase64String(epgData.title));

        #region Catchup Playing

        VLCPlayer.Stop();
        VLCPlayer.gameObject.GetComponent<RawImage>().texture = splash;

        PlaylistDataClass playData = ProfileManager.Instance.openPlaylist;

        // Integer division truncates: 5400 seconds gives 90 and 5430 seconds also gives 90.
        string durationMinutes = ((epgData.stop_timestamp - epgData.start_timestamp) / 60).ToString();

        string date;
        // First tries ISO form with an offset and converts it to UTC. If that fails, it parses
        // "yyyy-MM-dd HH:mm:ss" as given, and ParseExact throws FormatException if that fails too.
        // Both paths output yyyy-MM-dd:HH-mm.
        if (DateTime.TryParseExact(epgData.start, "yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var start))
        {
            date = start.ToString("yyyy-MM-dd:HH-mm");
        }
        else
        {
            date = DateTime.ParseExact(epgData.start, "yyyy-MM-dd HH:mm:ss", null).ToString("yyyy-MM-dd:HH-mm");
        }

        string url = playData.dns + "/timeshift/" + playData.username + "/" + playData.password + "/" + durationMinutes + "/" + date + "/" + streamId + ".m3u8";

        VLCPlayer.Open(url);

        Debug.Log("PlayCatchUp: " + HideSecret(url, playData.password));

        #endregion
    }

    #endregion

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
        CancelInvoke("OffText");
        // Each press resets the image to a full stretch at scale 1 with the fitter off. Mode 0
        // then fits 16:9 inside the parent, 1 zooms to 110%, and 2 leaves the plain stretch.
        // Cancelling the pending hide keeps the label visible 2 seconds after the last press.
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
    /// Stops playback, shows the splash image and clears the texts.
    /// </summary>
    public void BackFromFSMoviePlayer()
    {
        VLCPlayer.Stop();
        VLCPlayer.gameObject.GetComponent<RawImage>().texture = splash;

        movieName.text = "";
        movieText.text = "";
        moviePlot.text = "";
        timeDuration.text = "";
        seekBar.value = 0;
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
