/*
 * Each physics step, moves forward by Speed and shifts TrailMaterial's texture offset horizontally
 * by TrailSpeed.
 */
using UnityEngine;

public class TankAlwaysForward : MonoBehaviour 
{

	public Material TrailMaterial;
	public float Speed;
	public float TrailSpeed;

	private void FixedUpdate()
	{
		transform.position += transform.forward * Speed;
		
		TrailMaterial.mainTextureOffset = new Vector2(TrailMaterial.mainTextureOffset.x + TrailSpeed, 
													TrailMaterial.mainTextureOffset.y);
	}
	
}
