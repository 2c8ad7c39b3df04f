using UnityEngine;

namespace MeltaRa.Utillities
{
	public static class GizmosExtra 
	{
	 
	 
	 	/// <summary>
	 	/// Draws divisions segments of 360/divisions degrees each about up; zero divisions draws
	 	/// nothing.
	 	/// </summary>
	 	public static void GizmosDrawCircle ( Vector3 position, Vector3 up, float size, int divisions )
		{
			// For up = Vector3.up and size 2 the start point is (0,0,2).
			Vector3 prev = Quaternion.FromToRotation(Vector3.up, up)*(Vector3.forward*up.magnitude*size);
			
			// The last point is equal to the first due to the formula inside the loop
			for ( int i = 0; i < divisions; i++ ) {
				Vector3 next = Quaternion.AngleAxis ( 360f/divisions, up )*prev;
				Gizmos.DrawLine ( position+prev, position+next); 
				prev = next;
			}
		}
		
		public static void GizmosDrawArrow(Vector3 from, Vector3 to, float arrowSize)
		{
			Gizmos.DrawLine(from,to);
			
			//find the vector pointing from our position to the target
			Vector3 _direction = (to - from).normalized * arrowSize;
						
			//create the rotated vectors
			Gizmos.DrawLine(to, to - Quaternion.Euler(0,0,45) * _direction);
			Gizmos.DrawLine(to, to - Quaternion.Euler(0,0,-45) * _direction);
		}
	}

	[System.Serializable]
	public class Range
	{
		public float Min,Max;
		
		public bool WithinRange(float value)
		{
			// Both bounds are inclusive; Min above Max matches nothing.
			return Min <= value && Max >= value;	
		}

	}
}
