/*
 * Starts the tutorial and watches for its end. Start either puts each user straight into the spawn
 * building with both items, when the tutorial was already completed, or shows the pod and hides
 * the user. Update checks every frame for remaining enemies and, once none are left, switches the
 * animators, plays the effects, saves completion and disables itself.
 */
using System.Diagnostics;
using UnityEngine;

public class TutorialQuarantine : MonoBehaviour {

    public GameObject pod;
    public AIPlayer[] enemies;
	public Animation completionAnimation;
	public AudioEmitter completionSound;
    
	public Animator[] animatorsTurnedOn;
	public Animator[] animatorsTurnedOff;

	public Building spawnBuilding;
	public Transform spawnPoint;

	public Transform startAnchor;
	public ItemPickup primaryItem;
	public ItemPickup secondaryItem;


    protected void Start() {
		Level level = Level.current;

		foreach (UserPlayer player in level.users)
		{
			// The saved flag is the same for every user, so all users take the same branch.
			if(Persistency.CompletedTutorial1.value) {
				UnityEngine.Debug.Log("Spawn inside tutorial building");
				startAnchor.position = spawnPoint.position;

				pod.SetActive(false);
				player.gameObject.SetActive(true);
				player.placement.enabled = false;
				
				level.buildingControl.EnterBuildingNow(spawnBuilding, false, true, null);
				player.pickups.PickupItem(primaryItem, true, false);
				player.pickups.PickupItem(secondaryItem, false, false);

				IntroAudio.current.PlayArrival();
			}
			else {
				pod.SetActive(true);
				player.gameObject.SetActive(false);
			}
		}
	}

    
	public void Update() {
		bool completed = AreAllEnemiesDead();
		if (completed) {
			foreach (Animator a in animatorsTurnedOn) {
				a.SetBool("State", true);
			}
			foreach (Animator a in animatorsTurnedOff) {
				a.SetBool("State", false);
			}
			
			if (completionAnimation != null) {
				completionAnimation.Play();
			}

			if (completionSound != null) {
				completionSound.Emit();
			}

			Persistency.CompletedTutorial1.value = true;
			// Disabling the component stops Update, so the completion effects and the save run
			// only once.
			enabled = false;
		}

	}


    private bool AreAllEnemiesDead()
	{
		foreach(AIPlayer e in enemies) {
			// A destroyed Unity object compares equal to null, so only live enemies block
			// completion; an empty array completes on the first frame.
			if(e != null) { 
				return false;
			}
		}
    	return true;
	}

}
