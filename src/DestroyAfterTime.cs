using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
	
	//How long the game object has to live
	public float lifetime;
	
	void Start ()
	{
		//Use the invoke method to call the destruction code after alloted time
		Invoke ("DestroyMe", lifetime);
	}
	
	/// <summary>
	/// Called by name from Invoke in Start; renaming it stops the destruction.
	/// </summary>
	private void DestroyMe ()
	{
		Destroy (gameObject);
	}
}
