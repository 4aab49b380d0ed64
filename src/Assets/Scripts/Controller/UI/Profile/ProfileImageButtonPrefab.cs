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

    public void SetPIButtonValue()
    {
        ImageCacheManager.Instance.GetImage(piData.imageUrl, (sprite) =>
        {
            if (sprite != null)
            {
                pImage.sprite = sprite;
                piData.pSprite = sprite;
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
