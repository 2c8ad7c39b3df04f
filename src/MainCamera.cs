/*
 * Switches the attached camera to orthographic sorting of transparent objects.
 */
using UnityEngine;

public class MainCamera : MonoBehaviour
{
	protected void Start()
	{
		this.GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
	}
}
