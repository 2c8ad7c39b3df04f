/*
 * Destructible prop that, when its dying effect is created, also removes its pod event from
 * session persistency.
 */
using UnityEngine;

public class DestructiblePod : DestructibleProp 
{
	private PodEvent podEvent;

	public void Initialize(PodEvent podEvent) 
	{
		this.podEvent = podEvent;
	}

	public override void CreateDyingEffect() 
	{
		base.CreateDyingEffect();
		Debug.Log("Removing pod event: " + podEvent, this);
		GameSession.current.persistency.RemoveEvent(podEvent.eventId);
	}
}
