using UnityEngine;

/// <summary>
/// The camera that films the area for the minimap. The level turns cameraRotation by the world
/// rotation, and shifts this object by the interior offset while users are inside a building.
/// </summary>
public class MapController : MonoBehaviour
{
	public Transform cameraRotation;
	public Camera mapCamera;
}
