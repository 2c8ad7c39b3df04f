/*
 * Runs once, on Start: it plays a random clip from Sounds at its position and pushes every
 * rigidbody whose collider lies within Radius.
 */
using UnityEngine;

namespace BriviLia
{
    public class Explosion : MonoBehaviour
    {

		public int Force;
        public int Radius;	    
        public AudioClip[] Sounds;

    	private void Start ()
		{
			var position = transform.position;
            Collider[] cols = Physics.OverlapSphere(position, Radius);

            if (Sounds.Length > 0)
            AudioSource.PlayClipAtPoint(Sounds[Random.Range(0, Sounds.Length)], transform.position);

            foreach (Collider c in cols)
            {
                // A body with several colliders in range is pushed once for each collider. The 3.0
                // upwards modifier makes the push lift bodies.
                if (c.GetComponent<Rigidbody>()) c.GetComponent<Rigidbody>().AddExplosionForce(Force, position, Radius, 3.0f);
            }
        }
    }
}
