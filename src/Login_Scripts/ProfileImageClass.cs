/*
 * Serializable data classes that group profile images into named categories, each image with a
 * title, a URL and a Sprite slot. They also list a playlist's profiles, each with favorite and
 * history counts per content type plus the profile's identifiers, PINs and image.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ProfileImageClass
{
    public List<ProfileImageListClass> categories;
}

[Serializable]
public class ProfileImageListClass
{
    public string name;
    public List<PIDataClass> items;
}

[Serializable]
public class PIDataClass
{
    public string title;
    public string imageUrl;
    /// <summary>
    /// Nothing in these classes fills pSprite from imageUrl, so it stays empty until something
    /// assigns it.
    /// </summary>
    public Sprite pSprite;
}

[Serializable]
public class AllProfileData
{
    public string playlistId;
    public List<ProfileData> profiles;
}

[Serializable]
public class ProfileData
{
    public FavoriteCountsClass favorite_counts;
    public HistoryCountsClass history_counts;
    public ProfileDataClass profile;
}

[Serializable]
public class FavoriteCountsClass
{
    public int live_tv;
    public int movie;
    public int show;
}

[Serializable]
public class HistoryCountsClass
{
    public int live_tv;
    public int movie;
    public int show;
}

[Serializable]
public class ProfileDataClass
{
    public int local_id;
    public string _id;
    public string deviceId;
    public string last_used;
    public string parental_pin;
    public string pin;
    public string playlist_id;
    public string profile_id;
    public string profile_image;
    public string profile_name;
    public string user_id;
}
