/*
 * Declares a dialog holding a header, a description and a text input field.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputDialog : DialogUI
{
	public Text headerLabel;
	public Text inputDescription;
	public InputField inputField;
}
