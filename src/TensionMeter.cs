using UnityEngine;

/// <summary>
/// How tense the fight is, from 0 to 1: the share of maxEnemies that have a target. It rises and
/// falls at a limited rate.
/// </summary>
public class TensionMeter : MonoBehaviour
{
	public float value;
	public int maxEnemies = 5;
	public float riseRate = 1f;
	public float fallRate = 0.2f;

	protected void Update()
	{
		int engaged = 0;
		foreach (AIPlayer enemy in Level.current.GetEnemies())
		{
			if (enemy.scanning.GetTarget() != null)
				engaged++;
		}

		float target = Mathf.Clamp01((float)engaged / maxEnemies);
		float rate = target > value ? riseRate : fallRate;
		value = Mathf.MoveTowards(value, target, rate * Time.deltaTime);
	}
}
