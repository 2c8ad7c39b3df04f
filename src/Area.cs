using UnityEngine;

public class Area : MonoBehaviour
{
	public Transform propsRoot;	// Need access to the root in case we want to delete all props and add new props
	public Material mapBackground;
	public Collider roofCollider;

	public Transform startPieceAnchor;
	public Transform endPieceAnchor;

	public Transform[] startPiecePrefabs;
	public Transform[] endPiecePrefabs;

	public void SpawnStartPiece ()
	{
		// areasPlayed indexes the prefab array directly, so it needs more entries than areas
		// played or it throws.
		int count = PlaySession.current.progression.areasPlayed;
		var startPiecePrefab = startPiecePrefabs[count];
		Spawner.TrySpawn (startPiecePrefab, startPieceAnchor);
	}

	public void SpawnEndPiece ()
	{
		int count = PlaySession.current.progression.areasPlayed;
		Transform endPiecePrefab = endPiecePrefabs[count];
		Spawner.TrySpawn (endPiecePrefab, endPieceAnchor);
	}

	public void UnspawnProps ()
	{
		if (propsRoot != null)
			Spawner.UnspawnRecursively (transform, spawner => !spawner.spawnOnAwake); //do not kill dynamic spawners
		else
			Debug.LogWarning ("No props to unspawn");
	}

	public void SpawnProps ()
	{
		if (propsRoot != null)
			Spawner.SpawnRecursively (transform, spawner => !spawner.spawnOnAwake); //skip dynamic spawners
		else
			Debug.LogWarning ("No props to spawn");
	}
}
