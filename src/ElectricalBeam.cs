/*
 * Keeps one AdvancedLine beam alive between two transforms for as long as ActivateBeam keeps being
 * called. Each call refreshes a countdown that FixedUpdate drains; when it runs out, the object
 * deactivates itself and stops both audio loops. A change of target restarts the line's particles
 * and plays a sound, and the hit type decides which of the soft and hard loops plays.
 */
using UnityEngine;

public class ElectricalBeam : MonoBehaviour {

    // Rendering
    public AdvancedLine line;
    Transform previousTarget;

    // Timer
    float timeRemaining;
    public float duration;

    // Audio
    public AudioLoop audioLoopSoft;
    public AudioLoop audioLoopHard;
    public AnimationCurve slackPerDistance;
    public AudioEmitter targetChangeSound;

    protected void FixedUpdate () {
        UpdateBeam();
	}

	public void UpdateBeam() {
		// Because the check comes before the subtraction, the beam lasts one more step after
		// reaching zero. Deactivating the object also stops FixedUpdate until the next
		// ActivateBeam.
		if (timeRemaining <= 0) {
			DeactivateBeam();
		}
		timeRemaining -= Time.deltaTime;
	}

    public void ActivateBeam(Vector3 origin, Transform source, Transform target, Vector3 destination, bool softHit) {
        if (target != previousTarget) {
            line.RestartParticles();
            line.ResetBeam();
            // Emit the target change sound
            if (targetChangeSound != null) {
                targetChangeSound.EmitAtPoint(destination);
            }
        }
        previousTarget = target;
		float distanceBetweenPoints = Vector3.Distance(origin, destination);
		gameObject.SetActive(true);
        line.slackMultiplier = slackPerDistance.Evaluate(distanceBetweenPoints);
        line.sourceOffset = source.InverseTransformPoint(origin);
        line.targetOffset = target.InverseTransformPoint(destination);
        line.source = source;
        line.target = target;
        timeRemaining = duration;
        if (softHit) {
            StopBeamLoop(audioLoopHard);
            StartBeamLoop(audioLoopSoft);
        } else {
            StopBeamLoop(audioLoopSoft);
            StartBeamLoop(audioLoopHard);
        }
    }

    public void DeactivateBeam() {
        gameObject.SetActive(false);
        StopBeamLoop(audioLoopSoft);
        StopBeamLoop(audioLoopHard);
        // Clearing this makes the next activation count as a target change.
        previousTarget = null;
    }

    static void StartBeamLoop(AudioLoop loop) {
        AudioSource source = loop.AudioSource();
        // Already playing loops are left alone, so calling every tick doesn't restart the sound.
        if (!source.isPlaying) {
            source.Play();
        }
    }

    static void StopBeamLoop(AudioLoop loop) {
        AudioSource source = loop.AudioSource();
        if (source.isPlaying) {
            source.Stop();
        }
    }

}
