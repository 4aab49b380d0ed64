/*
 * Drives the add-playlist and edit-playlist login screen for four source kinds: a server login
 * with username and password, an M3U link, a token-based server login, and a login code.
 * Button_LoginOptionWithPlaylist records the chosen kind in loginType and rearranges the shared
 * input fields. Button_Submit sends that kind to its Process method. Each Process method validates
 * the entry against a remote endpoint and then passes a PlaylistDataClass to SavePlaylist, which
 * writes it to the cloud or to the local database. A code login first fetches and decodes a
 * configuration into codeDataParse, which Button_LoginCode and Button_Activate then read.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scene singleton. Instance is set in Awake. The other managers are looked up in Start, after
/// every Awake in the scene has run, so those singletons already exist when the references are
/// taken.
/// </summary>
public class AllLoginManager : MonoBehaviour
{
    //Local
    public static AllLoginManager Instance { get; private set; }
    /// <summary>
    /// Holds one allLoginData value as an int. Button_LoginOptionWithPlaylist sets it, and
    /// Button_Submit, FillInputsForEditPlaylist and SavePlaylist branch on it.
    /// </summary>
    private int loginType;

    //Common
    [Header("Option Panel")]
    [SerializeField] private GameObject optionPanel;
    [SerializeField] private GameObject purpleLoginOption;

    [Header("Login Panel")]
    [SerializeField] private GameObject loginPanel;
    [SerializeField] private Image logoImage;
    [SerializeField] private TMP_Text loginTitle;
    [SerializeField] private TMP_Dropdown serverSelectDropdown;
    [SerializeField] private TMP_InputField playlistNameInput;
    [SerializeField] private TMP_InputField playlistURLInput;
    [SerializeField] private TMP_InputField passwordInput;
    [SerializeField] private TMP_InputField epgURLInput;
    [SerializeField] private GameObject submitButton;
    [SerializeField] private GameObject loginCodeButton;
    [SerializeField] private GameObject changeCodeButton;
    /// <summary>
    /// Focus order cycled by the Tab key. Null or inactive entries are skipped, so one list can
    /// serve every login layout.
    /// </summary>
    [SerializeField] private List<GameObject> tabOrderObjects;

    [SerializeField] private GameObject activateCodePanel;
    [SerializeField] private TMP_InputField deviceCodeInput;

    public enum fromForBack { none, fromAddPlaylist }
    /// <summary>
    /// These numbers match the type strings written into saved playlists: 1 and "1", 2 and "2", 4
    /// and "4", 5 and "5". UI buttons pass them as plain ints to Button_LoginOption.
    /// </summary>
    public enum allLoginData { loginWithXstream = 1, loginWithM3U = 2, loginWithOneStalker = 4, loginWithCode = 5 }
    /// <summary>
    /// Read by CheckBackCall when the option panel is open. fromAddPlaylist makes Back return to
    /// the playlist screen instead of offering to exit.
    /// </summary>
    [HideInInspector] public fromForBack backCheck;

    //Login With Playlist For Edit
    [Header("Playlist Edit")]
    [SerializeField] private bool isPlaylistEdit;
    public PlaylistDataClass playlistForEdit;

    //Login With Activation Code
    [Header("Login With Code")]
    public string loginCode;
    /// <summary>
    /// Null until a code lookup succeeds or a rebrand configuration is handed in. Button_LoginCode
    /// and Button_Activate refuse to continue while it is null.
    /// </summary>
    public CodeDataParse codeDataParse;

    //Local Ref
    private ScreenManager screenManager;
    private PurpleDB purpleDB;
    private PlaylistManager playlistManager;

    //System
    private void Awake() => Instance = this;

    private void Start()
    {
        screenManager = ScreenManager.Instance;
        purpleDB = PurpleDB.Instance;
        playlistManager = PlaylistManager.Instance;
    }
    private void ShowToast(string message) => screenManager.ShowToast(message, 2.0f);

    //Local Variable
    private int currentIndex = 0;
    private void Update() => HandleTabNavigation();
    /// <summary>
    /// Moves forward through tabOrderObjects with wrap-around and stops at the first usable entry.
    /// It visits at most one full cycle, and the current entry is checked last. For example, with 4
    /// entries and currentIndex 3, it tries 0, 1, 2 and then 3. If none is active, focus stays
    /// unchanged.
    /// </summary>
    private void HandleTabNavigation()
    {
        if (!loginPanel.activeInHierarchy || !Input.GetKeyDown(KeyCode.Tab))
            return;

        if (tabOrderObjects.Count == 0)
            return;

        int startIndex = currentIndex;

        do
        {
            currentIndex = (currentIndex + 1) % tabOrderObjects.Count;
            GameObject next = tabOrderObjects[currentIndex];
            if (next != null && next.activeInHierarchy)
            {
                EventSystem.current.SetSelectedGameObject(next);
                // Input fields are also activated, so the user can type right away without a
                // further click.
                if (next.TryGetComponent<TMP_InputField>(out var input))
                    input.ActivateInputField();
                break;
            }
        } while (currentIndex != startIndex);
    }
    public void Button_PurpleLoginOption() => screenManager.SetActiveScreen(screenManager.purpleLogInScreen);
    /// <summary>
    /// Also empties the device code used by the activation panel, so no earlier entry carries into
    /// a new login attempt.
    /// </summary>
    private void ClearInputs()
    {
        playlistNameInput.text = "";
        playlistURLInput.text = "";
        passwordInput.text = "";
        epgURLInput.text = "";
        deviceCodeInput.text = "";
    }
    public void StartingFace()
    {
        ClearInputs();
        optionPanel.SetActive(true);
        loginPanel.SetActive(false);
        purpleLoginOption.SetActive(!GlobleManager.HasPurpleLogin()); //Show Login button if not login
    }

    /// <summary>
    /// The shared fields are reused. For the server-login kinds, playlistURLInput holds the
    /// username and epgURLInput holds the server address, which is the same mapping the Process
    /// methods read back. For the code kind only the name is filled.
    /// </summary>
    private void FillInputsForEditPlaylist(PlaylistDataClass p)
    {
        playlistNameInput.text = p.playlist_name;
        if (loginType == (int)allLoginData.loginWithXstream || loginType == (int)allLoginData.loginWithOneStalker)
        {
            playlistURLInput.text = p.username;
            passwordInput.text = p.password;
            epgURLInput.text = p.dns;
        }
        else if (loginType == (int)allLoginData.loginWithM3U)
        {
            playlistURLInput.text = p.m3u_url;
            epgURLInput.text = p.epg;
        }
    }

    public void Button_LoginOption(int loginOption) => Button_LoginOptionWithPlaylist(loginOption);
    /// <summary>
    /// Resets all state for a fresh login or an edit, then shows the fields the chosen kind needs.
    /// ClearInputs must run before the fill step, or the old playlist values would be wiped. The
    /// extra buttons are hidden first, and each case then turns on only its own fields.
    /// </summary>
    public void Button_LoginOptionWithPlaylist(int loginOption, PlaylistDataClass oldplaylist = null)
    {
        isPlaylistEdit = (oldplaylist != null);
        playlistForEdit = oldplaylist;
        loginType = loginOption;
        ClearInputs();

        if (oldplaylist != null)
            FillInputsForEditPlaylist(oldplaylist);

        serverSelectDropdown.gameObject.SetActive(false);
        loginCodeButton.SetActive(false);
        changeCodeButton.SetActive(false);
        submitButton.SetActive(true);

        switch (loginType)
        {
            case (int)allLoginData.loginWithXstream:
                loginTitle.text = "Xstream Playlist URL";
                playlistNameInput.gameObject.SetActive(true);
                playlistURLInput.gameObject.SetActive(true);
                passwordInput.gameObject.SetActive(true);
                epgURLInput.gameObject.SetActive(true);
                SetPlaceholders("Username", "URL");
                break;

            case (int)allLoginData.loginWithM3U:
                loginTitle.text = "M3U Playlist";
                playlistNameInput.gameObject.SetActive(true);
                playlistURLInput.gameObject.SetActive(true);
                passwordInput.gameObject.SetActive(false);
                epgURLInput.gameObject.SetActive(true);
                SetPlaceholders("Playlist URL", "EPG URL");
                break;

            case (int)allLoginData.loginWithOneStalker:
                loginTitle.text = "Onestream Playlist URL";
                playlistNameInput.gameObject.SetActive(true);
                playlistURLInput.gameObject.SetActive(true);
                passwordInput.gameObject.SetActive(true);
                epgURLInput.gameObject.SetActive(true);
                SetPlaceholders("Username", "URL");
                break;

            case (int)allLoginData.loginWithCode:
                // Editing a code-based playlist only allows renaming. The "Login" title set here
                // is what ProcessLoginWithCode checks to pick its rename path.
                if (!isPlaylistEdit)
                {
                    loginTitle.text = "Login with Code";
                    playlistNameInput.gameObject.SetActive(false);
                    playlistURLInput.gameObject.SetActive(true);
                    passwordInput.gameObject.SetActive(false);
                    epgURLInput.gameObject.SetActive(false);

                    SetPlaceholders("Login Code", "");
                    // Dropping any earlier code and parsed configuration stops Button_LoginCode
                    // from acting on a previous lookup.
                    loginCode = string.Empty;
                    codeDataParse = null;
                }
                else
                {
                    loginTitle.text = "Login";
                    playlistNameInput.gameObject.SetActive(true);
                    playlistURLInput.gameObject.SetActive(false);
                    passwordInput.gameObject.SetActive(false);
                    epgURLInput.gameObject.SetActive(false);
                }

                break;
        }

        optionPanel.SetActive(false);
        loginPanel.SetActive(true);
        activateCodePanel.SetActive(false);
        // Initial focus is only set for a new entry. A code login starts in the code field and
        // every other kind starts in the name field.
        if (oldplaylist == null) EventSystem.current.SetSelectedGameObject(loginType == (int)allLoginData.loginWithCode ? playlistURLInput.gameObject : playlistNameInput.gameObject);
    }

    /// <summary>
    /// The placeholder text is only changed when the placeholder is a TextMeshProUGUI. Any other
    /// graphic keeps its existing text.
    /// </summary>
    private void SetPlaceholders(string urlText, string epgText)
    {
        if (playlistURLInput.placeholder is TextMeshProUGUI urlPlaceholder)
            urlPlaceholder.text = urlText;
        if (epgURLInput.placeholder is TextMeshProUGUI epgPlaceholder)
            epgPlaceholder.text = epgText;
    }
    /// <summary>
    /// An unrecognised loginType falls through the switch and nothing happens.
    /// </summary>
    public void Button_Submit()
    {
        switch (loginType)
        {
            case (int)allLoginData.loginWithXstream: ProcessXstream(); break;
            case (int)allLoginData.loginWithM3U: ProcessM3U(); break;
            case (int)allLoginData.loginWithOneStalker: ProcessOnestream(); break;
            case (int)allLoginData.loginWithCode: ProcessLoginWithCode(); break;
        }
    }

    /// <summary>
    /// Whitespace-only text counts as empty. With no fields passed, All returns true.
    /// </summary>
    private bool AllFieldsFilled(params TMP_InputField[] fields) => fields.All(f => !string.IsNullOrWhiteSpace(f.text));
    /// <summary>
    /// When editing, the playlist's own stored name is not counted against it. Example: the DB has
    /// one playlist named "A" and "A" is being edited under the same name, so 1 - 1 = 0 and the
    /// save is allowed. Renaming it to an existing "B" gives 1 - 0 = 1, and the save is rejected.
    /// </summary>
    private int ExistsPlaylistCount(string name) => purpleDB.ExistsPlaylistCountDB(name) - (isPlaylistEdit && playlistForEdit?.playlist_name == name ? 1 : 0);
    /// <summary>
    /// There are four routes. An edit of a playlist with a cloud id while logged in goes to the
    /// cloud. Any other edit updates the DB. A new playlist goes to the cloud while logged in and
    /// under the cloud limit. Otherwise it is added to the DB only.
    /// </summary>
    private void SavePlaylist(PlaylistDataClass pdc, PlaylistDataClass edit)
    {
        if (isPlaylistEdit)
        {
            if (!String.IsNullOrEmpty(edit.id) && GlobleManager.HasPurpleLogin())
            {
                Debug.Log("Cloud and DB Edit");
                // The cloud update reuses the stored local id, cloud id and token, so the existing
                // record is overwritten rather than duplicated.
                pdc.local_id = edit.local_id;
                pdc.id = edit.id;
                pdc.auth_token = edit.auth_token;
                playlistManager.SendToCloud(pdc);
            }
            else
            {
                //Old Playlist Data Url Or UserName Or Password Changed then needs to Delete All Data and ReAdd Data again
                Debug.Log("DB Edit");
                // Changing the server, username or password, or for M3U the link, points the
                // playlist at different content. Its cached categories and content are deleted so
                // they are reloaded from the new source.
                if (((loginType == (int)allLoginData.loginWithXstream || loginType == (int)allLoginData.loginWithOneStalker) && (edit.dns != pdc.dns || edit.username != pdc.username || edit.password != pdc.password)) || (loginType == (int)allLoginData.loginWithM3U && edit.m3u_url != pdc.m3u_url))
                {
                    purpleDB.DeleteCategoryDB(edit.local_id.ToString(), "live");
                    purpleDB.DeleteCategoryDB(edit.local_id.ToString(), "movie");
                    purpleDB.DeleteCategoryDB(edit.local_id.ToString(), "series");
                    purpleDB.DeleteLiveContentDB(edit.local_id.ToString());
                    purpleDB.DeleteMovieContentDB(edit.local_id.ToString());
                    purpleDB.DeleteSeriesContentDB(edit.local_id.ToString());
                    Debug.Log("Delete Playlist Old Category/Content Data");

                    //Old Favorits
                    List<ProfileDataClass> profiles = purpleDB.GetAllProfileDB().FindAll(pro => pro.playlist_id == edit.local_id.ToString()).ToList();
                    foreach (ProfileDataClass profile in profiles)
                        purpleDB.DeleteFavoritesByProfileId(profile.playlist_id);
                }
                // The DB row is updated in place under the old local_id, and the playlist list is
                // then rebuilt so the change shows.
                purpleDB.UpdatePlaylistDB(edit.local_id, pdc);
                playlistManager.CreatePlaylistObj(false);
            }
        }
        else if (!isPlaylistEdit)
        {
            // A playlist is only added to the cloud while fewer than 5 loaded playlists carry a
            // cloud id. With 5 such playlists, a new one is stored locally only.
            if (GlobleManager.HasPurpleLogin() && (playlistManager.playlistFromDB.FindAll(p => !string.IsNullOrEmpty(p.id)).ToList().Count < 5))
            {
                Debug.Log("Add Playlist Cloud and DB");
                playlistManager.SendToCloud(pdc);
            }
            else
            {
                Debug.Log("Add Playlist DB");
                purpleDB.AddPlaylistDB(pdc, true);
                // A code-login playlist (type "5") is re-read from the DB by name and opened
                // directly. Name uniqueness, checked earlier for the other kinds, lets that lookup
                // find the new row.
                if (pdc.type == "5") ProfileManager.Instance.PlaylistButtonClick(purpleDB.GetPlaylistFromKeyDB("playlist_name", pdc.playlist_name));
                else playlistManager.CreatePlaylistObj(false);
            }
        }
    }

    /// <summary>
    /// Checks the form, validates the credentials against the server and saves only on success. The
    /// server address is read from epgURLInput and the username from playlistURLInput.
    /// </summary>
    private void ProcessXstream()
    {
        if (!AllFieldsFilled(playlistNameInput, playlistURLInput, passwordInput, epgURLInput))
        { ShowToast("Please fill all details!"); return; }
        if (ExistsPlaylistCount(playlistNameInput.text) > 0) { ShowToast("Playlist name should be unique"); return; }
        // Every outcome of ValidateXstream invokes its callback, and that callback turns the
        // loader back off.
        screenManager.IsLoaderActive(true);

        ValidateXstream(success =>
        {
            screenManager.IsLoaderActive(false);
            if (!success)
            {
                ShowToast("Something went wrong please try again later!");
                Debug.Log("Something went wrong please try again later!");
            }
            else
            {
                Debug.Log("XstreamValidation_Success");
                var playlist = new PlaylistDataClass
                {
                    playlist_name = playlistNameInput.text,
                    type = "1",
                    dns = epgURLInput.text,
                    username = playlistURLInput.text,
                    password = passwordInput.text
                };
                SavePlaylist(playlist, playlistForEdit);
            }
        });

        //Local Call
        void ValidateXstream(Action<bool> callback)
        {
            string apiCall_Get = $"{epgURLInput.text}/player_api.php?username={playlistURLInput.text}&password={passwordInput.text}";
            Debug.Log($"ApiCall: {epgURLInput.text}/player_api.php?username={playlistURLInput.text}&password=***");
            GlobleManager.SendApiRequest(apiCall_Get, GlobleManager.RequestType.GET, null, null, null, json =>
            {
                try
                {
                    Debug.Log("true");
                    UserInfoRoot userInfo = JsonUtility.FromJson<UserInfoRoot>(json);

                    // A login is accepted only when auth is 1 and status is "Active". For example,
                    // auth 1 with status "Expired" gives false.
                    callback?.Invoke(userInfo != null && (userInfo.user_info?.auth == 1 && userInfo.user_info.status == "Active"));
                }
                catch (Exception e) { Debug.Log("flase: " + e); callback?.Invoke(false); }
            }, error =>
            {
                Debug.LogError($"XstreamValidation_GetError: {error}");
                WWWForm wwwForm = new WWWForm();
                wwwForm.AddField("username", playlistURLInput.text);
                wwwForm.AddField("password", passwordInput.text);

                string apiCall_Post = $"{epgURLInput.text}/player_api.php";
                Debug.Log($"ApiCall: {apiCall_Post}");
                GlobleManager.SendApiRequest(apiCall_Post, GlobleManager.RequestType.POST, null, null, wwwForm, response =>
                {
                    try
                    {
                        Debug.Log("true");
                        UserInfoRoot userInfo = JsonUtility.FromJson<UserInfoRoot>(response);

                        callback?.Invoke(userInfo != null && (userInfo.user_info?.auth == 1 && userInfo.user_info.status == "Active"));
                    }
                    catch (Exception e) { Debug.Log("flase: " + e); callback?.Invoke(false); }
                }, err =>
                {
                    Debug.LogError($"XstreamValidation_PostError: {err}");
                    callback?.Invoke(false);
                });
            });
        }

    }

    /// <summary>
    /// Downloads the playlist link itself and saves only if the body looks like a real M3U. The EPG
    /// link is optional and is stored as entered.
    /// </summary>
    private void ProcessM3U()
    {
        if (!AllFieldsFilled(playlistNameInput, playlistURLInput)) { ShowToast("Please fill all details!"); return; }
        if (ExistsPlaylistCount(playlistNameInput.text) > 0) { ShowToast("Playlist name should be unique"); return; }
        screenManager.IsLoaderActive(true);

        string apiCall = playlistURLInput.text ?? "";
        Debug.Log($"ApiCall: {apiCall}");
        GlobleManager.SendApiRequest(apiCall, GlobleManager.RequestType.GET, null, null, null, response =>
        {
            screenManager.IsLoaderActive(false);
            if (IsValidM3UContent(response))
            {
                Debug.Log("M3UValidation_GetSuccess");
                var playlist = new PlaylistDataClass { playlist_name = playlistNameInput.text, type = "2", m3u_url = playlistURLInput.text, epg = epgURLInput.text };
                SavePlaylist(playlist, playlistForEdit);
            }
            else
            {
                Debug.Log("Something went wrong please try again later!");
                ShowToast("Something went wrong please try again later!");
            }
        }, error =>
        {
            screenManager.IsLoaderActive(false);
            Debug.LogError($"M3UValidation_GetError: {error}");
            ShowToast("Something went wrong please try again later!");
        });
    }
    /// <summary>
    /// Accepts the text as soon as an #EXTINF line is directly followed by a line that does not
    /// start with "#", meaning an entry line. For example, "#EXTM3U", "#EXTINF:-1,A", "stream1"
    /// passes at index 1. A file that ends on #EXTINF fails.
    /// </summary>
    internal static bool IsValidM3UContent(string res) //M3U Validation
    {
        if (string.IsNullOrWhiteSpace(res)) return false;

        // Splitting on both '\r' and '\n' with empty entries removed means CRLF files give no
        // blank lines between an #EXTINF and its entry.
        string[] lines = res.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lines.Length - 1; i++)
            if (lines[i].Trim().StartsWith("#EXTINF") && !lines[i + 1].Trim().StartsWith("#")) return true;

        return false;
    }

    /// <summary>
    /// Authenticates with a form POST to the server's auth path, and stores the returned auth_token
    /// with the playlist. As in the server login, the username comes from playlistURLInput and the
    /// server from epgURLInput.
    /// </summary>
    private void ProcessOnestream()
    {
        if (!AllFieldsFilled(playlistNameInput, playlistURLInput, passwordInput, epgURLInput))
        { ShowToast("Please fill all details!"); return; }
        if (ExistsPlaylistCount(playlistNameInput.text) > 0) { ShowToast("Playlist name should be unique"); return; }
        screenManager.IsLoaderActive(true);

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("username", playlistURLInput.text);
        wwwForm.AddField("password", passwordInput.text);

        string apiCall = $"{epgURLInput.text}/play/b2c/v1/auth";
        Debug.Log($"ApiCall: {apiCall}");
        GlobleManager.SendApiRequest(apiCall, GlobleManager.RequestType.POST, null, null, wwwForm, response =>
        {
            Debug.Log("OneStreamValidation_PostSuccess");
            screenManager.IsLoaderActive(false);
            JObject json; string authToken, exp;
            try
            {
                json = JObject.Parse(response);
                // A response without auth_token or exp makes the indexer return null, and ToString
                // then throws. The catch turns that into a toast with no save.
                authToken = json["auth_token"].ToString();
                exp = json["exp"].ToString();
            }
            catch (Exception e) { Debug.Log("OneStreamValidation_Error: " + e); ShowToast("Something went wrong please try again later!"); return; }
            var playlist = new PlaylistDataClass
            {
                playlist_name = playlistNameInput.text,
                type = "4",
                dns = epgURLInput.text,
                username = playlistURLInput.text,
                password = passwordInput.text,
                auth_token = authToken
            };
            SavePlaylist(playlist, playlistForEdit);
        }, error =>
        {
            Debug.Log("OneStreamValidation_PostError: " + error);
            screenManager.IsLoaderActive(false);
            ShowToast("Something went wrong please try again later!");
        });
    }

    /// <summary>
    /// Chooses its mode by matching the title text together with the edit flag. These strings must
    /// stay identical to those set in Button_LoginOptionWithPlaylist and in the code-success
    /// branch, or neither branch runs.
    /// </summary>
    private void ProcessLoginWithCode()
    {
        if (loginTitle.text == "Login" && isPlaylistEdit) //Must Be App Already Login With CodeData
        {
            if (!AllFieldsFilled(playlistNameInput))
            { ShowToast("Please Enter Name"); Debug.Log("Please Enter Name"); return; }

            // Renaming keeps the stored connection details and reseller code. Only the name comes
            // from the form.
            var playlist = new PlaylistDataClass
            {
                playlist_name = playlistNameInput.text,
                type = playlistForEdit.type,
                dns = playlistForEdit.dns,
                username = playlistForEdit.username,
                password = playlistForEdit.password,
                reseller_code = playlistForEdit.reseller_code
            };
            SavePlaylist(playlist, playlistForEdit);
        }
        else if (loginTitle.text == "Login with Code" && !isPlaylistEdit)
        {
            if (!AllFieldsFilled(playlistURLInput)) { ShowToast("Please Enter Code"); Debug.Log("Please Enter Code"); return; }
            screenManager.IsLoaderActive(true);

            // The entered code is appended directly to the configured endpoint to form the lookup
            // URL.
            string baseurl = screenManager.endPointData.endpoint.app_api_endpoint + playlistURLInput.text;//endpoints.json -> app_api_endpoint + /{code} -> Base API
            Debug.Log("ApiURL" + baseurl);

            GlobleManager.SendApiRequest(baseurl, GlobleManager.RequestType.GET, null, null, null, response =>
            {
                screenManager.IsLoaderActive(false);
                // A missing code is detected by the response text rather than by the request
                // failing, because this answer arrives on the success callback.
                if (response.Contains("App not found"))
                {
                    Debug.LogError($"CodeValidation_GetError: {response}");
                    ShowToast("Code not Valid");
                    return;
                }

                loginCode = playlistURLInput.text;
                Debug.Log("CodeValidation_GetSuccess: " + loginCode);

                // The body is passed through DecodeToken four times. Each pass returns its input
                // unchanged if it cannot decode, so extra passes on plain text do no harm.
                string decodeUrl = DecodeToken(DecodeToken(DecodeToken(DecodeToken(response))));

                Debug.Log(decodeUrl);

                // Only the "Xstream" and "Activate" modes change the screen. Any other app_mode
                // leaves the code form as it is.
                codeDataParse = JsonUtility.FromJson<CodeDataParse>(decodeUrl);
                if (codeDataParse.app_mode == "Xstream")
                {
                    Debug.Log("CodeValidation_app_mode = Xstream");
                    ClearInputs();
                    loginTitle.text = "Login";

                    // The configuration flags are the strings "true" and "false", not booleans, so
                    // they are compared as text.
                    playlistNameInput.gameObject.SetActive(codeDataParse.app_conf.multi_profile == "true");
                    serverSelectDropdown.gameObject.SetActive(codeDataParse.app_conf.server_selection == "true");
                    playlistURLInput.gameObject.SetActive(true);
                    passwordInput.gameObject.SetActive(true);
                    epgURLInput.gameObject.SetActive(false);
                    // Submit is swapped for the login-code button, so the next press goes to
                    // Button_LoginCode instead of Button_Submit.
                    submitButton.SetActive(false);
                    loginCodeButton.SetActive(true);
                    changeCodeButton.SetActive(true);

                    SetPlaceholders("Username", "URL");

                    if (codeDataParse.app_conf.server_selection == "true")
                    {
                        serverSelectDropdown.ClearOptions();
                        // Options are added in app_dns order, so the dropdown's value can be used
                        // directly as an index into app_dns.
                        foreach (var server in codeDataParse.app_dns) serverSelectDropdown.options.Add(new TMP_Dropdown.OptionData(server.dns_title));
                        serverSelectDropdown.RefreshShownValue();
                    }
                }
                else if (codeDataParse.app_mode == "Activate")
                {
                    Debug.Log("CodeValidation_app_mode = Activate");
                    activateCodePanel.SetActive(true);
                }
            }, error =>
            {
                Debug.LogError($"CodeValidation_GetError: {error}");
                screenManager.IsLoaderActive(false);
                ShowToast("Something went wrong please try again later!");
            });
        }
    }
    /// <summary>
    /// Applies an already parsed rebrand configuration without a code lookup. It mirrors the
    /// code-success path, except that changing the code is not offered.
    /// </summary>
    public void ProcessWithReBrandCodeAsync(CodeDataParse codeData)
    {
        logoImage.sprite = screenManager.reBrandAppLogo;
        screenManager.SetActiveScreen(screenManager.allLoginsScreen);
        // This call clears loginCode and codeDataParse, so both must be assigned after it, not
        // before.
        Button_LoginOptionWithPlaylist((int)allLoginData.loginWithCode);
        loginCode = screenManager.reBrandCode;
        codeDataParse = codeData;

        if (codeDataParse.app_mode == "Xstream")
        {
            Debug.Log("CodeValidation_app_mode = Xstream");
            ClearInputs();
            loginTitle.text = "Login";

            playlistNameInput.gameObject.SetActive(codeDataParse.app_conf.multi_profile == "true");
            serverSelectDropdown.gameObject.SetActive(codeDataParse.app_conf.server_selection == "true");
            playlistURLInput.gameObject.SetActive(true);
            passwordInput.gameObject.SetActive(true);
            epgURLInput.gameObject.SetActive(false);
            submitButton.SetActive(false);
            loginCodeButton.SetActive(true);
            changeCodeButton.SetActive(false);

            SetPlaceholders("Username", "URL");

            if (codeDataParse.app_conf.server_selection == "true")
            {
                serverSelectDropdown.ClearOptions();
                foreach (var server in codeDataParse.app_dns) serverSelectDropdown.options.Add(new TMP_Dropdown.OptionData(server.dns_title));
                serverSelectDropdown.RefreshShownValue();
            }
        }
        else if (codeDataParse.app_mode == "Activate")
        {
            Debug.Log("CodeValidation_app_mode = Activate");
            activateCodePanel.SetActive(true);
        }
    }

    /// <summary>
    /// Decodes URL-safe Base64: it maps '-' and '_' back to '+' and '/' and restores the missing
    /// padding. For example, a length of 6 gives 6 % 4 = 2, so "==" is added to reach 8. A length
    /// with remainder 1 cannot be valid, throws, and returns the input unchanged.
    /// </summary>
    private static string DecodeToken(string encodedUrl)
    {
        if (string.IsNullOrEmpty(encodedUrl)) return string.Empty;
        try
        {
            string base64 = encodedUrl.Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }
            byte[] data = Convert.FromBase64String(base64);
            return System.Text.Encoding.UTF8.GetString(data);
        }
        catch
        {
            return encodedUrl;
        }
    }

    /// <summary>
    /// Validates the code-login credentials against the configured servers. With server selection,
    /// only the chosen server is tried, and any failure reports false. Without it, servers are
    /// tried in list order until one accepts. Each server gets a GET first and then a POST if the
    /// GET fails. isValidated makes sure the callback reports success at most once.
    /// </summary>
    private void ProcessCodeLogin(Action<bool, string> callback, bool useServerSelection = true)
    {
        string username = playlistURLInput.text;
        string password = passwordInput.text;
        int currentDnsIndex = 0;
        bool isValidated = false;

        if (useServerSelection)
        {
            DnsData selectedDns = codeDataParse.app_dns[serverSelectDropdown.value];
            // The index comes from the same list, so TryNextDns starts at the selected server.
            currentDnsIndex = codeDataParse.app_dns.IndexOf(selectedDns);
            TryNextDns();
            return;
        }

        currentDnsIndex = 0;
        TryNextDns();

        void TryNextDns()
        {
            if (isValidated) return;

            // Running past the last server reports failure with an empty server string.
            if (currentDnsIndex >= codeDataParse.app_dns.Count)
            {
                Debug.Log("All DNS failed");
                callback?.Invoke(false, string.Empty);
                return;
            }

            // The post-increment means a retry from any failure moves on to the next server.
            DnsData dns = codeDataParse.app_dns[currentDnsIndex++];
            string apiCall_Get = dns.url + "/player_api.php?username=" + username + "&password=" + password;
            Debug.Log("ApiCall: " + dns.url + "/player_api.php?username=" + username + "&password=***");

            GlobleManager.SendApiRequest(apiCall_Get, GlobleManager.RequestType.GET, null, null, null, getResponse =>
            {
                if (!isValidated) ProcessCodeLoginResponse(getResponse, dns.url);
            }, getError =>
            {
                Debug.LogError($"GET failed on {dns.url}, trying POST... {getError}");

                WWWForm wwwForm = new WWWForm();
                wwwForm.AddField("username", username);
                wwwForm.AddField("password", password);

                string apiCall_Post = dns.url + "/player_api.php";
                Debug.Log("ApiCall: " + apiCall_Post);

                GlobleManager.SendApiRequest(apiCall_Post, GlobleManager.RequestType.POST, null, null, wwwForm, postResponse =>
                {
                    if (!isValidated) ProcessCodeLoginResponse(postResponse, dns.url);
                }, postError =>
                {
                    Debug.LogError($"POST failed on {dns.url}: {postError}");

                    if (!useServerSelection) TryNextDns();
                    else callback?.Invoke(false, dns.url);
                });
            });
        }

        void ProcessCodeLoginResponse(string json, string dnsUrl)
        {
            try
            {
                UserInfoRoot userInfo = JsonUtility.FromJson<UserInfoRoot>(json);

                // On success the callback receives the server URL that accepted the login.
                // Button_LoginCode stores it as the playlist's server in the non-selection mode.
                if (userInfo != null && (userInfo.user_info?.auth == 1 && userInfo.user_info.status == "Active"))
                {
                    if (!isValidated)
                    {
                        isValidated = true;
                        callback?.Invoke(true, dnsUrl);
                    }
                }
                else if (!useServerSelection) TryNextDns();
                else callback?.Invoke(false, dnsUrl);
            }
            catch (Exception e)
            {
                Debug.Log("Parse Error: " + e);
                if (!useServerSelection) TryNextDns();
                else callback?.Invoke(false, dnsUrl);
            }
        }
    }

    /// <summary>
    /// With no parsed configuration, the user is sent back to code entry. The duplicate check runs
    /// before the request when a server is selected, because the server is already known. Without
    /// selection, it runs after validation, once the accepting server is known. A server_selection
    /// value other than "true" or "false" does nothing.
    /// </summary>
    public void Button_LoginCode()
    {
        if (codeDataParse == null)
        {
            ShowToast("Something went wrong please try again later!");
            Debug.Log("Something went wrong please try again later!");
            Button_ChangeCode();
            return;
        }

        if (codeDataParse.app_conf.server_selection == "true")
        {
            if ((codeDataParse.app_conf.multi_profile == "true" && !AllFieldsFilled(playlistNameInput, playlistURLInput, passwordInput)) || (codeDataParse.app_conf.multi_profile == "false" && !AllFieldsFilled(playlistURLInput, passwordInput)))
            {
                ShowToast("Please fill all details!");
                return;
            }

            string playlistType = "5";
            // Without multi-profile, the name field is hidden, so a fixed default name is used.
            string playlistName = codeDataParse.app_conf.multi_profile == "true" ? playlistNameInput.text : "Purple Player";
            string playlistDns = codeDataParse.app_dns[serverSelectDropdown.value].url.ToString();
            string playlistUsername = playlistURLInput.text;
            string playlistPassowrd = passwordInput.text;
            List<PlaylistDataClass> playlists = purpleDB.GetAllPlaylistsDB().FindAll(p => p.type == playlistType);

            // An identical code-login playlist (same name, server, username and password) already
            // exists, so no request is sent.
            if (playlists.Any(p => p.playlist_name == playlistName && p.dns == playlistDns && p.username == playlistUsername && p.password == playlistPassowrd))
            {
                ShowToast("Something went wrong please try again later!");
                Debug.Log("Something went wrong please try again later!");
                return;
            }

            screenManager.IsLoaderActive(true);

            ProcessCodeLogin((success, dns) =>
            {
                screenManager.IsLoaderActive(false);

                if (!success)
                {
                    ShowToast("Something went wrong please try again later!");
                    Debug.Log("Something went wrong please try again later!");
                }
                else
                {
                    Debug.Log("Validation Success with serverSelection: " + dns);

                    var playlist = new PlaylistDataClass
                    {
                        playlist_name = playlistName,
                        type = playlistType,
                        dns = playlistDns,
                        username = playlistUsername,
                        password = playlistPassowrd,
                        reseller_code = loginCode
                    };
                    SavePlaylist(playlist, playlistForEdit);
                }
            }, true);
        }
        else if (codeDataParse.app_conf.server_selection == "false")
        {
            if ((codeDataParse.app_conf.multi_profile == "true" && !AllFieldsFilled(playlistNameInput, playlistURLInput, passwordInput)) || (codeDataParse.app_conf.multi_profile == "false" && !AllFieldsFilled(playlistURLInput, passwordInput)))
            {
                ShowToast("Please fill all details!");
                return;
            }

            screenManager.IsLoaderActive(true);
            ProcessCodeLogin((success, dns) =>
            {
                screenManager.IsLoaderActive(false);

                if (!success)
                {
                    ShowToast("Something went wrong please try again later!");
                    Debug.Log("Something went wrong please try again later!");
                }
                else
                {
                    string playlistType = "5";
                    string playlistName = codeDataParse.app_conf.multi_profile == "true" ? playlistNameInput.text : "Purple Player";
                    // The server comes from the validation callback, which is the first server in
                    // the list that accepted the credentials.
                    string playlistDns = dns;
                    string playlistUsername = playlistURLInput.text;
                    string playlistPassowrd = passwordInput.text;
                    List<PlaylistDataClass> playlists = purpleDB.GetAllPlaylistsDB().FindAll(p => p.type == playlistType);

                    if (playlists.Any(p => p.playlist_name == playlistName && p.dns == playlistDns && p.username == playlistUsername && p.password == playlistPassowrd))
                    {
                        ShowToast("Something went wrong please try again later!");
                        Debug.Log("Something went wrong please try again later!");
                        return;
                    }

                    Debug.Log("Validation Success without serverSelection: " + dns);

                    var playlist = new PlaylistDataClass
                    {
                        playlist_name = playlistName,
                        type = playlistType,
                        dns = playlistDns,
                        username = playlistUsername,
                        password = playlistPassowrd,
                        reseller_code = loginCode
                    };
                    SavePlaylist(playlist, playlistForEdit);
                }
            }, false);
        }
    }

    public void Button_ChangeCode() => Button_LoginOption((int)allLoginData.loginWithCode);

    /// <summary>
    /// Kept in PlayerPrefs under a fixed key, so it survives restarts. It returns an empty string
    /// until a device code has been verified once.
    /// </summary>
    public static string ActivateDeviceCode
    {
        get => PlayerPrefs.GetString("ActivateDeviceCode", "");
        set => PlayerPrefs.SetString("ActivateDeviceCode", value);
    }

    /// <summary>
    /// Runs in two stages. First it verifies the device code. Then it fetches the playlists linked
    /// to that code and adds each one not already stored. Both stages judge success by text found
    /// in the response body.
    /// </summary>
    public void Button_Activate()
    {
        if (String.IsNullOrEmpty(deviceCodeInput.text.Trim()))
        {
            ShowToast("Please enter activation code");
            Debug.Log("Please enter activation code");
            return;
        }

        if (codeDataParse == null)
        {
            ShowToast("Something went wrong please try again later!");
            Debug.Log("Something went wrong please try again later!");
            return;
        }

        screenManager.IsLoaderActive(true);

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("device_code", deviceCodeInput.text);
        wwwForm.AddField("mac_type", "1");
        // The device's unique identifier from SystemInfo is sent in the mac_address field.
        wwwForm.AddField("mac_address", SystemInfo.deviceUniqueIdentifier.ToString());
        wwwForm.AddField("ip_address", GetLocalIPAddress());
        wwwForm.AddField("device_type", SystemInfo.deviceType.ToString());
        wwwForm.AddField("platform", "Unity");
        wwwForm.AddField("app_name", "Purple-Player-Unity");

        string apiUrl = screenManager.endPointData.endpoint.verifyDevice ?? "";
        Debug.Log("ApiCall: " + apiUrl);

        GlobleManager.SendApiRequest(apiUrl, GlobleManager.RequestType.POST, null, null, wwwForm, response =>
        {
            if (response.Contains("Code Verified successfully"))
            {
                Debug.Log("verifyDeviceCode_PostSuccess");
                ActivateDeviceCode = deviceCodeInput.text;

                WWWForm wwwFormGetPlaylist = new WWWForm();
                wwwFormGetPlaylist.AddField("device_code", deviceCodeInput.text);

                string apiUrlGetPlaylist = screenManager.endPointData.endpoint.playlist ?? "";
                Debug.Log("ApiCall: " + apiUrlGetPlaylist);

                GlobleManager.SendApiRequest(apiUrlGetPlaylist, GlobleManager.RequestType.POST, null, null, wwwFormGetPlaylist, res =>
                {
                    if (res.Contains("Get Playlist successfully"))
                    {
                        Debug.Log("playlistByDevice_PostSuccess");
                        PlaylistResponse playlistResponse = JsonUtility.FromJson<PlaylistResponse>(res);

                        for (int i = 0; i < playlistResponse.data.Count; i++)
                        {
                            PlaylistDataClass playlist = playlistResponse.data[i].playlist;
                            // The DB is re-read on every pass, so playlists added earlier in this
                            // loop also count. A repeated id and user_id pair in one response is
                            // therefore stored once.
                            List<PlaylistDataClass> playlists = purpleDB.GetAllPlaylistsDB().FindAll(p => p.activate == "true").ToList();
                            PlaylistDataClass existingPlaylist = playlists.Find(p => p.id == playlist.id && p.user_id == playlist.user_id);

                            if (existingPlaylist != null) Debug.Log("Playlist \"" + existingPlaylist.id + "\" are already Exists.");
                            else
                            {
                                PlaylistDataClass pdc = new PlaylistDataClass
                                {
                                    id = playlist.id,
                                    user_id = playlist.user_id,
                                    playlist_name = playlist.playlist_name,
                                    type = playlist.type,
                                    dns = playlist.dns,
                                    username = playlist.username,
                                    password = playlist.password,
                                    reseller_code = playlist.reseller_code,
                                    m3u_url = playlist.m3u_url,
                                    epg = playlist.epg,
                                    auth_token = playlist.auth_token,
                                    activate = "true"
                                };
                                purpleDB.AddPlaylistDB(pdc, true);
                            }
                        }
                        // Called after the loop, so the list is rebuilt once for all added
                        // playlists.
                        playlistManager.CreatePlaylistObj(false);
                    }
                    else
                    {
                        Debug.LogError($"playlistByDevice_PostError: {res}");
                        screenManager.IsLoaderActive(false);
                        ShowToast("Authentication failed!");
                    }
                }, err =>
                {
                    Debug.LogError($"playlistByDevice_PostError: {err}");
                    screenManager.IsLoaderActive(false);
                    ShowToast("Something went wrong please try again later!");
                });
            }
            else
            {
                Debug.LogError($"verifyDeviceCode_PostError: {response}");
                screenManager.IsLoaderActive(false);
                ShowToast("Authentication failed!");
            }
        }, err =>
        {
            Debug.LogError($"verifyDeviceCode_PostError: {err}");
            screenManager.IsLoaderActive(false);
            ShowToast("Something went wrong please try again later!");
        });

        // Returns the first IPv4 address of this host. A failed host lookup is treated as no
        // addresses, and "No IP Found" is sent in that case.
        string GetLocalIPAddress()
        {
            string ipAddress = "";
            IPAddress[] addresses;
            try { addresses = Dns.GetHostEntry(Dns.GetHostName()).AddressList; }
            catch (SocketException) { addresses = new IPAddress[0]; }
            foreach (var ip in addresses)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddress = ip.ToString();
                    break;
                }
            }
            return string.IsNullOrEmpty(ipAddress) ? "No IP Found" : ipAddress;
        }
    }

    /// <summary>
    /// Returns from the login form to the option panel without saving anything.
    /// </summary>
    public void Button_Skip()
    {
        optionPanel.SetActive(true);
        loginPanel.SetActive(false);
    }

    /// <summary>
    /// Back handling applies only while the login screen is shown. On the option panel, Back goes
    /// to the playlists or offers to exit, depending on backCheck. On the login form, the cases are
    /// checked in order: edit, rebrand, open data popup, existing playlists, and finally a return
    /// to the option panel.
    /// </summary>
    public void CheckBackCall()
    { 
        if (!screenManager.allLoginsScreen.activeInHierarchy) return;

        if (optionPanel.activeInHierarchy && !loginPanel.activeInHierarchy)
        {
            if (backCheck == fromForBack.fromAddPlaylist) { Debug.Log("Goto PLaylist Screen"); screenManager.SetActiveScreen(screenManager.playlistScreen); }
            else screenManager.ShowExitPopup("Exit", "Are you sure you want to exit?", "Exit", "Cancel", () => { Debug.Log("Application Quit"); Application.Quit(); }); //Exit App
        }
        else if (!optionPanel.activeInHierarchy && loginPanel.activeInHierarchy)
        {
            // Clearing the edit flag here makes a later entry into the form start as a new login
            // unless an edit is requested again.
            if (isPlaylistEdit) { Debug.Log("Goto PLaylist Screen"); screenManager.SetActiveScreen(screenManager.playlistScreen); isPlaylistEdit = false; }
            else if (screenManager.isReBrand) screenManager.ShowExitPopup("Exit", "Are you sure you want to exit?", "Exit", "Cancel", () => { Debug.Log("Application Quit"); Application.Quit(); });
            else if (screenManager.loadDataPopup.activeInHierarchy) { screenManager.loadDataPopup.SetActive(false); Debug.Log("LoadData Popup Close"); }
            else if (playlistManager.playlistFromDB.Count > 0) { Debug.Log("Goto Playlist Screen"); playlistManager.CreatePlaylistObj(false); }

            else { Debug.Log("Goto option Panel"); optionPanel.SetActive(true); loginPanel.SetActive(false); }
        }
    }
}
