/*
 * Feeds an EnhancedScroller with live channel cells: the scroller asks this delegate for the count
 * of allLive, a fixed 344-unit size for every cell, and a view per index, which is taken from the
 * prefab pool, renamed and filled from allLive. Start registers the delegate and sets the frame
 * rate to 60.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

public class LiveMediaScroll : MonoBehaviour, IEnhancedScrollerDelegate
{
    #region Variables

    [HideInInspector] public List<LiveContentDataClass> allLive = new List<LiveContentDataClass>();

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
    { return allLive.Count; }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    { return 344f; }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The prefab must carry a LiveMediaButton, or the cast yields null and the next line
        // throws.
        LiveMediaButton mediaButton = scroller.GetCellView(cellViewPrefab) as LiveMediaButton;
        mediaButton.name = "Live " + dataIndex;
        mediaButton.SetLiveData(allLive[dataIndex]);
        return mediaButton;
    }

    #endregion
}
