/*
 * Manages the playlist screen by loading playlists from the PurpleDB store, syncing them first
 * with a cloud API when a Purple login exists, and showing each one as a pooled
 * PlaylistButtonPrefab row under a content container. CreatePlaylistObj is the hub: cloud add,
 * delete, logout and switch actions all end by calling it to rebuild the list. On the startup pass
 * it may skip the list and reopen the last used playlist or profile. The three top buttons toggle
 * per-row send-to-cloud, edit or delete controls, which lead to SendToCloud, Edit or Delete with
 * that row's data. Start must run first, because it caches the ScreenManager, PurpleDB and
 * AllLoginManager singletons the other methods use.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static AllLoginManager;

public class PlaylistManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is already set when other objects' Start methods run in the same
    /// scene load.
    /// </summary>
    public static PlaylistManager Instance { get; private set; }

    [Header("Re-Brand Component")]
    [SerializeField] private Image playlistScreenLogo;


    [Header("Top Buttons")]
    [SerializeField] private GameObject syncToCloudButton;
    [SerializeField] private GameObject editButton;
    [SerializeField] private GameObject deleteButton;

    [Header("Playlist Instantiate")]
    [SerializeField] private PlaylistButtonPrefab playlistPrefab;
    [SerializeField] private RectTransform playlistPrefabContent;
    [SerializeField] private Transform addPlaylistButton;
    /// <summary>
    /// Filled by GetCloudPlaylist from each successful response and cleared at the start of every
    /// fetch.
    /// </summary>
    [SerializeField] private List<PlaylistDataClass> playlistFromCloud = new();
    /// <summary>
    /// The list currently on screen, replaced on each CreatePlaylistObj pass; entry i is shown by
    /// pool row i.
    /// </summary>
    public List<PlaylistDataClass> playlistFromDB = new();
    /// <summary>
    /// Rows are only ever added, never destroyed; rows past the current playlist count are
    /// deactivated and reused on later passes.
    /// </summary>
    private readonly List<PlaylistButtonPrefab> createdPlaylistobjPool = new();

    /// <summary>
    /// True when there was no Purple login at Start; it routes only the first empty-list startup
    /// pass to the Purple login screen, then is cleared.
    /// </summary>
    private bool showPurple;

    // Refs
    private ScreenManager screenManager;
    private PurpleDB purpleDB;
    private AllLoginManager allLoginManager;

    void Awake()
    {
        Instance = this;
    }
    private void Start()
    {
        screenManager = ScreenManager.Instance;
        purpleDB = PurpleDB.Instance;
        allLoginManager = AllLoginManager.Instance;

        showPurple = !GlobleManager.HasPurpleLogin();

    }

    /// <summary>
    /// Uses a fixed 2-second duration; Delete calls screenManager.ShowToast directly with 1 second
    /// instead.
    /// </summary>
    private void ShowToast(string message)
    {
        screenManager.ShowToast(message, 2f);
    }

    #region Playlist Button...
    /// <summary>
    /// Toggles the per-row send-to-cloud controls, always hiding the edit and delete controls so
    /// only one kind of row control is visible at a time.
    /// </summary>
    public void Button_SendToCloud()
    {
        if (playlistFromDB.FindAll(p => !string.IsNullOrEmpty(p.id) || p.activate != "true").ToList().Count > 0)
        {
            // Counts rows that already have a cloud id and an activate flag other than "true"; at
            // 5 or more, every row control is hidden and a toast is shown instead.
            if (playlistFromDB.FindAll(p => !string.IsNullOrEmpty(p.id) && p.activate != "true").ToList().Count >= 5)
            {
                ShowToast("Maximum 5 playlists can be added to cloud");
                Debug.Log("Maximum 5 playlists can be added to cloud");
                foreach (PlaylistButtonPrefab playlistObj in createdPlaylistobjPool)
                {
                    playlistObj.sendToCloudButton.SetActive(false);
                    playlistObj.editButton.SetActive(false);
                    playlistObj.deleteButton.SetActive(false);
                }

                return;
            }

            foreach (PlaylistButtonPrefab playlistObj in createdPlaylistobjPool)
            {
                // Works as a toggle: a row whose control is already active gets false, so a second
                // press hides it. Only rows with no cloud id and not activated get the control; a
                // row with id "12" never does.
                bool wantActivateCloud = !playlistObj.sendToCloudButton.activeSelf && string.IsNullOrEmpty(playlistObj.playlistData.id) && playlistObj.playlistData.activate != "true";
                playlistObj.sendToCloudButton.SetActive(wantActivateCloud);
                playlistObj.editButton.SetActive(false);
                playlistObj.deleteButton.SetActive(false);
            }
        }
        else
        {
            foreach (PlaylistButtonPrefab playlistObj in createdPlaylistobjPool)
            {
                playlistObj.sendToCloudButton.SetActive(false);
                playlistObj.editButton.SetActive(false);
                playlistObj.deleteButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Toggles per-row edit controls the same way, only on rows whose activate flag is not "true",
    /// hiding the other two control kinds.
    /// </summary>
    public void Button_Edit()
    {
        // With no rows built yet there is nothing to toggle.
        if (createdPlaylistobjPool.Count <= 0) return;

        foreach (PlaylistButtonPrefab playlistObj in createdPlaylistobjPool)
        {
            bool wantActivateEdit = !playlistObj.editButton.activeSelf && playlistObj.playlistData.activate != "true";
            playlistObj.sendToCloudButton.SetActive(false);
            playlistObj.editButton.SetActive(wantActivateEdit);
            playlistObj.deleteButton.SetActive(false);
        }
    }

    /// <summary>
    /// Toggles per-row delete controls the same way, skipping rows whose activate flag is "true".
    /// </summary>
    public void Button_Delete()
    {
        if (createdPlaylistobjPool.Count <= 0) return;

        foreach (PlaylistButtonPrefab playlistObj in createdPlaylistobjPool)
        {
            bool wantActivateDelete = !playlistObj.deleteButton.activeSelf && playlistObj.playlistData.activate != "true";
            playlistObj.sendToCloudButton.SetActive(false);
            playlistObj.editButton.SetActive(false);
            playlistObj.deleteButton.SetActive(wantActivateDelete);
        }
    }

    public void Button_AddPlaylist()
    {
        // Opens the login options screen and sets backCheck to fromAddPlaylist, so AllLoginManager
        // knows it was opened to add a playlist.
        screenManager.SetActiveScreen(screenManager.allLoginsScreen);

        allLoginManager.backCheck = fromForBack.fromAddPlaylist;

        // In a rebranded build the stored rebrand code data is processed straight away.
        if (screenManager.isReBrand)
        {
            AllLoginManager.Instance.ProcessWithReBrandCodeAsync(screenManager.reBrandCodeData);
        }

    }

    /// <summary>
    /// If the open playlist has a cloud id the confirmation returns to the profile screen for it;
    /// otherwise it returns to the playlist list. Both paths call RemoveLastPlaylist so the next
    /// startup pass of CreateObjCoroutine does not reopen it.
    /// </summary>
    public void Button_SwitchPlaylist()
    {
        if (!string.IsNullOrEmpty(ProfileManager.Instance.openPlaylist.id))
        {
            screenManager.ShowExitPopup("SWITCH PROFILE", "Are you sure want to switch profile?", "Yes", "No", () =>
            {
                GlobleManager.RemoveLastPlaylist();

                screenManager.IsLoaderActive(true);
                // Playback is paused, the detail screen is closed and the dashboard reset before
                // the new screen is filled.
                DeshBoardManager.Instance.Pause_Play_BackPlayer(0);
                DetailManager.Instance.BackFromDetailSceen(true);
                screenManager.SetActiveScreen(screenManager.profileScreen);

                DeshBoardManager.Instance.ResetDeshBoard();
                ProfileManager.Instance.PlaylistButtonClick(ProfileManager.Instance.openPlaylist);
            });
        }
        else
        {
            screenManager.ShowExitPopup("SWITCH PLAYLIST", "Are you sure want to switch playlist?", "Yes", "No", () =>
             {
                 GlobleManager.RemoveLastPlaylist();

                 screenManager.IsLoaderActive(true);
                 DeshBoardManager.Instance.Pause_Play_BackPlayer(0);
                 DetailManager.Instance.BackFromDetailSceen(true);
                 screenManager.SetActiveScreen(screenManager.playlistScreen);

                 DeshBoardManager.Instance.ResetDeshBoard();
                 CreatePlaylistObj();
             });
        }
    }

    /// <summary>
    /// After confirmation, stops playback, resets the dashboard, removes the open playlist from the
    /// DB unless its activate flag is "true", then rebuilds the list.
    /// </summary>
    public void Button_LogoutPlaylist()
    {
        screenManager.ShowExitPopup("LOGOUT", "Are you sure want to logout?", "Yes", "No", () =>
        {
            screenManager.IsLoaderActive(true);
            DeshBoardManager.Instance.Pause_Play_BackPlayer(0);
            DetailManager.Instance.BackFromDetailSceen(true);

            DeshBoardManager.Instance.ResetDeshBoard();
            if (ProfileManager.Instance.openPlaylist.activate != "true")
            {
                purpleDB.DeletePlaylistDB(ProfileManager.Instance.openPlaylist.local_id);
            }

            CreatePlaylistObj();
        });
    }

    #endregion
    /// <summary>
    /// Posts one playlist to the cloud add endpoint and mirrors the server's copy into the local
    /// DB. A playlist_id field is sent only when the id is non-empty and not "0", so a playlist
    /// already in the cloud is sent with its id and a new one without.
    /// </summary>
    public void SendToCloud(PlaylistDataClass playlistData)
    {
        screenManager.IsLoaderActive(true);

        string apiURL_playlist = screenManager.endPointData.endpoint.login + "/api/add-playlists";

        Debug.Log("ApiCall: " + apiURL_playlist);

        WWWForm loginForm = new WWWForm();

        if (!string.IsNullOrEmpty(playlistData.id) && playlistData.id != "0")
        {
            loginForm.AddField("playlist_id", playlistData.id);
        }

        loginForm.AddField("playlist_name", playlistData.playlist_name);

        loginForm.AddField("type", playlistData.type);

        // Types "1", "4" and "5" send credentials only when username, password and dns are all
        // non-empty. For a type "5" playlist with all three set, the form gets username, password,
        // dns and reseller_code.
        if (playlistData.type == "1" || playlistData.type == "4" || playlistData.type == "5")
        {
            if (!string.IsNullOrEmpty(playlistData.username) && !string.IsNullOrEmpty(playlistData.password) && !string.IsNullOrEmpty(playlistData.dns))
            {
                loginForm.AddField("username", playlistData.username);
                loginForm.AddField("password", playlistData.password);
                loginForm.AddField("dns", playlistData.dns);
            }
        }

        if (playlistData.type == "2")
        {
            if (!string.IsNullOrEmpty(playlistData.m3u_url))
            {
                loginForm.AddField("m3u_url", playlistData.m3u_url);
            }
        }

        if (playlistData.type == "5")
        {
            loginForm.AddField("reseller_code", playlistData.reseller_code);
        }

        // Authorised with the bearer token from the stored Purple login; showError false leaves
        // error reporting to the handler below.
        GlobleManager.SendApiRequest(apiURL_playlist, GlobleManager.RequestType.POST, new() { { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.token } }, null, loginForm,
                        success =>
                        {
                            Debug.Log("Playlist added successfully: " + success);

                            // The response's data object becomes the server copy; auth_token is
                            // taken from the local object so the locally held token is kept.
                            string responseData = JObject.Parse(success)["data"].ToString();

                            PlaylistDataClass playlistDataServer = JsonConvert.DeserializeObject<PlaylistDataClass>(responseData);
                            playlistDataServer.auth_token = playlistData.auth_token;

                            // On this response message, a profile stored against the playlist's
                            // local_id is deleted.
                            if (success.Contains("Playlist added successfully"))
                            {
                                ProfileDataClass demoProfile = purpleDB.GetAllProfileDB().Find(p => p.playlist_id == playlistData.local_id.ToString());
                                if (demoProfile != null)
                                {
                                    purpleDB.DeleteProfileDB(demoProfile.local_id);
                                    Debug.Log("Remove Demo Profile of Local Playlist");
                                }
                            }

                            // A playlist with local_id 0 is inserted only if no stored playlist
                            // has the same name; one with a non-zero local_id that exists in the
                            // DB is updated in place. Otherwise the DB is left unchanged.
                            if (playlistData.local_id == 0 && purpleDB.ExistsPlaylistCountDB(playlistData.playlist_name) == 0)
                            {
                                purpleDB.AddPlaylistDB(playlistDataServer, false);
                                Debug.Log("Playlist Added In Cloud and DB: " + playlistDataServer.id);
                            }
                            else if (playlistData.local_id != 0 && purpleDB.PlaylistExistsDB(playlistData.local_id))
                            {
                                purpleDB.UpdatePlaylistDB(playlistData.local_id, playlistDataServer);
                                Debug.Log("Playlist Updated In Cloud and DB: " + playlistDataServer.id);

                                // Compares the sent values with allLoginManager.playlistForEdit.
                                // For type "1" or "4", a changed dns, username or password wipes
                                // that playlist's cached categories and content; for type "2", a
                                // changed m3u_url does. Favorites of profiles tied to the playlist
                                // id are cleared too.
                                if ((((playlistData.type == "1" || playlistData.type == "4")
                                    && (allLoginManager.playlistForEdit?.dns != playlistData.dns
                                    || allLoginManager.playlistForEdit?.username != playlistData.username
                                    || allLoginManager.playlistForEdit?.password != playlistData.password))
                                    || (playlistData.type == "2"
                                    && allLoginManager.playlistForEdit?.m3u_url != playlistData.m3u_url)))
                                {
                                    purpleDB.DeleteCategoryDB(playlistData.local_id.ToString(), "live");
                                    purpleDB.DeleteCategoryDB(playlistData.local_id.ToString(), "movie");
                                    purpleDB.DeleteCategoryDB(playlistData.local_id.ToString(), "series");

                                    purpleDB.DeleteLiveContentDB(playlistData.local_id.ToString());
                                    purpleDB.DeleteMovieContentDB(playlistData.local_id.ToString());
                                    purpleDB.DeleteSeriesContentDB(playlistData.local_id.ToString());

                                    Debug.Log("Delete Playlist Old Category/Content Data");

                                    foreach (ProfileDataClass profile in purpleDB.GetAllProfileDB().FindAll(pro => pro.playlist_id == playlistData.id).ToList())
                                    {
                                        purpleDB.DeleteFavoritesByProfileId(profile.profile_id);
                                    }
                                }
                            }

                            screenManager.IsLoaderActive(false);

                            // Rebuilding the list also shows the loader again and hides it when
                            // done.
                            CreatePlaylistObj();
                        },
                        error =>
                        {
                            Debug.LogError("Error: " + error);

                            // On failure the DB is untouched and the list is not rebuilt.
                            ShowToast("Something went to Wrong, Please try after some time.");
                            screenManager.IsLoaderActive(false);
                        },
                        showError: false);
    }

    /// <summary>
    /// Opens the login screen and hands the playlist to the login option matching its type code:
    /// "1", "2", "4" or "5". Any other type leaves only the login screen open.
    /// </summary>
    public void Edit(PlaylistDataClass playlist)
    {
        screenManager.SetActiveScreen(screenManager.allLoginsScreen);
        switch (playlist.type)
        {
            case "1":
                Debug.Log("Edit Xstream");
                allLoginManager.Button_LoginOptionWithPlaylist((int)allLoginData.loginWithXstream, playlist);
                break;
            case "2":
                Debug.Log("Edit M3U");
                allLoginManager.Button_LoginOptionWithPlaylist((int)allLoginData.loginWithM3U, playlist);
                break;
            case "4":
                Debug.Log("Edit Onestream");
                allLoginManager.Button_LoginOptionWithPlaylist((int)allLoginData.loginWithOneStalker, playlist);
                break;
            case "5":
                Debug.Log("Edit Login With Code");
                allLoginManager.Button_LoginOptionWithPlaylist((int)allLoginData.loginWithCode, playlist);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// A playlist with a cloud id is deleted on the server first, and only when a Purple login
    /// exists. Its local record is removed only on success; on error the loader is hidden and the
    /// row remains. Otherwise only the local record is deleted.
    /// </summary>
    public void Delete(PlaylistDataClass pData)
    {
        screenManager.IsLoaderActive(true);

        if (!string.IsNullOrEmpty(pData.id) && GlobleManager.HasPurpleLogin())
        {
            Debug.Log("Cloud Delete");
            string apiURL_playlist = screenManager.endPointData.endpoint.login + "/api/delete-playlist?playlist_id=" + pData.id;

            Debug.Log("ApiCall: " + apiURL_playlist);

            GlobleManager.SendApiRequest(apiURL_playlist, GlobleManager.RequestType.DELETE, new() { { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.token } }, null, null,
                success =>
                {
                    Debug.Log("Success: " + success);

                    // Profiles of the deleted playlist are removed through ProfileManager before
                    // the local playlist record goes.
                    ProfileManager.Instance.DeleteAllProfilesFromCloud(pData.id);

                    screenManager.ShowToast("Playlist Deleted successfully", 1f);

                    purpleDB.DeletePlaylistDB(pData.local_id);
                    CreatePlaylistObj();
                },
                error =>
                {
                    Debug.LogError("Error: " + error);
                    screenManager.IsLoaderActive(false);
                },
                showError: false);
        }
        else
        {
            Debug.Log("Local Delete");

            screenManager.ShowToast("Playlist Deleted successfully", 1f);

            purpleDB.DeletePlaylistDB(pData.local_id);
            CreatePlaylistObj();
        }


    }

    /// <summary>
    /// Runs the rebuild as a coroutine; inStart selects the startup behaviour of re-checking the
    /// Purple login and reopening the last playlist or profile.
    /// </summary>
    public void CreatePlaylistObj(bool inStart = false)
    {
        StartCoroutine(CreateObjCoroutine(inStart));
    }

    private IEnumerator CreateObjCoroutine(bool inStart = false)
    {
        // On the startup pass the loader is not switched on here.
        if (!inStart) screenManager.IsLoaderActive(true);

        // Logs in again with the stored email and password to check the account is still valid.
        // Only an "inactive" or "not registered" error drops the stored login; other errors and
        // successes keep it. The success body is not read.
        if (inStart && GlobleManager.HasPurpleLogin())
        {
            Debug.Log("Check Purple Login");
            bool loginCompleted = false;
            bool loginSuccess = true;

            WWWForm loginForm = new WWWForm();
            loginForm.AddField("email", GlobleManager.GetPurplelogin().data.user.email);
            loginForm.AddField("password", GlobleManager.GetPurplePassword());

            string loginAPiUrl = screenManager.endPointData.endpoint.login + "/api/login";

            Debug.Log("ApiCall: " + loginAPiUrl);

            GlobleManager.SendApiRequest(loginAPiUrl, GlobleManager.RequestType.POST, null, null, loginForm,
            success =>
            {
                Debug.Log("Login Response: " + success);
                loginCompleted = true;
            },
            error =>
            {
                Debug.LogError("❌ Purple Login Failed: " + error);

                if (error.Contains("Your account is inactive") || error.Contains("Email not registered"))
                {
                    loginSuccess = false;
                }

                loginCompleted = true;
            },
            showError: false);

            // **********   ✅ Wait karo jab tak login complete na ho *********
            yield return new WaitUntil(() => loginCompleted);

            // Removing the login here makes the HasPurpleLogin checks below take the no-login
            // branch in this same pass.
            if (!loginSuccess)
            {
                GlobleManager.DeletePurpleLogin();
            }
        }

        playlistFromDB.Clear();

        // With a login, cloud data is merged into the DB first, so the DB read that follows
        // includes it.
        if (GlobleManager.HasPurpleLogin())
        {
            yield return StartCoroutine(GetCloudPlaylist());
            playlistFromDB = purpleDB.GetAllPlaylistsDB();
        }
        else
        {
            // Without a login, setting 0 shows only purely local playlists (no id and no user_id)
            // or activated ones; setting 1 shows all. Any other value leaves the list empty.
            if (SettingManager.KeepCloudPlaylistAsLocal == 0)
            {
                playlistFromDB = purpleDB.GetAllPlaylistsDB().FindAll(p => (string.IsNullOrEmpty(p.id) && string.IsNullOrEmpty(p.user_id)) || p.activate == "true").ToList();
            }
            else if (SettingManager.KeepCloudPlaylistAsLocal == 1)
            {
                playlistFromDB = purpleDB.GetAllPlaylistsDB();
            }
        }

        // Sync-to-cloud needs both playlists and a login; edit and delete need playlists only.
        syncToCloudButton.SetActive(playlistFromDB.Count != 0 && GlobleManager.HasPurpleLogin());
        editButton.SetActive(playlistFromDB.Count != 0);
        deleteButton.SetActive(playlistFromDB.Count != 0);

        // With nothing to show, all rows are hidden and the screen is chosen in order: rebrand
        // processing, then the Purple login screen once on startup, then the login options on
        // later startups, else the empty playlist screen.
        if (playlistFromDB.Count == 0)
        {
            Debug.Log("No Playlist Available");

            foreach (PlaylistButtonPrefab playlist in createdPlaylistobjPool)
            {
                playlist.gameObject.SetActive(false);
            }

            if (screenManager.isReBrand)
            {
                AllLoginManager.Instance.ProcessWithReBrandCodeAsync(screenManager.reBrandCodeData);
            }
            else if (showPurple && inStart)
            {
                screenManager.SetActiveScreen(screenManager.purpleLogInScreen);
                showPurple = false;
            }
            else if (!showPurple && inStart)
            {
                screenManager.SetActiveScreen(screenManager.allLoginsScreen);
            }
            else
            {
                screenManager.SetActiveScreen(screenManager.playlistScreen);
            }
        }
        else
        {
            Debug.Log("Available Playlist: " + playlistFromDB.Count.ToString());
            // The last playlist is stored as a local_id string, so the match compares local_id as
            // text.
            PlaylistDataClass existsPlaylist = playlistFromDB.Find(p => p.local_id.ToString() == GlobleManager.GetLastPlaylist());

            // Startup shortcut: a local-only playlist opens directly. A cloud playlist opens its
            // profile only when a stored profile matches both its id and the last profile id;
            // otherwise the list is shown.
            if (inStart && existsPlaylist != null)
            {
                if (string.IsNullOrEmpty(existsPlaylist.id))
                {
                    screenManager.IsLoaderActive(false);
                    ProfileManager.Instance.PlaylistButtonClick(existsPlaylist);
                    yield break;
                }
                else
                {
                    ProfileDataClass profileExists = purpleDB.GetAllProfileDB().Find(pr => pr.playlist_id == existsPlaylist.id && pr.profile_id == GlobleManager.GetLastProfile());
                    if (profileExists != null)
                    {
                        screenManager.IsLoaderActive(false);
                        ProfileManager.Instance.openPlaylist = existsPlaylist;
                        ProfileManager.Instance.ProfileButtonClick(profileExists);
                        yield break;
                    }
                }
            }

            if (screenManager.isReBrand)
            {
                // Rebranded builds swap in the rebrand logo before the screen is shown.
                playlistScreenLogo.sprite = screenManager.reBrandAppLogo;
            }

            screenManager.SetActiveScreen(screenManager.playlistScreen);

            // Reuses pool rows by index and creates new ones only past the pool size. With 3
            // playlists and 5 pooled rows, rows 0 to 2 are reused and 3 to 4 hidden below; with 7
            // playlists and 5 rows, 2 new rows are instantiated.
            for (int i = 0; i < playlistFromDB.Count; i++)
            {

                PlaylistButtonPrefab playlistObj;

                if (i >= createdPlaylistobjPool.Count)
                {
                    playlistObj = Instantiate(playlistPrefab, playlistPrefabContent);
                    createdPlaylistobjPool.Add(playlistObj);
                }
                else
                {
                    playlistObj = createdPlaylistobjPool[i];
                }

                playlistObj.playlistData = playlistFromDB[i];
                playlistObj.SetValue();
                playlistObj.gameObject.SetActive(true);

                // Sets the sibling order to match the list order, since reused rows keep their
                // earlier position.
                playlistObj.transform.SetSiblingIndex(i);
            }

            for (int i = playlistFromDB.Count; i < createdPlaylistobjPool.Count; i++)
            {
                createdPlaylistobjPool[i].gameObject.SetActive(false);
            }

            // Keeps the add-playlist button after every row, including newly instantiated ones.
            addPlaylistButton.SetAsLastSibling();

            // Forces a layout rebuild so the content size matches the rows just shown or hidden.
            screenManager.SetContent_ForceRebuild(playlistPrefabContent);
        }

        screenManager.IsLoaderActive(false);
    }

    /// <summary>
    /// Reconciles the DB with the cloud list in three steps: delete, update, add. It waits by
    /// polling each frame until the request finishes. On error it only logs, leaving the DB
    /// unchanged.
    /// </summary>
    private IEnumerator GetCloudPlaylist()
    {
        playlistFromCloud.Clear();

        bool responseDone = false;

        string apiURL_playlist = screenManager.endPointData.endpoint.login + "/api/get-playlists";

        Debug.Log("ApiCall: " + apiURL_playlist);

        GlobleManager.SendApiRequest(apiURL_playlist, GlobleManager.RequestType.GET, new() { { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.token } }, null, null,
            response =>
            {
                // JsonUtility fills the wrapper through its serializable public fields, so the
                // JSON keys must match the field names.
                PlaylistDataArryaClass cloudData = JsonUtility.FromJson<PlaylistDataArryaClass>(response);

                playlistFromCloud.AddRange(cloudData.data);

                Debug.Log(string.Format("Get {0} Playlist From Cloud(Api-Call)", cloudData.data.Count));

                /// Delete Local Playlist Data if not found in response...
                List<PlaylistDataClass> localDataToDelete = purpleDB.GetAllPlaylistsDB()
                                                    .Where(local => !string.IsNullOrEmpty(local.id))
                                                    .Where(local => !cloudData.data.Any(cloud => local.id == cloud.id)).ToList();
                // Removes stored playlists whose cloud id is absent from the response; playlists
                // with no id, which are local only, are never touched here.
                Debug.Log("Cloud Playlist That Remove From Cloud: " + localDataToDelete.Count);
                if (localDataToDelete.Count > 0)
                {
                    foreach (PlaylistDataClass data in localDataToDelete)
                    {
                        purpleDB.DeletePlaylistDB(data.local_id);
                    }
                }

                /// Update Same Playlist ...
                foreach (PlaylistDataClass cloudPlaylist in cloudData.data)
                {
                    // Matches by cloud id and re-reads the DB for each cloud entry, so it sees the
                    // deletions just made.
                    PlaylistDataClass localPlaylist = purpleDB.GetAllPlaylistsDB().Find(p => p.id == cloudPlaylist.id);
                    if (localPlaylist != null)
                    {
                        // A change in name, dns, username, password or m3u_url overwrites the
                        // local record and wipes its cached categories and content. A type "4"
                        // playlist keeps its local auth_token; a name-only change on type "1"
                        // still wipes the cache.
                        if (cloudPlaylist.playlist_name != localPlaylist.playlist_name || cloudPlaylist.dns != localPlaylist.dns || cloudPlaylist.username != localPlaylist.username || cloudPlaylist.password != localPlaylist.password || cloudPlaylist.m3u_url != localPlaylist.m3u_url)
                        {
                            if (cloudPlaylist.type == "4")
                            {
                                cloudPlaylist.auth_token = localPlaylist.auth_token;
                            }

                            purpleDB.UpdatePlaylistDB(localPlaylist.local_id, cloudPlaylist);

                            purpleDB.DeleteCategoryDB(localPlaylist.local_id.ToString(), "live");
                            purpleDB.DeleteCategoryDB(localPlaylist.local_id.ToString(), "movie");
                            purpleDB.DeleteCategoryDB(localPlaylist.local_id.ToString(), "series");

                            purpleDB.DeleteLiveContentDB(localPlaylist.local_id.ToString());
                            purpleDB.DeleteMovieContentDB(localPlaylist.local_id.ToString());
                            purpleDB.DeleteSeriesContentDB(localPlaylist.local_id.ToString());

                            Debug.Log("update Playlist: " + localPlaylist.id);
                        }
                    }
                }

                /// ADD Cloud Playlist To Local...
                List<PlaylistDataClass> addingCloudData = cloudData.data.Where(cloud => !purpleDB.GetAllPlaylistsDB().Any(local => local.id == cloud.id)).ToList();
                // Each cloud entry whose id matches no stored playlist is inserted, after
                // deletions and updates have already run.
                Debug.Log("Cloud Playlist That Not in DB: " + addingCloudData.Count);
                if (addingCloudData.Count > 0)
                {
                    foreach (PlaylistDataClass data in addingCloudData)
                    {
                        purpleDB.AddPlaylistDB(data, false);
                    }
                }

                // Setting the flag in both callbacks lets the wait loop below finish whether the
                // request succeeds or fails.
                responseDone = true;
            },
            error =>
            {
                Debug.LogError(error);
                responseDone = true;
            },
            showError: false);

        while (!responseDone)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Handles a back action: only while the playlist screen is active does it ask to quit the
    /// application; otherwise it does nothing.
    /// </summary>
    public void CheckBackCall()
    {
        if (screenManager.playlistScreen.activeInHierarchy)
        {
            screenManager.ShowExitPopup("Exit", "Are you sure want to exit?", "Exit", "Cancel", () =>
            {
                Debug.Log("Application Quit");
                Application.Quit();
            });
        }
    }
}

/// <summary>
/// Wrapper for the get-playlists response, whose playlists sit under a data array.
/// </summary>
[System.Serializable]
public class PlaylistDataArryaClass
{
    public List<PlaylistDataClass> data;
}

[System.Serializable]
public class PlaylistDataClass
{
    /// <summary>
    /// Local DB key; SendToCloud treats 0 as a playlist not yet stored.
    /// </summary>
    public int local_id;
    /// <summary>
    /// Cloud id; empty for a playlist that exists only locally.
    /// </summary>
    public string id;
    public string user_id;
    public string playlist_name;
    /// <summary>
    /// Login type code: "1", "2", "4" and "5" are handled by Edit and SendToCloud.
    /// </summary>
    public string type;
    public string dns;
    public string username;
    public string password;
    public string reseller_code;
    public string m3u_url;
    public string epg;
    public string auth_token;
    /// <summary>
    /// Compared as text to "true"; activated playlists are excluded from edit, delete and cloud
    /// upload and are kept in the no-login list.
    /// </summary>
    public string activate;
}
