/*
 * Supplies the programme-guide scroller with one EpgListObj per entry in currentChannelAllEpgs,
 * each with a fixed size of 500, and fills every recycled cell through SetEpgValue.
 */
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using UnityEngine;

public class EpgListScrollController : MonoBehaviour, IEnhancedScrollerDelegate
{
    [HideInInspector] public List<EpgDataClass> currentChannelAllEpgs = new List<EpgDataClass>();

    public EnhancedScroller scroller;

    public EnhancedScrollerCellView cellViewPrefab;

    private void Start()
    {
        // targetFrameRate is application-wide, so this setting affects everything running, not
        // only this list.
        Application.targetFrameRate = 60;

        scroller.Delegate = this;
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return currentChannelAllEpgs.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return 500f;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        var cellView = scroller.GetCellView(cellViewPrefab) as EpgListObj;
        cellView.name = "ContentBtn " + dataIndex.ToString();
        // The scroller's data index maps directly onto currentChannelAllEpgs.
        cellView.SetEpgValue(currentChannelAllEpgs[dataIndex]);
        return cellView;
    }
}
