/*
 * Each frame, moves forward by Speed and turns yRotation degrees about local up.
 */
using UnityEngine;

public class AlwaysForward : MonoBehaviour 
{

	public float Speed;
	public float yRotation;

	private void Update()
	{
		transform.position += transform.forward * Speed;
		transform.Rotate(Vector3.up, yRotation);
	}
	
}
