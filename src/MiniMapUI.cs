using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows what the level's map camera sees, rendered into a texture of textureSize pixels square.
/// </summary>
public class MiniMapUI : MonoBehaviour {
	public RawImage mapImage;
	public int textureSize = 256;

	private RenderTexture mapTexture;

	public void InitializeUI() {
		if (Level.current == null) {
			return;
		}

		if (mapTexture == null) {
			mapTexture = new RenderTexture(textureSize, textureSize, 16);
		}
		Level.current.mapController.mapCamera.targetTexture = mapTexture;
		mapImage.texture = mapTexture;
	}

	public void SetVisible(bool visible) {
		gameObject.SetActive(visible);
	}
}
