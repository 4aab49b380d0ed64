/*
 * Supplies the episode scroller with one EpisodeBtn per entry in allEpisodes, each with a fixed
 * size of 216, and gives each recycled cell its episode through SetEpisodeDetail.
 */
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using UnityEngine;

public class EpisodeBtnController : MonoBehaviour, IEnhancedScrollerDelegate
{
    [HideInInspector] public List<EpisodeDataClass> allEpisodes = new List<EpisodeDataClass>();

    public EnhancedScroller scroller;

    public EnhancedScrollerCellView cellViewPrefab;

    private void Start()
    {
        Application.targetFrameRate = 60;

        // From here on the scroller asks this object for the count, sizes and cells; its data
        // index maps directly onto allEpisodes.
        scroller.Delegate = this;
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return allEpisodes.Count;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return 216f;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        var cellView = scroller.GetCellView(cellViewPrefab) as EpisodeBtn;
        cellView.name = "EpisodeBtn " + dataIndex.ToString();
        cellView.SetEpisodeDetail(allEpisodes[dataIndex]);
        return cellView;
    }
}
