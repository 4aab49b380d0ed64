/*
 * Runs the announcements screen, which has a clock, a pooled list of announcement rows and a
 * detail panel. Button_Announcement picks the data source. If the open playlist has a reseller
 * code, the data is fetched from the API and decoded before parsing; otherwise the announcements
 * already held in ScreenManager's endpoint data are used. A successful load goes through
 * CreateAnnounceObj, which fills the rows, shows the screen and hides the loader. The Escape key
 * closes the screen.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static GlobleManager;

public class AnnouncementManager : MonoBehaviour
{
    [Header("Re-Brand Component")]
    [SerializeField] Image announcementScreen;

    [Header("Clock")]
    [SerializeField] TMP_Text dateText;
    [SerializeField] TMP_Text timeText;
    
    [Header("Announce Object Create")]
    [SerializeField] AnnounceObj announceObjPrefab;
    [SerializeField] ScrollRect announceScroll;
    [SerializeField] TMP_Text emptyText;
    /// <summary>
    /// Rows are reused each time the screen opens. Rows past the current data count are hidden,
    /// never destroyed.
    /// </summary>
    [SerializeField] List<AnnounceObj> announceObjPool = new();
    
    [Header("Open Announce Panel")]
    [SerializeField] GameObject openAnnouncePanel;
    [SerializeField] Image announceImage;
    [SerializeField] TMP_Text titleText;
    [SerializeField] TMP_Text announceDateText;
    [SerializeField] TMP_Text shortDecText;

    /// <summary>
    /// Assigned in Awake, so it points to the most recently awakened instance.
    /// </summary>
    public static AnnouncementManager Instance { get; private set; }
    ScreenManager screenManager;
    void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        screenManager = ScreenManager.Instance;
    }
    void LateUpdate()
    {
        CheckBackCall();
    }
    void FixedUpdate()
    {
        // The clock text is only refreshed while the announcement screen is visible.
        if (screenManager.announcementScreen.activeInHierarchy)
        {
            DateTime now = DateTime.Now;
            // Produces the abbreviated day name on the first line and the day with abbreviated
            // month on the second, using the current culture.
            string date = $"{now:ddd}\n{now:dd MMM}";
            // For 14:05, format 1 gives "14:05" and any other value gives "02:05" followed by the
            // culture's PM designator.
            string time = SettingManager.TimeFormat == 1 ? $"{now:HH:mm}" : $"{now:hh:mm} {now:tt}";

            dateText.text = date;
            timeText.text = time;
        }
    }

    public void Button_Announcement()
    {
        if (screenManager.isReBrand)
        {
            announcementScreen.sprite = screenManager.reBrandSplash;
        }
        // The loader is hidden again either in CreateAnnounceObj or in the failure branch of the
        // request callback.
        screenManager.IsLoaderActive(true);
        string resellerCode = ProfileManager.Instance.openPlaylist.reseller_code;
        if (!string.IsNullOrEmpty(resellerCode))
        {
            ValidateLoginWithCode(resellerCode, result =>
            {
                if (result != null && result.app_announce != null)
                {
                    CreateAnnounceObj(result.app_announce);
                    return;
                }
                // When there is no result or no announcements, the screen opens without rebuilding
                // the list.
                screenManager.announcementScreen.SetActive(true);
                screenManager.IsLoaderActive(false);
                return;
            });
            // The request completes asynchronously, so returning here stops the local endpoint
            // data from being shown while it is pending.
            return;
        }
        CreateAnnounceObj(screenManager.endPointData.app_announce);
    }

    void CreateAnnounceObj(List<AnnounceDataClass> allAnnounceData)
    {
        // With an empty list, the message is shown and the second loop hides every pooled row.
        emptyText.text = allAnnounceData.Count == 0 ? "No Announcement" : "";
        screenManager.announcementScreen.SetActive(true);
        for (int i = 0; i < allAnnounceData.Count; i++)
        {
            AnnounceObj announceObj;
            // The pool grows lazily. A new row is appended at index i, so the next line picks it
            // up; with 3 pooled rows and 5 items, two are created.
            if (i >= announceObjPool.Count)
            {
                announceObj = Instantiate(announceObjPrefab, announceScroll.content);
                announceObjPool.Add(announceObj);
            }

            announceObj = announceObjPool[i];
            announceObj.gameObject.SetActive(true);
            announceObj.SetData(allAnnounceData[i]);
        }
        // With 5 pooled rows and 2 items, rows 2, 3 and 4 are hidden.
        for (int i = allAnnounceData.Count; i < announceObjPool.Count; i++)
        {
            announceObjPool[i].gameObject.SetActive(false);
        }
        // Forces a layout rebuild so the scroll content size matches the rows now active.
        screenManager.SetContent_ForceRebuild(announceScroll.content);
        screenManager.IsLoaderActive(false);
    }

    void ValidateLoginWithCode(string code, Action<CodeDataParse> callback)
    {
        // The code is appended directly to the endpoint with no separator or escaping.
        string url = screenManager.endPointData.endpoint.app_api_endpoint + code;
        Debug.Log($"ApiCall: {url}");
        SendApiRequest(url, RequestType.GET, default, default, default, (response) =>
        {
            // The response goes through four decode passes. A layer that fails to decode passes
            // its text through unchanged.
            string decodedJson = DecodeBase64Url(DecodeBase64Url(DecodeBase64Url(DecodeBase64Url(response))));
            CodeDataParse codeData = JsonUtility.FromJson<CodeDataParse>(decodedJson);
            callback?.Invoke(codeData);
        }, (error) =>
        {
            Debug.LogError("LogingWithCode: " + error);
            // A failed request yields null, which Button_Announcement treats as no data.
            callback?.Invoke(null);
        }, true);
    }

    public void Button_OpenAnnouncePanel(Sprite image, string title, string decDate, string shortDec)
    {
        openAnnouncePanel.SetActive(true);
        announceImage.sprite = image;
        titleText.text = title;
        announceDateText.text = decDate;
        shortDecText.text = shortDec;
    }

    public void Button_Back()
    {
        screenManager.announcementScreen.SetActive(false);
    }
    void CheckBackCall()
    {
        // On Android, Unity reports the system back button as KeyCode.Escape.
        if (Input.GetKeyDown(KeyCode.Escape) && screenManager.announcementScreen.activeInHierarchy)
        {
            Button_Back();
        }
    }

    internal static string DecodeBase64Url(string encodedText)
    {
        if (string.IsNullOrEmpty(encodedText))
        {
            return string.Empty;
        }
        try
        {
            // Maps the URL-safe alphabet back to standard Base64 characters.
            string base64 = encodedText.Replace('-', '+').Replace('_', '/');
            // Restores stripped padding, so a length of 6 becomes 8 with "==". A remainder of 1
            // gets no padding and fails to convert.
            switch (base64.Length % 4)
            {
                case 2:
                    base64 += "==";
                    break;
                case 3:
                    base64 += "=";
                    break;
            }
            byte[] bytes = Convert.FromBase64String(base64);
            return Encoding.UTF8.GetString(bytes);
        }
        catch
        {
            // Any conversion or UTF-8 failure returns the input unchanged instead of throwing.
            return encodedText;
        }
    }
}
