/*
 * Fades an image between a colour and a transparent copy of it, timed with unscaled real time so
 * fades run while game time is scaled. Fadeout goes from clear to the given colour and stores that
 * colour. Fadein later fades from the stored colour back to clear.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FadeOverlay : MonoBehaviour 
{
	public delegate void Completed();

	public Color previousColor;
	public Image image; 

	public void SetColor(Color color)
	{
		image.color = color;
		previousColor = color;
	}

	public void Fadeout(Color to, float duration, Completed onCompletion)
	{
		previousColor = to;
		var from = new Color(to.r, to.g, to.b, 0f);
		StartCoroutine(FadeoutDelayed(from, to, duration, onCompletion));
	}

	public void Fadein(float duration, Completed onCompletion)
	{
		var tint = previousColor;
		var clear = new Color(tint.r, tint.g, tint.b, 0f);
		StartCoroutine(FadeoutDelayed(tint, clear, duration, onCompletion));
	}

	public IEnumerator FadeoutDelayed(Color from, Color to, float duration, Completed onCompletion)
	{
		float startTime = Time.realtimeSinceStartup;

		while (true)
		{
			float elapsed = Time.realtimeSinceStartup - startTime;
			float ratio = elapsed / duration;
			float alpha = Mathf.Clamp01(ratio);
			image.color = Color.Lerp(from, to, alpha);
			
			// Each loop paints one frame, and the last one is painted fully before the loop
			// breaks. The callback is then invoked unchecked, so it must not be null.
			if(elapsed > duration) break;
			yield return null;
		}

		onCompletion();
	}
}
