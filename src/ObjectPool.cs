using System.Collections.Generic;
using UnityEngine;

// The pool is reached through both of these imports (EffectPool.cs names SandWorld.Util, the
// attack files name DrasaTro.Util); it lives in the global namespace, which both reach.
namespace SandWorld.Util { }
namespace DrasaTro.Util { }

/// <summary>
/// Reuses instances of a prototype: GetObject hands out a pooled instance, or a new one when the
/// pool is empty, and OfferObject takes one back, inactive, under the pool's root. Subclasses may
/// share the queue and root with other pools of the same prototype.
/// </summary>
[System.Serializable]
public class ObjectPool<T> where T : Component
{
	public T prototype;
	public Transform root;
	/// <summary>
	/// Instances beyond this many waiting in the queue are refused, and their owners destroy them.
	/// </summary>
	public int capacity = 64;

	private Queue<T> pool = new Queue<T> ();

	public virtual Queue<T> GetPool ()
	{
		return pool;
	}

	public virtual Transform GetRoot ()
	{
		return root;
	}

	/// <summary>
	/// The instance comes back active. Instances destroyed while they waited (with their scene, for
	/// example) are skipped.
	/// </summary>
	public T GetObject ()
	{
		Queue<T> queue = GetPool ();
		while (queue.Count > 0) {
			T pooled = queue.Dequeue ();
			if (pooled != null) {
				pooled.gameObject.SetActive (true);
				return pooled;
			}
		}
		T created = Object.Instantiate (prototype, GetRoot ());
		created.gameObject.SetActive (true);
		return created;
	}

	/// <summary>
	/// Returns false, leaving the instance untouched, when the queue is full.
	/// </summary>
	public bool OfferObject (T instance)
	{
		Queue<T> queue = GetPool ();
		if (queue.Count >= capacity)
			return false;

		instance.gameObject.SetActive (false);
		instance.transform.SetParent (GetRoot (), true);
		queue.Enqueue (instance);
		return true;
	}
}
