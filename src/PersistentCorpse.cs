/*
 * Holds a UI Text reference that is set in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class PersistentCorpse : MonoBehaviour
{
	public Text nameText;
}
