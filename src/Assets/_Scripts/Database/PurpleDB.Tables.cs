/*
 * Defines the row types that PurpleDB stores in its local SQLite database through SimpleSQL, with
 * one nested class per table: playlists, profiles, categories, live, movie and series items, and
 * favorites. Every row has its own auto-incremented local_id key, which is separate from the
 * string ids copied from incoming data. Profiles, categories and content rows point back to a
 * playlist through a playlist_id string, and favorites point to a profile through profile_id.
 * Lists and nested objects that a SQLite column cannot hold are stored as JSON text, with typed
 * properties that convert on every read and write.
 */
using Newtonsoft.Json;
using SimpleSQL;
using System.Collections.Generic;
using UnityEngine;

public partial class PurpleDB : MonoBehaviour
{
    #region Playlist

    public class PlaylistDataDB
    {
        /// <summary>
        /// Local key filled in by the database on insert. PurpleDB's update and delete methods look
        /// rows up by this value, not by the id field below.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int local_id { get; set; }

        /// <summary>
        /// Copied from the incoming playlist data. DeletePlaylistDB removes profiles whose
        /// playlist_id matches either this value or local_id as text.
        /// </summary>
        public string id { get; set; }
        public string user_id { get; set; }
        public string playlist_name { get; set; }
        public string type { get; set; }
        public string dns { get; set; }
        public string dns_id { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string reseller_code { get; set; }
        public string m3u_url { get; set; }
        public string epg { get; set; }
        public string user_agent { get; set; }
        /// <summary>
        /// An int column, so rows written by AddPlaylistDB, which never sets it, hold 0.
        /// </summary>
        public int status { get; set; }
        public string created_at { get; set; }
        public string updated_at { get; set; }
        public string deleted_at { get; set; }
        public string auth_token { get; set; }
        public string activate { get; set; }
    }

    #endregion

    #region Profile

    /// <summary>
    /// Nested without a modifier, so it is private to PurpleDB, and callers only ever receive
    /// ProfileDataClass copies of it.
    /// </summary>
    class ProfileDataDB
    {
        [PrimaryKey, AutoIncrement]
        public int local_id { get; set; }

        public string profile_id { get; set; }
        public string _id { get; set; }
        public string deviceId { get; set; }
        public string last_used { get; set; }
        public string parental_pin { get; set; }
        public string pin { get; set; }
        public string playlist_id { get; set; } // Foreign Key
        public string profile_image { get; set; }
        public string profile_name { get; set; }
        public string user_id { get; set; }
    }

    #endregion

    #region Content

    #region Category

    /// <summary>
    /// Rows are found and removed by the pair playlist_id and stream_type, never by category_id
    /// alone.
    /// </summary>
    class CategoryDataDB
    {
        [PrimaryKey, AutoIncrement]
        public int local_id { get; set; }

        public string playlist_id { get; set; } // Foreign Key
        public string stream_type { get; set; } //based on live/movie/series

        public string category_id { get; set; }

        public string category_name { get; set; }

        public int parent_id { get; set; }
    }

    #endregion

    #region LiveContent

    /// <summary>
    /// Live channel row for one playlist. SaveLiveContentDB fills it and GetLiveContentDB copies it
    /// back out.
    /// </summary>
    class LiveContentDataDB
    {
        [PrimaryKey, AutoIncrement]
        public int local_id { get; set; }

        /// <summary>
        /// DeletePlaylistDB clears these rows by the playlist's local_id as text, so that is the
        /// value expected here.
        /// </summary>
        public string playlist_id { get; set; }

        public int num { get; set; }

        public string name { get; set; }

        public string stream_type { get; set; }

        public string stream_id { get; set; }

        public string stream_icon { get; set; }

        public string epg_channel_id { get; set; }

        public string added { get; set; }

        public string is_adult { get; set; }

        public string category_id { get; set; }

        public string custom_sid { get; set; }

        public int tv_archive { get; set; }

        public string direct_source { get; set; }

        public int tv_archive_duration { get; set; }
        public string created_at { get; set; }

        /// <summary>
        /// The stored column behind categories, holding the integer list as JSON text.
        /// </summary>
        public string categories_json { get; set; }
        /// <summary>
        /// Ignore keeps the typed list out of the table schema and JsonIgnore keeps it out of JSON
        /// output, so only categories_json is persisted.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public List<int> categories
        {
            // Parses the text again on every read and returns a new list, so adding to the
            // returned list changes nothing stored; assign the whole list back through the setter.
            // Null or empty text gives an empty list.
            get
            {
                if (!string.IsNullOrEmpty(categories_json))
                {
                    return JsonConvert.DeserializeObject<List<int>>(categories_json);                    
                }
                return new List<int>();
            }
            // Assigning null stores the text null, which the getter then turns back into null
            // rather than an empty list.
            set
            {
                categories_json = JsonConvert.SerializeObject(value);
            }
        }

        /// <summary>
        /// JSON text of the LinksClass object. It follows the same parse-on-read and
        /// reassign-to-save rules as categories_json.
        /// </summary>
        public string links_json { get; set; }
        [Ignore]
        [JsonIgnore]
        public LinksClass links
        {
            get
            {
                if (!string.IsNullOrEmpty(links_json))
                {
                    // A new LinksClass is built on each read, so edits to its members are lost
                    // unless links is assigned again.
                    return JsonConvert.DeserializeObject<LinksClass>(links_json);
                }
                return new LinksClass();
            }
            set
            {
                links_json = JsonConvert.SerializeObject(value);
            }
        }

    }

    #endregion

    #region MovieContent

    /// <summary>
    /// Movie row that mirrors LiveContentDataDB, but adds the TMDB id, ratings and container
    /// extension and has no archive fields.
    /// </summary>
    class MovieContentDataDB
    {
        [PrimaryKey, AutoIncrement]
        public int local_id { get; set; }

        public string playlist_id { get; set; }

        public int num { get; set; }

        public string name { get; set; }

        public string stream_type { get; set; }

        public string stream_id { get; set; }

        /// <summary>
        /// Nullable, so a missing TMDB id stays null instead of becoming 0.
        /// </summary>
        public int? tmdb_id { get; set; }

        public string stream_icon { get; set; }

        public string rating { get; set; }

        public float rating_5based { get; set; }

        public string added { get; set; }

        public string is_adult { get; set; }

        public string category_id { get; set; }

        public string container_extension { get; set; }

        public string custom_sid { get; set; }

        public string direct_source { get; set; }

        public string categories_json { get; set; }
        [Ignore]
        [JsonIgnore]
        public List<int> categories
        {
            get
            {
                if (!string.IsNullOrEmpty(categories_json))
                {
                    return JsonConvert.DeserializeObject<List<int>>(categories_json);
                }
                return new List<int>();
            }
            set
            {
                categories_json = JsonConvert.SerializeObject(value);
            }
        }

        public string links_json { get; set; }
        [Ignore]
        [JsonIgnore]
        public LinksClass links
        {
            get
            {
                if (!string.IsNullOrEmpty(links_json))
                {
                    return JsonConvert.DeserializeObject<LinksClass>(links_json);
                }
                return new LinksClass();
            }
            set
            {
                links_json = JsonConvert.SerializeObject(value);
            }
        }
    }

    #endregion

    #region SeriesContent

    /// <summary>
    /// Series row. Unlike the live and movie rows it has no links column, and it adds a backdrop
    /// list stored as JSON.
    /// </summary>
    public class SeriesContentDataDB
    {
        [PrimaryKey, AutoIncrement]
        public int local_id { get; set; }

        public string playlist_id { get; set; }

        public int num { get; set; }

        public string name { get; set; }

        public string series_id { get; set; }

        public int? tmdb_id { get; set; }

        public string cover { get; set; }

        public string plot { get; set; }

        public string cast { get; set; }

        public string director { get; set; }

        public string genre { get; set; }

        public string releaseDate { get; set; }

        public string last_modified { get; set; }

        public string rating { get; set; }
        public float rating_5based { get; set; }

        /// <summary>
        /// JSON text of the backdrop image list, read and written through backdrop_path with the
        /// same rules as categories_json.
        /// </summary>
        public string backdrop_path_json { get; set; }
        [Ignore]
        [JsonIgnore]
        public List<string> backdrop_path
        {
            get
            {
                // Null or empty text gives an empty list, so a series saved without backdrops
                // reads back as an empty list.
                if (!string.IsNullOrEmpty(backdrop_path_json))
                {
                    return JsonConvert.DeserializeObject<List<string>>(backdrop_path_json);
                }
                return new List<string>();
            }
            set
            {
                backdrop_path_json = JsonConvert.SerializeObject(value);
            }
        }

        public string youtube_trailer { get; set; }

        public string episode_run_time { get; set; }

        public string category_id { get; set; }

        public string categories_json { get; set; }
        [Ignore]
        [JsonIgnore]
        public List<int> categories
        {
            get
            {
                if (!string.IsNullOrEmpty(categories_json))
                {
                    return JsonConvert.DeserializeObject<List<int>>(categories_json);
                }
                return new List<int>();
            }
            set
            {
                categories_json = JsonConvert.SerializeObject(value);
            }
        }

    }

    #endregion

    #endregion

    #region Favorite

    /// <summary>
    /// Favorite row tied to a profile. DeleteFavoritesByProfileId finds these rows by matching
    /// profile_id.
    /// </summary>
    class FavoriteDataDB
    {
        [PrimaryKey, AutoIncrement]
        public int local_id { get; set; }

        public string _id { get; set; }
        public string content_id { get; set; }
        public string content_type { get; set; }
        public string content_url { get; set; }
        public string episode { get; set; }
        public string favorite_id { get; set; }
        public string imdb { get; set; }
        public string profile_id { get; set; } // FK
        public string season { get; set; }
        public string tmdb { get; set; }
    }

    #endregion
}
