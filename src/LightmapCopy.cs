/*
 * Holds per-renderer pairs of lightmap index and scale-offset, and writes them back onto those
 * renderers at Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightmapCopy : MonoBehaviour
{
	public Transform interiorRoot;

	// Lightmap setting
	[System.Serializable]
	public class LightmapSetting
	{
		public LightmapSetting(MeshRenderer renderer)
		{
			this.renderer			= renderer;
			this.lightmapIndex		= renderer.lightmapIndex;
			this.lightmapScaleOffset	= renderer.lightmapScaleOffset;
		}

		public MeshRenderer renderer;
		public int lightmapIndex;
		public Vector4 lightmapScaleOffset;
	}

	// Lightmap copy
	public List<LightmapSetting> settings = new List<LightmapSetting>();

	protected void Awake()
	{
		ApplyLightmapSettings();
	}

	public void StoreLightmapSettings(List<LightmapSetting> settings)
	{
		// Keeps the given list itself rather than a copy; later edits only reach the renderers
		// when ApplyLightmapSettings runs again.
		this.settings = settings;
	}

	public void ApplyLightmapSettings()
	{
		foreach (var setting in settings)
		{
			MeshRenderer renderer = setting.renderer;

			renderer.lightmapIndex			= setting.lightmapIndex;
			renderer.lightmapScaleOffset	= setting.lightmapScaleOffset;
		}
	}
}
