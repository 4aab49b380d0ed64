/*
 * Forwards a click on a catch-up date button to DetailManager, identifying the date only by this
 * object's position among its siblings; the listener is added in Start and removed in OnDestroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CatchUpDateBtn : MonoBehaviour
{
    #region Values

    private MyDisposableClass myDisposable;

    [Header("Components")]
    [SerializeField] private Button dateButton;
    #endregion

    #region Awake_Start

    private void Awake()
    {
        myDisposable = new MyDisposableClass();
    }

    private void Start()
    {
        dateButton.onClick.AddListener(OnButtonClick);
    }

    #endregion

    #region OnButtonClick

    private void OnButtonClick()
    {
        Debug.Log("CatchUpDate Button Click: " + transform.GetSiblingIndex());
        // Reordering the hierarchy changes which date is sent; the first child sends 0.
        DetailManager.Instance.CatchupDateButtonClick(transform.GetSiblingIndex());
    }

    #endregion

    #region OnDestroy
    private void OnDestroy()
    {
        myDisposable?.Dispose();

        dateButton?.onClick.RemoveListener(OnButtonClick);

        Destroy(gameObject);
    }
    #endregion
}
