/*
 * Shows one category's name and item count and routes clicks to the matching list. SetValue stores
 * the category and colours both texts with theme3Color when its id equals
 * DetailManager.openCategoryOnDetail, white otherwise. A click switches the fullscreen live
 * player's content list if that player is active, else rebuilds the detail content list for this
 * category and runs the detail screen's after-change step.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CategoryBtn : MonoBehaviour
{
    #region Values

    private MyDisposableClass myDisposable;

    private CategoryDataClass category;

    [Header("Components")]
    [SerializeField] private Button categoryButton;
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text countText;
    #endregion

    #region Awake_Start

    private void Awake()
    {
        myDisposable = new MyDisposableClass();
    }

    private void Start()
    {
        categoryButton.onClick.AddListener(OnButtonClick);
    }

    #endregion

    #region OnButtonClick

    /// <summary>
    /// Reads category, so SetValue must have run before the button is clicked.
    /// </summary>
    private void OnButtonClick()
    {
        Debug.Log("CategoryBtn Button Click");

        var detail = DetailManager.Instance;
        if (detail.fsLiveTvPlayer.gameObject.activeSelf)
        {
            Debug.Log("FS");
            detail.fsLiveTvPlayer.SetContentScrollOnFS(category.category_id);
        }
        else
        {
            Debug.Log("Else");
            // The content list is set to the new category before
            // AfterChangeCategoryFromAllCategoryPanel runs.
            detail.SetContentBtnScroll(category.category_id);
            detail.AfterChangeCategoryFromAllCategoryPanel();
        }
    }

    #endregion

    #region Settings
    public void SetValue(CategoryDataClass cat, int count)
    {
        category = cat;

        // A null category name shows as empty text.
        nameText.text = category.category_name ?? "";
        countText.text = count.ToString();

        var detail = DetailManager.Instance;
        nameText.color = category.category_id == detail.openCategoryOnDetail ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
        countText.color = category.category_id == detail.openCategoryOnDetail ? ScreenManager.Instance.theme3Color : new Color32(255, 255, 255, 255);
    }

    #endregion

    #region OnDestroy
    private void OnDestroy()
    {
        myDisposable?.Dispose();

        categoryButton?.onClick.RemoveListener(OnButtonClick);

        StopAllCoroutines();

        category = null;

        nameText.text = "";
        countText.text = "";

        Destroy(gameObject);
    }
    #endregion
}
