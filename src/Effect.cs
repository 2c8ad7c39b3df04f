/*
 * Plays the particle systems under its object on demand and reports when they have all died out.
 * Each Fire overload places the object, restarts every system and resets the timer. Update then
 * advances the timer and, while the effect is live, checks for expiry. The effect expires once at
 * least minDuration has passed and no system is alive, and expireHandler is then called once. The
 * default handler destroys the object, and a pool can set its own handler to reuse the object
 * instead.
 */
using UnityEngine;

public class Effect : MonoBehaviour
{
	public delegate void ExpireHandler (Effect source);

	private ParticleSystem[] particles;
	private float timer;

	public float minDuration;
	public ExpireHandler expireHandler = DestroyOnExpire;
	/// <summary>
	/// Starts true so Update does no expiry checks until the first Fire.
	/// </summary>
	private bool expired = true;

	protected void Awake ()
	{
		particles = GetComponentsInChildren<ParticleSystem> ();

		foreach (ParticleSystem ps in particles) {
			// With play-on-awake and looping off, the systems run only when fired and can finish,
			// which lets IsAlive turn false.
			ps.playOnAwake = false;
			ps.loop = false;

			if (!ps.emission.enabled && Application.isEditor)
				Debug.LogWarning ("Non-emitting particle system: " + ps, ps);
		}
	}

	public void Update ()
	{
		timer += Time.deltaTime;

		if (!expired)
			CheckExpiring ();
	}

	private static void DestroyOnExpire (Effect effect)
	{
		Destroy (effect.gameObject);
	}

	public void Fire (Transform source)
	{
		if (source != null && !source.gameObject.activeInHierarchy)
			Debug.LogError ("Firering " + this + " from inactive source: " + source, this);

		// With a null source the object is unparented, so the zeroed local position puts it at the
		// world origin.
		transform.parent = source;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;

		Fire ();
	}

	public void Fire (Vector3 position, Quaternion rotation)
	{
		transform.position = position;
		transform.rotation = rotation;
		Fire ();
	}

	public void Fire (Vector3 position)
	{
		transform.position = position;
		Fire ();
	}

	public void Fire ()
	{
		ActivateParticles ();
		timer = 0;
	}

	private void ActivateParticles ()
	{
		if (!gameObject.activeInHierarchy)
			Debug.LogWarning ("Effect inactive: " + this, this);

		expired = false;

		foreach (ParticleSystem ps in particles) {
			ParticleSystem.EmissionModule emitter = ps.emission;
			emitter.enabled = true;
			ps.Simulate (1e-5f, true);
			ps.Play ();
		}
	}

	public void StopEmission ()
	{
		foreach (ParticleSystem ps in particles) {
			ParticleSystem.EmissionModule emitter = ps.emission;
			emitter.enabled = false;
		}
	}

	public void CheckExpiring ()
	{
		// For example, with minDuration 2 nothing expires within 2 seconds of Fire, even if every
		// system has died. With no systems at all, it expires as soon as the timer reaches
		// minDuration.
		if (timer < minDuration)
			return;

		foreach (ParticleSystem ps in particles)
			if (ps.IsAlive ()) //bail out when at least 1 system is still alive
				return;

		//apparently no systems are left
		if (!expired)
			Expire ();
	}

	private void Expire ()
	{
		expired = true;

		//notify subscribers
		if (expireHandler != null)
			expireHandler (this);
		else
			Destroy (gameObject);
	}
}
