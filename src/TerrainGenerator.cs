using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ground heights of an area from seeded smooth noise, with controlled areas that hold the ground
/// at a given height around a point (eroded entrances, elevated areas). The grid covers size by
/// size cells of scale units from this object's position along +x and +z; heights span plus and
/// minus amplitude, times scale, around its y.
/// </summary>
public class TerrainGenerator : MonoBehaviour
{
	[Serializable]
	public class ControlledArea
	{
		public Vector2 origin;
		public float height;
		public float innerRadius;
		public float outerRadius;
	}

	public int size = 64;
	public float scale = 1f;
	public float amplitude = 1f;
	/// <summary>
	/// Noise features per cell; 0.1 gives a hill about every ten cells.
	/// </summary>
	public float frequency = 0.1f;

	/// <summary>
	/// A seeded terrain keeps its seed and is only updated; the others get a new seed each level.
	/// </summary>
	public bool seeded;
	public int seed;

	public List<ControlledArea> controllers = new List<ControlledArea>();
	public TerrainBlender blender;

	private Texture2D heightTexture;

	/// <summary>
	/// A clean start for a level: a new seed and no controlled areas.
	/// </summary>
	public void Initialize()
	{
		seed = UnityEngine.Random.Range(0, int.MaxValue);
		controllers.Clear();
		heightTexture = null;
	}

	public void GenerateTerrain()
	{
		UpdateTerrain();
		BlendMaterials();
	}

	/// <summary>
	/// Bakes the heights, controlled areas included, into the height texture: black at the lowest
	/// possible height, white at the highest.
	/// </summary>
	public void UpdateTerrain()
	{
		Vector3 position = transform.position;
		heightTexture = new Texture2D(size + 1, size + 1);
		for (int j = 0; j <= size; j++)
		{
			for (int i = 0; i <= size; i++)
			{
				float height = CurveHeight(position.x + i * scale, position.z + j * scale);
				float alpha = Mathf.InverseLerp(position.y - amplitude * scale, position.y + amplitude * scale, height);
				heightTexture.SetPixel(i, j, new Color(alpha, alpha, alpha, 1f));
			}
		}
		heightTexture.Apply();
	}

	public Texture GetHeightTexture()
	{
		if (heightTexture == null)
		{
			UpdateTerrain();
		}
		return heightTexture;
	}

	/// <summary>
	/// Pushes this terrain into the blend globals, as when the users move between inside and
	/// outside.
	/// </summary>
	public void BlendMaterials()
	{
		if (blender != null)
		{
			blender.Initialize();
		}
	}

	/// <summary>
	/// World height of the ground at world x, z. Each controlled area pulls it to its own height:
	/// fully within innerRadius, smoothly less out to outerRadius; later areas win over earlier.
	/// </summary>
	public float CurveHeight(float x, float z)
	{
		Vector3 position = transform.position;
		float height = position.y + Noise((x - position.x) / scale, (z - position.z) / scale) * amplitude * scale;

		foreach (ControlledArea area in controllers)
		{
			float distance = Vector2.Distance(area.origin, new Vector2(x, z));
			if (distance > area.innerRadius && distance >= area.outerRadius)
			{
				continue;
			}
			float weight = distance <= area.innerRadius ? 1f : 1f - Mathf.InverseLerp(area.innerRadius, area.outerRadius, distance);
			height = Mathf.Lerp(height, area.height, Mathf.SmoothStep(0f, 1f, weight));
		}
		return height;
	}

	public bool IsAboveTerrain(Vector3 point)
	{
		return point.y > CurveHeight(point.x, point.z);
	}

	/// <summary>
	/// Value noise in -1..1: seeded values at the lattice points, smoothly blended between them.
	/// </summary>
	private float Noise(float u, float v)
	{
		u *= frequency;
		v *= frequency;
		int i = Mathf.FloorToInt(u);
		int j = Mathf.FloorToInt(v);
		float fu = Mathf.SmoothStep(0f, 1f, u - i);
		float fv = Mathf.SmoothStep(0f, 1f, v - j);
		float bottom = Mathf.Lerp(Lattice(i, j), Lattice(i + 1, j), fu);
		float top = Mathf.Lerp(Lattice(i, j + 1), Lattice(i + 1, j + 1), fu);
		return Mathf.Lerp(bottom, top, fv);
	}

	private float Lattice(int i, int j)
	{
		unchecked
		{
			uint hash = (uint)seed * 0x9E3779B1u ^ (uint)i * 0x85EBCA77u ^ (uint)j * 0xC2B2AE3Du;
			hash ^= hash >> 15;
			hash *= 0x2C1B3C6Du;
			hash ^= hash >> 12;
			return (hash & 0xFFFF) / 32767.5f - 1f;
		}
	}
}
