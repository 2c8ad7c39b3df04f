/*
 * Exposes the most recently awoken controller through the static current field. It keeps four pool
 * groups, each mapping a prototype component to its own queue.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Profiling;

public class ObjectPoolController : MonoBehaviour
{
	public ObjectPoolGroup<Effect> effectPools = new ObjectPoolGroup<Effect>();
	public ObjectPoolGroup<OneshotAudioSource> oneshotAudioPools = new ObjectPoolGroup<OneshotAudioSource>();
	public ObjectPoolGroup<Projectile> projectilePools = new ObjectPoolGroup<Projectile>();
	public ObjectPoolGroup<Beam> beamPools = new ObjectPoolGroup<Beam>();

	public static ObjectPoolController current = null;

	protected void Awake()
	{
		Debug.Log("PoolController Awake");
		current = this;
	}

	public class ObjectPoolGroup<T> where T : Component
	{
		private Dictionary<T, Queue<T>> poolsByPrototype = new Dictionary<T, Queue<T>>();

		/// <summary>
		/// Creates an empty queue the first time a prototype is requested and returns that same
		/// queue on every later call. It never fills the queue itself.
		/// </summary>
		public Queue<T> GetPool(T prototype)
		{
			Queue<T> pool;
			if(this.poolsByPrototype.TryGetValue(prototype, out pool))
			{
				return pool;
			}

			pool = new Queue<T>();
			this.poolsByPrototype.Add(prototype, pool);

			return pool;
		}
	}
}
