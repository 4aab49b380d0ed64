// Stand-in for EnhancedUI.EnhancedScroller: a list of cell views, made by the delegate and recycled, without virtualization.
using System.Collections.Generic;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);

        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);

        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public int dataIndex;
        public int cellIndex;
        public bool active;

        public virtual void RefreshCellView()
        {
        }
    }

    public class EnhancedScroller : MonoBehaviour
    {
        public enum TweenType
        {
            immediate,
            linear
        }

        private readonly List<EnhancedScrollerCellView> activeViews = new List<EnhancedScrollerCellView>();
        private readonly List<EnhancedScrollerCellView> recycledViews = new List<EnhancedScrollerCellView>();
        private readonly Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView> prefabOf = new Dictionary<EnhancedScrollerCellView, EnhancedScrollerCellView>(ReferenceEqualityComparer.Instance);

        public IEnhancedScrollerDelegate Delegate { get; set; }

        // Distance from the top of the list to the first shown cell, in the delegate's cell sizes.
        public float ScrollPosition { get; private set; }

        public void ReloadData(float scrollPositionFactor = 0f)
        {
            recycledViews.AddRange(activeViews);
            recycledViews.RemoveAll(v => v == null);
            activeViews.Clear();
            int count = Delegate == null ? 0 : Delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++)
            {
                EnhancedScrollerCellView view = Delegate.GetCellView(this, i, i);
                view.dataIndex = i;
                view.cellIndex = i;
                view.active = true;
                view.transform.SetAsLastSibling();
                view.gameObject.SetActive(true);
                activeViews.Add(view);
                view.RefreshCellView();
            }
            foreach (EnhancedScrollerCellView view in recycledViews)
            {
                view.active = false;
                view.gameObject.SetActive(false);
            }
            ScrollPosition = scrollPositionFactor * SizeBefore(count);
        }

        public void RefreshActiveCellViews()
        {
            foreach (EnhancedScrollerCellView view in activeViews.ToArray())
            {
                if (view != null)
                {
                    view.RefreshCellView();
                }
            }
        }

        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true, TweenType tweenType = TweenType.immediate, float tweenTime = 0f)
        {
            // Only the sizes of the cells before the index count here. The offsets, spacing and
            // tween arguments are ignored, while the real scroller applies them and can animate
            // the jump.
            ScrollPosition = SizeBefore(dataIndex);
        }

        // A recycled view made from the same prefab, or a new one under the scroller.
        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            // Recycled views are matched by the prefab object they came from. The real scroller
            // matches them by the prefab's cellIdentifier.
            EnhancedScrollerCellView view = recycledViews.Find(v => prefabOf[v] == cellPrefab);
            if (view != null)
            {
                recycledViews.Remove(view);
                return view;
            }
            view = Instantiate(cellPrefab, transform);
            prefabOf[view] = cellPrefab;
            return view;
        }

        private float SizeBefore(int dataIndex)
        {
            float size = 0f;
            int count = Delegate == null ? 0 : Mathf.Min(dataIndex, Delegate.GetNumberOfCells(this));
            for (int i = 0; i < count; i++)
            {
                size += Delegate.GetCellViewSize(this, i);
            }
            return size;
        }
    }
}
