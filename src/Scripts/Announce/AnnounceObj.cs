/*
 * Displays one announcement as a list entry. SetData stores the announcement, fills the title,
 * creation date and short description texts, then asks ImageCacheManager for a sprite by the
 * announcement's image key. A click passes the sprite and texts currently on screen, not the
 * stored data object, to AnnouncementManager to open the full panel. The click listener is added
 * in Start and removed in OnDestroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AnnounceObj : MonoBehaviour
{
    #region Values

    private MyDisposableClass myDisposable;

    [SerializeField] private AnnounceDataClass announce;

    [Header("Components")]
    [SerializeField] private Button announceButton;
    [SerializeField] private Image announceImage;
    [SerializeField] private Sprite announceSH;
    [SerializeField] private TMP_Text announceTitle;
    [SerializeField] private TMP_Text announceDate;
    [SerializeField] private TMP_Text announceShortDec;

    #endregion


    #region Awake_Start

    private void Awake()
    {
        myDisposable = new MyDisposableClass();
    }

    private void Start()
    {
        announceButton.onClick.AddListener(OnButtonClick);
    }

    #endregion

    #region OnButtonClick

    private void OnButtonClick()
    {
        Debug.Log("Announce Button Click: " + transform.GetSiblingIndex());
        AnnouncementManager.Instance.Button_OpenAnnouncePanel(announceImage.sprite, announceTitle.text, announceDate.text, announceShortDec.text);
    }

    #endregion

    #region Settings

    public void SetData(AnnounceDataClass ann)
    {
        announce = ann;

        announceTitle.text = announce.title;
        announceDate.text = announce.created_at;
        announceShortDec.text = announce.short_description;

        SetImage();
    }

    private void SetImage()
    {
        // With no image key the Image keeps whatever sprite it already had; the placeholder is
        // applied only when a lookup returns null.
        if (string.IsNullOrEmpty(announce.image))
            return;

        ImageCacheManager.Instance.GetImage(announce.image, (sprite) =>
        {
            // A null sprite from the cache falls back to the announceSH placeholder.
            if (sprite != null)
                announceImage.sprite = sprite;
            else
                announceImage.sprite = announceSH;
        });

    }

    #endregion


    #region OnDestroy
    private void OnDestroy()
    {
        myDisposable?.Dispose();

        announceButton?.onClick.RemoveListener(OnButtonClick);

        Destroy(gameObject);
    }
    #endregion
}
