/*
 * Estimates where a segment from an above-terrain point to a below-terrain point crosses the
 * terrain by sampling along it and narrowing a bracket; the gizmo draws the last query.
 */
using System;
using UnityEngine;

public class TerrainRaycast: MonoBehaviour
{
	public TerrainGenerator terrain;
	public int iterations;
	/// <summary>
	/// When true, passes repeat inside the narrowed bracket until the shared sample budget runs
	/// out.
	/// </summary>
	public bool useAllIterations;

	private Vector3 debugTo;
	private Vector3 debugFrom;
	private float debugDistance;

	private void OnDrawGizmosSelected()
	{
		var direction = debugTo - debugFrom;
		var intersection = debugFrom + direction * debugDistance;
		Gizmos.color = Color.gray;
		Gizmos.DrawLine(debugFrom, debugTo);
		Gizmos.color = Color.white;
		Gizmos.DrawLine(debugFrom, intersection);
	}

	public Vector3 EstimateTerrainIntersection(Vector3 from, Vector3 to)
	{
		var distance = EstimateTerrainDistance(from, to);
		var direction = to - from;
		return from + direction.normalized * distance;
	}

	public float EstimateTerrainDistance(Vector3 from, Vector3 to)
	{
		debugFrom = from;
		debugTo = to;
		debugDistance = Single.NaN;
		if (!terrain.IsAboveTerrain(from))
		{
			throw new UnityException("From must be above");
		}
		if (terrain.IsAboveTerrain(to))
		{
			throw new UnityException("To must not be above");
		}
		var direction = to - from;
		var iterationCount = iterations;
		var iterationsDone = -1;
		// Fractions along from→to: d is the last sample known above, e the first known below.
		var d = 0.0f;
		var e = 1.0f;
		do{
			iterationsDone++;
		var aboveFraction = 0.0f;
		var distToTarget = e - d;
		for (int count = iterationCount, i = 1; i <= count; i++)
		{
			// Each sample spends one unit of the shared budget, so iterations caps samples over
			// all passes.
			iterationCount--;
			var sampleFraction = (float)i/(count+1);
			var sampleDistance = d + distToTarget * sampleFraction;
			var samplePoint = from + direction * sampleDistance;
			if (!terrain.IsAboveTerrain(samplePoint))
			{
				// With three samples at 1/4, 1/2 and 3/4 and the one at 1/2 below, e becomes 0.5,
				// d becomes 0.25, and one sample is left.
				e = d + distToTarget*sampleFraction;
				d += distToTarget * aboveFraction;
				break;
			}else{
				aboveFraction = sampleFraction;
			}
		}
		}while(useAllIterations && iterationCount > 0);

		debugDistance = e;
		// e is the first point known to be below, so the estimate can lie past the true crossing.
		return e * direction.magnitude;
	}
}
