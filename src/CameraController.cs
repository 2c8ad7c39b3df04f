using UnityEngine;

/// <summary>
/// Follows the users' camera focus. Cutscenes turn it to the middle of their subjects, and the
/// kill cam to the killer until the killer has taken the user's items or evolved. Action, the
/// boss introduction and the focus' zoom-out move it in and out; the shakes sit on their own
/// transforms below it.
/// </summary>
public class CameraController : MonoBehaviour
{
	public Transform target;
	/// <summary>
	/// Turned by the level's world rotation; the view looks along its forward.
	/// </summary>
	public Transform rotationTransform;
	/// <summary>
	/// Moved back from the followed point by the zoom, along rotationTransform's forward.
	/// </summary>
	public Transform zoomTransform;

	public MultiShake multiShake;
	public DecayShake decayShake;
	public BossIntroduction bossIntro;

	public float distance = 20f;
	/// <summary>
	/// Share of the way to the followed point covered per second.
	/// </summary>
	public float followSharpness = 5f;

	[Header("Action")]
	/// <summary>
	/// At full action the camera is this much closer.
	/// </summary>
	public float actionZoom = 2f;
	public float actionDecayRate = 0.25f;

	[Header("Kill Cam")]
	public float stealingDelay = 1f;
	public float evolvingDelay = 5f;
	public float stealingDuration = 3f;
	public float killCamDuration = 10f;

	private CameraFocus focus;
	private float action;

	private bool inCutscene;
	private Transform[] cutsceneSubjects;

	private bool inKillCam;
	private Transform killCamSubject;
	private float killCamTime;
	private float killCamEnd;

	protected void Awake()
	{
		if (target != null)
		{
			focus = target.GetComponent<CameraFocus>();
		}
	}

	protected void LateUpdate()
	{
		action = Mathf.Max(0f, action - actionDecayRate * Time.deltaTime);
		UpdateKillCam();

		Vector3 followed = GetFollowedPoint();
		float alpha = 1f - Mathf.Exp(-followSharpness * Time.deltaTime);
		transform.position = Vector3.Lerp(transform.position, followed, alpha);

		if (zoomTransform != null)
		{
			zoomTransform.localPosition = zoomTransform.parent.InverseTransformDirection(-rotationTransform.forward) * GetZoom();
		}
	}

	private Vector3 GetFollowedPoint()
	{
		if (inCutscene)
		{
			Vector3 sum = Vector3.zero;
			int count = 0;
			foreach (Transform subject in cutsceneSubjects)
			{
				if (subject == null)
					continue;
				sum += subject.position;
				count++;
			}
			if (count > 0)
				return sum / count;
		}
		if (inKillCam && killCamSubject != null)
		{
			return killCamSubject.position;
		}
		if (target == null)
		{
			return transform.position;
		}

		Vector3 point = target.position;
		if (focus != null)
		{
			// The look-ahead is in screen axes: x along the view's right, y along its flattened
			// forward.
			Vector2 lookAhead = focus.GetLookAheadOffset();
			Vector3 forward = rotationTransform.forward;
			forward.y = 0f;
			point += rotationTransform.right * lookAhead.x + forward.normalized * lookAhead.y;
		}
		return point;
	}

	private float GetZoom()
	{
		float zoom = distance - action * actionZoom;
		if (bossIntro != null)
			zoom += bossIntro.GetZoom();
		if (focus != null && !inCutscene && !inKillCam)
			zoom += focus.GetZoomOutDistance();
		return zoom;
	}

	/// <summary>
	/// Firing weapons raises the action, up to 1, outside cutscenes and the kill cam.
	/// </summary>
	public void TryIncreaseAction(float amount)
	{
		if (inCutscene || inKillCam)
			return;
		action = Mathf.Min(1f, action + amount);
	}

	public void StartCutscene(Transform first, Transform second, Transform third)
	{
		cutsceneSubjects = new Transform[] { first, second, third };
		inCutscene = true;
	}

	public void EndCutscene()
	{
		inCutscene = false;
		cutsceneSubjects = null;
	}

	public bool IsInCutscene()
	{
		return inCutscene;
	}

	#region Kill Cam

	/// <summary>
	/// Watches the killer, or the victim when there is none, and opens the summary when it ends.
	/// </summary>
	public void StartKillCam(UserPlayer victim, Player killer)
	{
		EndCutscene();
		inKillCam = true;
		killCamTime = 0f;
		killCamEnd = killCamDuration;
		killCamSubject = killer != null ? killer.transform : victim.transform;
		action = 0f;
	}

	/// <summary>
	/// The killer may take the user's items once the camera has watched for stealingDelay.
	/// </summary>
	public bool DoesAllowStealing()
	{
		return inKillCam && killCamTime >= stealingDelay;
	}

	/// <summary>
	/// A killer that could not reach the body evolves instead, after evolvingDelay.
	/// </summary>
	public bool DoesAllowEvolving()
	{
		return inKillCam && killCamTime >= evolvingDelay;
	}

	/// <summary>
	/// The kill cam ends stealingDuration after the stealing starts, if not sooner.
	/// </summary>
	public void OnKillerStealing()
	{
		killCamEnd = Mathf.Min(killCamEnd, killCamTime + stealingDuration);
	}

	private void UpdateKillCam()
	{
		if (!inKillCam)
			return;

		killCamTime += Time.deltaTime;
		if (killCamTime >= killCamEnd)
		{
			inKillCam = false;
			IngameUI.current.OnDeathCamEnded();
		}
	}

	#endregion
}
