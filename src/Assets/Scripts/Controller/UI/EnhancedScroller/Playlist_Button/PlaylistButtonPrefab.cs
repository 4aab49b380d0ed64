/*
 * Shows one playlist entry and decides what a click on it does. SetValue needs playlistData to be
 * assigned first. It fills the Local/Cloud label, the type icon, the name and the address, then
 * hides the send-to-cloud, edit and delete buttons. Those three buttons work as a mode: whatever
 * other code turns one of them on decides what the next click does. The plain open action runs
 * only when all three are off. Start attaches the click listener and OnDestroy removes it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlaylistButtonPrefab : MonoBehaviour
{
    [SerializeField] private Button playlistButton;
    [SerializeField] private Image buttonImage;
    [SerializeField] private Image playlistType;
    [SerializeField] private Sprite xstreamIcon;
    [SerializeField] private Sprite m3uIcon;
    [SerializeField] private Sprite onestreamIcon;
    [SerializeField] private Sprite logInCodeIcon;
    [SerializeField] private TMP_Text playlistName;

    [SerializeField] private TMP_Text playlistUrl;
    [SerializeField] private TMP_Text localCloudText;
    public GameObject sendToCloudButton;
    public GameObject editButton;
    public GameObject deleteButton;

    public PlaylistDataClass playlistData;

    void Start()
    {
        playlistButton.onClick.AddListener(PrefabButtonClick);
    }

    public void SetValue()
    {
        // An entry can be labelled "Cloud" only when both id and user_id are non-empty; any other
        // case falls through to "Local".
        if (!string.IsNullOrEmpty(playlistData.id) && !string.IsNullOrEmpty(playlistData.user_id))
        {
            // If there is no login, the null-conditional chain gives null, which never equals the
            // non-empty user_id, so the label stays "Local".
            var loginUserId = GlobleManager.GetPurplelogin()?.data?.user?.user_id;
            if (loginUserId == playlistData.user_id && playlistData.activate != "true")
            {
                localCloudText.text = "Cloud";
            }
            else
                localCloudText.text = "Local";
        }
        else
            localCloudText.text = "Local";

        if (playlistData.activate != "true")
        {
            // Type codes "1", "2", "4" and "5" each pick an icon; any other code, such as "3",
            // sets the sprite to null.
            playlistType.sprite =
                playlistData.type == "1" ? xstreamIcon :
                playlistData.type == "2" ? m3uIcon :
                playlistData.type == "4" ? onestreamIcon :
                playlistData.type == "5" ? logInCodeIcon : null;
        }
        else if (playlistData.activate == "true")
            playlistType.sprite = logInCodeIcon;

        playlistName.text = playlistData.playlist_name;

        // The real address shows only when ShowDNS is 1, the type is not "5" and the entry is not
        // activated. In that case type "2" shows m3u_url and other types show dns. Every other
        // case shows a fixed masked text.
        if (SettingManager.ShowDNS == 1 && playlistData.type != "5" && playlistData.activate != "true")
            playlistUrl.text = playlistData.type == "2" ? playlistData.m3u_url : playlistData.dns;
        else
            playlistUrl.text = "https://****************";

        // After these resets, a freshly bound row opens its playlist on click until some other
        // code turns one of these buttons on.
        sendToCloudButton.SetActive(false);
        editButton.SetActive(false);
        deleteButton.SetActive(false);
    }

    private void PrefabButtonClick()
    {
        // activeSelf reads each object's own flag and ignores whether its parents are active.
        bool isSendToCloudActive = sendToCloudButton.activeSelf;
        bool isEditActive = editButton.activeSelf;
        bool isDeleteActive = deleteButton.activeSelf;

        // If several mode buttons are on, send-to-cloud takes precedence over edit, and edit over
        // delete.
        if (!isSendToCloudActive && !isEditActive && !isDeleteActive)
        {
            Debug.Log($"Playlist Click - Open: {playlistData.playlist_name}");
            ProfileManager.Instance.PlaylistButtonClick(playlistData);
        }
        else if (isSendToCloudActive)
        {
            Debug.Log($"Playlist Click - SendToCloud: {playlistData.playlist_name}");
            // The action runs only in the Yes callback; null is passed for No, so declining does
            // nothing.
            ScreenManager.Instance.ShowExitPopup("MOVE TO CLOUD",
                "Are you sure you want to move this playlist to cloud?", "Yes", "No", () =>
                {
                    SendPlaylistToCloud();
                }, null);
        }
        else if (isEditActive)
        {
            Debug.Log($"Playlist Click - Edit: {playlistData.playlist_name}");
            PlaylistManager.Instance.Edit(playlistData);
        }
        else if (isDeleteActive)
        {
            Debug.Log($"Playlist Click - Delete: {playlistData.playlist_name}");
            ScreenManager.Instance.ShowExitPopup("DELETE PLAYLIST",
                "Are you sure you want to delete playlist?", "Yes", "No", () =>
                {
                    PlaylistManager.Instance.Delete(playlistData);
                }, null);
        }
    }

    private void SendPlaylistToCloud()
    {
        // Types "1", "2", "4" and "5" each call SendToCloud; any other type does nothing.
        switch (playlistData.type)
        {
            case "1":
                PlaylistManager.Instance.SendToCloud(playlistData);
                break;
            case "2":
                PlaylistManager.Instance.SendToCloud(playlistData);
                break;
            case "4":
                PlaylistManager.Instance.SendToCloud(playlistData);
                break;
            case "5":
                PlaylistManager.Instance.SendToCloud(playlistData);
                break;
        }
    }

    void OnDestroy()
    {
        // A Unity object compares equal to null once it has been destroyed, so this check also
        // skips a button that was torn down earlier.
        if (playlistButton != null)
        {
            playlistButton.onClick.RemoveListener(PrefabButtonClick);
        }
    }
}
