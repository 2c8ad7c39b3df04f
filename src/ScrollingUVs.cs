/*
 * Scrolls one material's texture offset by uvAnimationRate per second. The offset keeps growing
 * while the renderer is disabled, so the texture jumps ahead when it is shown again.
 */
using UnityEngine;

public class ScrollingUVs : MonoBehaviour {
	public int materialIndex = 0;
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
	public string textureName = "_MainTex";
	Vector2 uvOffset = Vector2.zero;
	
	void LateUpdate() {
		uvOffset += (uvAnimationRate * Time.deltaTime);
		if (GetComponent<Renderer>().enabled)
		{
			GetComponent<Renderer>().materials[ materialIndex ].SetTextureOffset( textureName, uvOffset);	
		}
	}
}
