/*
 * Runs a boss reveal cutscene. StartIntroduction stores the boss, freezes every user, hides every
 * nemesis info bar except the boss's, starts a camera cutscene from the current camera target to
 * the boss, fires the animator trigger and puts the boss AI into awaiting. OnIdentifyBoss,
 * OnBossRoar, OnBossRoared and OnBossIntroduced drive the later steps, and OnBossIntroduced
 * restores movement and the camera and starts the timer that GetZoom reads.
 */
using UnityEngine;

public class BossIntroduction : MonoBehaviour
{
	public Animator cutsceneAnimator;
	public string cutsceneTriggerName = "IntroduceBoss";
	
	public float zoomBonus = -10f;
	public float zoomTime = 1f;
	/// <summary>
	/// Negative infinity keeps GetZoom at 0 until OnBossIntroduced resets this to 0, because adding
	/// frame time to infinity leaves it infinite.
	/// </summary>
	float timeSinceIntroduction = float.NegativeInfinity;

	AIPlayer boss;
	bool roarCompleted;

	public void StartIntroduction(AIPlayer boss, Target target)
	{
		this.boss = boss;

		// Runs after this.boss is assigned, because the filter compares each bar against it.
		HideNemesesInfoUIs();

		foreach (var user in Level.current.users)
		{
			user.canMove = false;
		}

		// update camera
		var userTransform = Level.current.cameraControl.target;
		var bossTransform = boss.transform;
		Level.current.cameraControl.StartCutscene(userTransform, bossTransform, null);

		// start cutscene
		cutsceneAnimator.SetTrigger(cutsceneTriggerName);

		boss.behaviour.StartAwaiting();
		boss.LookTowards(target.transform);
	}

	/// <summary>
	/// Called every frame.
	/// </summary>
	protected void Update()
	{
		timeSinceIntroduction += Time.deltaTime;
	}

	public float GetZoom()
	{
		// InverseLerp clamps to 0..1, so with zoomTime 1 and zoomBonus -10, 0.5 s after the
		// introduction gives weight 0.5 and zoom -5, and from 1 s on it stays -10.
		var weight = Mathf.InverseLerp(0f, zoomTime, timeSinceIntroduction);
		return Mathf.Lerp(0f, zoomBonus, weight);
	}

	public AIPlayer GetBossPlayer()
	{
		return boss;
	}

	public void HideNemesesInfoUIs()
	{
		var bars = IngameUI.current.nemesesUI;
		foreach (var nemesisInfo in bars.infoUis)
		{
			if (nemesisInfo.GetNemesis() != boss)
			{
				nemesisInfo.HideUI();
			}
		}
	}

	public void OnIdentifyBoss()
	{
		var bars = IngameUI.current.nemesesUI;
		foreach (var nemesisInfo in bars.infoUis)
		{
			if (nemesisInfo.GetNemesis() == boss)
			{
				nemesisInfo.Reveal();
			}
		}
	}

	public void OnBossRoar()
	{
		boss.GetCharacterBody().animator.SetTrigger("Roaring");
		// Cleared so that OnBossIntroduced can tell whether OnBossRoared has run since the roar
		// started.
		roarCompleted = false;
	}

	public void OnBossRoared()
	{
		roarCompleted = true;
		boss.behaviour.StartIdling();
		boss.LookTowardsCursor();
	}

	public bool HasBossRoared()
	{
		return roarCompleted;
	}

	public void OnBossIntroduced()
	{
		foreach (var user in Level.current.users)
		{
			user.canMove = true;
		}
		Level.current.cameraControl.EndCutscene();
		timeSinceIntroduction = 0f;

		// if animation didn't finish (like with fucking player rescue), complete it automatically
		if (!roarCompleted)
		{
			OnBossRoared();
		}
	}
}
