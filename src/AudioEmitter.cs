using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a random clip of its list on a OneshotAudioSource taken from the pool of its prototype:
/// the ObjectPoolController's pool when one exists, else a pool under this emitter. The source
/// returns to that pool when it expires.
/// </summary>
public class AudioEmitter : MonoBehaviour
{
	public OneshotAudioSource prototype;
	public AudioClip[] clips;

	private Queue<OneshotAudioSource> localPool = new Queue<OneshotAudioSource>();

	private Queue<OneshotAudioSource> GetPool()
	{
		ObjectPoolController controller = ObjectPoolController.current;
		if (controller == null)
			return localPool;
		return controller.oneshotAudioPools.GetPool(prototype);
	}

	private Transform GetRoot()
	{
		ObjectPoolController controller = ObjectPoolController.current;
		if (controller == null)
			return transform;
		return controller.transform;
	}

	public OneshotAudioSource Emit()
	{
		return EmitAtPoint(transform.position);
	}

	/// <summary>
	/// Returns null, playing nothing, when the list holds no clip.
	/// </summary>
	public OneshotAudioSource EmitAtPoint(Vector3 position)
	{
		if (clips.Length == 0)
			return null;

		Queue<OneshotAudioSource> pool = GetPool();
		OneshotAudioSource source;
		if (pool.Count > 0) {
			source = pool.Dequeue();
			source.gameObject.SetActive(true);
		} else {
			source = Instantiate(prototype, GetRoot());
		}

		source.transform.position = position;
		// Set anew on each use, so handlers wrapped around it by an earlier user are dropped.
		source.onExpired = expired => {
			expired.gameObject.SetActive(false);
			pool.Enqueue(expired);
		};
		source.Play(clips[Random.Range(0, clips.Length)]);
		return source;
	}
}
