/*
 * Acts as EnhancedScroller delegate for the guide entries of the selected date: the count comes
 * from currentDateEpgs, each cell is 85 units tall, and each view is taken from the pool, renamed
 * and filled through CatchUpDetailBtn.SetCatchUpValue. Start registers the delegate and sets the
 * frame rate to 60.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

public class CatchUpDetailBtnController : MonoBehaviour, IEnhancedScrollerDelegate
{
    #region Variables

    [HideInInspector] public List<EpgDataClass> currentDateEpgs = new List<EpgDataClass>();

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
    { return currentDateEpgs.Count; }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    { return 85f; }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // cellViewPrefab must carry a CatchUpDetailBtn, or the cast gives null and the next line
        // throws.
        CatchUpDetailBtn cell = scroller.GetCellView(cellViewPrefab) as CatchUpDetailBtn;
        cell.name = "ContentBtn " + dataIndex;
        cell.SetCatchUpValue(currentDateEpgs[dataIndex]);
        return cell;
    }

    #endregion
}
