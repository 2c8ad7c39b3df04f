/*
 * Each LateUpdate casts the user's pointer from the main camera onto a horizontal plane through
 * floorOrigin, then moves target to that point or to a nearer hit on layersHit, and finally turns
 * this object to face the camera.
 */
using UnityEngine;

public class TerrainCursor : MonoBehaviour
{
  public TerrainRaycast aim;
  public LayerMask layersHit;
  public LayerMask layersPrecise;
  public Transform target;
  public Transform offset;
  public UserPlayer user;

  public Vector3 floorOrigin = Vector3.zero;

  public void LateUpdate()
  {
    UpdatePosition();
  }

  public void UpdatePosition()
  {
    //Screenpoint to ray
    Camera camera = Camera.main;
    InputController input = user.inputController;
    Vector2 mousePosition = input.GetScreenPosition(user);
    Ray ray = camera.ScreenPointToRay(mousePosition);

    //Get floor intersection
    Plane floor = new Plane(Vector3.up, floorOrigin);
    float distance;
    if(floor.Raycast(ray, out distance))
    {
      float targetDistance = distance;

      //Get terrain intersection
      bool useRaycast = true;
      if(!useRaycast)
      {
        Vector3 hit = ray.GetPoint(distance);
        targetDistance = aim.EstimateTerrainDistance(ray.origin, hit);
      }

      //Get object & update position
      RaycastHit objectHit;
      // The ray is capped at the floor distance, so objects beyond the floor plane are ignored.
      if(Physics.Raycast(ray, out objectHit, targetDistance, layersHit))
      {
        targetDistance = objectHit.distance;

        int objectLayer = objectHit.transform.gameObject.layer;
        // Layer mask test: an object on layer 8 checks bit 256 of layersPrecise.
        if((layersPrecise.value & (1 << objectLayer)) != 0)
        {
          offset.localPosition = Vector3.zero;
        }
      }
      // Not reached when the floor is missed, so target keeps its last position.
      target.position = ray.GetPoint(targetDistance);
    }
    else
    {
      Debug.LogWarning("No floor intersection", gameObject);
    }

    //Update rotation
    Vector3 position = transform.position;
    Vector3 cameraPosition = camera.transform.position;
    // Points from this object towards the camera, so LookRotation turns its forward axis to the
    // camera with the camera's up kept as up.
    Vector3 forward = (cameraPosition - position).normalized;
    transform.rotation = Quaternion.LookRotation(forward, camera.transform.up);
  }

  public Vector3 ToScreenPosition()
  {
    Camera camera = Camera.main;
    // The z component is the distance in front of the camera.
    return camera.WorldToScreenPoint(target.position);
  }
}
