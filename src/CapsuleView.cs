/*
 * Tests whether a point lies inside a capsule of the given radius that reaches forward from the
 * origin, along the view source's facing, up to the scaled view range.
 */
using UnityEngine;

public class CapsuleView : View
{
	public float radius;

	public float height;

	public override bool IsWithinArea(Vector3 origin, Vector3 position, float rangeModifier = 1f, float rangeBonus = 0f)
	{
		float range = maxViewDistance * rangeModifier + rangeBonus;
		Transform source = GetSource();
		Vector3 forward = source.forward;
		// The segment is inset by the radius at both ends, so the rounded caps end at the origin
		// and at the range; range 10 with radius 1 spans 1 to 9.
		Vector3 segmentStart = origin + forward * radius;
		Vector3 segmentEnd = origin + forward * (range - radius);
		Vector3 closestPoint = DamageUtil.ClosestPointOnLineSegment(segmentStart, segmentEnd, position);
		float distance = Vector3.Distance(closestPoint, position);
		return distance <= radius;
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
		Transform source = GetSource();
		Vector3 position = source.position;
		Vector3 forward = source.forward;
		Vector3 segmentStart = position + forward * radius;
		Vector3 segmentEnd = position + forward * (maxViewDistance - radius);
		Gizmos.DrawWireSphere(segmentStart, radius);
		Gizmos.DrawWireSphere(segmentEnd, radius);
		Gizmos.DrawLine(segmentStart, segmentEnd);
	}
}
