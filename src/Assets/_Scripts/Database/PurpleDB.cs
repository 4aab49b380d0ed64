/*
 * Owns the local SQLite database through a SimpleSQLManager and provides add, update, read and
 * delete calls for each table, copying between the public data classes and the private row types.
 * Awake publishes the component as Instance and creates every table, optionally dropping them
 * first, so the other methods depend on Awake having run. Playlists sit at the root: deleting one
 * removes its profiles, those profiles' favorites, and its categories and content for all three
 * stream types. Content is written in batches, and a failed save removes every row of that stream
 * type for the playlist, categories included.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleSQL;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Transactions;
using UnityEngine;
using static PurpleDB;

public partial class PurpleDB : MonoBehaviour
{
    /// <summary>
    /// Every query goes through this connection wrapper, so it must be assigned before Awake runs.
    /// </summary>
    public SimpleSQLManager dbManager;
    /// <summary>
    /// When set, each Create method drops its tables before recreating them, so all stored data is
    /// lost at startup.
    /// </summary>
    [SerializeField] private bool clearDB;
    /// <summary>
    /// Holds the last PurpleDB whose Awake ran; other code reaches the database through it.
    /// </summary>
    public static PurpleDB Instance { get; private set; }

    /// <summary>
    /// Sets Instance and then creates every table, so any call made before this Awake finds
    /// neither.
    /// </summary>
    void Awake()
    {
        Instance = this;

        Create_Playlist_TableDB();
        Create_Profile_TableDB();
        Create_Category_Content_TableDB();
        Create_Favorite_TableDB();
    }


    #region Playlist

    private void Create_Playlist_TableDB()
    {
        if (clearDB) { dbManager.Execute("DROP TABLE IF EXISTS PlaylistDataDB"); }
        dbManager.CreateTable<PlaylistDataDB>();
    }

    /// <summary>
    /// Inserts a playlist unless its name is empty or already taken, with names matched exactly
    /// through ExistsPlaylistCountDB. When addDemoProfile is true, it also creates a profile named
    /// demoProfile that points at the new row.
    /// </summary>
    public void AddPlaylistDB(PlaylistDataClass playlist, bool addDemoProfile)
    {
        if (string.IsNullOrEmpty(playlist.playlist_name))
        {
            return;
        }

        // A duplicate name is refused with an error log rather than an exception, so the caller
        // gets no other signal.
        if (ExistsPlaylistCountDB(playlist.playlist_name) > 0)
        {
            Debug.LogError($"Playlist with name '{playlist.playlist_name}' already exists! Cannot insert duplicate.");
            return;
        }

        // Only these fields are copied. local_id comes from the insert, while dns_id, user_agent,
        // status and the timestamp columns keep their defaults.
        var item = new PlaylistDataDB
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
            activate = playlist.activate,
        };

        dbManager.Insert(item);

        Debug.Log(item.playlist_name + " Playlist added");

        if (addDemoProfile)
        {
            // Links the demo profile by the new row's local_id as text, which Insert is relied on
            // to fill. DeletePlaylistDB later matches profiles on this value.
            ProfileDataClass profile = new ProfileDataClass()
            {
                playlist_id = item.local_id.ToString(),
                profile_name = "demoProfile",
                pin = "",
                parental_pin = "",
                profile_image = ""
            };
            // AddProfileDB skips profiles without a name; this one has a name, so it is stored.
            AddProfileDB(profile);
        }
    }

    /// <summary>
    /// Replaces a playlist row found by local_id with fields taken from pdc. A missing row is
    /// logged and nothing is written.
    /// </summary>
    public void UpdatePlaylistDB(int local_id, PlaylistDataClass pdc)
    {
        // The row is read only to confirm it exists; its stored values are not reused.
        var item = dbManager.Query<PlaylistDataDB>("SELECT * FROM PlaylistDataDB WHERE local_id = ?", new object[] { local_id }).FirstOrDefault();

        if (item == null)
        {
            Debug.LogError($"Playlist '{local_id}' does not exist to update!");
            return;
        }

        // Built fresh instead of editing item, so fields not copied from pdc, such as dns_id,
        // user_agent, status and the timestamps, hold their defaults in the object passed to
        // UpdateTable rather than the stored values.
        var updatedItem = new PlaylistDataDB
        {
            local_id = local_id,
            id = pdc.id,
            user_id = pdc.user_id,
            playlist_name = pdc.playlist_name,
            type = pdc.type,
            dns = pdc.dns,
            username = pdc.username,
            password = pdc.password,
            reseller_code = pdc.reseller_code,
            m3u_url = pdc.m3u_url,
            epg = pdc.epg,
            auth_token = pdc.auth_token,
            activate = pdc.activate,
        };

        dbManager.UpdateTable(updatedItem);
        Debug.Log($"Playlist '{local_id}' updated");
    }

    /// <summary>
    /// Removes a playlist and everything keyed to it. An unknown local_id only logs an error.
    /// </summary>
    public void DeletePlaylistDB(int local_id)
    {
        if (PlaylistExistsDB(local_id))
        {
            var item = dbManager.Query<PlaylistDataDB>("SELECT * FROM PlaylistDataDB WHERE local_id = ?", new object[] { local_id }).FirstOrDefault();

            if (item != null)
            {
                // Profiles may refer to the playlist by its id or by its local_id text, so both
                // are cleared. Each profile removal also removes that profile's favorites.
                DeleteProfilesByPlaylistId(item.id);
                DeleteProfilesByPlaylistId(local_id.ToString());

                dbManager.Delete(item);

                // Categories and content are keyed only by the playlist's local_id text, and each
                // of the three stream types is cleared in turn.
                DeleteCategoryDB(local_id.ToString(), "live");
                DeleteCategoryDB(local_id.ToString(), "movie");
                DeleteCategoryDB(local_id.ToString(), "series");

                DeleteLiveContentDB(local_id.ToString());
                DeleteMovieContentDB(local_id.ToString());
                DeleteSeriesContentDB(local_id.ToString());

                Debug.Log(item.playlist_name + " Playlist deleted");
            }
        }
        else
        {
            Debug.LogError($"Playlist '{local_id}' is Not Exists to Delete!");
        }
    }

    /// <summary>
    /// Reads the whole table and copies each row into a new PlaylistDataClass, local_id included.
    /// An empty table gives an empty list.
    /// </summary>
    public List<PlaylistDataClass> GetAllPlaylistsDB()
    {
        List<PlaylistDataClass> playlists = new List<PlaylistDataClass>();
        var dbItems = dbManager.Table<PlaylistDataDB>().ToList();

        foreach (var item in dbItems)
        {
            var playlist = new PlaylistDataClass
            {
                local_id = item.local_id,
                id = item.id,
                user_id = item.user_id,
                playlist_name = item.playlist_name,
                type = item.type,
                dns = item.dns,
                username = item.username,
                password = item.password,
                reseller_code = item.reseller_code,
                m3u_url = item.m3u_url,
                epg = item.epg,
                auth_token = item.auth_token,
                activate = item.activate,
            };
            playlists.Add(playlist);
        }

        return playlists;
    }

    /// <summary>
    /// Counts rows whose name equals playlistName exactly, so 0 means the name is free.
    /// </summary>
    public int ExistsPlaylistCountDB(string playlistName)
    {
        return dbManager.Query<PlaylistDataDB>("SELECT * FROM PlaylistDataDB WHERE playlist_name = ?", new object[] { playlistName }).Count;
    }

    public bool PlaylistExistsDB(int local_id)
    {
        return dbManager.Query<PlaylistDataDB>("SELECT * FROM PlaylistDataDB WHERE local_id = ?", new object[] { local_id }).Count > 0;
    }

    /// <summary>
    /// Returns the first playlist whose column named key equals value. Because key is placed
    /// directly into the SQL text, it is first checked against the property names of
    /// PlaylistDataDB. An empty or unknown key, or no matching row, returns null. For example, key
    /// "playlist_name" with value "Home" returns that row as a PlaylistDataClass.
    /// </summary>
    public PlaylistDataClass GetPlaylistFromKeyDB(string key, string value)
    {
        if (string.IsNullOrEmpty(key) || typeof(PlaylistDataDB).GetProperty(key) == null)
        {
            return null;
        }

        var itemList = dbManager.Query<PlaylistDataDB>($"SELECT * FROM PlaylistDataDB WHERE {key} = ?", new object[] { value });

        if (itemList == null || itemList.Count == 0)
        {
            return null;
        }

        // If several rows match, only the first one the query returns is used.
        var item = itemList.First();

        return new PlaylistDataClass
        {
            local_id = item.local_id,
            id = item.id,
            user_id = item.user_id,
            playlist_name = item.playlist_name,
            type = item.type,
            dns = item.dns,
            username = item.username,
            password = item.password,
            reseller_code = item.reseller_code,
            m3u_url = item.m3u_url,
            epg = item.epg,
            auth_token = item.auth_token,
            activate = item.activate,
        };
    }

    #endregion



    #region Profile

    private void Create_Profile_TableDB()
    {
        if (clearDB) { dbManager.Execute("DROP TABLE IF EXISTS ProfileDataDB"); }
        dbManager.CreateTable<ProfileDataDB>();
    }

    /// <summary>
    /// Inserts a profile unless its name is empty. No duplicate check is made, so the same profile
    /// can be stored twice.
    /// </summary>
    public void AddProfileDB(ProfileDataClass profile)
    {
        if (string.IsNullOrEmpty(profile.profile_name))
        {
            return;
        }

        var item = new ProfileDataDB
        {
            profile_id = profile.profile_id,
            _id = profile._id,
            deviceId = profile.deviceId,
            last_used = profile.last_used,
            parental_pin = profile.parental_pin,
            pin = profile.pin,
            playlist_id = profile.playlist_id,
            profile_image = profile.profile_image,
            profile_name = profile.profile_name,
            user_id = profile.user_id
        };

        dbManager.Insert(item);
        Debug.Log(item.profile_name + " Profile added");
    }

    /// <summary>
    /// Partial update: a null argument leaves that field as stored, while an empty string
    /// overwrites it. For example, UpdateProfileDB(3, pin: "") clears the pin of profile 3 and
    /// keeps its image and name.
    /// </summary>
    public void UpdateProfileDB(int local_id, string pin = null, string profileImage = null, string profileName = null)
    {
        var item = dbManager.Query<ProfileDataDB>("SELECT * FROM ProfileDataDB WHERE local_id = ?", new object[] { local_id }).FirstOrDefault();

        if (item == null)
        {
            Debug.LogError($"Profile '{local_id}' does not exist to update!");
            return;
        }

        if (pin != null) item.pin = pin;
        if (profileImage != null) item.profile_image = profileImage;
        if (profileName != null) item.profile_name = profileName;

        // The edited row itself is written back, so fields not passed in keep their stored values.
        dbManager.UpdateTable(item);
        Debug.Log($"Profile '{local_id}' updated");
    }

    /// <summary>
    /// Whole update: every field is replaced from pdc, so null fields in pdc are written as null. A
    /// missing row is logged and nothing is written.
    /// </summary>
    public void UpdateWholeProfileDB(int local_id, ProfileDataClass pdc)
    {
        var item = dbManager.Query<ProfileDataDB>("SELECT * FROM ProfileDataDB WHERE local_id = ?", new object[] { local_id }).FirstOrDefault();

        if (item == null)
        {
            Debug.LogError($"Profile '{local_id}' does not exist to update!");
            return;
        }

        var updatedItem = new ProfileDataDB
        {
            local_id = local_id,
            profile_id = pdc.profile_id,
            _id = pdc._id,
            deviceId = pdc.deviceId,
            last_used = pdc.last_used,
            parental_pin = pdc.parental_pin,
            pin = pdc.pin,
            playlist_id = pdc.playlist_id,
            profile_image = pdc.profile_image,
            profile_name = pdc.profile_name,
            user_id = pdc.user_id
        };

        dbManager.UpdateTable(updatedItem);
        Debug.Log($"Profile '{local_id}' updated");
    }

    /// <summary>
    /// Deletes one profile by local_id but leaves its favorites in place; only
    /// DeleteProfilesByPlaylistId also clears favorites.
    /// </summary>
    public void DeleteProfileDB(int local_id)
    {
        var item = dbManager.Query<ProfileDataDB>("SELECT * FROM ProfileDataDB WHERE local_id = ?", new object[] { local_id }).FirstOrDefault();

        if (item != null)
        {
            dbManager.Delete(item);
            Debug.Log($"{item.local_id} Profile deleted!");
        }
        else
        {
            Debug.LogError($"Profile '{local_id}' is Not Exists to Delete!");
        }
    }

    /// <summary>
    /// Deletes every profile pointing at playlistId and, for each one, the favorites keyed either
    /// by its profile_id or by its playlist_id. No match does nothing.
    /// </summary>
    private void DeleteProfilesByPlaylistId(string playlistId)
    {
        var profilesToDelete = dbManager.Query<ProfileDataDB>("SELECT * FROM ProfileDataDB WHERE playlist_id = ?", new object[] { playlistId });

        if (profilesToDelete != null && profilesToDelete.Count > 0)
        {
            foreach (var prof in profilesToDelete)
            {
                dbManager.Delete(prof);
                Debug.Log($"Profile {prof.local_id} ({prof.profile_name}) deleted!");

                DeleteFavoritesByProfileId(prof.profile_id);
                DeleteFavoritesByProfileId(prof.playlist_id);
            }
        }
    }

    /// <summary>
    /// Copies all profile rows into ProfileDataClass objects with local_id set, across every
    /// playlist.
    /// </summary>
    public List<ProfileDataClass> GetAllProfileDB()
    {
        var profiles = new List<ProfileDataClass>();
        var dbItems = dbManager.Table<ProfileDataDB>().ToList();

        foreach (var item in dbItems)
        {
            var profile = new ProfileDataClass
            {
                local_id = item.local_id,
                _id = item._id,
                deviceId = item.deviceId,
                last_used = item.last_used,
                parental_pin = item.parental_pin,
                pin = item.pin,
                playlist_id = item.playlist_id,
                profile_id = item.profile_id,
                profile_image = item.profile_image,
                profile_name = item.profile_name,
                user_id = item.user_id
            };

            profiles.Add(profile);
        }

        return profiles;
    }

    #endregion



    #region Content Items

    /// <summary>
    /// Drops all four content tables together when clearDB is set, so categories and content are
    /// always cleared at the same time.
    /// </summary>
    private void Create_Category_Content_TableDB()
    {
        if (clearDB) { dbManager.Execute("DROP TABLE IF EXISTS CategoryDataDB"); dbManager.Execute("DROP TABLE IF EXISTS LiveContentDataDB"); dbManager.Execute("DROP TABLE IF EXISTS MovieContentDataDB"); dbManager.Execute("DROP TABLE IF EXISTS SeriesContentDataDB"); }
        dbManager.CreateTable<CategoryDataDB>();
        dbManager.CreateTable<LiveContentDataDB>();
        dbManager.CreateTable<MovieContentDataDB>();
        dbManager.CreateTable<SeriesContentDataDB>();
    }

    #region Categories

    /// <summary>
    /// Adds the categories for one playlist and stream type in a single InsertAll. Existing rows
    /// are not removed first, so saving the same list twice stores it twice. Errors are only
    /// logged.
    /// </summary>
    public void SaveCategoryDB(string playlistID, string streamType, List<CategoryDataClass> CategoryList)
    {
        try
        {
            List<CategoryDataDB> categoryItems = new();

            foreach (var cat in CategoryList)
            {
                CategoryDataDB cdb = new()
                {
                    playlist_id = playlistID,
                    stream_type = streamType,

                    category_id = cat.category_id,
                    category_name = cat.category_name,
                    parent_id = cat.parent_id,
                };
                categoryItems.Add(cdb);
            }

            dbManager.InsertAll(categoryItems);
        }
        catch (Exception e)
        {
            Debug.LogError($"SaveCategory failed in DB: {e.Message}");
        }
    }

    /// <summary>
    /// Returns the categories for the playlist and stream type. On a database error, the error is
    /// logged and the list built so far is returned.
    /// </summary>
    public List<CategoryDataClass> GetCategoryDB(string playlistId, string streamType)
    {
        var categoryList = new List<CategoryDataClass>();
        try
        {
            var dbItems = dbManager.Query<CategoryDataDB>("SELECT * FROM CategoryDataDB WHERE playlist_id = ? AND stream_type = ?", new object[] { playlistId, streamType });

            foreach (var item in dbItems)
            {
                var cat = new CategoryDataClass
                {
                    category_id = item.category_id,
                    category_name = item.category_name,
                    parent_id = item.parent_id
                };
                categoryList.Add(cat);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"GetCategoryDB failed: {e.Message}");
        }
        return categoryList;
    }

    /// <summary>
    /// Removes all categories for the pair with one DELETE statement. Having no matching rows is
    /// not treated as an error.
    /// </summary>
    public void DeleteCategoryDB(string playlistID, string streamType)
    {
        try
        {
            dbManager.Execute("DELETE FROM CategoryDataDB WHERE playlist_id = ? AND stream_type = ?", new object[] { playlistID, streamType });

            Debug.Log($"Deleted categories for playlist {playlistID} and streamType {streamType}");
        }
        catch (Exception e)
        {
            Debug.LogError($"DeleteCategoryDB failed: {e.Message}");
        }
    }

    #endregion

    #region LiveStream

    /// <summary>
    /// Stores live items in batches of chunkSize, each written with its own InsertAll. For example,
    /// 1,234 items with the default of 500 give batches of 500, 500 and 234. chunkSize must be
    /// positive for the loop to advance.
    /// </summary>
    public void SaveLiveContentDB(string playlistID, List<LiveContentDataClass> liveList, int chunkSize = 500)
    {
        try
        {
            int total = liveList.Count;
            for (int i = 0; i < total; i += chunkSize)
            {
                var liveItems = new List<LiveContentDataDB>();

                // The last batch takes only what remains: at i = 1,000 of 1,234 this is min(500,
                // 234) = 234.
                int countInChunk = Mathf.Min(chunkSize, total - i);
                for (int j = 0; j < countInChunk; j++)
                {
                    var live = liveList[i + j];

                    LiveContentDataDB ldb = new()
                    {
                        playlist_id = playlistID,

                        num = live.num,
                        name = live.name,
                        stream_type = live.stream_type,
                        stream_id = live.stream_id,
                        stream_icon = live.stream_icon,
                        epg_channel_id = live.epg_channel_id,
                        added = live.added,
                        is_adult = live.is_adult,
                        category_id = live.category_id,
                        custom_sid = live.custom_sid,
                        tv_archive = live.tv_archive,
                        direct_source = live.direct_source,
                        tv_archive_duration = live.tv_archive_duration,
                        created_at = live.created_at,
                        categories_json = JsonConvert.SerializeObject(live.categories),
                        links_json = JsonConvert.SerializeObject(live.links),
                    };

                    liveItems.Add(ldb);
                }

                dbManager.InsertAll(liveItems);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"SaveLiveContent failed in DB: {e.Message}");
            // A failure in any batch removes all live rows and live categories for this playlist,
            // including earlier batches and rows from earlier saves.
            DeleteCategoryDB(playlistID, "live");
            DeleteLiveContentDB(playlistID);
        }
    }

    /// <summary>
    /// Reads all live rows of the playlist and parses categories and links from their JSON columns
    /// for each row. Errors are logged and the list built so far is returned.
    /// </summary>
    public List<LiveContentDataClass> GetLiveContentDB(string playlistId)
    {
        var liveList = new List<LiveContentDataClass>();
        try
        {
            var dbItems = dbManager.Query<LiveContentDataDB>("SELECT * FROM LiveContentDataDB WHERE playlist_id = ?", new object[] { playlistId });

            foreach (var item in dbItems)
            {
                var live = new LiveContentDataClass
                {
                    num = item.num,
                    name = item.name,
                    stream_type = item.stream_type,
                    stream_id = item.stream_id,
                    stream_icon = item.stream_icon,
                    epg_channel_id = item.epg_channel_id,
                    added = item.added,
                    is_adult = item.is_adult,
                    category_id = item.category_id,
                    custom_sid = item.custom_sid,
                    tv_archive = item.tv_archive,
                    direct_source = item.direct_source,
                    tv_archive_duration = item.tv_archive_duration,
                    created_at = item.created_at,
                    categories = item.categories,
                    links = item.links,
                };
                liveList.Add(live);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"GetLiveContentDB failed: {e.Message}");
        }
        return liveList;
    }

    /// <summary>
    /// Removes every live row of the playlist with one DELETE statement; categories are cleared
    /// separately.
    /// </summary>
    public void DeleteLiveContentDB(string playlistID)
    {
        try
        {
            dbManager.Execute("DELETE FROM LiveContentDataDB WHERE playlist_id = ?", new object[] { playlistID });

            Debug.Log($"Deleted live content for playlist {playlistID}");
        }
        catch (Exception e)
        {
            Debug.LogError($"DeleteLiveContentDB failed: {e.Message}");
        }
    }

    #endregion

    #region MoviewContent

    /// <summary>
    /// Uses the same batching and failure cleanup as SaveLiveContentDB, applied to movie rows and
    /// movie categories.
    /// </summary>
    public void SaveMovieContentDB(string playlistID, List<MovieContentDataClass> movieList, int chunkSize = 500)
    {
        try
        {
            int total = movieList.Count;
            for (int i = 0; i < total; i += chunkSize)
            {
                var movieItems = new List<MovieContentDataDB>();

                int countInChunk = Mathf.Min(chunkSize, total - i);
                for (int j = 0; j < countInChunk; j++)
                {
                    var movie = movieList[i + j];

                    MovieContentDataDB mdb = new()
                    {
                        playlist_id = playlistID,

                        num = movie.num,
                        name = movie.name,
                        stream_type = movie.stream_type,
                        stream_id = movie.stream_id,
                        tmdb_id = movie.tmdb_id,
                        stream_icon = movie.stream_icon,
                        rating = movie.rating,
                        rating_5based = movie.rating_5based,
                        added = movie.added,
                        is_adult = movie.is_adult,
                        category_id = movie.category_id,
                        container_extension = movie.container_extension,
                        custom_sid = movie.custom_sid,
                        direct_source = movie.direct_source,
                        categories_json = JsonConvert.SerializeObject(movie.categories),
                        links_json = JsonConvert.SerializeObject(movie.links),
                    };

                    movieItems.Add(mdb);
                }

                dbManager.InsertAll(movieItems);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"SaveMovieContent failed in DB: {e.Message}");
            DeleteCategoryDB(playlistID, "movie");
            DeleteMovieContentDB(playlistID);
        }
    }

    /// <summary>
    /// Reads the movie rows of the playlist, with tmdb_id staying null where none was stored.
    /// Errors are logged and the partial list is returned.
    /// </summary>
    public List<MovieContentDataClass> GetMovieContentDB(string playlistId)
    {
        var movieList = new List<MovieContentDataClass>();
        try
        {
            var dbItems = dbManager.Query<MovieContentDataDB>("SELECT * FROM MovieContentDataDB WHERE playlist_id = ?", new object[] { playlistId });

            foreach (var item in dbItems)
            {
                var movie = new MovieContentDataClass
                {
                    num = item.num,
                    name = item.name,
                    stream_type = item.stream_type,
                    stream_id = item.stream_id,
                    tmdb_id = item.tmdb_id,
                    stream_icon = item.stream_icon,
                    rating = item.rating,
                    rating_5based = item.rating_5based,
                    added = item.added,
                    is_adult = item.is_adult,
                    category_id = item.category_id,
                    container_extension = item.container_extension,
                    custom_sid = item.custom_sid,
                    direct_source = item.direct_source,
                    categories = item.categories,
                    links = item.links,
                };
                movieList.Add(movie);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"GetMovieContentDB failed: {e.Message}");
        }
        return movieList;
    }

    /// <summary>
    /// Removes every movie row of the playlist with one DELETE statement.
    /// </summary>
    public void DeleteMovieContentDB(string playlistID)
    {
        try
        {
            dbManager.Execute("DELETE FROM MovieContentDataDB WHERE playlist_id = ?", new object[] { playlistID });

            Debug.Log($"Deleted movie content for playlist {playlistID}");
        }
        catch (Exception e)
        {
            Debug.LogError($"DeleteMovieContentDB failed: {e.Message}");
        }
    }

    #endregion

    #region SeriesContent

    /// <summary>
    /// Uses the same batching and failure cleanup as the live save. Here backdrop_path and
    /// categories are stored as JSON, and there is no links column.
    /// </summary>
    public void SaveSeriesContentDB(string playlistID, List<SeriesContentDataClass> seriesList, int chunkSize = 500)
    {
        try
        {
            int total = seriesList.Count;
            for (int i = 0; i < total; i += chunkSize)
            {
                var seriesItems = new List<SeriesContentDataDB>();

                int countInChunk = Mathf.Min(chunkSize, total - i);
                for (int j = 0; j < countInChunk; j++)
                {
                    var series = seriesList[i + j];

                    SeriesContentDataDB sdb = new()
                    {
                        playlist_id = playlistID,

                        num = series.num,
                        name = series.name,
                        series_id = series.series_id,
                        tmdb_id = series.tmdb_id,
                        cover = series.cover,
                        plot = series.plot,
                        cast = series.cast,
                        director = series.director,
                        genre = series.genre,
                        releaseDate = series.releaseDate,
                        last_modified = series.last_modified,
                        rating = series.rating,
                        rating_5based = series.rating_5based,
                        youtube_trailer = series.youtube_trailer,
                        episode_run_time = series.episode_run_time,
                        category_id = series.category_id,
                        backdrop_path_json = JsonConvert.SerializeObject(series.backdrop_path),
                        categories_json = JsonConvert.SerializeObject(series.categories)
                    };

                    seriesItems.Add(sdb);
                }

                dbManager.InsertAll(seriesItems);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"SaveSeriesContent failed in DB: {e.Message}");
            DeleteCategoryDB(playlistID, "series");
            DeleteSeriesContentDB(playlistID);
        }
    }

    /// <summary>
    /// Reads the series rows of the playlist and parses the backdrop and category lists from JSON
    /// for each row. Errors are logged and the partial list is returned.
    /// </summary>
    public List<SeriesContentDataClass> GetSeriesContentDB(string playlistId)
    {
        var seriesList = new List<SeriesContentDataClass>();
        try
        {
            var dbItems = dbManager.Query<SeriesContentDataDB>("SELECT * FROM SeriesContentDataDB WHERE playlist_id = ?", new object[] { playlistId });

            foreach (var item in dbItems)
            {
                var series = new SeriesContentDataClass
                {
                    num = item.num,
                    name = item.name,
                    series_id = item.series_id,
                    tmdb_id = item.tmdb_id,
                    cover = item.cover,
                    plot = item.plot,
                    cast = item.cast,
                    director = item.director,
                    genre = item.genre,
                    releaseDate = item.releaseDate,
                    last_modified = item.last_modified,
                    rating = item.rating,
                    rating_5based = item.rating_5based,
                    backdrop_path = item.backdrop_path,
                    youtube_trailer = item.youtube_trailer,
                    episode_run_time = item.episode_run_time,
                    category_id = item.category_id,
                    categories = item.categories
                };
                seriesList.Add(series);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"GetSeriesContentDB failed: {e.Message}");
        }
        return seriesList;
    }

    /// <summary>
    /// Removes every series row of the playlist with one DELETE statement.
    /// </summary>
    public void DeleteSeriesContentDB(string playlistID)
    {
        try
        {
            dbManager.Execute("DELETE FROM SeriesContentDataDB WHERE playlist_id = ?", new object[] { playlistID });

            Debug.Log($"Deleted series content for playlist {playlistID}");
        }
        catch (Exception e)
        {
            Debug.LogError($"DeleteSeriesContentDB failed: {e.Message}");
        }
    }

    #endregion

    #endregion



    #region Favorite

    private void Create_Favorite_TableDB()
    {
        if (clearDB) { dbManager.Execute("DROP TABLE IF EXISTS FavoriteDataDB"); }
        dbManager.CreateTable<FavoriteDataDB>();
    }

    /// <summary>
    /// Inserts a favorite without any duplicate or empty check, so the same content can be added to
    /// a profile more than once.
    /// </summary>
    public void AddFavoriteDB(FavoriteDataClass favorite)
    {
        var item = new FavoriteDataDB
        {
            _id = favorite._id,
            content_id = favorite.content_id,
            content_type = favorite.content_type,
            content_url = favorite.content_url,
            episode = favorite.episode,
            favorite_id = favorite.favorite_id,
            imdb = favorite.imdb,
            profile_id = favorite.profile_id,
            season = favorite.season,
            tmdb = favorite.tmdb,
        };

        dbManager.Insert(item);
        Debug.Log($"{item.profile_id}-{item.content_type}-{item.content_id} Favorite added");
    }

    /// <summary>
    /// Deletes one favorite by local_id and logs an error if no row matches.
    /// </summary>
    public void DeleteFevoriteDB(int local_id)
    {
        var item = dbManager.Query<FavoriteDataDB>("SELECT * FROM FavoriteDataDB WHERE local_id = ?", new object[] { local_id }).FirstOrDefault();

        if (item != null)
        {
            dbManager.Delete(item);
            Debug.Log($"{item.local_id} Favorite deleted");
        }
        else
        {
            Debug.LogError($"Profile '{local_id}' is Not Exists to Delete!");
        }
    }

    /// <summary>
    /// Deletes matching favorites one row at a time, and no match does nothing.
    /// DeleteProfilesByPlaylistId calls it with a profile's profile_id and again with its
    /// playlist_id.
    /// </summary>
    public void DeleteFavoritesByProfileId(string profileId)
    {
        var favoritesToDelete = dbManager.Query<FavoriteDataDB>("SELECT * FROM FavoriteDataDB WHERE profile_id = ?", new object[] { profileId });

        if (favoritesToDelete != null && favoritesToDelete.Count > 0)
        {
            foreach (var f in favoritesToDelete)
            {
                dbManager.Delete(f);
                Debug.Log($"Favorite {f.local_id} deleted");
            }
        }
    }

    /// <summary>
    /// Returns every favorite across all profiles with local_id set, the value DeleteFevoriteDB
    /// expects, and logs how many were read.
    /// </summary>
    public List<FavoriteDataClass> GetAllFavoritesDB()
    {
        var favorites = new List<FavoriteDataClass>();
        var dbItems = dbManager.Table<FavoriteDataDB>().ToList();

        foreach (var item in dbItems)
        {
            var favorite = new FavoriteDataClass
            {
                local_id = item.local_id,
                _id = item._id,
                content_id = item.content_id,
                content_type = item.content_type,
                content_url = item.content_url,
                episode = item.episode,
                favorite_id = item.favorite_id,
                imdb = item.imdb,
                profile_id = item.profile_id,
                season = item.season,
                tmdb = item.tmdb,
            };

            favorites.Add(favorite);
        }

        Debug.Log($"Get {favorites.Count} favorites form DB");

        return favorites;
    }

    #endregion

}
