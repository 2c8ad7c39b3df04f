using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// Area for boss battle.
/// </summary>
public class BossArea : MonoBehaviour
{
	/// <summary>
	/// Whether to scale waves with players.
	/// </summary>
	public bool scaleByPlayers = true;
	float speedScale = 1f;

	[Header("Ammo Spawning")]
	/// <summary>
	/// Delay until wave starts spawning.
	/// </summary>
	public float ammoSpawnDelay = 0.5f;
	float ammoSpawnCooldown;

	/// <summary>
	/// How long between each wave spawning.
	/// </summary>
	public float ammoSpawnInterval = 1f;

	/// <summary>
	/// Ammo spawner.
	/// </summary>
	public Spawner ammoSpawner;

	[Header("Mutant Spawning")]
	/// <summary>
	/// Delay until wave starts spawning.
	/// </summary>
	public float mutantSpawnDelay = 0.5f;
	float mutantSpawnCooldown;

	/// <summary>
	/// How long between each wave spawning.
	/// </summary>
	public float mutantSpawnInterval = 1f;

	/// <summary>
	/// Effect prefab to play when ammo is spawned.
	/// </summary>
	public EffectPool ammoSpawnEffect;

	/// <summary>
	/// Sound to play when ammo is spawned.
	/// </summary>
	public AudioEmitter ammoSpawnSound;

	/// <summary>
	/// Mutant spawner.
	/// </summary>
	public Spawner mutantSpawner;

	/// <summary>
	/// Effect prefab to play when mutant is spawned.
	/// </summary>
	public EffectPool mutantSpawnEffect;

	/// <summary>
	/// Sound to play when mutant is spawned.
	/// </summary>
	public AudioEmitter mutantSpawnSound;

	[Header("Boss Spawning")]
	/// <summary>
	/// Transform that will act as parent of the boss.
	/// </summary>
	public Transform bossAnchor;

	/// <summary>
	/// Boss object to control.
	/// </summary>
	public AIPlayer bossPrefab;
	AIPlayer boss;

	[Header("Completion")]
	/// <summary>
	/// Animation to play when boss is defeated.
	/// </summary>
	public Animation completionAnimation;

	public AudioEmitter completionSound;
	bool completed;

	/// <summary>
	/// Interval between checking whether to attack.
	/// </summary>
	public float zapInterval = 0.2f;
	float zapTimer;

	[Header("Power Balls")]
	/// <summary>
	/// Point spawners.
	/// </summary>
	public Spawner[] ballSpawners;
	List<PowerBall> balls = new List<PowerBall>();

	/// <summary>
	/// Power pillars to zap.
	/// </summary>
	public List<PowerNode> pillarNodes;

	[Header("Other Settings")]
	/// <summary>
	/// How long to wait between spawn and activation.
	/// </summary>
	public float spawnActivationDelay;

	/// <summary>
	/// How long to wait after activation to start AI.
	/// </summary>
	public float aiEnableDelay;

	protected void Awake()
	{
		// The boss is created at load time and parented to the anchor with a zero local offset, so
		// the anchor alone decides where it stands.
		boss = Instantiate(bossPrefab);
		boss.transform.parent = bossAnchor;
		boss.transform.localPosition = Vector3.zero;
		boss.transform.localRotation = Quaternion.identity;
		// The power balls only appear once the boss raises its forcefield, not at load.
		boss.GetCharacterBody().overload.forcefield.onStartForcefield += OnStartBossForcefield;

		if (scaleByPlayers)
		{
			// With scaling on, spawn intervals are divided by the local user count; for example,
			// two users and a 1 s interval spawn every 0.5 s. Zero users would divide by zero.
			speedScale = PlaySession.current.LocalUserCount();
		}

		// store in list for easier access
		foreach (PowerPillar pillar in pillarNodes)
		{
			// Each pillar's own ball joins the zap list, so pillars can chain power before any
			// spawned balls exist. Every entry of pillarNodes must be a PowerPillar, or the
			// foreach cast throws.
			balls.Add(pillar.powerBall);
		}
		
		// start spawn cooldown for waves
		ammoSpawnCooldown = ammoSpawnDelay;
		mutantSpawnCooldown = mutantSpawnDelay;
	}

	void OnStartBossForcefield(CharacterForcefield forcefield)
	{
		SpawnPowerBalls();
	}

	/// <summary>
	/// Check for updates.
	/// </summary>
	protected void Update()
	{
		zapTimer += Time.deltaTime;

		if (zapTimer >= zapInterval)
		{
			TryZapPowerNodes();
			// Subtracting instead of resetting keeps leftover time, so long frames do not drift
			// the zap rate. One frame fires at most one zap, though.
			zapTimer -= zapInterval;
		}

		var isGameOver = PlaySession.current.IsGameOver();
		// Once the boss is destroyed or the game is over, wave spawning stops and completion runs
		// exactly once.
		if (boss != null && !isGameOver)
		{
			// check waves
			CheckMutantSpawning();
			CheckAmmoSpawning();
		}
		else
		{
			if (!completed)
			{
				Complete();
			}
		}
	}

	public void SpawnPowerBalls()
	{
		foreach (var spawner in ballSpawners)
		{
			if (spawner == null) continue;

			var spawnedItems = spawner.SpawnAll();
			foreach (var spawned in spawnedItems)
			{
				var ball = spawned.GetComponent<PowerBall>();
				// Spawned balls zap the same pillars the arena tracks.
				ball.zapNodes = pillarNodes;
				balls.Add(ball);
			}
		}
	}

	/// <summary>
	/// Try and zap power nodes.
	/// </summary>
	public void TryZapPowerNodes()
	{
		// gather nodes that need zap
		var nodesWithTargets = new List<PowerNode>();
		foreach (var otherNode in pillarNodes)
		{
			if (otherNode == null) continue;
			if (!otherNode.isActiveAndEnabled) continue;

			// keep nodes that have targets
			var hasTarget = otherNode.HasTarget();
			if (!hasTarget) continue;

			nodesWithTargets.Add(otherNode);
		}

		// SortedList keys must be unique, so two balls at exactly the same distance make Add
		// throw.
		var connections = new SortedList<float, KeyValuePair<PowerBall, PowerNode>>();
		foreach (var ball in balls)
		{
			if (ball == null) continue;
			if (!ball.isActiveAndEnabled) continue;

			// gather closest node to each ball
			var closestData = ball.ClosestsPowerNode(nodesWithTargets);
			var closestNode = closestData.Key;
			var distance = closestData.Value;
			
			if (closestNode != null)
			{
				connections.Add(distance, new KeyValuePair<PowerBall, PowerNode>(ball, closestNode));
			}
		}

		// Greedy chaining: the shortest ball-to-node link is handled first, and each ball is taken
		// out once it is handled.
		while (connections.Count > 0)
		{
			var closest = connections.Values[0];
			connections.RemoveAt(0);

			var ball = closest.Key;
			var node = closest.Value;
			
			// The ball's own node becomes a zap target too, which lets power spread from ball to
			// ball.
			nodesWithTargets.Add(ball.node);
			var connected = ball.TryZapNode(node);

			// Links are recomputed only when at least one beam connected, so an unpowered ball
			// cannot serve as a source.
			if (connected > 0)
			{
				// connect more nodes with new source
				connections = UpdateConnections(ball.node, connections);
			}
		}
	}

	/// <summary>
	/// Rebuilds the pending links, moving any ball to newNode when newNode is strictly closer than
	/// its current link. Ties keep the old node.
	/// </summary>
	SortedList<float, KeyValuePair<PowerBall, PowerNode>> UpdateConnections(PowerNode newNode, SortedList<float, KeyValuePair<PowerBall, PowerNode>> oldConnectionsByDistance)
	{
		var newConnectionsByDistance = new SortedList<float, KeyValuePair<PowerBall, PowerNode>>();

		foreach (var kvp in oldConnectionsByDistance)
		{
			var oldDistance = kvp.Key;
			var oldData = kvp.Value;
			var ball = oldData.Key;
			
			var newDistance = ball.DistanceToPowerNode(newNode);
			
			if (newDistance < oldDistance)
			{
				// new node is closer
				var newConnection = new KeyValuePair<PowerBall, PowerNode>(oldData.Key, newNode);
				newConnectionsByDistance.Add(newDistance, newConnection);
			}
			else
			{
				// old node is still closest
				newConnectionsByDistance.Add(oldDistance, oldData);
			}
		}
		
		return newConnectionsByDistance;
	}

	/// <summary>
	/// Complete quarentine.
	/// </summary>
	protected void Complete()
	{
		completed = true;

		if (completionAnimation != null)
		{
			completionAnimation.Play();
		}

		if (completionSound != null)
		{
			completionSound.Emit();
		}
	}

	/// <summary>
	/// Check if boss should spawn mutants.
	/// </summary>
	void CheckMutantSpawning()
	{
		mutantSpawnCooldown -= Time.deltaTime;
		if (mutantSpawnCooldown <= 0f)
		{
			var spawns = mutantSpawner.SpawnAll();
			foreach (var spawned in spawns)
			{
				StartCoroutine(ActivateWithEffect(spawned, mutantSpawnEffect, mutantSpawnSound));
			}

			// Adding the interval rather than setting it carries over any overshoot below zero.
			mutantSpawnCooldown += mutantSpawnInterval / speedScale;
		}
	}

	/// <summary>
	/// Check if boss should spawn ammo.
	/// </summary>
	void CheckAmmoSpawning()
	{
		ammoSpawnCooldown -= Time.deltaTime;
		if (ammoSpawnCooldown <= 0f)
		{
			var spawns = ammoSpawner.SpawnAll();
			foreach (var spawned in spawns)
			{
				StartCoroutine(ActivateWithEffect(spawned, ammoSpawnEffect, ammoSpawnSound));
			}

			// Same schedule as mutants: the first wave comes after ammoSpawnDelay, then one every
			// ammoSpawnInterval / speedScale.
			ammoSpawnCooldown += ammoSpawnInterval / speedScale;
		}
	}

	/// <summary>
	/// Hides a spawned object while its effect plays, shows it after spawnActivationDelay, and
	/// resumes its AI after aiEnableDelay more.
	/// </summary>
	IEnumerator ActivateWithEffect(Transform spawned, EffectPool spawnEffect, AudioEmitter spawnSound)
	{
		// stop AI from reacting
		var ai = spawned.GetComponent<AIPlayer>();
		if (ai != null)
		{
			// The AI is put on hold before the object is deactivated, so it stays passive until
			// StartIdling below.
			ai.behaviour.StartAwaiting();
		}
		spawned.gameObject.SetActive(false);

		// spawn effect
		if (spawnEffect.prototype != null)
		{
			var anchor = Level.current.temporaryRoot;
			var origin = spawned.transform.position;
			spawnEffect.Fire(anchor, origin, true);
		}

		if (spawnSound != null)
		{
			var origin = spawned.transform.position;
			spawnSound.EmitAtPoint(origin);
		}

		yield return new WaitForSeconds(spawnActivationDelay);

		// enable object after effect
		spawned.gameObject.SetActive(true);

		yield return new WaitForSeconds(aiEnableDelay);

		// resume AI
		if (ai != null)
		{
			ai.behaviour.StartIdling();
		}
	}
}
