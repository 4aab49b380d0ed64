/*
 * Feeds an EnhancedScroller with series cells: the scroller asks this delegate for the count of
 * allSeries, a fixed 215-unit size for every cell, and a view per index, which is taken from the
 * prefab pool, renamed and filled from allSeries. Start registers the delegate and sets the frame
 * rate to 60.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

public class SeriesMediaScroll : MonoBehaviour, IEnhancedScrollerDelegate
{
    #region Variables

    [HideInInspector] public List<SeriesContentDataClass> allSeries = new List<SeriesContentDataClass>();

    public EnhancedScroller scroller;
    public EnhancedScrollerCellView cellViewPrefab;

    #endregion

    #region Start_Awake

    private void Start()
    {
        Application.targetFrameRate = 60;
        scroller.Delegate = this;
    }

    #endregion

    #region Settings

    public int GetNumberOfCells(EnhancedScroller scroller)
    { return allSeries.Count; }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    { return 215f; }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The prefab must carry a SeriesMediaButton, or the cast yields null and the next line
        // throws.
        SeriesMediaButton mediaButton = scroller.GetCellView(cellViewPrefab) as SeriesMediaButton;
        mediaButton.name = "Series " + dataIndex;
        mediaButton.SetSeriesData(allSeries[dataIndex]);
        return mediaButton;
    }

    #endregion
}
