/*
 * Keeps the five emoticon objects in one array built in Awake, so they can be hidden together or
 * shown one at a time. The alarming effect pool is not part of that set.
 */
using UnityEngine;

public class Emoticons : MonoBehaviour
{
	public GameObject emoticonAttention;
	public GameObject emoticonThinking;
	public GameObject emoticonConfused;
	public GameObject emoticonAiming;
	public GameObject emoticonStunned;

	public EffectPool emoticonAlarming;

	private GameObject[] allEmoticons;

	private void Awake ()
	{
		allEmoticons = new GameObject[] { emoticonAiming, emoticonAttention, emoticonConfused, emoticonThinking, emoticonStunned };
	}

	public GameObject[] GetAllEmoticons ()
	{
		return allEmoticons;
	}

	public void DisableAllEmoticons ()
	{
		foreach (GameObject go in GetAllEmoticons ())
			go.SetActive (false);
	}

	/// <summary>
	/// Passing null or an object outside the array hides every emoticon.
	/// </summary>
	public void EnableSingleEmoticons (GameObject enabled)
	{
		foreach (GameObject go in GetAllEmoticons ())
			go.SetActive (go == enabled);
	}
}
