/*
 * Plain serializable data holders that mirror nested payloads: a user record wrapped in
 * UserInfoRoot, a large configuration tree rooted at CodeDataParse, and a playlist response
 * wrapping a list of entries. None of the classes hold logic; each is a set of public fields, and
 * nesting is expressed by fields typed as other classes or as lists of them. Most flags, counts
 * and dates are kept as strings, so callers must parse or compare text themselves. The only
 * non-string scalars are auth, ads_intrestial_time_delay, dns_id, id and the success bool.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Wrapper whose single field receives the nested user object; a serializer that matches keys by
/// field name leaves it null when the payload has no user_info key.
/// </summary>
[System.Serializable]
public class UserInfoRoot
{
    public UserInfo user_info;
}
[System.Serializable]
public class UserInfo
{
    /// <summary>
    /// Field names are the keys a name-matching serializer looks for, so renaming one, even to
    /// correct spelling, stops it from receiving its value.
    /// </summary>
    public string username;
    public string password;
    public string message;
    /// <summary>
    /// An int, unlike active_cons and max_connections, which stay strings even though they read as
    /// counts.
    /// </summary>
    public int auth;
    public string status;
    /// <summary>
    /// Kept as raw text; nothing here parses it into a date, so its format is whatever the source
    /// sends.
    /// </summary>
    public string exp_date;
    public string is_trial;
    public string active_cons;
    public string created_at;
    public string max_connections;
}

/// <summary>
/// Root of the configuration tree. Each section is its own nested class, and a section that is
/// absent from the data stays null, so callers should check before reading into it.
/// </summary>
[System.Serializable]
public class CodeDataParse
{
    public string app_mode;
    public string app_mode_universal;
    public InAppPurchase in_app_purchase;
    public Ads ads;
    public AppConfClass app_conf;
    /// <summary>
    /// One DnsData per element, kept in source order.
    /// </summary>
    public List<DnsData> app_dns;
    public AppImage app_image;
    public About about;
    public Support support;
    public VersionInfo version;
    public CEndpoint endpoint;
    public CApiKey api_key;
    public Weather weather;
    public CBackground background;
    public Language language;
    public Themes themes;
    public CPlayer player;
    /// <summary>
    /// Declared as List&lt;object&gt;, so the elements have no typed shape here.
    /// </summary>
    public List<object> private_menu;
    public List<AnnounceDataClass> app_announce;
    public List<object> maintenance_msg;
    public List<PluginList> plugin_list;
}

[System.Serializable]
public class InAppPurchase
{
    public string in_app_purchase_id;
    public string lic_key;
    public string in_app_status;
}

[System.Serializable]
public class Ads
{
    public string ads_app_id;
    public string ads_banner;
    public string ads_intrestial;
    public string ads_rewarded;
    public string ads_native;
    /// <summary>
    /// The only numeric field in Ads; every status and id alongside it is a string.
    /// </summary>
    public int ads_intrestial_time_delay;
    public string ads_ios_status;
    public string ads_status;
}

/// <summary>
/// Flat set of feature switches and settings. Every member is a string except
/// default_device_select, so on/off values are compared as text rather than read as bools.
/// </summary>
[System.Serializable]
public class AppConfClass
{
    public string allow_4k;
    public string content_4k;
    public string domain_url;
    public string login_url;
    public string package_name;
    public string privacy_policy;
    public string private_access;
    public string private_video_url;
    public string startup_msg;
    public string vpn;
    public string vpn_sub_splash;
    public string vpn_login_screen;
    public string allow_cast;
    public string remote_support;
    public string setting_option;
    public string wifi_option;
    public string sub_splash;
    public string clear_catch;
    public string app_list_status;
    public string private_menu;
    public string epg_timeshift;
    public string epg_catchup;
    public string catchup;
    public string user_logging;
    public string epg_roku;
    public string dashbord_ticker;
    public string login_ticker;
    public string sub_profile;
    public string set_default_play;
    public string set_recent_play;
    public string remind_me;
    public string cloud_remind_me;
    public string cloud_remind_me_url;
    public string cloud_recording;
    public string cloud_recent_fav;
    public string cloud_recent_fav_url;
    public string multi_recording;
    public string recording;
    public string app_external_plugin;
    public string chat_url;
    public string startup_plugin_install;
    public string startup_archive_category;
    public string header_key;
    public string header_value;
    public string smtp_server;
    public string smtp_port;
    public string smtp_username;
    public string smtp_password;
    public string smtp_from_email;
    public string channel_reporting;
    public string channel_reporting_to_email;
    public string movie_show_reqest;
    public string movie_show_reqest_to_email;
    public string channel_report_email_subject;
    public string movie_shows_reqest_email_subject;
    public string p2p;
    public string p2p_signal;
    public string p2p_setting_default;
    public string intro_video;
    public string theme_change_allow;
    public string theme_change_layout;
    public string report_issue_from_email;
    public string report_issue_to_email;
    public string report_issue;
    public string reporting_api;
    public string mqtt_server;
    public string mqtt_endpoint;
    public string auto_login;
    public string multi_profile;
    public string server_selection;
    public string app_settings;
    public string app_settings_passcode;
    public string app_general_settings;
    public string multi_profile_auto_login;
    public string sub_user_profile;
    public string sub_user_profile_allow;
    public string sub_user_profile_default;
    public string sub_user_profile_setting;
    public string sub_user_profile_select_on_start;
    public string stream_format;
    public string startup_auto_boot;
    public string startup_device_select;
    public string manual_device_select;
    /// <summary>
    /// The one nested object in this section, split into the two strings of DefaultDeviceSelect.
    /// </summary>
    public DefaultDeviceSelect default_device_select;
    public string one_signal_app_id;
    public string one_signal_google_project_no;
}

[System.Serializable]
public class DefaultDeviceSelect
{
    public string detect;
    public string device;
}

/// <summary>
/// One entry of app_dns. An int id and title sit beside a general url and a separate string for
/// each content kind: live, epg, movie, series and catchup.
/// </summary>
[System.Serializable]
public class DnsData
{
    public int dns_id;
    public string dns_title;
    public string url;
    public string live_dns;
    public string epg_dns;
    public string movie_dns;
    public string series_dns;
    public string catchup_dns;
}

[System.Serializable]
public class About
{
    public string description;
    public string developed;
    public string name;
    public string skype;
    public string telegram;
    public string whatsapp;
}

[System.Serializable]
public class Support
{
    public string email;
    public string web;
    public string skype;
    public string telegram;
    public string whatsapp;
}

[System.Serializable]
public class CEndpoint
{
    public string m3u_parse;
    public string login;
    public string register;
    public string list_get;
    public string list_xstream_update;
    public string deleteurl;
    public string list_m3u_update;
    public string epg_endpoint;
}

[System.Serializable]
public class CApiKey
{
    public string imdb_api;
    public string g_api_key;
    public string image_imdb;
    public string trakt_api_key;
    public string weather_api;
    public string ip_stack_key;
    public string check_ip;
    public string vpn_url;
    public string vpn_username;
    public string vpn_password;
}

[System.Serializable]
public class Weather
{
    public string city_name;
    public string city_id;
}

[System.Serializable]
public class CBackground
{
    public string back_remote_change;
    public string background_auto_change;
    public string background_mannual_change;
    /// <summary>
    /// Untyped element list, like private_menu and maintenance_msg in CodeDataParse.
    /// </summary>
    public List<object> background_url;
    public string back_orverlay_remote_change;
    public string background_orverlay_color_code;
}

[System.Serializable]
public class Language
{
    public string defult_language;
    public string firstime_select_language;
}

[System.Serializable]
public class Themes
{
    public string theme_defult_layout;
    public string theme_color_1;
    public string theme_color_2;
    public string theme_color_3;
    public string roku_color_primary;
    public string roku_color_secondary;
    public string roku_button_focus;
    public string roku_button_unfocus;
    public string theme_change;
    public string roku_background_overlay;
}

[System.Serializable]
public class CPlayer
{
    public string live_tv;
    public string vod;
    public string series;
    public string catch_up;
}

/// <summary>
/// One element of plugin_list; it carries both a store url and a direct apk_url, plus a status
/// string.
/// </summary>
[System.Serializable]
public class PluginList
{
    public string name;
    public string version;
    public string playstore_url;
    public string apk_url;
    public string status;
    public string pkg_name;
}
/// <summary>
/// Response envelope: success reports the outcome as a bool, message holds text, and data holds
/// zero or more PlaylistWrapper entries.
/// </summary>
[System.Serializable]
public class PlaylistResponse
{
    public bool success;
    public List<PlaylistWrapper> data;
    public string message;
}

/// <summary>
/// Record linking a user, a playlist and a device. Only id is an int; the linked ids and all three
/// timestamps are strings, and the playlist itself is nested in the last field.
/// </summary>
[System.Serializable]
public class PlaylistWrapper
{
    public int id;
    public string user_id;
    public string playlist_id;
    public string device_id;
    public string created_at;
    public string updated_at;
    public string deleted_at;
    public PlaylistDataClass playlist;
}
