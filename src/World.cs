using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The area's world: the objects shown inside and outside buildings, and the time of day.
/// </summary>
public class World : MonoBehaviour
{
	/// <summary>
	/// Time of day in seconds, repeating every duration; the light animations registered with it
	/// are held at the point of the cycle.
	/// </summary>
	[Serializable]
	public class TimeCycle
	{
		public float time;
		public float duration = 600f;
		public float speed = 1f;

		[NonSerialized]
		private List<Animation> animations = new List<Animation>();

		/// <summary>
		/// 0 at the start of the cycle, approaching 1 at its end.
		/// </summary>
		public float GetCycleAlpha()
		{
			return Mathf.Repeat(time, duration) / duration;
		}

		public void AddAnimationCycle(Animation animation)
		{
			animations.Add(animation);
			SampleAnimation(animation);
		}

		public void RemoveAnimationCycle(Animation animation)
		{
			animations.Remove(animation);
		}

		public void Step(float deltaTime)
		{
			time += deltaTime * speed;
			animations.RemoveAll(animation => animation == null);
			foreach (Animation animation in animations)
			{
				SampleAnimation(animation);
			}
		}

		private void SampleAnimation(Animation animation)
		{
			AnimationState state = animation[animation.clip.name];
			state.enabled = true;
			state.speed = 0f;
			state.normalizedTime = GetCycleAlpha();
		}
	}

	public TimeCycle timeCycle = new TimeCycle();
	public List<GameObject> insideObjects;
	public List<GameObject> outsideObjects;

	protected void Update()
	{
		timeCycle.Step(Time.deltaTime);
	}
}
