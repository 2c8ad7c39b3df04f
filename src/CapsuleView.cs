using UnityEngine;

public class CapsuleView : View
{
	public float radius;

	public float height;

	/// <summary>
	/// The capsule runs along the source's forward axis from origin. Its end caps fit within the
	/// range. For example, range 10 and radius 1 gives a segment from 1 to 9.
	/// </summary>
	public override bool IsWithinArea(Vector3 origin, Vector3 position, float rangeModifier = 1f, float rangeBonus = 0f)
	{
		float num = maxViewDistance * rangeModifier + rangeBonus;
		Transform source = GetSource();
		Vector3 forward = source.forward;
		Vector3 point = origin + forward * radius;
		Vector3 point2 = origin + forward * (num - radius);
		Vector3 point3 = DamageUtil.ClosestPointOnLineSegment(point, point2, position);
		float num2 = Vector3.Distance(point3, position);
		return num2 <= radius;
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
		Transform source = GetSource();
		Vector3 position = source.position;
		Vector3 forward = source.forward;
		Vector3 position2 = position + forward * radius;
		// The gizmo draws the unmodified maxViewDistance, without rangeModifier or rangeBonus.
		Vector3 position3 = position + forward * (maxViewDistance - radius);
		Gizmos.DrawWireSphere(position2, radius);
		Gizmos.DrawWireSphere(position3, radius);
		Gizmos.DrawLine(position2, position3);
	}
}
