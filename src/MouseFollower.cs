using UnityEngine;
using System.Collections.Generic;
using MeltaRa.Effects.Trails;

/// <summary>
/// Mouse follower is used to have an object follow our mouse in world space.
/// </summary>
public class MouseFollower : MonoBehaviour
{
	public List<TrailRenderer_Base> Trails;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		//only keep our movement once we're actually clicking.
		if(Input.GetMouseButton(0))
		{
			// Trails emit only while the left button is held.
			Trails.ForEach((a) => a.Emit = true);
			// Depth just past the near clip plane keeps the point in front of the camera.
			transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, Camera.main.nearClipPlane + 0.01f));
		}
		else
		{
			Trails.ForEach((a) => a.Emit = false);
		}
	}
}
