/*
 * Feeds an EnhancedScroller with movie cells: the scroller asks this delegate for the count of
 * allMovie, a fixed 215-unit size for every cell, and a view per index, which is taken from the
 * prefab pool, renamed and filled from allMovie. Start registers the delegate and sets the frame
 * rate to 60.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

public class MovieMediaScroll : MonoBehaviour, IEnhancedScrollerDelegate
{
    #region Variables

    [HideInInspector] public List<MovieContentDataClass> allMovie = new List<MovieContentDataClass>();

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
    { return allMovie.Count; }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    { return 215f; }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // The prefab must carry a MovieMediaButton, or the cast yields null and the next line
        // throws.
        MovieMediaButton mediaButton = scroller.GetCellView(cellViewPrefab) as MovieMediaButton;
        mediaButton.name = "Movie " + dataIndex;
        mediaButton.SetMovieData(allMovie[dataIndex]);
        return mediaButton;
    }

    #endregion
}
