/*
 * When A or D is pressed, moves the object sideways in world space by TranslateDistance: A moves
 * along its right axis and D along its left. If TrailTranslationEnabled is set, every
 * TrailRenderer_Base on the object or its children is shifted by the same vector.
 */
using UnityEngine;
using MeltaRa.Effects.Trails;

public class TankTranslator : MonoBehaviour 
{
	public float TranslateDistance;
	public bool TrailTranslationEnabled;

	private void Update()
	{
		Vector3 translateVec = Vector3.zero;
		
		if(Input.GetKeyDown(KeyCode.A))
		{
			translateVec = transform.right * TranslateDistance;
		}
		else if(Input.GetKeyDown(KeyCode.D))
		{
			translateVec = -transform.right * TranslateDistance;
		}
		
		// A zero vector means no step happened this frame, so the trails are left alone.
		if(translateVec != Vector3.zero)
		{
			transform.Translate(translateVec, Space.World);
			
			if(TrailTranslationEnabled)
			{
				foreach(TrailRenderer_Base trail in GetComponentsInChildren<TrailRenderer_Base>())
				{
					trail.Translate(translateVec);
				}
			}
		}
	}
}
