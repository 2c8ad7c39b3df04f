using UnityEngine;

/// <summary>
/// How tense the fight is, 0 to 1: the share of fullTensionEnemies that have a target, reached at
/// riseRate per second and let go at fallRate per second. The level feeds it to the audio loops.
/// </summary>
public class TensionMeter : MonoBehaviour
{
	public float value;
	public float fullTensionEnemies = 3f;
	public float riseRate = 0.5f;
	public float fallRate = 0.1f;

	protected void Update()
	{
		int engaged = 0;
		foreach (var enemy in Level.current.GetEnemies()) {
			if (enemy.scanning.HasTarget()) {
				engaged++;
			}
		}
		float goal = Mathf.Clamp01(engaged / fullTensionEnemies);
		float rate = goal > value ? riseRate : fallRate;
		value = Mathf.MoveTowards(value, goal, rate * Time.deltaTime);
	}
}
