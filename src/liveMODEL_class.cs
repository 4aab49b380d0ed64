/*
 * Serializable data shapes for a catalogue of live channels, movies and series, whose public
 * fields are filled by name. Categorized<T> pairs one category with a list of items of any one
 * content type. MovieInfoDataClass, RootData and EpisodeDataClass hold per-item detail. Several
 * classes also carry a Unity Sprite for an icon, and a LinksClass with one string per container
 * format.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generic, so one wrapper serves live, movie and series lists alike.
/// </summary>
[Serializable]
public class Categorized<T>
{
    public CategoryDataClass category;
    public List<T> content;
}

[Serializable]
public class CategoryDataClass
{
    public string category_id;
    public string category_name;
    public int parent_id;
}

[Serializable]
public class LiveContentDataClass
{
    public int num;
    public string name;
    public string stream_type;
    public string stream_id;
    public string stream_icon;
    public string epg_channel_id;
    public string added;
    public string is_adult;
    public string category_id;
    public string custom_sid;
    public int tv_archive;
    public string direct_source;
    public int tv_archive_duration;
    /// <summary>
    /// A Unity Sprite object, unlike the text and number fields around it.
    /// </summary>
    public Sprite iconsprite; 
    public string created_at;
    /// <summary>
    /// Integer category ids, kept apart from the single string category_id; nothing here keeps the
    /// two in step.
    /// </summary>
    public List<int> categories; 
    public LinksClass links; 
}



[Serializable]
public class MovieContentDataClass
{
    public int num;
    public string name;
    public string stream_type;
    public string stream_id;
    /// <summary>
    /// Nullable, so an absent id stays null instead of reading as 0; MovieInfoClass.tmdb_id is a
    /// plain int and cannot tell these apart.
    /// </summary>
    public int? tmdb_id;
    public string stream_icon;
    public string rating;
    /// <summary>
    /// rating is a string while rating_5based is a float, so the two scales are stored in different
    /// forms.
    /// </summary>
    public float rating_5based;
    public string added;
    public string is_adult;
    public string category_id;
    public string container_extension;
    public string custom_sid;
    public string direct_source;
    public Sprite iconsprite;
    public List<int> categories; 
    public LinksClass links;    
}

/// <summary>
/// Each field is named after one container format; any of them may be left unset.
/// </summary>
[Serializable]
public class LinksClass {
    public string mkv;
    public string m3u8;
    public string ts;
    public string mp4;
    public string avi;
    public string divx;
}

[Serializable]
public class MovieInfoDataClass
{
    public MovieInfoClass info;
}

[Serializable]
public class MovieInfoClass {
    public string movie_image;
    public string name;
    public int tmdb_id;
    public string backdrop;
    public string youtube_trailer;
    public string genre;
    public string plot;
    public string cast;
    public string rating;
    public string director;
    public string releasedate;
    public List<string> backdrop_path;
    public int duration_secs;
    public string duration;
}


[Serializable]
public class SeriesContentDataClass
{
    public int num;
    public string name;
    public string series_id;
    public int? tmdb_id;
    public string cover;
    public string plot;
    public string cast;
    public string director;
    public string genre;
    public string releaseDate;
    public string last_modified;
    public string rating;
    public float rating_5based;
    public List<string> backdrop_path;
    public string youtube_trailer;
    public string episode_run_time;
    public string category_id;
    public Sprite iconsprite;
    public List<int> categories; 
}




/// <summary>
/// Series detail: a list of seasons plus one Info block.
/// </summary>
[Serializable]
public class RootData
{
    public List<Season> seasons;
    public Info info;
}


[Serializable]
public class Season
{
    public string air_date;
    public int episode_count;
    public string id;
    public string name;
    /// <summary>
    /// A string here, while EpisodeDataClass.season is an int, so matching them needs a conversion.
    /// </summary>
    public string season_number;
    public string overview;
    public string cover;
    public string cover_big;
}

[Serializable]
public class Info
{
    public string name;
    public string cover;
    public string youtube_trailer;
    public string genre;
    public string releaseDate;
    public string plot;
    public string cast;
    public string rating;
    public float rating_5based;
    public string director;
    public List<string> backdrop_path;
    public string last_modified;
    public string episode_run_time;
    public string category_id;
}




[Serializable]
public class EpisodeDataClass
{
    public string id;
    public int episode_num;
    public string title;
    public string container_extension;
    public string added;

    public EpisodeInfo info;
    
    public LinksClass links;
    public int season;
    public string custom_sid;
    public string direct_source;
    public Sprite epSprite; 
}


[Serializable]
public class EpisodeInfo
{
    public string movie_image;
    public string releaseDate;
    public string youtube_trailer;
    public string plot;
    public string cast;
    /// <summary>
    /// A float here, unlike the string rating fields in the movie and series classes.
    /// </summary>
    public float rating;
    public float rating_5based;
    public string director;
    public int duration_secs;
    public string duration;
}
