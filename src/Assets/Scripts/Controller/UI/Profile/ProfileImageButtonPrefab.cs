/*
 * A button that loads its image from piData.imageUrl through ImageCacheManager and, when clicked,
 * passes piData to ProfileManager.Button_PIButton.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PIButtonPrefab : MonoBehaviour
{
    [HideInInspector] public PIDataClass piData;
    [SerializeField] private Button piButton;
    [SerializeField] private Image pImage;

    void Start()
    {
        piButton.onClick.AddListener(OnPIButtonClick);
    }

    /// <summary>
    /// piData must be set before this call. The image stays hidden until a non-null sprite arrives,
    /// and that sprite is also stored on the data object.
    /// </summary>
    public void SetPIButtonValue()
    {
        PIDataClass data = piData;
        ImageCacheManager.Instance.GetImage(data.imageUrl, (sprite) =>
        {
            if (sprite != null)
            {
                data.pSprite = sprite;
                if (piData != data) return; // the button was given another image meanwhile
                pImage.sprite = sprite;
                pImage.gameObject.SetActive(true);
            }
        });
    }

    private void OnPIButtonClick()
    {
        Debug.Log("Profile Image Click");
        ProfileManager.Instance.Button_PIButton(piData);
    }

    void OnDestroy()
    {
        if (piButton != null)
        {
            piButton.onClick.RemoveListener(OnPIButtonClick);
        }
    }
}
