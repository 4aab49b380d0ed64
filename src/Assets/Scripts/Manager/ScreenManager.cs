/*
 * Holds the app's screens and the UI they share, and other managers reach it through the static
 * Instance. Awake reads the endpoint list from the "endpoints" text resource and fixes which eight
 * screens SetActiveScreen switches between. Start waits one frame, fetches re-brand data when a
 * code is set, and then asks PlaylistManager to build the playlist view. Escape is passed on to
 * six managers' CheckBackCall methods while no announcement is open. The loader, the toast and the
 * two yes/no popups are driven by whichever manager calls them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. If more than one ScreenManager wakes, the last one set is used.
    /// </summary>
    public static ScreenManager Instance { get; private set; }

    [Header("Screens")]
    public GameObject dataFetchScreen;
    public GameObject deshBoardScreen;
    public GameObject detailScreen;
    public GameObject profileScreen;
    public GameObject playlistScreen;
    public GameObject allLoginsScreen;
    public GameObject purpleLogInScreen;
    public GameObject settingScreen;
    public GameObject announcementScreen;
    public GameObject headerObject;

    [Header("Loader / Toast")]
    [SerializeField] private GameObject loader;
    [SerializeField] private GameObject toastObject;
    [SerializeField] private TMP_Text toastText;

    [Header("Exit Popup")]
    [SerializeField] private GameObject exitPopup;
    [SerializeField] private TMP_Text exitTitleText;
    [SerializeField] private TMP_Text exitMessageText;
    [SerializeField] private TMP_Text exitYesText;
    [SerializeField] private TMP_Text exitNoText;
    [SerializeField] private Button exitYesButton;
    [SerializeField] private Button exitNoButton;

    [Header("Load Data Popup")]
    public GameObject loadDataPopup;
    [SerializeField] private Button loadDataYesButton;
    [SerializeField] private Button loadDataNoButton;

    [Header("Theme")]
    public Material theme2Mat;
    public Material theme3Mat;
    public Color theme2Color;
    public Color theme3Color;

    [Header("Re-Brand")]
    public bool isReBrand;
    public string reBrandCode;
    public Sprite reBrandAppLogo;
    public Sprite reBrandSplash;
    public CodeDataParse reBrandCodeData;

    [HideInInspector] public EndPointData endPointData;

    /// <summary>
    /// Captured once in Awake, so later changes to the screen fields do not affect it.
    /// announcementScreen and headerObject are not in it, so SetActiveScreen never hides them.
    /// </summary>
    private GameObject[] screens;

    private void Awake()
    {
        Instance = this;
        // Requires a TextAsset named "endpoints" in Resources; its JSON keys match EndPointData's
        // fields.
        endPointData = JsonUtility.FromJson<EndPointData>(Resources.Load<TextAsset>("endpoints").text);
        screens = new[] { dataFetchScreen, deshBoardScreen, detailScreen, profileScreen, playlistScreen, allLoginsScreen, purpleLogInScreen, settingScreen };
    }

    private IEnumerator Start()
    {
        yield return null; // every manager's Start has run

        if (isReBrand)
        {
            bool loaded = false;
            // The code is appended as it is, with no separator or escaping.
            string url = endPointData.endpoint.app_api_endpoint + reBrandCode;
            Debug.Log("ApiCall: " + url);
            GlobleManager.SendApiRequest(url, GlobleManager.RequestType.GET, null, null, null, response =>
            {
                // The response goes through DecodeBase64Url four times, innermost call first,
                // before it is parsed as JSON.
                string decoded = AnnouncementManager.DecodeBase64Url(AnnouncementManager.DecodeBase64Url(AnnouncementManager.DecodeBase64Url(AnnouncementManager.DecodeBase64Url(response))));
                reBrandCodeData = JsonUtility.FromJson<CodeDataParse>(decoded);
                loaded = true;
            }, error =>
            {
                Debug.LogError("ReBrand code: " + error);
                // Both callbacks set loaded so that the wait ends on failure too; after an error,
                // reBrandCodeData keeps whatever it held before.
                loaded = true;
            });
            yield return new WaitUntil(() => loaded);
        }

        // Runs after the re-brand wait, so the playlist build sees the fetched data when the
        // request succeeded.
        PlaylistManager.Instance.CreatePlaylistObj(true);
    }

    private void Update()
    {
        // The announcements close themselves in their LateUpdate; a back step that lands on another manager's screen comes after it.
        if (Input.GetKeyDown(KeyCode.Escape) && !announcementScreen.activeInHierarchy)
        {
            // All six managers receive the same Escape in this fixed order within one frame.
            DeshBoardManager.Instance.CheckBackCall();
            DetailManager.Instance.CheckBackCall();
            PlaylistManager.Instance.CheckBackCall();
            ProfileManager.Instance.CheckBackCall();
            AllLoginManager.Instance.CheckBackCall();
            PurpleLoginManager.Instance.CheckBackCall();
        }
    }

    public void SetActiveScreen(GameObject screen)
    {
        foreach (GameObject s in screens)
        {
            // Exactly the given screen stays active. Passing a screen outside the array, such as
            // announcementScreen, hides all eight.
            s.SetActive(s == screen);
        }
        Debug.Log("Screen: " + screen.name);

        if (screen == allLoginsScreen)
        {
            // Called after activation, so StartingFace runs with the login screen already showing.
            AllLoginManager.Instance.StartingFace();
        }
    }

    public void IsLoaderActive(bool active)
    {
        loader.SetActive(active);
    }

    public void ShowToast(string message, float duration)
    {
        Debug.Log("Toast: " + message);
        toastText.text = message;
        toastObject.SetActive(true);
        // A new toast restarts the timer: a second 3 s toast shown 1 s into the first stays up its
        // full 3 s instead of closing when the first timer ends.
        CancelInvoke(nameof(HideToast));
        Invoke(nameof(HideToast), duration);
    }

    private void HideToast()
    {
        toastObject.SetActive(false);
    }

    /// <summary>
    /// With onNoClick left null, the No button only closes the popup.
    /// </summary>
    public void ShowExitPopup(string title, string message, string yesText, string noText, Action onYesClick, Action onNoClick = null)
    {
        exitTitleText.text = title;
        exitMessageText.text = message;
        exitYesText.text = yesText;
        exitNoText.text = noText;
        Debug.Log("Popup: " + title + " - " + message);
        ShowPopup(exitPopup, exitYesButton, exitNoButton, onYesClick, onNoClick);
    }

    public void ShowLoadDataPopup(Action onConfirm, Action onCancel)
    {
        Debug.Log("Popup: Load Data");
        ShowPopup(loadDataPopup, loadDataYesButton, loadDataNoButton, onConfirm, onCancel);
    }

    private void ShowPopup(GameObject popup, Button yesButton, Button noButton, Action onYes, Action onNo)
    {
        // Listeners are cleared on each show, so the buttons run only the latest callbacks.
        yesButton.onClick.RemoveAllListeners();
        noButton.onClick.RemoveAllListeners();
        // The popup closes before the callback runs, so a callback that opens the same popup again
        // leaves it showing.
        yesButton.onClick.AddListener(() => { popup.SetActive(false); onYes?.Invoke(); });
        noButton.onClick.AddListener(() => { popup.SetActive(false); onNo?.Invoke(); });
        popup.SetActive(true);
    }

    public void SetContent_ForceRebuild(RectTransform content)
    {
        // Rebuilds the layout at once instead of waiting for the next layout pass, so sizes are
        // correct in the same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(content);
    }
}

[Serializable]
public class EndPointData
{
    /// <summary>
    /// Field names match the JSON keys that JsonUtility reads in Awake.
    /// </summary>
    public EndPointClass endpoint;
    public List<AnnounceDataClass> app_announce;
}

[Serializable]
public class EndPointClass
{
    public string app_api_endpoint;
    public string login;
    public string cloud;
    public string avtar_url;
    public string verifyDevice;
    public string playlist;
}
