using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Ball that zaps power nodes.
/// </summary>
public class PowerBall : MonoBehaviour
{
	[Header("References")]
	/// <summary>
	/// Beams to zap with.
	/// </summary>
	public AdvancedLine[] beams;

	/// <summary>
	/// Node beeing currently targeted by beams.
	/// </summary>
	public PowerNode node;

	[Header("Settings")]
	/// <summary>
	/// How much the beam can be slack.
	/// </summary>
	public AnimationCurve slackPerDistance;
	
	/// <summary>
	/// How much slack to add from default settings.
	/// </summary>
	public float slackMultiplier = 1f;

	/// <summary>
	/// Nodes to zap with.
	/// </summary>
	public List<PowerNode> zapNodes;

	/// <summary>
	/// Layers to hit with zap.
	/// </summary>
	public LayerMask zapHitLayers;

	/// <summary>
	/// Sound to play when touched by a zap.
	/// </summary>
	public AudioEmitter zapHitSound;

	[Range(0,1)]
	public float zapHitNoise;
	public EffectPool zapHitEffects;

	/// <summary>
	/// Damage to inflict when hit.
	/// </summary>
	public DamageProperties zapHitDamage;

	/// <summary>
	/// Interval between firing beams.
	/// </summary>
	public float zapInterval = 0.2f;
	float zapTimer;

	/// <summary>
	/// how long the zap lingers on a target.
	/// </summary>
	public float zapLingerDuration = 0.2f;

	/// <summary>
	/// How far the zap reaches.
	/// </summary>
	public float zapRange = 1f;

	/// <summary>
	/// Thickness of zap beams for collecting hits.
	/// </summary>
	public float zapHitRayRadius = 0.2f;

	/// <summary>
	/// Durations until beams are disabled again.
	/// </summary>
	float[] beamActivationCountdowns;
	
	/// <summary>
	/// The last targets each beam was targeting.
	/// </summary>
	Transform[] beamPreviousTargets;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected void Awake()
	{
		beamActivationCountdowns = new float[beams.Length];
		beamPreviousTargets = new Transform[beams.Length];
	}

	protected void Start()
	{
	}
	
	/// <summary>
	/// Updates every frame.
	/// </summary>
	protected void Update()
	{
		zapTimer += Time.deltaTime;

		if (zapTimer >= zapInterval)
		{
			TryZapClosestNode();
			zapTimer -= zapInterval;
		}

		UpdateAllBeams();
	}

	/// <summary>
	/// Compares squared distances and takes a single square root at the end. With no nodes it
	/// returns null and infinity.
	/// </summary>
	public KeyValuePair<PowerNode, float> ClosestsPowerNode(IEnumerable<PowerNode> nodes)
	{
		var myPosition = transform.position;
		PowerNode closestNode = null;
		var closestDistance = float.PositiveInfinity;
		foreach (var node in nodes)
		{
			var nodePosition = node.transform.position;
			var nodeDelta = myPosition - nodePosition;
			var nodeDistance = nodeDelta.sqrMagnitude;

			// try to get closest
			if (nodeDistance < closestDistance)
			{
				closestNode = node;
				closestDistance = nodeDistance;
			}
		}

		// This is the true distance, so it can be compared with DistanceToPowerNode.
		var distance = Mathf.Sqrt(closestDistance);
		return new KeyValuePair<PowerNode, float>(closestNode, distance);
	}

	public float DistanceToPowerNode(PowerNode node)
	{
		var position = node.transform.position;
		var myPosition = transform.position;
		return Vector3.Distance(position, myPosition);
	}

	void TryZapClosestNode()
	{
		var closestNode = ClosestsPowerNode(zapNodes);
		TryZapNode(closestNode.Key);
	}

	/// <summary>
	/// Beam b goes to node.targets[b], so each node needs at least as many targets as the ball has
	/// beams. Returns how many beams fired. Zero means nothing was within zapRange.
	/// </summary>
	public int TryZapNode(PowerNode node)
	{
		if (node == null) return 0;
		var source = transform;
		var origin = source.position;

		var zapped = 0;
		
		// zap node targets
		for (var b = 0; b < beams.Length; b++)
		{
			var target = node.targets[b];
			if (target == null) continue;
			
			var destination = target.position;
			var distance = Vector3.Distance(origin, destination);
			// Targets beyond zapRange are skipped for this beam only.
			if (distance > zapRange) continue;

			ActivateBeam(b, origin, source, target, destination, zapLingerDuration);
			// Damage follows the drawn beam's segments, not the straight line, so a slack beam can
			// hit things off-axis.
			ImpactAllBeamIntersections(origin, destination, node, beams[b]);
			
			zapped++;
		}

		return zapped;
	}

	void ImpactAllBeamIntersections(Vector3 origin, Vector3 destination, PowerNode node, AdvancedLine beam)
	{
		var toTarget = destination - origin;
		var direction = toTarget.normalized;
		
		var hits = FindZapIntersections(beam);
		
		var destructibles = new Dictionary<Destructible, DamageUtil.Hit>();
		var rigidbodies = new Dictionary<Rigidbody, DamageUtil.Hit>();

		foreach (var hit in hits)
		{
			// don't hit self
			if (node.colliders.Contains(hit.collider)) 
				continue;

			// limit range
			var distance = Vector3.Distance(origin, hit.point);
			if (distance > zapRange) continue;
			
			// The dictionaries keep one entry per destructible or rigidbody, so a target crossed
			// by several segments is damaged only once per zap. Destructibles take precedence.
			if (DamageUtil.CollectHitDestructible(destructibles, hit.point, hit.collider, origin)) continue;
			if (DamageUtil.CollectHitRigidbody(rigidbodies, hit.point, hit.collider, origin)) continue;
		}

		// register hit on destructibles
		foreach (var kvp in destructibles)
		{
			var destructible = kvp.Key;
			var hitPoint = kvp.Value.point;
			AttackAdapter.ImpactDestructible(destructible, hitPoint, direction, zapHitDamage, null, null);
			CreateZapHitEffects(hitPoint, direction);
		}

		// register hit on rigidbodies
		foreach (var kvp in rigidbodies)
		{
			var rigidbody = kvp.Key;
			var hitPoint = kvp.Value.point;
			AttackAdapter.ImpactRigidbody(rigidbody, hitPoint, direction, zapHitDamage);
			CreateZapHitEffects(hitPoint, direction);
		}
	}

	bool CollectZapHits(Vector3 from, Vector3 to, List<RaycastHit> hits)
	{
		var delta = to - from;
		var direction = delta.normalized;
		var distance = delta.magnitude;
		
		// collect entries
		var ray = new Ray(from, direction);
		var radius = zapHitRayRadius;
		var layers = zapHitLayers;
		// A sphere cast starting inside a collider does not report that collider.
		var found = Physics.SphereCastAll(ray, radius, distance, layers);
		hits.AddRange(found);

		// return whether anything was hit
		return found.Length > 0;
	}

	List<RaycastHit> FindZapIntersections(AdvancedLine beam)
	{
		var hits = new List<RaycastHit>();
		var nodes = beam.nodes;
		// Each consecutive pair of line points is cast as its own segment. A line with fewer than
		// two points finds nothing.
		for (var n = 1; n < nodes.Length; n++)
		{
			var previousNode = nodes[n - 1];
			var currentNode = nodes[n];

			var from = previousNode.position;
			var to = currentNode.position;

			CollectZapHits(from, to, hits);
		}

		return hits;
	}

	void CreateZapHitEffects(Vector3 position, Vector3 direction)
	{
		if (zapHitSound != null)
		{
			zapHitSound.EmitAtPoint(position);
		}

		Level.current.NoiseEmitted(position, zapHitNoise);
		
		var anchor = Level.current.temporaryRoot;
		zapHitEffects.TryFireAndCleanup(anchor, position, direction);
	}
	
	void UpdateAllBeams()
	{
		// update each beam
		for (var i = 0; i < beams.Length; i++)
		{
			UpdateBeam(i);
		}
	}
	
	void DeactivateBeam(int beamIndex)
	{
		// deactivate beam
		var beam = beams[beamIndex];
		beam.gameObject.SetActive(false);
		beamPreviousTargets[beamIndex] = null;
	}

	void UpdateBeam(int beamIndex)
	{
		// deactivate if no duration remains
		if (beamActivationCountdowns[beamIndex] <= 0f)
		{
			DeactivateBeam(beamIndex);
		}

		// update duration
		beamActivationCountdowns[beamIndex] -= Time.deltaTime;
	}
	
	void ActivateBeam(int beamIndex, Vector3 origin, Transform source, Transform target, Vector3 destination, float duration)
	{
		var beam = beams[beamIndex];
		
		var previousTarget = beamPreviousTargets[beamIndex];
		// Particles and the beam shape restart only when the target changes, so repeated zaps on
		// the same target stay smooth.
		if (target != previousTarget)
		{
			// target changed: restart
			beam.RestartParticles();
			beam.ResetBeam();
		}
		beamPreviousTargets[beamIndex] = target;

		var distance = Vector3.Distance(origin, destination);
		// enable
		beam.gameObject.SetActive(true);
		// Slack comes from the curve at the current distance, scaled by slackMultiplier.
		beam.slackMultiplier = slackPerDistance.Evaluate(distance) * slackMultiplier;
		beam.sourceOffset = source.InverseTransformPoint(origin);
		beam.targetOffset = target.InverseTransformPoint(destination);

		// update
		beam.source = source;
		beam.target = target;
		
		// decay
		beamActivationCountdowns[beamIndex] = duration;
	}
}
