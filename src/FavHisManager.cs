/*
 * Keeps a cached list of favorite content entries for the open profile and switches between a
 * cloud REST backend and a local database, depending on whether the open profile has a non-empty
 * user_id. ToggleFavorite checks the cache, then removes or adds through the matching backend. On
 * success it reloads the cache through GetFavorite before it reports "added", "removed" or an
 * "error: " message to the caller. The screen, database and profile references are only set in
 * Start, so the public methods depend on Start having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class FavHisManager : MonoBehaviour
{
    /// <summary>
    /// Stays empty until GetFavorite runs, so IsFavorite returns false for everything until the
    /// first load; every later load replaces the whole list.
    /// </summary>
    public List<FavoriteDataClass> favoriteFromDB = new List<FavoriteDataClass>();

    ScreenManager screenManager;
    PurpleDB purpleDB;
    ProfileManager profileManager;
    public static FavHisManager Instance { get; private set; }

    void Awake()
    {
        // Each Awake overwrites Instance, so the most recently awakened component is the one
        // reached through Instance.
        Instance = this;
    }

    void Start()
    {
        screenManager = ScreenManager.Instance;
        purpleDB = PurpleDB.Instance;
        profileManager = ProfileManager.Instance;
    }

    /// <summary>
    /// The profile key depends on the backend: cloud entries are matched on profile_id, local
    /// entries on the open profile's playlist_id. For example, a signed-out profile with
    /// playlist_id "p1" only matches cached entries whose profile_id is "p1".
    /// </summary>
    public bool IsFavorite(string contentType, string contentId)
    {
        if (favoriteFromDB == null || favoriteFromDB.Count == 0)
        {
            return false;
        }

        if (!string.IsNullOrEmpty(profileManager.openProfile.user_id))
        {
            return favoriteFromDB.Any(f => f.content_id == contentId &&
                                           f.content_type == contentType &&
                                           f.profile_id == profileManager.openProfile.profile_id);
        }
        else
        {
            return favoriteFromDB.Any(f => f.content_id == contentId &&
                                           f.content_type == contentType &&
                                           f.profile_id == profileManager.openProfile.playlist_id);
        }

    }

    public void ToggleFavorite(string contentType, string contentId, Action<string> callback)
    {
        // Matches on content id and type only, not on profile, so it relies on the cache having
        // been loaded for the current profile by GetFavorite.
        var exist = favoriteFromDB.Find(f => f.content_id == contentId && f.content_type == contentType);

        if (exist != null)
        {
            // Already favorite → remove it
            string favoriteId = !string.IsNullOrEmpty(profileManager.openProfile.user_id) ? exist.favorite_id : exist.local_id.ToString();

            // Cloud deletes use the server's favorite_id; local deletes use local_id as a string,
            // which RemoveFavorite parses back into an int.
            RemoveFavorite(favoriteId, () =>
            {
                // Reloads with the same profile key that IsFavorite compares against, so the cache
                // matches the profile that was just changed.
                var id = !string.IsNullOrEmpty(profileManager.openProfile.user_id) ? profileManager.openProfile.profile_id : profileManager.openProfile.playlist_id;
                GetFavorite(id,
                () =>
                {
                    callback?.Invoke("removed");
                },
                (error) =>
                {
                    callback?.Invoke("error: " + error);
                });
            },
                (error) =>
                {
                    callback?.Invoke("error: " + error);
                }
            );
        }
        else
        {
            // Not favorite → add it
            string id = !string.IsNullOrEmpty(profileManager.openProfile.user_id) ? profileManager.openProfile.profile_id : profileManager.openProfile.playlist_id;
            // "added" is reported only after the reload finishes, so a caller that checks
            // IsFavorite inside the callback sees the new entry.
            AddFavorite(id, contentType, contentId, () =>
            {
                GetFavorite(id,
                    () => { callback?.Invoke("added"); },
                    (error) => { callback?.Invoke("error: " + error); });
            }, (error) =>
            {
                callback?.Invoke("error: " + error);
            });
        }
    }

    public void GetFavorite(string profileId, Action onSuccess, Action<string> onError)
    {
        if (!string.IsNullOrEmpty(profileManager.openProfile.user_id))
        {
            string api_Call = screenManager.endPointData.endpoint.cloud + "/favorites?profile_id=" + profileId;
            Debug.Log("ApiCall: " + api_Call);

            GlobleManager.SendApiRequest(
                api_Call,
                GlobleManager.RequestType.GET,
                new Dictionary<string, string>()
                { { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.access_token } },
                null,
                null,
                onSuccess: (response) =>
                {

                    // JsonUtility cannot parse a top-level JSON array, so the response array is
                    // wrapped in an object. For example, [{...}] becomes {"allFavorite":[{...}]},
                    // which fills FavoriteResponse.allFavorite.
                    var wrapped = "{\"allFavorite\":" + response + "}";

                    var favoriteResponse = JsonUtility.FromJson<FavoriteResponse>(wrapped);
                    // The cache is replaced only when the request succeeds; on error the previous
                    // list is kept.
                    favoriteFromDB = favoriteResponse.allFavorite;

                    onSuccess?.Invoke();
                },
                onError: (error) =>
                {
                    onError?.Invoke(error);
                });
        }
        else
        {
            // The local path runs synchronously, so onSuccess fires before GetFavorite returns.
            favoriteFromDB = purpleDB.GetAllFavoritesDB().FindAll(f => f.profile_id == profileId);
            onSuccess?.Invoke();
        }
    }

    void AddFavorite(string profileId, string contentType, string contentId, Action onSuccess, Action<string> onError)
    {
        if (!string.IsNullOrEmpty(profileManager.openProfile.user_id))
        {
            // content_url is always sent as an empty string, and only these four fields are
            // posted.
            string jsonBody = $"{{\"profile_id\":\"{profileId}\",\"content_type\":\"{contentType}\",\"content_id\":\"{contentId}\",\"content_url\":\"\"}}";
            Debug.Log("Add_Favorite_Json: " + jsonBody);

            string api_Call = screenManager.endPointData.endpoint.cloud + "/favorites";
            Debug.Log("ApiCall: " + api_Call);

            GlobleManager.SendApiRequest(
                api_Call,
                GlobleManager.RequestType.POST,
                new Dictionary<string, string>()
                {
                        { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.access_token },
                        { "Content-Type", "application/json" }
                },
                jsonBody,
                null,
                onSuccess: (response) =>
                {
                    onSuccess?.Invoke();
                },
                onError: (error) =>
                {
                    onError?.Invoke(error);
                });
        }
        else
        {
            // Only the profile, content and url fields are set here; favorite_id and _id stay
            // unset on local entries.
            FavoriteDataClass favoriteDataClass = new FavoriteDataClass
            {
                profile_id = profileId,
                content_type = contentType,
                content_id = contentId,
                content_url = ""
            };

            purpleDB.AddFavoriteDB(favoriteDataClass);
            onSuccess?.Invoke();
        }
    }

    void RemoveFavorite(string favoriteId, Action onSuccess, Action<string> onError)
    {
        if (!string.IsNullOrEmpty(profileManager.openProfile.user_id))
        {
            string api_Call = screenManager.endPointData.endpoint.cloud + "/favorites?favorite_id=" + favoriteId;
            Debug.Log("ApiCall: " + api_Call);

            GlobleManager.SendApiRequest(
                api_Call,
                GlobleManager.RequestType.DELETE,
                new Dictionary<string, string>()
                { { "Authorization", "Bearer " + GlobleManager.GetPurplelogin().data.access_token } },
                null,
                null,
                onSuccess: (response) =>
                {
                    onSuccess?.Invoke();
                },
                onError: (error) =>
                {
                    onError?.Invoke(error);
                });
        }
        else
        {
            // favoriteId must be an integer string. For example, a local_id of 7 arrives as "7"
            // and is parsed back to 7, while a non-numeric id makes int.Parse throw instead of
            // calling either callback.
            purpleDB.DeleteFevoriteDB(int.Parse(favoriteId));
            onSuccess?.Invoke();
        }
    }



}

#region JSON FORMAT
/// <summary>
/// Exists only as the wrapper type for the wrapped array response that GetFavorite parses.
/// </summary>
[Serializable]
public class FavoriteResponse
{
    public List<FavoriteDataClass> allFavorite;
}

[Serializable]
public class FavoriteDataClass
{
    /// <summary>
    /// Key for local deletes, while favorite_id is the key for cloud deletes. The fields are public
    /// so JsonUtility can fill them, and each name must match its JSON key exactly.
    /// </summary>
    public int local_id;
    public string _id;
    public string content_id;
    public string content_type;
    public string content_url;
    public string episode;
    public string favorite_id;
    public string imdb;
    public string profile_id;
    public string season;
    public string tmdb;

}
#endregion
