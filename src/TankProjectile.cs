using UnityEngine;

public class TankProjectile : MonoBehaviour
{
	
	public float Speed;
	public float Lifetime;
	
	// Use this for initialization
	void Start ()
	{
		// DestroySelf is invoked by name after Lifetime seconds.
		Invoke("DestroySelf", Lifetime);
	}
	
	private void DestroySelf()
	{
		Destroy(gameObject);
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Speed is in units per second.
		transform.position += transform.forward * Speed * Time.deltaTime;
	}
}
