/*
 * Keeps the user's settings as static integers in PlayerPrefs, each stored under its property's
 * name and saved and logged on every write. Keys that are not set read as 1, except
 * KeepCloudPlaylistAsLocal, which reads as 0. The instance itself only shows or hides the logout
 * button.
 */
using UnityEngine;

public class SettingManager : MonoBehaviour
{
    public static SettingManager Instance { get; private set; }

    [Header("Account")]
    [SerializeField] private GameObject logoutButton;

    public static int TimeFormat
    {
        // nameof ties the key to the property name, so renaming a property stops it from reading
        // values saved under the old name.
        get => PlayerPrefs.GetInt(nameof(TimeFormat), 1);
        set => SetSetting(nameof(TimeFormat), value);
    }

    public static int AutoUpdateChannel
    {
        get => PlayerPrefs.GetInt(nameof(AutoUpdateChannel), 1);
        set => SetSetting(nameof(AutoUpdateChannel), value);
    }

    public static int AutoUpdateMovie
    {
        get => PlayerPrefs.GetInt(nameof(AutoUpdateMovie), 1);
        set => SetSetting(nameof(AutoUpdateMovie), value);
    }

    public static int AutoUpdateSeries
    {
        get => PlayerPrefs.GetInt(nameof(AutoUpdateSeries), 1);
        set => SetSetting(nameof(AutoUpdateSeries), value);
    }

    public static int ShowDNS
    {
        get => PlayerPrefs.GetInt(nameof(ShowDNS), 1);
        set => SetSetting(nameof(ShowDNS), value);
    }

    public static int KeepCloudPlaylistAsLocal
    {
        get => PlayerPrefs.GetInt(nameof(KeepCloudPlaylistAsLocal), 0);
        set => SetSetting(nameof(KeepCloudPlaylistAsLocal), value);
    }

    private void Awake()
    {
        Instance = this;
    }

    private static void SetSetting(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        // Saving on every write keeps a change even if the app stops before PlayerPrefs is saved
        // otherwise.
        PlayerPrefs.Save();
        Debug.Log("Setting " + key + ": " + value);
    }

    public void SetLogoutButtonInSetting(bool showLogout)
    {
        logoutButton.SetActive(showLogout);
    }
}
