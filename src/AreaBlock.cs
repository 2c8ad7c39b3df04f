/*
 * Draws editor gizmos for a selected block, showing its requirement cells and modification cells
 * in the block's local space. Grid offsets are scaled by GizmosGridScale, with offset.x mapped to
 * local x and offset.y to local z. Requirement boxes are drawn narrower than modification boxes,
 * so both stay visible on a shared cell. Icons for the node types are drawn at each box centre.
 */
using UnityEngine;

/// <summary>
/// A serializable block of data that specifies a prefab to spawn,
/// how and where requirements should be placed and the possible modifications that a placed block performs, when placed.
/// </summary>
public class AreaBlock : MonoBehaviour
{
	/// <summary>
	/// Static, so all blocks draw gizmos with the same cell size of 21 world units.
	/// </summary>
	public static float GizmosGridScale = 21f;

	public Transform prefab;
	public bool mustFaceCamera;
	public AreaNode.Requirement[] requirements;
	public AreaNode.Modification[] modifications;

	public void OnDrawGizmosSelected()
	{
		DrawRequirementGizmos();
		DrawModificationGizmos();
	}

	private void DrawRequirementGizmos()
	{
		float gridScale = GizmosGridScale;

		foreach (var requirement in requirements)
		{
			float height = requirement.maxHeight;
			// Lifting the centre by half the height puts the box's base on the block's floor; for
			// example, maxHeight 2 gives a centre at y = 21 and a box 42 units tall.
			var offset = new Vector3(requirement.offset.x, height/2, requirement.offset.y)*gridScale;
			// At 0.75 of a cell wide, the box sits inside a full-width modification box drawn on
			// the same cell.
			var size = new Vector3(.75f, height, .75f)*gridScale;
			// TransformPoint applies the block's position, rotation and scale, so the gizmos turn
			// with the block.
			var position = transform.TransformPoint(offset);

			Gizmos.DrawWireCube(position, size);
			DrawNodeTypeGizmos(position, requirement.types);
		}
	}

	private void DrawModificationGizmos()
	{
		float gridScale = GizmosGridScale;

		foreach (var modification in modifications)
		{
			float height = modification.height;
			var offset = new Vector3(modification.offset.x, height/2, modification.offset.y)*gridScale;
			var size = new Vector3(1, height, 1)*gridScale;
			Gizmos.color = AreaGrid.GetNodeTypeColor(modification.type);

			var position = transform.TransformPoint(offset);

			Gizmos.DrawWireCube(position, size);
			DrawNodeTypeGizmos(position, modification.type);
		}
	}

	/// <summary>
	/// types is a flag set, so every flag that is set draws its own icon at the same position and
	/// the icons overlap.
	/// </summary>
	public static void DrawNodeTypeGizmos(Vector3 position, AreaNode.NodeType types)
	{
		if ((types & AreaNode.NodeType.Path) != 0)
			Gizmos.DrawIcon(position, "Debug_Path");

		if ((types & AreaNode.NodeType.Blocked) != 0)
			Gizmos.DrawIcon(position, "Debug_Blocked");

		if ((types & AreaNode.NodeType.Unused) != 0)
			Gizmos.DrawIcon(position, "Debug_Unused");

		if ((types & AreaNode.NodeType.Open) != 0)
			Gizmos.DrawIcon(position, "Debug_Open");
	}
}
