/*
 * Plays a movie texture in a raw image, with its audio on the attached AudioSource, and opens the
 * objectives dialog when returned from.
 */
using UnityEngine;
using UnityEngine.UI;

public class MovieDialogUI : DialogUI
{
	public MovieTexture movie;
	public RawImage image;

	public override void ShowUI ()
	{
		base.ShowUI ();
		
		// Logs an error if the image or audio source already holds a different texture or clip,
		// then assigns the movie's anyway.
		if (image.texture != null && image.texture != movie) {
			Debug.LogError ("Unmatching texture!", this);
		}
		
		if (GetComponent<AudioSource> ().clip != null && GetComponent<AudioSource> ().clip != movie.audioClip) {
			Debug.LogError ("Unmatching audio clip!", this);
		}
		
		image.texture = movie;
		GetComponent<AudioSource> ().clip = movie.audioClip;
		
		movie.Play ();
		GetComponent<AudioSource> ().Play ();
	}

	public override void Return ()
	{
		base.Return ();
		IngameUI.current.dialogs.objectivesDialog.OpenDialog ();
	}
}
