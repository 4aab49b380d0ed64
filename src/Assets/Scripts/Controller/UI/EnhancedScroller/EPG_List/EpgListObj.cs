/*
 * Fills one programme-guide cell from an EpgDataClass. The title and description arrive
 * Base64-encoded and are decoded as UTF-8, a marker shows whether the programme is on now, and the
 * start and stop times are shown as a readable range. Both time helpers accept Unix seconds or
 * milliseconds and convert to the device's local time before comparing or formatting.
 */
using EnhancedUI.EnhancedScroller;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EpgListObj : EnhancedScrollerCellView
{
    private MyDisposableClass myDisposable;


    private EpgDataClass epgData;

    [Header("Components")]
    [SerializeField] private TMP_Text proNameText;
    [SerializeField] private GameObject nowPlaying;
    [SerializeField] private TMP_Text proPlotText;
    [SerializeField] private TMP_Text proTimeText;

    private void Awake()
    {
        myDisposable = new MyDisposableClass();
    }

    public void SetEpgValue(EpgDataClass epg)
    {
        epgData = epg;

        byte[] encodedBytesTitle = Convert.FromBase64String(epg.title);
        string decodedNameTitle = System.Text.Encoding.UTF8.GetString(encodedBytesTitle);

        proNameText.text = decodedNameTitle ?? "";

        // nowPlaying is set on every call, so a recycled cell drops the marker left by the
        // previous programme.
        nowPlaying.SetActive(IsCurrentlyRunning(epg.start_timestamp, epg.stop_timestamp));

        byte[] encodedBytesDescription = Convert.FromBase64String(epg.description);
        string decodedDescription = System.Text.Encoding.UTF8.GetString(encodedBytesDescription);

        proPlotText.text = decodedDescription ?? "";

        proTimeText.text = FormatTimeRange(epg.start_timestamp, epg.stop_timestamp);
    }

    private bool IsCurrentlyRunning(long startTimestamp, long stopTimestamp)
    {
        // Values above ten digits are taken as milliseconds and both ends are divided by 1000,
        // e.g. 1700000000000 becomes 1700000000; the stop value is scaled on the start's test
        // alone.
        if (startTimestamp > 9999999999L)
        {
            startTimestamp /= 1000;
            stopTimestamp /= 1000;
        }

        var startTime = DateTimeOffset.FromUnixTimeSeconds(startTimestamp);
        var stopTime = DateTimeOffset.FromUnixTimeSeconds(stopTimestamp);

        var startLocal = startTime.LocalDateTime;
        var stopLocal = stopTime.LocalDateTime;

        var now = DateTime.Now;

        // Both ends are inclusive, so the marker is on at the exact start and stop instants.
        return now >= startLocal && now <= stopLocal;
    }
    private string FormatTimeRange(long startTimestamp, long stopTimestamp)
    {
        if (startTimestamp > 9999999999L)
        {
            startTimestamp /= 1000;
            stopTimestamp /= 1000;
        }

        var startTime = DateTimeOffset.FromUnixTimeSeconds(startTimestamp);
        var stopTime = DateTimeOffset.FromUnixTimeSeconds(stopTimestamp);

        var startLocal = startTime.LocalDateTime;
        var stopLocal = stopTime.LocalDateTime;

        var today = DateTime.Today;
        var tomorrow = today.AddDays(1);

        // Local dates are compared with today and tomorrow, and anything else, including earlier
        // days, gets day plus month name. A show starting tonight and ending after midnight reads
        // "Today 11:30 PM - Tomorrow 12:30 AM".
        string FormatSingleTime(DateTime time)
        {
            if (time.Date == today)
                return $"Today {time:hh:mm tt}";
            if (time.Date == tomorrow)
                return $"Tomorrow {time:hh:mm tt}";
            return $"{time:dd MMMM} | {time:hh:mm tt}";
        }

        var formattedStart = FormatSingleTime(startLocal);
        var formattedStop = FormatSingleTime(stopLocal);

        return $"{formattedStart} - {formattedStop}";
    }

    private void OnDestroy()
    {
        myDisposable?.Dispose();

        epgData = null;

        proNameText.text = "";
        nowPlaying.SetActive(false);
        proPlotText.text = "";
        proTimeText.text = "";

        Destroy(gameObject);
    }
}
