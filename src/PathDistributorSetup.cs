/* PathDistributorSetup */
using UnityEngine;

public class PathDistributorSetup : DistributorSetup {
    public AreaPathConnector pathConnector;
    public int minPathIndex = -1;
    public int maxPathIndex = -1;

    /// <summary>
    /// Clears earlier distributors first, then places one on each path node whose index lies in the
    /// inclusive range, where a negative bound disables that side. Example: min 2 and max 4 on a
    /// 10-node path give indices 2, 3 and 4.
    /// </summary>
    public override void SpawnDistributors() {
        UnspawnDistributors();
        var path = pathConnector.path;
        for(int i = 0; i < path.Count; i++) {
            if(minPathIndex >= 0 && minPathIndex > i) continue;
            if(maxPathIndex >= 0 && maxPathIndex < i) continue;
            var node = path[i];
            var distributor = SpawnDistributor(node);
            spawnedDistributors.Add(distributor);
        }
    }
}
