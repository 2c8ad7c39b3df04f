/*
 * Spawns wall pieces at the grid corner points inside the edgeOffset band. For each corner point,
 * the occupancy of the four cells around it is combined into a corner-type flag value. Cast to an
 * int, that value indexes prefabs. The chosen prefab is spawned half a cell down and to the left
 * of node (x, y), with a fixed Euler rotation. Nested spawners then run, except those that spawn
 * on awake or are tagged Props.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Populates an area with corner pieces that form a boundary wall around the area, excluding corners of the non-edge nodes.
/// </summary>
public class AreaCornerPopulator : AreaPopulator
{
	public Transform[] prefabs = new Transform[16];

	public int maxSpawns = 1;
	public int edgeOffset = 1;
	public bool invalidOccupied = true;
	public List<AreaNode.NodeType> occupiedTypes;
	public Vector3 rotation = new Vector3(-90, 90, 0);

	public override void Populate()
	{
		PopulateCorners();
		Spawner.SpawnRecursively(transform,
			(spawner) => !spawner.spawnOnAwake && !spawner.gameObject.CompareTag("Props"));
	}

	private void PopulateCorners()
	{
		int left = LeftColoumn() + edgeOffset;
		// There is one more corner than there are cells, hence the +1. For example, with
		// LeftColoumn 0, RightColoumn 9 and edgeOffset 1, x runs from 1 to 9.
		int right = RightColoumn() - edgeOffset + 1;
		int bottom = BottomRow() + edgeOffset;
		int top = TopRow() - edgeOffset + 1;

		for (int x = left; x <= right; x++)
		{
			for (int y = bottom; y <= top; y++)
			{
				SpawnCorner(x, y);
			}
		}
	}

	/// <summary>
	/// Corner (x, y) lies between cells x-1 and x and between cells y-1 and y. Each occupied
	/// neighbour adds its own flag.
	/// </summary>
	public int GetCornerType(int x, int y)
	{
		var cornerType = AreaGrid.CornerType.Nothing;

		//			   +Y
		//			O  O  |
		//			O  O  |
		// -X --------------- +X
		//			O  O  |
		//			O  O  |
		//			   -Y
		if (IsOccupied(x - 1, y - 1))
			cornerType |= AreaGrid.CornerType.BottomLeft;
		if (IsOccupied(x - 1, y))
			cornerType |= AreaGrid.CornerType.TopLeft;
		if (IsOccupied(x, y))
			cornerType |= AreaGrid.CornerType.TopRight;
		if (IsOccupied(x, y - 1))
			cornerType |= AreaGrid.CornerType.BottomRight;

		return (int) cornerType;
	}

	private bool IsOccupied(int x, int y)
	{
		// Off-grid cells count as occupied only when invalidOccupied is set, so the grid border
		// can be closed off with walls.
		if (!generator.grid.IsValidNode(x, y))
			return invalidOccupied;

		var node = generator.grid.GetNode(x, y);
		return occupiedTypes.Contains(node.type);
	}

	private void SpawnCorner(int x, int y)
	{
		int cornerType = GetCornerType(x, y);
		var prefab = prefabs[cornerType];

		var grid_offset = new Vector3(-.5f, 0, -.5f);
		var position = generator.grid.GetNodePosition(x, y, grid_offset);

		var rotation = Quaternion.Euler(this.rotation);

		// Null entries are skipped, so corner combinations that need no piece can be left empty.
		if (prefab != null)
			Spawn(prefab, position, rotation);
	}
}
