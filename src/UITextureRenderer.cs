/*
 * Renders renderCamera into a downsampled screen-sized RenderTexture that is shown on
 * sampleRenderer. The texture is recreated whenever the screen size changes or it is lost, and
 * both cameras are switched off when the quality level drops below GameSession's default.
 */
using UnityEngine;

// http://wiki.unity3d.com/index.php?title=RenderToTexture
// http://wiki.unity3d.com/index.php/Rendering_To_A_Texture
public class UITextureRenderer : MonoBehaviour {
	
	public int depth = 24;
	
	public Camera renderCamera;
	public Camera sampleCamera;
	public Renderer sampleRenderer;

	public RenderTextureFormat format;
	public int downsampling = 0;
	
	private RenderTexture renderTex;
	private int minQualityIndex;

	protected void Start() {
		// Each step of downsampling halves the size: 1920x1080 with a downsampling of 2 gives ds =
		// 4 and a 480x270 texture.
		int ds = 1 << downsampling;
		int width = Screen.width / ds;
		int height = Screen.height / ds;
		SetupRenderTexture(width, height);

		minQualityIndex = GameSession.DefaultQualityLevel();
	}
	
	protected void LateUpdate() {
		CheckRenderTexture();
		int quality = QualitySettings.GetQualityLevel();
		bool enabledBuffering = quality >= minQualityIndex;
		renderCamera.gameObject.SetActive(enabledBuffering);
		sampleCamera.gameObject.SetActive(enabledBuffering);
	}
	
	void CheckRenderTexture() {
		int ds = 1 << downsampling;
		int width = Screen.width / ds;
		int height = Screen.height / ds;
		// IsCreated becomes false when the texture's contents are lost, so that case also rebuilds
		// it.
		if (renderTex == null ||
		    renderTex.width != width ||
		    renderTex.height != height ||
		    !renderTex.IsCreated()) {
			Debug.Log("Creating RenderTexture of size " + width + " x " + height);
			SetupRenderTexture(width, height);
		}
	}
	
	void SetupRenderTexture(int width, int height) {
		if (width <= 0 || height <= 0) {
			throw new UnityException(
				"Width (" + width + ") and height (" +
				height + ") must be greater than zero");
		}

		// The previous texture is destroyed before it is replaced, so only one is held at a time.
		if (renderTex != null) {
			Destroy(renderTex);
		}
		renderTex = new RenderTexture(width, height, depth, format);
		renderTex.Create();

		renderCamera.targetTexture = renderTex;
		sampleRenderer.material.mainTexture = renderTex;
		
		// Apply rendered texture to the sample plane
		float aspect = renderCamera.aspect;
		float scale = renderCamera.orthographicSize;
		// Scales the sample plane to the camera's aspect times its orthographic size.
		sampleRenderer.transform.localScale =
			new Vector3(aspect, 1, 1) * scale;
	}
}
