/*
 * Spawns one distributor per grid node that meets requirement, skipping nodes inside the
 * edgeOffset - 1 border. Old distributors are removed first. New ones are added to
 * spawnedDistributors, which the base class clears when unspawning.
 */
using System.Collections.Generic;

/// <summary>
/// Spawns distributors at locations where the specific requirements are fulfilled.
/// </summary>
public class AreaDistributorSetup : DistributorSetup
{
	public AreaNode.Requirement requirement;

	public List<AreaNode> validNodes;
	public int edgeOffset;

	public override void SpawnDistributors()
	{
		// Removing the old distributors first keeps repeated calls from stacking duplicates.
		UnspawnDistributors();

		validNodes = FindValidNodes();

		foreach (var node in validNodes)
		{
			var spawnedDistributor = SpawnDistributor(node);
			spawnedDistributors.Add(spawnedDistributor);
		}
	}

	public override void UnspawnDistributors()
	{
		// Clearing validNodes keeps it from listing nodes of a grid that is about to be rebuilt.
		validNodes = null;
		base.UnspawnDistributors();
	}

	protected List<AreaNode> FindValidNodes()
	{
		List<AreaNode> nodes = new List<AreaNode>();

		foreach (var node in generator.grid.nodes)
		{
			if (generator.grid.IsEdgeNode(node, edgeOffset - 1))
				continue;

			if (!requirement.IsValidNode(node))
				continue;

			nodes.Add(node);
		}
		return nodes;
	}
}
