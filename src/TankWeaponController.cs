/*
 * When Space is pressed, plays the Animation found in Awake and spawns ProjectilePrefab at
 * Nozzle's position and rotation. No new shot starts while that animation is playing, so its
 * length sets the time between shots.
 */
using UnityEngine;

public class TankWeaponController : MonoBehaviour
{
	public TankProjectile ProjectilePrefab;
	public Transform Nozzle;
	
	private Animation _animation;
	
	private void Awake()
	{
		_animation = GetComponent<Animation>();
	}
	
	// Update is called once per frame
	private void Update ()
	{
		if(!_animation.isPlaying && Input.GetKeyDown(KeyCode.Space))
		{
			_animation.Play();
			Instantiate(ProjectilePrefab, Nozzle.position, Nozzle.rotation);
		}
	}
}
