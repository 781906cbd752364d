/*
 * Fills a GridLayoutGroup with as many slot instances as fit inside the Boundaries rect. Init
 * destroys the grid's old children and counts the columns and rows that fit at the base cell size
 * plus spacing. It writes that count into the grid's fixed-column or fixed-row constraint, then
 * scales the cells uniformly so the grid fills the rect. Finally it instantiates one slot per cell
 * into Slots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GridResizer : MonoBehaviour
{
	public GameObject Boundaries;
	public GridLayoutGroup Grid;
	public MonsterSelectSlot SlotPrefab;
	public List<MonsterSelectSlot> Slots { get; private set; }

	public float GridCellWidthBase;
	public float GridCellHeightBase;

	public float SpacingX;
	public float SpacingY;

	public void Init()
	{
		Grid.gameObject.DestroyChildren();

		RectTransform bounds = Boundaries.GetComponent<RectTransform>();

		float width = bounds.rect.width;
		float height = bounds.rect.height;

		// n cells take n·cell + (n−1)·spacing, so n ≤ (size+spacing)/(cell+spacing). Example:
		// width 500, cell 100, spacing 20 gives 520/120 = 4.33, so 4 columns.
		int dimX = Mathf.FloorToInt( (width + SpacingX) / (GridCellWidthBase + SpacingX) );
		int dimY = Mathf.FloorToInt( (height + SpacingY) / (GridCellHeightBase + SpacingY) );

		if (Grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
		{
			Grid.constraintCount = dimX;
		}
		else if (Grid.constraint == GridLayoutGroup.Constraint.FixedRowCount)
		{
			Grid.constraintCount = dimY;
		}
		else
		{
			// Flexible grids stop here: the children are already destroyed and Slots keeps its
			// previous value.
			MM.Log.Info( "Cannot use GridResizer on flexible Grids" );
			return;
		}

		// Stretches cells to use the leftover space: (500 − 3·20)/(100·4) = 1.1 in the example
		// above. Taking the smaller factor keeps the base aspect ratio and fits both directions.
		float factorX = (width - (dimX - 1) * SpacingX) / (GridCellWidthBase * dimX);
		float factorY = (height - (dimY - 1) * SpacingY) / (GridCellHeightBase * dimY);

		float factor = Mathf.Min( factorX, factorY );
		Grid.cellSize = new Vector2( GridCellWidthBase * factor, GridCellHeightBase * factor );
		Grid.spacing = new Vector2( SpacingX, SpacingY );

		var amount = dimX * dimY;
		// instantiate
		Slots = new List<MonsterSelectSlot>();
		for (int i = 0; i < amount; ++i)
		{
			MonsterSelectSlot slot = GameObject.Instantiate( SlotPrefab );
			slot.name = "slot_" + i;
			// SetParent keeps the world transform by default, so local scale, position and
			// rotation are reset afterwards and the layout group places each slot.
			slot.transform.SetParent( Grid.transform );
			slot.transform.localScale = Vector3.one;
			slot.transform.localPosition = Vector3.zero;
			slot.transform.localRotation = Quaternion.identity;

			Slots.Add( slot );
		}
	}
}
