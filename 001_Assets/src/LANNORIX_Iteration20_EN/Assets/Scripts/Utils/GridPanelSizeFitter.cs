/*
 * Makes the grid's cells square whenever the panel's rect changes size. It picks a row and column
 * count from the number of children and the grid's constraint, then uses the largest square that
 * fits both the width and the height.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Resizes the cells of a grid layout so that all children fit as squares into the panel
/// </summary>
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(GridLayoutGroup))]
public class GridPanelSizeFitter : UIBehaviour
{
    protected override void OnRectTransformDimensionsChange()
    {
        GridLayoutGroup grid = GetComponent<GridLayoutGroup>();
        RectTransform rectTransform = GetComponent<RectTransform>();
        int childCount = transform.childCount;
        // An empty panel counts as one child, so the row and column counts stay at least 1.
        if (childCount == 0)
        {
            childCount = 1;
        }
        if (grid != null && rectTransform != null)
        {
            float width = rectTransform.rect.width;
            float height = rectTransform.rect.height;
            // With a flexible constraint the grid is square, e.g. 5 children give ceil(sqrt 5) = 3
            // rows and 3 columns.
            int rows = Mathf.CeilToInt(Mathf.Sqrt(childCount));
            int columns = rows;
            if (grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                columns = Mathf.Max(1, grid.constraintCount);
                // Ceiling division: 7 children in 3 columns give 2 rows, plus 1 for the remainder,
                // so 3 rows.
                rows = childCount / columns;
                if (childCount % columns > 0)
                {
                    rows++;
                }
            }
            else if (grid.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                rows = Mathf.Max(1, grid.constraintCount);
                columns = childCount / rows;
                if (childCount % rows > 0)
                {
                    columns++;
                }
            }
            // The smaller fit keeps cells square inside both sides, e.g. a 300x200 panel with 3x3
            // cells gives min(100, 66.7) = 66.7.
            float cellSize = Mathf.Min(width / columns, height / rows);
            grid.cellSize = new Vector2(cellSize, cellSize);
        }
    }
}
