/*
 * Manages viewer profiles inside the open playlist: listing them, creating, editing, deleting, PIN
 * locking and choosing avatar images. Opening a cloud playlist first uploads any local-only
 * profiles, then pulls the cloud list and reconciles the local database with it, and only then
 * rebuilds the profile buttons from the database. Edits and creations go to the cloud when an
 * access token exists and are always mirrored into the local database, falling back to local-only
 * storage when no token is held. Callback-based network calls are wrapped in TaskCompletionSource
 * tasks so the sync steps can be awaited in order. The create/edit form shares state
 * (isProfileEdit, oldProfile, securePin, currentProfileImage) that the Button_ handlers set before
 * submit reads it.
 */
using System;
using SimpleJSON;
using TMPro;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.UI;
using MyDownloadManager;
using Newtonsoft.Json.Linq;
#pragma warning disable CS0618

/// <summary>
/// Scene singleton that drives the profile screen; other managers reach it through Instance.
/// </summary>
public class ProfileManager : MonoBehaviour
{
    public static ProfileManager Instance { get; private set; }

    [Space(10)]
    public PlaylistDataClass openPlaylist;
    /// <summary>
    /// Profile the user picked last, or for a local playlist the first profile stored under it.
    /// </summary>
    public ProfileDataClass openProfile;
    [Space(10)]
    [SerializeField] private List<AllProfileData> profileFromCloud = new List<AllProfileData>();
    /// <summary>
    /// Snapshot of the whole local profile table taken after the cloud sync.
    /// </summary>
    [SerializeField] private List<ProfileDataClass> profileFromDB = new List<ProfileDataClass>();
    /// <summary>
    /// Profiles of the open cloud playlist; drives the buttons, the five-profile cap and the name
    /// uniqueness check.
    /// </summary>
    [SerializeField] private List<ProfileDataClass> openPlaylistProfile = new List<ProfileDataClass>();
    [SerializeField] private List<ProfileDataClass> openLocalPlaylistProfile = new List<ProfileDataClass>();

    [Space]
    [SerializeField] private string currentProfileImage = string.Empty;
    /// <summary>
    /// PIN chosen in the form; empty means the profile is not locked.
    /// </summary>
    [SerializeField] private string securePin = string.Empty;

    [Space(10)]
    [Header("EditProfile")]
    [SerializeField] private bool isProfileEdit;
    /// <summary>
    /// Profile being edited; its values are compared with the form to decide which edit calls to
    /// send.
    /// </summary>
    [SerializeField] private ProfileDataClass oldProfile;

    [Header("All Profile Panel")]
    [SerializeField] private GameObject deleletProfile;
    [SerializeField] private GameObject allProfilePanel;
    [SerializeField] private ProfileButtonPrefab profilePrefab;
    [SerializeField] private RectTransform profilePrefabContent;
    [SerializeField] private Transform addProfileButton;
    [SerializeField] private GameObject enterPinPanel;
    [SerializeField] private TMP_InputField enterPinInput;

    [Space(20)]
    [Header("Profile Create Panel")]
    [SerializeField] private GameObject profileCreatePanel;
    [Header("Profile Data")]
    [SerializeField] private GameObject profileDataPanel;
    [SerializeField] private TMP_Text headerText;
    [SerializeField] private Image profileImage;
    [SerializeField] private Sprite profileSplashHolder;
    [SerializeField] private TMP_InputField nameInput;
    [SerializeField] private GameObject secureOnImage;
    [Header("Set Pin")]
    [SerializeField] private GameObject setPinPanel;
    [SerializeField] private TMP_InputField pinInput;
    [SerializeField] private TMP_InputField confirmPinInput;
    [Header("Profile Images Panel")]
    [SerializeField] private GameObject profileImagesPanel;
    /// <summary>
    /// Avatar catalogue, fetched once and kept for the rest of the session.
    /// </summary>
    private ProfileImageClass allProfileImages;
    [SerializeField] private PICategoryPrefab piCategoryPrefab;
    [SerializeField] private ScrollRect piCategoryContent;

    /// <summary>
    /// Profile buttons are pooled: created on demand, reused by index and hidden when not needed.
    /// </summary>
    private readonly List<ProfileButtonPrefab> createdProfileObjPool = new List<ProfileButtonPrefab>();
    private readonly List<PICategoryPrefab> createdPICategoryObjPool = new List<PICategoryPrefab>();


    private ScreenManager screenManager;
    private PurpleDB purpleDB;
    private DataFetchManager dataFetchManager;

    /// <summary>
    /// Action run after a correct PIN, set by OpenEnterPinPanel.
    /// </summary>
    private System.Action _onSuccessCallback;
    private ProfileDataClass profileForPinCheck;

    private void Awake()
    {
        // Set in Awake so other components can use Instance from their own Start.
        Instance = this;
    }

    private void Start()
    {
        // Taken in Start rather than Awake so the other singletons have already set their Instance
        // in their own Awake.
        screenManager = ScreenManager.Instance;
        purpleDB = PurpleDB.Instance;
        dataFetchManager = DataFetchManager.Instance;

        InitProfileScreen();
    }

    /// <summary>
    /// Every message in this class is shown for two seconds.
    /// </summary>
    private void ShowToast(string message)
    {
        screenManager.ShowToast(message, 2f);
    }

    /// <summary>
    /// Resets the screen to the list view with an empty, unlocked "Add Profile" form hidden behind
    /// it.
    /// </summary>
    private void InitProfileScreen()
    {
        allProfilePanel.SetActive(true);
        profileCreatePanel.SetActive(false);

        profileDataPanel.SetActive(true);
        headerText.text = "Add Profile";
        profileImage.sprite = profileSplashHolder;
        nameInput.text = "";
        secureOnImage.SetActive(false);
        pinInput.text = "";
        confirmPinInput.text = "";
        profileImagesPanel.SetActive(false);
    }

    public void Button_Switchplaylist()
    {
        // Leaving only happens after confirmation; the playlist screen is then shown and its list
        // rebuilt.
        screenManager.ShowExitPopup("SWITCH PLAYLIST", "Are you sure want to switch playlist?", "Yes", "No",
            onYesClick: () =>
            {
                screenManager.SetActiveScreen(screenManager.playlistScreen);
                PlaylistManager.Instance.CreatePlaylistObj(false);
            });
    }

    /// <summary>
    /// Toggles delete mode by flipping each button's delete control, hidden ones included.
    /// </summary>
    public void Button_DeleteProfile()
    {
        if (createdProfileObjPool.Count <= 0) return;

        foreach (var profileButton in createdProfileObjPool)
        {
            profileButton.deleteButton.SetActive(!profileButton.deleteButton.activeSelf);
        }
    }



    /// <summary>
    /// Clears the shared form state so nothing from an earlier edit carries into the new profile.
    /// </summary>
    public void Button_AddProfile()
    {
        allProfilePanel.SetActive(false);

        isProfileEdit = false;
        currentProfileImage = string.Empty;
        securePin = string.Empty;
        headerText.text = "Add Profile";
        profileImage.sprite = profileSplashHolder;
        nameInput.text = "";
        secureOnImage.SetActive(false);
        profileImagesPanel.SetActive(false);

        profileDataPanel.SetActive(true);
        profileCreatePanel.SetActive(true);
    }

    /// <summary>
    /// Loads an existing profile into the shared form and switches the form into edit mode.
    /// </summary>
    public void Button_EditProfile(ProfileDataClass profile)
    {
        allProfilePanel.SetActive(false);

        oldProfile = profile;

        currentProfileImage = oldProfile.profile_image;
        // A stored PIN of "0" means no PIN, so it becomes empty here, matching how the form treats
        // unlocked profiles.
        securePin = oldProfile.pin == "0" ? string.Empty : oldProfile.pin;


        headerText.text = "Edit Profile";
        if (!string.IsNullOrEmpty(currentProfileImage))
        {
            // The sprite comes from the avatar catalogue or an image download and may arrive after
            // this method returns; a miss falls back to the placeholder.
            GetProfileSprite(currentProfileImage, (sprite) =>
            {
                if (sprite != null)
                {
                    this.profileImage.sprite = sprite;
                    Debug.Log("Got sprite!");
                }
                else
                {
                    this.profileImage.sprite = profileSplashHolder;
                    Debug.Log("Sprite not found or failed to download.");
                }
            });
        }
        else
        {
            profileImage.sprite = profileSplashHolder;
        }
        nameInput.text = oldProfile.profile_name;
        secureOnImage.SetActive(!string.IsNullOrEmpty(securePin));
        profileImagesPanel.SetActive(false);

        profileDataPanel.SetActive(true);
        profileCreatePanel.SetActive(true);

        // Set last; Button_SubmitOnCreateProfile reads it to call EditProfile instead of
        // CreateProfile.
        isProfileEdit = true;
    }

    /// <summary>
    /// Deletes one profile in the cloud and, only on success, from the local database, then
    /// rebuilds the list. On failure the local row stays and a toast is shown.
    /// </summary>
    public async void DeleteProfile(ProfileDataClass profile)
    {
        screenManager.IsLoaderActive(true);
        // With no token a fresh one is fetched first; if that fails the delete is abandoned and
        // the loader hidden.
        if (string.IsNullOrEmpty(GlobleManager.GetPurplelogin().data.access_token))
        {
            bool tokenSuccess = await GetAccessTokenAsync();
            if (!tokenSuccess)
            {
                Debug.LogError("Failed to retrieve access token.");
                screenManager.IsLoaderActive(false);
                ShowToast("Something went wrong, Please try after sometime");
                return;
            }
        }

        // The profile is identified by its cloud profile_id in the query string, so a profile that
        // only exists locally has an empty id here.
        string apiURL = screenManager.endPointData.endpoint.cloud + "/profiles/delete?profile_id=" + profile.profile_id;
        Debug.Log("ApiCall: " + apiURL);

        GlobleManager.SendApiRequest(
            apiURL, GlobleManager.RequestType.DELETE,
            new Dictionary<string, string> {
            { "Content-Type", "application/json" },
            { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.access_token }
            },
            null,
            null,
            (response) =>
            {
                Debug.Log(response);

                screenManager.IsLoaderActive(false);
                // The local row is removed by local_id, which is separate from the cloud id.
                purpleDB.DeleteProfileDB(profile.local_id);
                // Reopening the playlist resyncs with the cloud and redraws the buttons without
                // the deleted one.
                PlaylistButtonClick(openPlaylist);

                // Leaves delete mode once a delete has gone through.
                foreach (var profileButton in createdProfileObjPool)
                {
                    profileButton.deleteButton.SetActive(false);
                }
            },
            (error) =>
            {
                Debug.LogError(error);
                screenManager.IsLoaderActive(false);
                ShowToast("Something went wrong, Please try after sometime");
            }, false);
    }

    /// <summary>
    /// Sends a delete for every cloud profile of one playlist, found in profileFromCloud from the
    /// last GetCloudProfile call. The requests are fired without waiting; results are only logged
    /// and the local database is not touched.
    /// </summary>
    public async void DeleteAllProfilesFromCloud(string playlistId)
    {
        // Flattens the per-playlist groups into one list of profiles.
        var allProfiles = profileFromCloud
        .SelectMany(apd => apd.profiles)
        .Select(pd => pd.profile)
        .ToList();

        var profiles = allProfiles.FindAll(p => p.playlist_id == playlistId).ToList();
        if (profiles == null || profiles.Count == 0)
        {
            Debug.Log("No profiles for deletion.");
            return;
        }

        if (string.IsNullOrEmpty(GlobleManager.GetPurplelogin().data.access_token))
        {
            bool tokenSuccess = await GetAccessTokenAsync();
            if (!tokenSuccess)
            {
                Debug.LogError("Failed to retrieve access token.");
                ShowToast("Something went wrong, Please try after sometime");
                return;
            }
        }

        // Example: three profiles, one with an empty id, gives two DELETE requests and one
        // warning.
        foreach (var profile in profiles)
        {
            if (string.IsNullOrEmpty(profile.profile_id))
            {
                Debug.LogWarning("Skipping profile with empty profile_id.");
                continue;
            }

            string apiURL = $"{screenManager.endPointData.endpoint.cloud}/profiles/delete?profile_id={profile.profile_id}";
            Debug.Log("ApiCall: " + apiURL);

            GlobleManager.SendApiRequest(apiURL,
                GlobleManager.RequestType.DELETE,
                new Dictionary<string, string> {
                    { "Content-Type", "application/json" },
                    { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.access_token }
                },
                null,
                null,
                (response) =>
                {
                    Debug.Log($"Deleted Profile ID: {profile.profile_id} | Response: {response}");
                },
                (error) =>
                {
                    Debug.LogError($"Failed to delete Profile ID: {profile.profile_id} | Error: {error}");
                }, false);
        }
    }

    /// <summary>
    /// Stores the profile and the action to run so Button_SubmitOnEnterPinPanel can check the PIN
    /// later; the input is cleared and focused.
    /// </summary>
    public void OpenEnterPinPanel(ProfileDataClass profile, Action onSuccess)
    {
        profileForPinCheck = profile;
        enterPinInput.text = string.Empty;
        _onSuccessCallback = onSuccess;
        enterPinPanel.SetActive(true);
        enterPinInput.Select();
        enterPinInput.ActivateInputField();

    }
    /// <summary>
    /// Compares the typed text exactly with the stored PIN; the action runs and the panel closes
    /// only on a match, otherwise the panel stays open.
    /// </summary>
    public void Button_SubmitOnEnterPinPanel()
    {
        if (string.IsNullOrWhiteSpace(enterPinInput.text))
        {
            ShowToast("Please Enter Pin");
            Debug.Log("pin cannot be empty.");
            return;
        }

        if (profileForPinCheck.pin == enterPinInput.text)
        {
            enterPinPanel.SetActive(false);
            _onSuccessCallback?.Invoke();
        }
        else
        {
            ShowToast("Please Enter Correct Pin");
            Debug.Log("Incorrect pin");
        }
    }

    /// <summary>
    /// Opens a profile: loads the playlist's content, remembers the profile for next launch and,
    /// for profiles with a user_id, loads favorites.
    /// </summary>
    public void ProfileButtonClick(ProfileDataClass profile)
    {
        openProfile = profile;
        // -1 and true are passed through unchanged to DataFetchManager.DataFetch.
        dataFetchManager.DataFetch(openPlaylist, -1, true);
        GlobleManager.SaveLastProfile(openProfile.profile_id);

        if (!string.IsNullOrEmpty(openProfile.user_id))
        {
            FavHisManager.Instance.GetFavorite(
                openProfile.profile_id,
                onSuccess: () =>
                {
                    Debug.Log("Get Favorite Success");
                },
                onError: (error) =>
                {
                    Debug.LogError($"Get Favorite Error: {error}");
                });
        }
    }

    /// <summary>
    /// Opens a playlist. Cloud playlists go through upload, cloud fetch and reconciliation before
    /// the profile buttons are drawn; other playlists skip the profile screen and load content
    /// straight away.
    /// </summary>
    public async void PlaylistButtonClick(PlaylistDataClass playlist)
    {
        openPlaylist = playlist;
        // Saved by local_id, the key every playlist has, whether or not it exists in the cloud.
        GlobleManager.SaveLastPlaylist(playlist.local_id.ToString());

        // The cloud path needs a login, a cloud id, a user_id and activate not equal to "true";
        // failing any of these takes the local path.
        if (GlobleManager.HasPurpleLogin() &&
        !string.IsNullOrEmpty(openPlaylist.id) &&
        !string.IsNullOrEmpty(openPlaylist.user_id) &&
        openPlaylist.activate != "true")
        {
            Debug.Log("Open Cloud Playlist");
            screenManager.IsLoaderActive(true);
            // Order matters: local-only profiles are uploaded first so the later cloud fetch
            // already contains them and reconciliation does not treat them as missing.
            await SendLocalProfileInCloudFromDB(purpleDB.GetAllProfileDB().FindAll(p => p.playlist_id == openPlaylist.id).ToList());
            await GetCloudProfile();
            // Read after the sync so the buttons reflect the reconciled database.
            profileFromDB = purpleDB.GetAllProfileDB();
            openPlaylistProfile = profileFromDB.FindAll(p => p.playlist_id == openPlaylist.id).ToList();

            deleletProfile.SetActive(openPlaylistProfile.Count != 0);
            // Example: 3 profiles and a pool of 5 fill buttons 0 to 2; the next loop hides 3 and
            // 4.
            for (int i = 0; i < openPlaylistProfile.Count; i++)
            {
                ProfileButtonPrefab profilePrefabObj;
                if (i >= createdProfileObjPool.Count)
                {
                    profilePrefabObj = Instantiate(profilePrefab, profilePrefabContent);
                    createdProfileObjPool.Add(profilePrefabObj);
                }
                profilePrefabObj = createdProfileObjPool[i];
                profilePrefabObj.profileData = openPlaylistProfile[i];
                profilePrefabObj.SetValue();
                profilePrefabObj.gameObject.SetActive(true);
            }

            for (int i = openPlaylistProfile.Count; i < createdProfileObjPool.Count; i++)
            {
                createdProfileObjPool[i].gameObject.SetActive(false);
            }

            // Keeps the add button after all profile buttons, including ones instantiated just
            // now.
            addProfileButton.SetAsLastSibling();
            // At most five profiles per playlist: the add button disappears once there are five.
            addProfileButton.gameObject.SetActive(openPlaylistProfile.Count < 5);

            // Forces a layout rebuild so the resized content is laid out before the screen is
            // shown.
            screenManager.SetContent_ForceRebuild(profilePrefabContent);
            screenManager.SetActiveScreen(screenManager.profileScreen);
            screenManager.IsLoaderActive(false);
        }
        else
        {
            Debug.Log("Open Local Playlist");
            // Local playlists key their profiles by the playlist's local_id instead of its cloud
            // id.
            openLocalPlaylistProfile = purpleDB.GetAllProfileDB().FindAll(p => p.playlist_id == openPlaylist.local_id.ToString()).ToList();

            // Every entry already matches this test, so this picks the first profile, or null when
            // there are none.
            openProfile = openLocalPlaylistProfile.Find(p => p.playlist_id == openPlaylist.local_id.ToString());
            dataFetchManager.DataFetch(openPlaylist, -1, true);
            // Favorites are filtered by comparing profile_id with the playlist's local_id.
            FavHisManager.Instance.favoriteFromDB = purpleDB.GetAllFavoritesDB().FindAll(f => f.profile_id == openPlaylist.local_id.ToString()).ToList();
        }
    }

    /// <summary>
    /// Uploads profiles that have no cloud profile_id and replaces each local row with what the
    /// cloud returns. One failed upload is logged and the loop moves on to the next.
    /// </summary>
    private async Task SendLocalProfileInCloudFromDB(List<ProfileDataClass> openPlaylistProfiles)
    {
        List<ProfileDataClass> LocalProfileThatInDBButNotInCloud = openPlaylistProfiles.Where(local => string.IsNullOrEmpty(local.profile_id)).ToList();
        Debug.Log($"Local Profile Still In DB But Not In Cloud: {LocalProfileThatInDBButNotInCloud.Count}");

        // Returns before any token request when nothing needs uploading.
        if (LocalProfileThatInDBButNotInCloud.Count == 0) return;

        if (string.IsNullOrEmpty(GlobleManager.GetPurplelogin().data.access_token))
        {
            bool tokenSuccess = await GetAccessTokenAsync();
            if (!tokenSuccess)
            {
                Debug.LogError("Failed to retrieve access token.");
                return;
            }
        }

        foreach (var profile in LocalProfileThatInDBButNotInCloud)
        {
            try
            {
                // Awaited one at a time, so uploads happen in list order.
                ProfileDataClass cloudProfile = await UploadProfileToCloud(
                    profile.playlist_id,
                    profile.profile_name,
                    profile.pin,
                    profile.profile_image);

                // Replacing the whole row stores the new cloud ids, so the next sync does not
                // upload this profile again.
                purpleDB.UpdateWholeProfileDB(profile.local_id, cloudProfile);
                Debug.Log($"Synced and updated local profile with cloud ID: {cloudProfile.profile_id}");
            }
            catch (Exception ex)
            {
                Debug.LogError($"Failed to sync profile: {profile.profile_name} | Error: {ex.Message}");
            }
        }

    }

    /// <summary>
    /// Turns the callback of Get_accessToken into an awaitable bool: true once a token is saved,
    /// false on a request error.
    /// </summary>
    private Task<bool> GetAccessTokenAsync()
    {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        Get_accessToken((result) => tcs.SetResult(result));
        return tcs.Task;
    }

    /// <summary>
    /// POSTs a new profile and completes with the deserialized response; a request error or
    /// unreadable JSON faults the task, which the caller's catch handles.
    /// </summary>
    private Task<ProfileDataClass> UploadProfileToCloud(string playlistId, string profileName, string pin, string profileImageUrl)
    {
        TaskCompletionSource<ProfileDataClass> tcs = new TaskCompletionSource<ProfileDataClass>();

        string url = screenManager.endPointData.endpoint.cloud + "/profiles";
        Debug.Log("ApiCall: " + url);
        // JsonConvert.ToString quotes and escapes each value, so names with quotes or backslashes
        // still give valid JSON.
        string payload = "{\"playlist_id\":" + JsonConvert.ToString(playlistId) + ",\"profile_name\":" + JsonConvert.ToString(profileName) + ",\"pin\":" + JsonConvert.ToString(pin) + ",\"parental_pin\":\"\",\"profile_image\":" + JsonConvert.ToString(profileImageUrl) + "}";

        GlobleManager.SendApiRequest(
            url,
            GlobleManager.RequestType.POST,
            new Dictionary<string, string> {
            { "Content-Type", "application/json" },
            { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.access_token }
            },
            payload,
            null,
            (response) =>
            {
                try
                {
                    ProfileDataClass newProfile = JsonConvert.DeserializeObject<ProfileDataClass>(response);
                    tcs.SetResult(newProfile);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            },
            (error) =>
            {
                tcs.SetException(new Exception(error));
            }, false);

        return tcs.Task;
    }

    /// <summary>
    /// Downloads every cloud profile of the user and makes the local table match it. Profiles
    /// missing locally are added, rows whose _id is no longer in the cloud are deleted, and rows
    /// whose image, name or PIN differ are overwritten.
    /// </summary>
    private async Task GetCloudProfile()
    {
        if (!GlobleManager.HasPurpleLogin())
            return;

        if (string.IsNullOrEmpty(GlobleManager.GetPurplelogin().data.access_token))
        {
            bool tokenSuccess = await GetAccessTokenAsync();
            if (!tokenSuccess)
            {
                Debug.LogError("Failed to retrieve access token.");
                return;
            }
        }

        string apiURL = screenManager.endPointData.endpoint.cloud + "/profiles";
        Debug.Log("ApiCall: " + apiURL);

        // The request is wrapped so an error becomes an exception that the try below can inspect.
        TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

        GlobleManager.SendApiRequest(
            apiURL,
            GlobleManager.RequestType.GET,
            new Dictionary<string, string> {
            { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.access_token }
            },
            null,
            null,
            (response) => tcs.SetResult(response),
            (error) => tcs.SetException(new Exception(error)), true);

        string apiCallResponse;
        try
        {
            apiCallResponse = await tcs.Task;
        }
        catch (Exception ex)
        {
            // On an expired-token error a new token is fetched and the whole method runs again;
            // with no new token, or any other error, it logs and returns with the database
            // unchanged.
            if (ex.Message.Contains("Token has expired"))
            {
                bool tokenSuccess = await GetAccessTokenAsync();
                if (tokenSuccess)
                {
                    await GetCloudProfile();
                    return;
                }
            }
            Debug.LogError($"GetCloudProfileAsync failed: {ex.Message}");
            return;
        }

        try
        {
            profileFromCloud.Clear();
            // The response is a JSON object whose property names are playlist ids, each holding a
            // list of profile entries.
            profileFromCloud = JObject.Parse(apiCallResponse)
                                        .Properties()
                                        .Select(p => new AllProfileData
                                        {
                                            playlistId = p.Name,
                                            profiles = p.Value.ToObject<List<ProfileData>>()
                                        })
                                        .ToList();

            var allcloudprofile = profileFromCloud
                .SelectMany(apd => apd.profiles)
                .Select(pd => pd.profile)
                .ToList();

            Debug.Log($"Get {allcloudprofile.Count} Profile From Cloud(Api-Call)");

            // Matched on _id; the local table is read again for each cloud profile.
            var profileInCloudButNotInDB = allcloudprofile
            .Where(cp => !purpleDB.GetAllProfileDB().Any(lp => lp._id == cp._id))
            .ToList();

            Debug.Log($"Cloud Profiles That Not In DB: {profileInCloudButNotInDB.Count}");

            foreach (var profile in profileInCloudButNotInDB)
            {
                try
                {
                    // Each add has its own try so one bad row does not stop the others.
                    purpleDB.AddProfileDB(profile);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error syncing profile: {ex.Message}");
                }
            }
            // Waits 200 ms before the next phase reads the table again.
            await Task.Delay(200);

            // Rows with an empty _id were never in the cloud and are skipped here, so profiles
            // saved offline are not deleted.
            var profileInDBButNotInCloud = purpleDB.GetAllProfileDB()
                .Where(lp => !string.IsNullOrEmpty(lp._id))
                .ToList()
                .Where(lp => !allcloudprofile.Any(cp => cp._id == lp._id))
                .ToList();

            Debug.Log($"Cloud Profile That Not In Cloud But Still In DB: {profileInDBButNotInCloud.Count}");

            foreach (var profile in profileInDBButNotInCloud)
            {
                try
                {
                    purpleDB.DeleteProfileDB(profile.local_id);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"Error syncing profile: {ex.Message}");
                }
            }
            await Task.Delay(200);


            // Example: a cloud profile renamed elsewhere matches its local row by _id, differs in
            // profile_name, and the whole row is replaced with the cloud copy.
            foreach (var cloudProfile in allcloudprofile)
            {
                var profile = purpleDB.GetAllProfileDB().Find(p => p._id == cloudProfile._id);
                if (profile != null)
                {
                    if (cloudProfile.profile_image != profile.profile_image || cloudProfile.profile_name != profile.profile_name || cloudProfile.pin != profile.pin)
                    {
                        purpleDB.UpdateWholeProfileDB(profile.local_id, cloudProfile);
                        Debug.Log($"Update Profile: {profile._id}");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"Error processing cloud profile response: {ex.Message}");
        }
    }

    /// <summary>
    /// Logs in to the cloud with the user's id, saves the returned access_token into the stored
    /// login and reports the outcome through callback.
    /// </summary>
    private void Get_accessToken(Action<bool> callback = null)
    {
        var purpleLogin = GlobleManager.GetPurplelogin();
        string apiURL = screenManager.endPointData.endpoint.cloud + "/login";
        Debug.Log("ApiCall: " + apiURL);
        string json = "{\"username\":" + JsonConvert.ToString(purpleLogin.data.user.user_id) + ",\"password\":\"CLOUD_LOGIN_PASSWORD\"}";
        Debug.Log(apiURL);

        GlobleManager.SendApiRequest(
            apiURL, GlobleManager.RequestType.POST,
            new Dictionary<string, string> {
            { "Content-Type", "application/json" }
             },
             json, null,
            (response) =>
            {
                JObject jsonObject = JObject.Parse(response);
                // A response without access_token stores null, and the callback still reports
                // true.
                purpleLogin.data.access_token = jsonObject["access_token"]?.ToString();
                GlobleManager.SavePurpleLogin(purpleLogin);
                callback?.Invoke(true);
            },
            (error) =>
            {
                Debug.LogError(error);
                callback?.Invoke(false);
            },
            true);
    }

    /// <summary>
    /// The lock icon holds the state: when it is off the set-PIN panel opens; when it is on, the
    /// PIN is cleared and the profile unlocked.
    /// </summary>
    public void Button_SecureProfile()
    {
        if (!secureOnImage.activeSelf)
        {
            pinInput.text = "";
            confirmPinInput.text = "";
            setPinPanel.SetActive(true);
        }
        else
        {
            if (secureOnImage.activeSelf)
            {
                securePin = string.Empty;
                pinInput.text = "";
                confirmPinInput.text = "";
                secureOnImage.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Checks the form before saving: a name is required, and when creating it must not equal an
    /// existing name of the open playlist exactly, case included.
    /// </summary>
    public void Button_SubmitOnCreateProfile()
    {
        if (string.IsNullOrEmpty(nameInput.text))
        {
            ShowToast("Please enter name");
            return;
        }

        if (openPlaylistProfile.Exists(pro => pro.profile_name == nameInput.text) && !isProfileEdit)
        {
            ShowToast("Profile name should ne unique");
            return;
        }

        if (!isProfileEdit)
            CreateProfile();
        else
            EditProfile();
    }
    /// <summary>
    /// Saves a new profile. With a token it POSTs and stores the cloud reply; if the request fails
    /// or no token is held, it stores a local copy with no profile_id. Every path returns to the
    /// list and redraws it.
    /// </summary>
    private void CreateProfile()
    {
        screenManager.IsLoaderActive(true);

        if (!string.IsNullOrEmpty(GlobleManager.GetPurplelogin().data.access_token))
        {
            string apiURL = screenManager.endPointData.endpoint.cloud + "/profiles";
            Debug.Log("ApiCall: " + apiURL);
            string json = "{\"playlist_id\":" + JsonConvert.ToString(openPlaylist.id) + ",\"profile_name\":" + JsonConvert.ToString(nameInput.text) + ",\"pin\":" + JsonConvert.ToString(securePin) + ",\"parental_pin\":\"\",\"profile_image\":" + JsonConvert.ToString(currentProfileImage) + "}";
            GlobleManager.SendApiRequest(
                apiURL, GlobleManager.RequestType.POST,
                new Dictionary<string, string>
                {
                    { "Content-Type", "application/json" },
                    { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.access_token }
                },
                json,
                null,
                (response) =>
                {
                    Debug.Log(response);
                    // The cloud reply carries the ids, so this row is treated as already synced.
                    ProfileDataClass newProfile = JsonConvert.DeserializeObject<ProfileDataClass>(response);
                    purpleDB.AddProfileDB(newProfile);
                    Debug.Log("SaveProfile in Local And Cloud");

                    profileCreatePanel.SetActive(false);
                    allProfilePanel.SetActive(true);
                    screenManager.IsLoaderActive(false);
                    PlaylistButtonClick(openPlaylist);
                },
                (error) =>
                {
                    Debug.LogError(error);
                    // Saved without profile_id, so SendLocalProfileInCloudFromDB uploads it the
                    // next time the playlist opens.
                    ProfileDataClass newProfile = new ProfileDataClass
                    {
                        playlist_id = openPlaylist.id,
                        profile_name = nameInput.text,
                        pin = securePin,
                        parental_pin = "",
                        profile_image = currentProfileImage
                    };
                    purpleDB.AddProfileDB(newProfile);
                    Debug.Log("Save Profile in Local");

                    profileCreatePanel.SetActive(false);
                    allProfilePanel.SetActive(true);
                    screenManager.IsLoaderActive(false);
                    PlaylistButtonClick(openPlaylist);
                }, false);
        }
        else
        {
            Debug.Log("access_token not available");
            ProfileDataClass newProfile = new ProfileDataClass
            {
                playlist_id = openPlaylist.id,
                profile_name = nameInput.text,
                pin = securePin,
                parental_pin = "",
                profile_image = currentProfileImage
            };
            purpleDB.AddProfileDB(newProfile);
            Debug.Log("Save Profile in Local");

            profileCreatePanel.SetActive(false);
            allProfilePanel.SetActive(true);
            screenManager.IsLoaderActive(false);
            PlaylistButtonClick(openPlaylist);
        }
    }

    /// <summary>
    /// Sends only the changes that differ from oldProfile. Image, name and PIN calls are awaited in
    /// that order, so a failure skips the ones after it. Whatever happens, the form closes and the
    /// list is rebuilt.
    /// </summary>
    private async void EditProfile()
    {
        bool isImageChanged = oldProfile.profile_image != currentProfileImage;
        bool isNameChanged = oldProfile.profile_name != nameInput.text;
        // "0" and empty both mean no PIN, so clearing a "0" PIN does not count as a change.
        string oldPin = oldProfile.pin == "0" ? string.Empty : oldProfile.pin;
        bool isPinChanged = oldPin != securePin;

        // Nothing changed: the form closes without touching the network or the loader.
        if (!isImageChanged && !isNameChanged && !isPinChanged)
        {
            Debug.Log("No changes detected. Nothing to update.");
            profileCreatePanel.SetActive(false);
            allProfilePanel.SetActive(true);
            PlaylistButtonClick(openPlaylist);
            return;
        }

        screenManager.IsLoaderActive(true);

        try
        {
            if (isImageChanged)
                await CallEditImageAPI();

            if (isNameChanged)
                await CallEditNameAPI();

            if (isPinChanged)
                await CallEditPinAPI();

            Debug.Log("All profile changes completed.");
        }
        catch (Exception ex)
        {
            Debug.LogError($"Error while saving profile changes: {ex}");
            screenManager.IsLoaderActive(false);
            ShowToast("Something went wrong, Please try after sometime");
        }
        finally
        {
            screenManager.IsLoaderActive(false);
            profileCreatePanel.SetActive(false);
            allProfilePanel.SetActive(true);
            PlaylistButtonClick(openPlaylist);
        }
    }

    /// <summary>
    /// The image change goes to a per-profile URL; SendProfileApiRequest recognises the request by
    /// the "change_profile_image" part of that URL.
    /// </summary>
    private Task CallEditImageAPI()
    {
        string apiURL = screenManager.endPointData.endpoint.cloud + "/profiles/" + oldProfile.profile_id + "/change_profile_image";
        Debug.Log("ApiCall: " + apiURL);
        string json = "{\"new_profile_image\":" + JsonConvert.ToString(currentProfileImage) + "}";
        return SendProfileApiRequest(apiURL, json);
    }

    /// <summary>
    /// The rename body also carries the playlist id and current image alongside the new name.
    /// </summary>
    private Task CallEditNameAPI()
    {
        string apiURL = screenManager.endPointData.endpoint.cloud + "/profiles/rename";
        Debug.Log("ApiCall: " + apiURL);
        string json = "{\"playlist_id\":" + JsonConvert.ToString(openPlaylist.id) + ",\"profile_id\":" + JsonConvert.ToString(oldProfile.profile_id) + ",\"profile_name\":" + JsonConvert.ToString(nameInput.text) + ",\"profile_image\":" + JsonConvert.ToString(currentProfileImage) + "}";
        return SendProfileApiRequest(apiURL, json);
    }

    /// <summary>
    /// Sends the form's PIN, which is empty when the profile was unlocked.
    /// </summary>
    private Task CallEditPinAPI()
    {
        string apiURL = screenManager.endPointData.endpoint.cloud + "/profiles/" + oldProfile.profile_id + "/change_pin";
        Debug.Log("ApiCall: " + apiURL);
        string json = "{\"new_pin\":" + JsonConvert.ToString(securePin) + "}";
        return SendProfileApiRequest(apiURL, json);
    }

    /// <summary>
    /// PUTs one edit and mirrors it into the local database. Online, the field to update is chosen
    /// from the success message in the response; offline, from the URL, and the change is saved
    /// locally only.
    /// </summary>
    private Task SendProfileApiRequest(string apiURL, string jsonBody)
    {
        TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

        if (!string.IsNullOrEmpty(GlobleManager.GetPurplelogin().data.access_token))
        {
            GlobleManager.SendApiRequest(
                apiURL, GlobleManager.RequestType.PUT,
                new Dictionary<string, string> {
                { "Content-Type", "application/json" },
                { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.access_token }
                },
                jsonBody, null,
                (response) =>
                {
                    Debug.Log("API success: " + response);

                    // The three UpdateProfileDB calls pass the PIN first, the image second and the
                    // name third, with null for fields left as they are.
                    if (response.Contains("Profile Image changed successfully"))
                    {
                        purpleDB.UpdateProfileDB(oldProfile.local_id, null, currentProfileImage, null);
                    }
                    else if (response.Contains("Profile renamed successfully"))
                    {
                        purpleDB.UpdateProfileDB(oldProfile.local_id, null, null, nameInput.text);
                    }
                    else if (response.Contains("PIN changed successfully"))
                    {
                        purpleDB.UpdateProfileDB(oldProfile.local_id, securePin, null, null);
                    }

                    // A success response with none of the three messages completes the task
                    // without a local update.
                    tcs.SetResult(true);
                },
                (error) =>
                {
                    Debug.LogError("API error: " + error);
                    // Faults the task so EditProfile's catch shows the error toast and skips the
                    // remaining edits.
                    tcs.SetException(new Exception(error));
                }, false);
        }
        else
        {
            Debug.Log("access_token not available");

            if (apiURL.Contains("change_profile_image"))
            {
                purpleDB.UpdateProfileDB(oldProfile.local_id, null, currentProfileImage, null);
            }
            else if (apiURL.Contains("rename"))
            {
                purpleDB.UpdateProfileDB(oldProfile.local_id, null, null, nameInput.text);
            }
            else if (apiURL.Contains("change_pin"))
            {
                purpleDB.UpdateProfileDB(oldProfile.local_id, securePin, null, null);
            }

            tcs.SetResult(true);
        }

        return tcs.Task;
    }

    /// <summary>
    /// Accepts a PIN only when both entries are present, four characters long after trimming, and
    /// identical as typed; the form's PIN is then set and the lock icon shown.
    /// </summary>
    public void Button_SubmitOnSetPin()
    {
        if (string.IsNullOrEmpty(pinInput.text))
        {
            ShowToast("Please enter pin");
            return;
        }

        if (pinInput.text.Trim().Length != 4)
        {
            ShowToast("Pin length should be 4");
            return;
        }

        if (string.IsNullOrEmpty(confirmPinInput.text))
        {
            ShowToast("Please Re-Enter pin");
            return;
        }

        if (confirmPinInput.text.Trim().Length != 4)
        {
            ShowToast("Pin length should be 4");
            return;
        }
        if (pinInput.text != confirmPinInput.text)
        {
            ShowToast("Pin not Matched");
            return;
        }
        securePin = pinInput.text;
        secureOnImage.SetActive(true);
        setPinPanel.SetActive(false);
    }

    /// <summary>
    /// Cancelling the set-PIN panel leaves the profile unlocked, even if it had a PIN before.
    /// </summary>
    public void Button_CancelOnSetpin()
    {
        securePin = string.Empty;
        secureOnImage.SetActive(false);
        setPinPanel.SetActive(false);
    }

    /// <summary>
    /// Applies a chosen avatar: its URL is saved for submit and its sprite shown in the form.
    /// </summary>
    public void Button_PIButton(PIDataClass pIData)
    {
        currentProfileImage = pIData.imageUrl;
        profileImage.sprite = pIData.pSprite;
        profileImagesPanel.SetActive(false);
    }

    /// <summary>
    /// Opens the avatar picker. The catalogue is fetched only the first time; the panel opens at
    /// once, so on that first open the categories appear when the response arrives.
    /// </summary>
    public void GetAllProfileImageFromApi()
    {
        // The first child of the scroll view is hidden here and shown again only when the fetch
        // fails.
        piCategoryContent.transform.GetChild(0).gameObject.SetActive(false);
        string apiURL = screenManager.endPointData.endpoint.avtar_url ?? "";

        Debug.Log("ApiURL:=> " + apiURL);

        if (allProfileImages == null)
        {
            GlobleManager.SendApiRequest(
            apiURL, GlobleManager.RequestType.GET,
            null, null, null,
            (response) =>
            {
                Debug.Log("Get All Profile Image Successfully");
                // Parsed with JsonUtility, so only fields that Unity can serialize on
                // ProfileImageClass are filled.
                allProfileImages = JsonUtility.FromJson<ProfileImageClass>(response);
                CreatePICategoryObj();
            },
            (error) =>
            {
                Debug.LogError(error);
                piCategoryContent.transform.GetChild(0).gameObject.SetActive(true);
            }, false);
        }

        profileImagesPanel.SetActive(true);
    }

    /// <summary>
    /// Fills the picker with one pooled category object per catalogue category, the same way the
    /// profile buttons are pooled, and hides any extra.
    /// </summary>
    private void CreatePICategoryObj()
    {
        for (int i = 0; i < allProfileImages.categories.Count; i++)
        {
            PICategoryPrefab piCategoryObj;
            if (i >= createdPICategoryObjPool.Count)
            {
                piCategoryObj = Instantiate(piCategoryPrefab, piCategoryContent.content);
                createdPICategoryObjPool.Add(piCategoryObj);
            }
            piCategoryObj = createdPICategoryObjPool[i];
            piCategoryObj.profileImageList = allProfileImages.categories[i];
            piCategoryObj.CreateProfileImageButtons();
            piCategoryObj.gameObject.SetActive(true);
        }

        for (int i = allProfileImages.categories.Count; i < createdPICategoryObjPool.Count; i++)
        {
            createdPICategoryObjPool[i].gameObject.SetActive(false);
        }

        screenManager.SetContent_ForceRebuild(piCategoryContent.content);
    }

    /// <summary>
    /// Finds the sprite for an avatar URL in the catalogue. A stored sprite is returned at once; an
    /// item without a sprite is downloaded, stored on the item and returned later; an unknown URL,
    /// or a catalogue not yet fetched, returns null.
    /// </summary>
    public void GetProfileSprite(string targetImageUrl, Action<Sprite> callback)
    {
        Sprite foundSprite = null;
        var foundItem = allProfileImages?.categories?
            .SelectMany(list => list.items)
            .FirstOrDefault(item => item.imageUrl == targetImageUrl);

        if (foundItem != null && foundItem.pSprite != null)
        {
            foundSprite = foundItem.pSprite;
        }
        else if (foundItem != null)
        {
            ImageCacheManager.Instance.GetImage(foundItem.imageUrl, (sprite) =>
            {
                if (sprite != null)
                {
                    // Stored on the catalogue item so the next lookup of this URL needs no
                    // download.
                    foundItem.pSprite = sprite;
                    foundSprite = sprite;
                }
                callback?.Invoke(sprite);
            });
            return;
        }
        else
        {
            Debug.LogWarning($"No item found for imageUrl: {targetImageUrl}");
        }

        callback?.Invoke(foundSprite);
    }

    /// <summary>
    /// Back-button handling for the profile screen: from the list it goes to the playlist screen,
    /// from the form it goes back to the list, and any other panel state does nothing.
    /// </summary>
    public void CheckBackCall()
    {
        if (screenManager.profileScreen.activeInHierarchy)
        {
            if (allProfilePanel.activeInHierarchy && !profileCreatePanel.activeInHierarchy)
            {
                screenManager.SetActiveScreen(screenManager.playlistScreen);
                PlaylistManager.Instance.CreatePlaylistObj(false);
            }
            else if (!allProfilePanel.activeInHierarchy && profileCreatePanel.activeInHierarchy)
            {
                allProfilePanel.SetActive(true);
                profileCreatePanel.SetActive(false);
            }
        }
    }
}
