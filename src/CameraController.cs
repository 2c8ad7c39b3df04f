using UnityEngine;

/// <summary>
/// The in-game camera rig. This transform follows the users' camera focus, pulled ahead by their
/// aim; in a cutscene or the kill cam it frames the middle of the transforms given instead.
/// rotationTransform turns the view to the world rotation, and zoomTransform sits along its
/// parent's back axis, farther by the focus's co-op zoom and the action level, nearer by the boss
/// intro. The shakes sit on transforms of their own below it.
/// </summary>
public class CameraController : MonoBehaviour
{
	public CameraFocus focus;
	public Transform rotationTransform;
	public Transform zoomTransform;
	public MultiShake multiShake;
	public DecayShake decayShake;
	public BossIntroduction bossIntro;
	public NemesisIntroduction nemesisIntro;

	public float distance = 30f;
	/// <summary>
	/// Share of the way to the destination covered each frame.
	/// </summary>
	public float followAlpha = 0.1f;
	/// <summary>
	/// World units the camera leads by at full look-ahead (cursor at the screen's edge).
	/// </summary>
	public float lookAheadDistance = 3f;

	/// <summary>
	/// Action rises with the users' attacks (0 to 1), decays per second and zooms out by up to
	/// actionZoom.
	/// </summary>
	public float actionZoom = 4f;
	public float actionDecayRate = 0.5f;

	/// <summary>
	/// Kill cam: after inspectDelay the killer walks to the body; for stealingWindow seconds it may
	/// steal the user's items, after that it evolves instead. The cam ends after killCamDuration,
	/// or stealingDuration after the stealing started if that is later.
	/// </summary>
	public float inspectDelay = 1.5f;
	public float stealingWindow = 3f;
	public float stealingDuration = 4f;
	public float killCamDuration = 8f;

	private float action;
	private bool inCutscene;
	private Transform[] framed;

	private bool inKillCam;
	private float killCamTime;
	private float killCamEnd;
	private AIPlayer killer;
	private bool inspecting;

	public Transform target
	{
		get { return focus.transform; }
	}

	public void TryIncreaseAction(float amount)
	{
		if (!inCutscene) {
			action = Mathf.Clamp01(action + amount);
		}
	}

	public bool IsInCutscene()
	{
		return inCutscene;
	}

	/// <summary>
	/// Frames the middle of the given transforms (null ones are left out) until EndCutscene.
	/// </summary>
	public void StartCutscene(Transform first, Transform second, Transform third)
	{
		inCutscene = true;
		framed = new Transform[] { first, second, third };
		IngameUI.current.RevealCutsceneBorders();
	}

	public void EndCutscene()
	{
		inCutscene = false;
		framed = null;
		IngameUI.current.DeactivateCutsceneBorders();
	}

	public void StartKillCam(UserPlayer victim, Player killer)
	{
		this.killer = killer as AIPlayer;
		inKillCam = true;
		inspecting = false;
		killCamTime = 0f;
		killCamEnd = killCamDuration;
		Transform killerTransform = killer != null ? killer.transform : null;
		StartCutscene(victim.GetUserBody().ragdoll.spine, killerTransform, null);
	}

	public bool DoesAllowStealing()
	{
		return inKillCam && inspecting && killCamTime < inspectDelay + stealingWindow;
	}

	public bool DoesAllowEvolving()
	{
		return inKillCam && killCamTime >= inspectDelay + stealingWindow;
	}

	public void OnKillerStealing()
	{
		killCamEnd = Mathf.Max(killCamEnd, killCamTime + stealingDuration);
	}

	protected void Update()
	{
		action = Mathf.MoveTowards(action, 0f, actionDecayRate * Time.deltaTime);

		if (!inKillCam) {
			return;
		}
		killCamTime += Time.deltaTime;
		if (!inspecting && killCamTime >= inspectDelay) {
			inspecting = true;
			if (killer != null) {
				killer.behaviour.StartInspecting();
			}
		}
		if (killCamTime >= killCamEnd) {
			inKillCam = false;
			IngameUI.current.OnDeathCamEnded();
		}
	}

	protected void LateUpdate()
	{
		Vector3 destination;
		if (framed != null) {
			if (!TryGetFramedMiddle(out destination)) {
				return;
			}
		}
		else {
			Vector2 lookAhead = focus.GetLookAheadOffset();
			Vector3 lead = rotationTransform.TransformDirection(new Vector3(lookAhead.x, 0f, lookAhead.y));
			lead.y = 0f;
			destination = focus.transform.position + lead * lookAheadDistance;
		}
		transform.position = Vector3.Lerp(transform.position, destination, followAlpha);

		float zoom = distance + focus.GetZoomOutDistance() + action * actionZoom + bossIntro.GetZoom();
		zoomTransform.localPosition = Vector3.back * zoom;
	}

	private bool TryGetFramedMiddle(out Vector3 middle)
	{
		middle = Vector3.zero;
		int count = 0;
		foreach (var framedTransform in framed) {
			if (framedTransform != null) {
				middle += framedTransform.position;
				count++;
			}
		}
		if (count == 0) {
			return false;
		}
		middle /= count;
		return true;
	}
}
