using UnityEngine;

/// <summary>
/// A node fed by a specific ball that BossArea adds to its zap list.
/// </summary>
public class PowerPillar : PowerNode
{
	/// <summary>
	/// The ball that powers this pillar.
	/// </summary>
	public PowerBall powerBall;
}
