using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ElvoZa
{
    /// <summary>
    /// Vertical list that keeps cells only for the rows in view; cells that scroll out go back to a
    /// pool, and the data source takes them again with GetReuseCell.
    /// </summary>
    public class RecycleList : ScrollRect
    {
        // Rows aren't selected through the list itself; callers pass None.
        public enum BlockSelectMode
        {
            None,
            Single,
            Multiple
        }

        private IRecycleListDataSource dataSource;
        private float topPadding;
        private float bottomPadding;
        private float spacing;

        private int rowCount;
        private float rowHeight;
        private float lastY;
        private Dictionary<int, RecycleItem> usedCells = new Dictionary<int, RecycleItem>();
        private List<RecycleItem> freeCells = new List<RecycleItem>();

        public void Init(IRecycleListDataSource dataSource, float topPadding, float bottomPadding, float spacing, BlockSelectMode mode)
        {
            this.dataSource = dataSource;
            this.topPadding = topPadding;
            this.bottomPadding = bottomPadding;
            this.spacing = spacing;
            onValueChanged.AddListener((position) =>
            {
                if (rowCount > 0 && content.anchoredPosition.y != lastY)
                    ShowVisibleRows();
            });
        }

        public void ClearList()
        {
            foreach (var cell in usedCells.Values.Concat(freeCells))
            {
                if (cell != null)
                    Destroy(cell.gameObject);
            }
            usedCells.Clear();
            freeCells.Clear();
            rowCount = 0;
        }

        public void ReloadData()
        {
            rowCount = dataSource.NumberOfRow();
            rowHeight = dataSource.HeightForRow();
            content.sizeDelta = new Vector2(content.sizeDelta.x, topPadding + rowCount * (rowHeight + spacing) - spacing + bottomPadding);
            // Every row is asked for again, since the data behind it may have changed.
            foreach (var index in usedCells.Keys.ToList())
                FreeCell(index);
            ShowVisibleRows();
        }

        /// <summary>
        /// Gives back a cell that is out of use, or null when the data source must make one.
        /// Every cell of this list is of one kind, so the identifier doesn't choose among them.
        /// </summary>
        public RecycleItem GetReuseCell(string identifier)
        {
            if (freeCells.Count == 0)
                return null;
            var cell = freeCells[freeCells.Count - 1];
            freeCells.RemoveAt(freeCells.Count - 1);
            cell.gameObject.SetActive(true);
            return cell;
        }

        private void ShowVisibleRows()
        {
            lastY = content.anchoredPosition.y;
            RectTransform view = viewport != null ? viewport : GetComponent<RectTransform>();
            float step = rowHeight + spacing;
            int first = Mathf.Max(0, Mathf.FloorToInt((lastY - topPadding) / step));
            int last = Mathf.Min(rowCount - 1, Mathf.FloorToInt((lastY + view.rect.height - topPadding) / step));

            foreach (var index in usedCells.Keys.ToList())
            {
                if (index < first || index > last)
                    FreeCell(index);
            }
            for (int i = first; i <= last; i++)
            {
                if (usedCells.ContainsKey(i))
                    continue;
                var cell = dataSource.CellForRowAtIndex(i);
                var rt = cell.CachedRectTransform;
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -(topPadding + i * step));
                cell.gameObject.SetActive(true);
                usedCells[i] = cell;
            }
        }

        private void FreeCell(int index)
        {
            var cell = usedCells[index];
            usedCells.Remove(index);
            cell.gameObject.SetActive(false);
            freeCells.Add(cell);
        }
    }
}
