/*
 * Each physics step, damages a Destructible once for every active user within outerRadius of this
 * object, at a rate set by a curve over how far into the radius band the user stands. A second
 * curve is summed over those users into a shake strength.
 */
using UnityEngine;

public class ProximityDamaged : MonoBehaviour {

	public Destructible damagedDestructible;
	public float innerRadius;
	public float outerRadius;
	public AnimationCurve relativeDamageRate;
	public AnimationCurve relativeShakeStrength;

	public ControlledShake shake;

	public void FixedUpdate() {
		// When innerRadius is not below outerRadius, nothing runs, and the shake keeps whatever
		// strength it last had.
		if( !HasValidSettings() ) {
			return;
		}

		float shakeStrength = 0.0f;

		foreach( UserPlayer player in Level.current.users ) {

			if( !player.isActiveAndEnabled ) {
				continue;
			}

			var playerPosition = player.transform.position;
			var myPosition = this.transform.position;

			float distance = Vector3.Distance( playerPosition, myPosition );
			if( distance > outerRadius ) {
				continue;
			}

			// Maps outerRadius to 0 and innerRadius to 1, clamped. For example, with inner 2 and
			// outer 10, a distance of 6 gives 0.5, and any distance inside 2 gives 1.
			float relativeDistance01 = Mathf.InverseLerp( outerRadius, innerRadius, distance );

			// Scaling by the step time turns the curve value into an amount per second.
			float damageRate = relativeDamageRate.Evaluate( relativeDistance01 ) * Time.deltaTime;
			TriggerDamage( playerPosition, damageRate, player );

			// Contributions add up per user and are not clamped, so two users at the same spot
			// give twice the strength.
			shakeStrength += relativeShakeStrength.Evaluate( relativeDistance01 );
		}

		if( shake != null ) {
			shake.strength = shakeStrength;
		}
	}

	public void TriggerDamage( Vector3 origin, float amount, Player attacker ) {

		var position = this.transform.position;
		// Points from the user toward this object and is not normalized.
		var direction = position - origin;

		DamageInfo damageInfo = new DamageInfo( amount, 0.0f, 0.0f, position, direction, attacker, null );

		damagedDestructible.DealDamage( damageInfo );
	}

	protected bool HasValidSettings() {
		return innerRadius < outerRadius;
	}

	protected void OnDrawGizmosSelected() {

		bool validSettings = HasValidSettings();

		Gizmos.color = validSettings ? new Color(0,1,0,0.5f) : new Color(1,0,0,0.5f);
		Gizmos.DrawSphere( transform.position, innerRadius );
		Gizmos.DrawSphere( transform.position, outerRadius );
	}
}
