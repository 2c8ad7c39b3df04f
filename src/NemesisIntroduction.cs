/*
 * Runs a nemesis intro that pans the camera cutscene to the given AI and fires the animator
 * trigger, and it never freezes users; OnNemesisIntroduced ends the cutscene.
 */
using UnityEngine;

public class NemesisIntroduction : MonoBehaviour
{
	public Animator cutsceneAnimator;
	public string cutsceneTriggerName = "IntroduceNemesis";

	public void StartIntroduction(AIPlayer player)
	{
		// update camera
		var userTransform = Level.current.cameraControl.target;
		var nemesisTransform = player.transform;
		Level.current.cameraControl.StartCutscene(userTransform, nemesisTransform, null);

		// start cutscene
		cutsceneAnimator.SetTrigger(cutsceneTriggerName);
	}

	public void OnNemesisIntroduced()
	{
		Level.current.cameraControl.EndCutscene();
	}
}
