/*
 * Grid layout with a fixed column count and cell size. The preferred width comes from the column
 * count, and the preferred height comes from the number of rows the children fill. Each row is
 * positioned by childAlignment using its own width, so a short last row is aligned on its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionLayoutGroup : LayoutGroup {
	[SerializeField]
	Vector2 cellSize, spacing;
	[SerializeField]
	int columns;

	public Vector2 CellSize {
		get { return cellSize; }
		set { SetProperty(ref cellSize, value); }
	}
	public Vector2 Spacing {
		get { return spacing; }
		set { SetProperty(ref spacing, value); }
	}
	public int Colummns {
		get { return columns; }
		set { SetProperty(ref columns, Mathf.Max(1, value)); }
	}

	public override void CalculateLayoutInputHorizontal() {
		base.CalculateLayoutInputHorizontal();
		// Example: padding 0, cells 100 wide, 3 columns and spacing 10 give 100 * 3 + 10 * 2 =
		// 320.
		float width = padding.horizontal + cellSize.x * columns + spacing.x * (columns - 1);
		SetLayoutInputForAxis(width, width, -1f, 0);
	}

	public override void CalculateLayoutInputVertical() {
		// Ceiling division: 7 children in 3 columns give (7 + 2) / 3 = 3 rows.
		int rows = (rectChildren.Count + columns - 1) / columns;
		float height = padding.vertical + cellSize.y * rows + spacing.y * (rows - 1);
		SetLayoutInputForAxis(height, height, -1f, 1);
	}

	public override void SetLayoutHorizontal() {
		SetCellsAlongAxis(0);
	}

	public override void SetLayoutVertical() {
		SetCellsAlongAxis(1);
	}

	void SetCellsAlongAxis(int axis) {
		if (axis == 0) {
			for (int i = 0; i < rectChildren.Count; ++ i) {
				RectTransform target = rectChildren[i];
				// The horizontal pass only pins the anchors to the top left and sets the size;
				// positions are set in the vertical pass.
				m_Tracker.Add(this, target, DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.AnchorMin | DrivenTransformProperties.AnchorMax | DrivenTransformProperties.SizeDelta);
				target.anchorMin = Vector2.up;
				target.anchorMax = Vector2.up;
				target.sizeDelta = cellSize;
			}
			return;
		}
		int rows = (rectChildren.Count + columns - 1) / columns;
		for (int i = 0; i < rectChildren.Count; ++ i) {
			RectTransform target = rectChildren[i];
			int row = i / columns;
			int column = i % columns;
			// A partial last row uses its own width; for example, 7 children in 3 columns leave 1
			// cell in the third row, so that row gets its own start offset.
			int rowColumns = Mathf.Min(columns, rectChildren.Count - row * columns);
			Vector2 totalSize = new Vector2(rowColumns * (cellSize.x + spacing.x) - spacing.x, rows * (cellSize.y + spacing.y) - spacing.y);
			Vector2 startOffset = new Vector2(GetStartOffset(0, totalSize[0]), GetStartOffset(1, totalSize[1]));
			SetChildAlongAxis(target, 0, startOffset.x + (cellSize[0] + spacing[0]) * column, cellSize[0]);
			SetChildAlongAxis(target, 1, startOffset.y + (cellSize[1] + spacing[1]) * row, cellSize[1]);
		}
	}
}
