using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A straight UI line: an image stretched and turned to run between two points, either the
/// positions of from and to (followed every frame) or the points given to Render.
/// </summary>
public class UILine : MonoBehaviour
{
	public Image image;
	public Transform from;
	public Transform to;
	public float thickness = 2f;

	protected void LateUpdate()
	{
		if (from != null && to != null)
		{
			Render(from.position, to.position);
		}
	}

	public void Render(Vector3 start, Vector3 end)
	{
		RectTransform rect = image.rectTransform;
		Vector3 delta = end - start;
		// The image's local x runs along the line, so scale and parent rotation carry over.
		rect.position = (start + end) * 0.5f;
		rect.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
		Vector3 scale = rect.lossyScale;
		float length = new Vector2(delta.x, delta.y).magnitude / (scale.x != 0f ? scale.x : 1f);
		rect.sizeDelta = new Vector2(length, thickness);
	}
}
