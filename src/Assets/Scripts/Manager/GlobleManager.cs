/*
 * Sends HTTP requests through UnityWebRequest and hands the response text to callbacks once each
 * request completes. It also keeps the login, password, last playlist and last profile in
 * PlayerPrefs. The login is stored as JSON text and the others as plain strings. Every write goes
 * through Save, which removes the key when given null and flushes PlayerPrefs right away.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public static class GlobleManager
{
    public enum RequestType { GET, POST, PUT, DELETE }

    private const string PurpleLoginKey = "PurpleLogin";
    private const string PurplePasswordKey = "PurplePassword";
    private const string LastPlaylistKey = "LastPlaylist";
    private const string LastProfileKey = "LastProfile";

    #region Api Request

    /// <summary>
    /// With a form, Post builds the form body, and the method is then replaced by requestType.
    /// Otherwise any body is sent as raw UTF-8 bytes, and a Content-Type has to come in header. On
    /// failure the callbacks get request.error and the response text joined by a space, which is
    /// shown as a 2-second toast unless showError is false.
    /// </summary>
    public static void SendApiRequest(string url, RequestType requestType, Dictionary<string, string> header, string body, WWWForm form, Action<string> onSuccess, Action<string> onError, bool showError = true)
    {
        UnityWebRequest request;
        if (form != null)
        {
            request = UnityWebRequest.Post(url, form);
            request.method = requestType.ToString();
        }
        else
        {
            request = new UnityWebRequest(url, requestType.ToString());
            if (!string.IsNullOrEmpty(body))
            {
                request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(body));
            }
        }
        // This is set in both branches so that the response text can be read in the completion
        // handler.
        request.downloadHandler = new DownloadHandlerBuffer();

        if (header != null)
        {
            foreach (KeyValuePair<string, string> h in header)
            {
                request.SetRequestHeader(h.Key, h.Value);
            }
        }

        request.SendWebRequest().completed += _ =>
        {
            string text = request.downloadHandler.text;
            if (request.result == UnityWebRequest.Result.Success)
            {
                onSuccess?.Invoke(text);
            }
            else
            {
                string error = request.error + " " + text;
                if (showError)
                {
                    ScreenManager.Instance.ShowToast(error, 2f);
                }
                onError?.Invoke(error);
            }
            request.Dispose();
        };
    }

    #endregion

    #region Player Prefs

    public static void SavePurpleLogin(PurpleLoginDataClass login) => Save(PurpleLoginKey, JsonUtility.ToJson(login));

    public static PurpleLoginDataClass GetPurplelogin() => JsonUtility.FromJson<PurpleLoginDataClass>(PlayerPrefs.GetString(PurpleLoginKey));

    /// <summary>
    /// GetString gives an empty string for a missing key, so an empty value counts as no saved
    /// login.
    /// </summary>
    public static bool HasPurpleLogin() => !string.IsNullOrEmpty(PlayerPrefs.GetString(PurpleLoginKey));

    public static void DeletePurpleLogin() => Save(PurpleLoginKey, null);

    public static void SavePurplePassword(string password) => Save(PurplePasswordKey, password);

    public static string GetPurplePassword() => PlayerPrefs.GetString(PurplePasswordKey);

    public static void SaveLastPlaylist(string localId) => Save(LastPlaylistKey, localId);

    public static string GetLastPlaylist() => PlayerPrefs.GetString(LastPlaylistKey);

    public static void RemoveLastPlaylist() => Save(LastPlaylistKey, null);

    public static void SaveLastProfile(string profileId) => Save(LastProfileKey, profileId);

    public static string GetLastProfile() => PlayerPrefs.GetString(LastProfileKey);

    // A null value removes the key.
    private static void Save(string key, string value)
    {
        if (value == null) PlayerPrefs.DeleteKey(key);
        else PlayerPrefs.SetString(key, value);
        PlayerPrefs.Save();
    }

    #endregion
}
