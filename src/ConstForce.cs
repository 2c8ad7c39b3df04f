using UnityEngine;
using MeltaRa.Effects.Trails;

public class ConstForce : MonoBehaviour
{

	//How fast the plume follows the game object
	public float speed;
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		//Move the plume
		foreach (SmokePlume plume in GetComponents<SmokePlume>())
		{
			// Rewritten every frame, so the plumes' force follows the object's current heading.
			plume.ConstantForce = transform.forward*speed;
		}
	}
}
