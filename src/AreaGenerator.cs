/*
 * Runs a full area build. Generate clears the old area, sets up randomness, builds grid nodes,
 * runs the path connector and then each grid generator, runs the populators in array order and
 * finally spawns distributors. Clear undoes the stages: grid, then paths, then populators, then
 * distributors. Props-tagged spawners run only when SpawnProps is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

/// <summary>
/// Handles the generation and clearance of an area including grid and path generation as well as population.
/// </summary>
public class AreaGenerator : MonoBehaviour
{
	public delegate void Command();

	public AreaGrid grid;
	public AreaPopulator[] populators;
	public AreaPathConnector pathConnector;
	public AreaGridGenerator[] gridGenerators;

	[FormerlySerializedAs("spawners")] public DistributorSetup[] distributors;

	public bool seeded;
	public int seed;
	private DeterministicRandom random;

	private void RandomizeGeneration()
	{
		// A new DeterministicRandom is created on every run.
		random = new DeterministicRandom();

		if (seeded == false)
		{
			// Storing the seed in this public field lets a run be repeated by setting seeded and
			// keeping this value.
			seed = random.GetSeed();
		}
		else
		{
			random.SetSeed(seed);
			// UnityEngine.Random is seeded too, because ShuffleList and others draw from
			// Random.Range rather than from DeterministicRandom.
			Random.InitState(seed);
		}

		// Populators read node types written during grid and path generation, so this order must
		// hold.
		GenerateGrid();
		GeneratePaths();
		Populate();
	}

	public int RandomInt(int min, int max)
	{
		return random.RandomInt(min, max);
	}

	public float RandomFloat(float min, float max)
	{
		return random.RandomFloat(min, max);
	}

	public void Generate()
	{
		Debug.Log("Generating area", this);
		Clear();
		RandomizeGeneration();
		SpawnDistributors();
	}

	private void Populate()
	{
		foreach (var populator in populators)
		{
			populator.Populate();
		}
	}

	private void Unpopulate()
	{
		foreach (var populator in populators)
		{
			populator.Unpopulate();
		}
	}

	public void Clear()
	{
		ClearGrid();
		ClearPaths();
		Unpopulate();
		UnspawnDistributors();
	}

	private void UnspawnDistributors()
	{
		foreach (var distributor in distributors)
		{
			distributor.UnspawnDistributors();
		}
	}

	private void SpawnDistributors()
	{
		foreach (var distributor in distributors)
		{
			distributor.SpawnDistributors();
		}
	}

	private void ClearGrid()
	{
		grid.ClearNodes();
	}

	private void GenerateGrid()
	{
		grid.GenerateNodes();
	}

	private void ClearPaths()
	{
		pathConnector.Clear();
		foreach (var generator in gridGenerators)
		{
			generator.Clear();
		}
	}

	private void GeneratePaths()
	{
		pathConnector.Generate();
		foreach (var generator in gridGenerators)
		{
			generator.Generate();
		}
	}

	public static void ShuffleList<T>(List<T> list)
	{
		// This is a Fisher–Yates shuffle. The int Random.Range excludes its maximum, so i + 1 lets
		// j equal i; for a list of three, i = 2 picks j from 0 to 2, then i = 1 picks j from 0 to
		// 1.
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	public void SpawnProps()
	{
		// This filter is the opposite of the populators' filter: it picks only Props-tagged
		// spawners that do not spawn on awake.
		Spawner.SpawnRecursively(transform,
			(spawner) => !spawner.spawnOnAwake && spawner.gameObject.CompareTag("Props"));
	}
}
