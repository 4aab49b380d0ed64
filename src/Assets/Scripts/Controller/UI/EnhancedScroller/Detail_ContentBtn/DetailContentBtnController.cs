/*
 * Feeds an EnhancedScroller with content buttons taken from one of four lists, picked by whichever
 * DetailManager flag is set. The scroller asks this delegate for the cell count, a fixed size per
 * cell and each cell. The count and the cell lookup check the flags in the same order (live,
 * movies, series, catch-up), so the count always matches the list that gets indexed.
 */
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using UnityEngine;

public class DetailContentBtnController : MonoBehaviour, IEnhancedScrollerDelegate
{
    [HideInInspector] public List<LiveContentDataClass> liveCategoryContent = new List<LiveContentDataClass>();
    [HideInInspector] public List<MovieContentDataClass> movieCategoryContent = new List<MovieContentDataClass>();
    [HideInInspector] public List<SeriesContentDataClass> seriesCategoryContent = new List<SeriesContentDataClass>();
    [HideInInspector] public List<LiveContentDataClass> catchUpCategoryContent = new List<LiveContentDataClass>();

    public EnhancedScroller scroller;

    public EnhancedScrollerCellView cellViewPrefab;

    private void Start()
    {
        Application.targetFrameRate = 60;

        // Once this is assigned, the scroller calls the three methods below; nothing in this class
        // fills the lists.
        scroller.Delegate = this;
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        // The first true flag wins; with no flag set the scroller gets zero cells.
        if(DetailManager.Instance.isLive) return liveCategoryContent.Count;
        else if (DetailManager.Instance.isMovies) return movieCategoryContent.Count;
        else if (DetailManager.Instance.isSeries) return seriesCategoryContent.Count;
        else if (DetailManager.Instance.isCatchup) return catchUpCategoryContent.Count;
        else return 0;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return 80f;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        var cellView = scroller.GetCellView(cellViewPrefab) as DetailContentBtn;
        cellView.name = "ContentBtn " + dataIndex.ToString();

        // Exactly one argument to SetDetailContent is non-null, and it matches the list the cell
        // count came from.
        if (DetailManager.Instance.isLive)
        {
            cellView.SetDetailContent(liveCategoryContent[dataIndex], null, null, null);
        }
        else if (DetailManager.Instance.isMovies)
        {
            cellView.SetDetailContent(null, movieCategoryContent[dataIndex], null, null);
        }
        else if (DetailManager.Instance.isSeries)
        {
            cellView.SetDetailContent(null, null, seriesCategoryContent[dataIndex], null);
        }
        else if (DetailManager.Instance.isCatchup)
        {
            cellView.SetDetailContent(null, null, null, catchUpCategoryContent[dataIndex]);
        }
        return cellView;
    }
}
