/*
 * Places blocks on the shared grid over up to maxSpawns rounds. Each round reshuffles the nodes
 * and blocks, then tries each block on each allowed node in four shuffled directions, and takes
 * the first combination that passes the camera-facing test, the block's own requirements and the
 * requirements earlier blocks left on nodes. A placement spawns the prefab, stores its
 * requirements on the covered nodes and rewrites their type and height. Later placements are
 * therefore constrained by earlier ones. The loop stops at the first round that places nothing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Populates an area with blocks that are placed along the path.
/// </summary>
public class AreaBlockPopulator : AreaPopulator
{
	public int maxSpawns = 1;
	public AreaBlock[] blocks;
	public int edgeOffset = 1;
	public bool allowedOnEdge = true;
	public bool allowedInside = true;
	/// <summary>
	/// When true, a placed block leaves the working list, so each block is placed at most once.
	/// </summary>
	public bool spendBlocks = false;

	public override void Populate()
	{
		PopulateBlocks();
		Spawner.SpawnRecursively(transform,
			(spawner) => !spawner.spawnOnAwake && !spawner.gameObject.CompareTag("Props"));
	}

	protected virtual void PopulateBlocks()
	{
		// These are copies, so shuffling does not reorder the grid's node array or the blocks
		// field.
		var nodes = new List<AreaNode>(generator.grid.nodes);
		var blocks = new List<AreaBlock>(this.blocks);

		for (int i = 0; i < maxSpawns; i++)
		{
			AreaGenerator.ShuffleList(nodes);
			AreaGenerator.ShuffleList(blocks);

			if (!TryPlaceBlock(nodes, blocks))
				return;
		}
	}

	private bool TryPlaceBlock(List<AreaNode> nodes, List<AreaBlock> blocks)
	{
		foreach (var block in blocks)
		{
			if (TryPlaceBlock(nodes, block))
			{
				if (spendBlocks)
					blocks.Remove(block);
				return true;
			}
		}
		return false;
	}

	private bool TryPlaceBlock(List<AreaNode> nodes, AreaBlock block)
	{
		foreach (var node in nodes)
		{
			if (!AllowedOnNode(node))
				continue;
			// The first node that accepts the block wins. Because the node list was shuffled, the
			// placement spot is random.
			if (TryPlaceBlock(node, block))
				return true;
		}
		return false;
	}

	private bool TryPlaceBlock(AreaNode node, AreaBlock block)
	{
		int x = generator.grid.GetNodeX(node.index);
		int y = generator.grid.GetNodeY(node.index);

		// Values 0 to 3 select yaws of 0, 90, 180 and 270 degrees through DirectionToRotation.
		var directions = new List<int>() {0, 1, 2, 3};
		AreaGenerator.ShuffleList(directions);

		foreach (int direction in directions)
		{
			bool isFacingCamera = IsFacingCamera(direction);

			if (block.mustFaceCamera && !isFacingCamera)
				continue;
			if (!IsRequirementsFulfilled(block, x, y, direction))
				continue;
			// Every check runs before the grid is changed, so a rejected direction leaves no
			// trace.
			if (!UpholdsExistingRequirements(block, x, y, direction))
				continue;

			SpawnBlock(block, x, y, direction);
			AddRequirements(block, x, y, direction);
			ModifyNodes(block, x, y, direction);
			return true;
		}
		return false;
	}

	private bool AllowedOnNode(AreaNode node)
	{
		bool isEdge = generator.grid.IsEdgeNode(node, edgeOffset);
		// For example, with allowedOnEdge false and allowedInside true, only nodes beyond the
		// edgeOffset band qualify.
		return (isEdge && allowedOnEdge) || (!isEdge && allowedInside);
	}

	private bool IsRequirementsFulfilled(AreaBlock block, int x, int y, int direction)
	{
		foreach (var requirement in block.requirements)
		{
			var offset = requirement.offset.Offset(x, y, direction);
			bool validNode = generator.grid.IsValidNode(offset.x, offset.y);

			// An off-grid requirement cell fails the placement only if it sets requireValid;
			// otherwise it is ignored.
			if (!validNode)
			{
				if (requirement.requireValid)
					return false;
				continue;
			}

			var node = generator.grid.GetNode(offset.x, offset.y);

			if (!requirement.IsValidNode(node))
				return false;
		}
		return true;
	}

	private bool UpholdsExistingRequirements(AreaBlock block, int x, int y, int direction)
	{
		foreach (var modification in block.modifications)
		{
			var offset = modification.offset.Offset(x, y, direction);
			var node = generator.grid.GetNode(offset.x, offset.y);

			// Requirements stored here by earlier placements must accept this modification, and
			// any node carrying such requirements must also pass the edge rules.
			foreach (var requirement in node.requirements)
			{
				if (!AllowedOnNode(node))
					return false;

				if (!requirement.IsValidModification(modification))
					return false;
			}
		}
		return true;
	}

	private void AddRequirements(AreaBlock block, int x, int y, int direction)
	{
		foreach (var requirement in block.requirements)
		{
			var offset = requirement.offset.Offset(x, y, direction);
			// Off-grid requirement cells have no node and are skipped.
			var node = generator.grid.TryGetNode(offset.x, offset.y);
			if (node != null)
				node.requirements.Add(requirement);
		}
	}

	private void ModifyNodes(AreaBlock block, int x, int y, int direction)
	{
		foreach (var modification in block.modifications)
		{
			var offset = modification.offset.Offset(x, y, direction);
			var node = generator.grid.GetNode(offset.x, offset.y);

			// The type Unmodified and a negative height both leave the node's current value in
			// place.
			if (modification.type != AreaNode.NodeType.Unmodified)
				node.type = modification.type;
			if (modification.height >= 0)
				node.height = modification.height;
		}
	}

	private void SpawnBlock(AreaBlock block, int x, int y, int direction)
	{
		var rotation = DirectionToRotation(direction);
		var position = generator.grid.GetNodePosition(x, y);
		var prefab = block.prefab;
		Spawn(prefab, position, rotation);
	}

	private bool IsFacingCamera(int direction)
	{
		Vector3 cameraForward = Camera.main.transform.forward;

		Quaternion rotation = DirectionToRotation(direction);
		Vector3 blockRight = rotation*Vector3.right;
		var dot = Vector3.Dot(cameraForward, blockRight);
		// For example, direction 0 has its right axis at +X. A camera looking along -X gives a dot
		// product of -1, so the block counts as facing the camera.
		return dot < 0;
	}

	public Quaternion DirectionToRotation(int direction)
	{
		var rotations = new[]
			{
				Quaternion.Euler(0, 0*90, 0), Quaternion.Euler(0, 1*90, 0), Quaternion.Euler(0, 2*90, 0),
				Quaternion.Euler(0, 3*90, 0)
			};
		// Any direction outside 0 to 3 indexes past the array.
		return rotations[direction];
	}
}
