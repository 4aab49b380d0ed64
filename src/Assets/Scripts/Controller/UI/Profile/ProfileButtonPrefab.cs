/*
 * Shows one profile tile and puts its actions behind a PIN check. SetValue needs profileData to be
 * set first. It asks ProfileManager for the avatar, using a placeholder when there is none, and
 * shows the lock icon when the profile has a PIN. The tile click and the edit click both read the
 * lock icon. When it is visible, each passes its handler to the PIN panel as a continuation;
 * otherwise it runs the handler directly. The tile handler deletes the profile after confirmation
 * when the delete button is visible in the hierarchy, and opens it otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileButtonPrefab : MonoBehaviour
{
    [HideInInspector] public ProfileDataClass profileData;
    [SerializeField] private Button pButton;
    [SerializeField] private Image pButtonImage;
    public GameObject deleteButton;
    [SerializeField] private TMP_Text profileName;
    [SerializeField] private GameObject lockIcon;
    [SerializeField] private Button eButton;
    [SerializeField] private Sprite profileSplashHolder;

    void Start()
    {
        pButton.onClick.AddListener(ProfileButtonClick);
        eButton.onClick.AddListener(EditButtonClick);
    }

    public void SetValue()
    {
        if (!string.IsNullOrEmpty(profileData.profile_image))
        {
            // The sprite is assigned inside the callback, so the image keeps its previous sprite
            // until the callback runs. A null sprite falls back to the placeholder.
            ProfileManager.Instance.GetProfileSprite(profileData.profile_image, (sprite) =>
            {
                if (sprite != null)
                {
                    pButtonImage.sprite = sprite;
                    Debug.Log("Got sprite!");
                }
                else
                {
                    pButtonImage.sprite = profileSplashHolder;
                    Debug.Log("Sprite not found or failed to download.");
                }
            });
        }
        else
        {
            pButtonImage.sprite = profileSplashHolder;
        }

        profileName.text = profileData.profile_name;

        // A pin of "0" counts as no PIN. For example, "0" becomes empty and hides the lock, null
        // also hides it, and "1234" shows it.
        string pin = profileData.pin == "0" ? string.Empty : profileData.pin;

        if (!string.IsNullOrEmpty(pin))
            lockIcon.SetActive(true);
        else
            lockIcon.SetActive(false);
    }

    private void ProfileButtonClick()
    {
        // The lock icon state set by SetValue is the only thing that decides whether a PIN is
        // requested.
        if (lockIcon.activeSelf)
            ProfileManager.Instance.OpenEnterPinPanel(profileData, () => HandleProfileButtonClick());
        else
            HandleProfileButtonClick();
    }

    private void HandleProfileButtonClick()
    {
        // activeInHierarchy is false when any parent is inactive, so a delete button under a
        // hidden container does not switch the tile into delete mode.
        if (deleteButton.activeInHierarchy)
        {
            Debug.Log("Profile Button Click - Delete");
            ScreenManager.Instance.ShowExitPopup("DELETE PROFILE",
                "Are you sure you want to delete profile?", "Yes", "No",
                () => ProfileManager.Instance.DeleteProfile(profileData), null);
        }
        else
        {
            Debug.Log("Profile Button Click - Normal");
            ProfileManager.Instance.ProfileButtonClick(profileData);
        }
    }

    private void EditButtonClick()
    {
        // The edit action goes through the same PIN check as the tile click.
        if (lockIcon.activeSelf)
            ProfileManager.Instance.OpenEnterPinPanel(profileData, () => HandleEditButtonClick());
        else
            HandleEditButtonClick();
    }

    private void HandleEditButtonClick()
    {
        Debug.Log("Edit Button Click");
        ProfileManager.Instance.Button_EditProfile(profileData);
    }

    void OnDestroy()
    {
        if (pButton != null)
        {
            pButton.onClick.RemoveListener(ProfileButtonClick);
        }
        if (eButton != null)
        {
            eButton.onClick.RemoveListener(EditButtonClick);
        }
    }
}
