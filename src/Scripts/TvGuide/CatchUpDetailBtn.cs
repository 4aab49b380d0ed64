/*
 * Shows one programme guide entry in a scroller cell. SetCatchUpValue decodes the title and
 * formats the start and stop times in local time. A click passes the stored entry to
 * DetailManager.OnClickCatchUpDetail.
 */
using System;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CatchUpDetailBtn : EnhancedScrollerCellView
{
    #region Values

    private MyDisposableClass myDisposable;

    private EpgDataClass epgData;

    [Header("Components")]
    [SerializeField] private Button detailButton;
    [SerializeField] private TMP_Text detailText;
    [SerializeField] private TMP_Text timeText;

    #endregion

    #region Awake_Start

    private void Awake()
    {
        myDisposable = new MyDisposableClass();
    }

    private void Start()
    {
        detailButton.onClick.AddListener(OnButtonClick);
    }

    #endregion

    #region OnButtonClick

    private void OnButtonClick()
    {
        Debug.Log("CatchUpDetail Button Click");
        DetailManager.Instance.OnClickCatchUpDetail(epgData);
    }

    #endregion

    #region Settings

    public void SetCatchUpValue(EpgDataClass epg)
    {
        epgData = epg;

        // The title arrives as Base64 of UTF-8 text. A value that is not valid Base64 makes
        // FromBase64String throw FormatException, and the text fields then stay unset.
        byte[] titleBytes = Convert.FromBase64String(epgData.title);
        string title = System.Text.Encoding.UTF8.GetString(titleBytes);
        detailText.text = title ?? "";


        // Unix seconds are converted to device local time in 12-hour form. For example, 13:05
        // local shows as 01:05 followed by the culture's PM designator.
        string localStartTime = DateTimeOffset.FromUnixTimeSeconds(epgData.start_timestamp).LocalDateTime.ToString("hh:mm tt");
        string localEndTime = DateTimeOffset.FromUnixTimeSeconds(epgData.stop_timestamp).LocalDateTime.ToString("hh:mm tt");

        // Start and stop are joined as "start - end".
        timeText.text = localStartTime + " - " + localEndTime;
    }

    #endregion

    #region OnDestroy
    private void OnDestroy()
    {
        myDisposable?.Dispose();

        detailButton?.onClick.RemoveListener(OnButtonClick);

        StopAllCoroutines();

        epgData = null;

        // Both text fields are blanked before the GameObject is destroyed.
        detailText.text = "";
        timeText.text = "";

        Destroy(gameObject);
    }
    #endregion
}
