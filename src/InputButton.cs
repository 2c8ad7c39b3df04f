/*
 * Lets the player rebind one input by clicking a button. The click asks the controls dialog to
 * start editing. Update then waits until submit and the left mouse button are released, reads keys
 * and axes, and on the first usable axis stores it in the input setup and asks the dialog to stop
 * editing. Each frame it also checks the binding for overlaps and shows a warning tooltip, driven
 * by pointer and selection events registered in Awake.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public partial class InputButton : MonoBehaviour
{
	public ControlsDialog controllerDialog;
	public InputType inputType;
	InputSetup inputSetup { get{ return GameSession.current.inputSetup; } }

	public Button button;
	public Text label;
	public int inputIndex;
	/// <summary>
	/// An axis counts as pressed when its absolute value exceeds this.
	/// </summary>
	public float axisThreshold = 0.5f;
	public string submitInput = "Submit";

	bool editing;

	public List<KeyCode> ignoredKeyCodes;
	public string[] axisNames;
	/// <summary>
	/// Axes already past the threshold when editing starts; they are skipped so a held stick is not
	/// taken as the new binding.
	/// </summary>
	List<string> ignoredAxisNames;
	/// <summary>
	/// Set by StartEditing so the press that started editing is not read as the new binding.
	/// </summary>
	bool waitingForSubmitRelease;

	public TooltipUI inputOverlapWarningPrefab;
	TooltipUI inputOverlapWarning;
	bool tooltipActive;
	bool tooltipMouse;

	protected void Awake()
	{
		button.onClick.AddListener (OnButtonClicked);

		// Parenting to the button with worldPositionStays false places the instance relative to
		// the button; reparenting to the tooltip anchor with true keeps that world position.
		inputOverlapWarning = Instantiate (inputOverlapWarningPrefab);
		inputOverlapWarning.transform.SetParent (button.transform, false);
		inputOverlapWarning.transform.SetParent (controllerDialog.tooltipAnchor, true);
		inputOverlapWarning.gameObject.SetActive (false);

		RegisterUiEvents ();
	}

	void RegisterUiEvents()
	{
		var eventTrigger = GetComponent<EventTrigger> ();
		if (eventTrigger == null) {
			// If this object has no EventTrigger, one is added to the button's object and the
			// entries go there.
			eventTrigger = button.gameObject.AddComponent<EventTrigger> ();
		}

		var entryPointerEnter = new EventTrigger.Entry ();
		entryPointerEnter.eventID = EventTriggerType.PointerEnter;
		entryPointerEnter.callback.AddListener(OnPointerEnter);
		eventTrigger.triggers.Add (entryPointerEnter);

		var entryPointerExit = new EventTrigger.Entry ();
		entryPointerExit.eventID = EventTriggerType.PointerExit;
		entryPointerExit.callback.AddListener(OnPointerExit);
		eventTrigger.triggers.Add (entryPointerExit);

		var entryDeselect = new EventTrigger.Entry ();
		entryDeselect.eventID = EventTriggerType.Deselect;
		entryDeselect.callback.AddListener(OnDeselected);
		eventTrigger.triggers.Add (entryDeselect);

		var entrySelect = new EventTrigger.Entry ();
		entrySelect.eventID = EventTriggerType.Select;
		entrySelect.callback.AddListener(OnSelected);
		eventTrigger.triggers.Add (entrySelect);
	}

	void OnPointerEnter(BaseEventData eventData)
	{
		SetTooltip (true, true);
	}

	void OnPointerExit(BaseEventData eventData)
	{
		SetTooltip (false, false);
	}

	/// <summary>
	/// Selection shows the tooltip only when it is not already active, so a pointer-shown tooltip
	/// keeps its mouse flag.
	/// </summary>
	void OnSelected(BaseEventData eventData)
	{
		if (!tooltipActive) {
			SetTooltip (true, false);
		}
	}

	void OnDeselected(BaseEventData eventData)
	{
		SetTooltip (false, false);
	}

	protected void Update()
	{
		if (waitingForSubmitRelease) {
			if (!Input.GetButton (submitInput) && !Input.GetKey(KeyCode.Mouse0)) {
				waitingForSubmitRelease = false;
			}
		} else {
			if (editing) {
				CheckKeycodeInput ();
			}
			// Checks editing again so axes are not read once editing has ended.
			if (editing) {
				CheckAxisInput ();
			}
		}

		UpdateOverlapState ();
	}

	protected void UpdateOverlapState()
	{
		bool warn = HasInputOverlap ();

		var animator = GetComponent<Animator> (); 
		if (animator != null && animator.isActiveAndEnabled) {
			// warning behaviour
			animator.SetBool ("Warning", warn);
		}

		UpdateOverlapWarning (warn);
	}

	void CheckAxisInput()
	{
		foreach (string axis in axisNames) {
			float val = Input.GetAxis (axis);
			if (ignoredAxisNames.Contains (axis)) {
				Debug.Log ("Ignore " + axis + " with value " + val);
				continue;
			}

			if (IsAxisInUse(axis)) {
				// Only the sign is stored, so the binding is a direction: -0.8 stores -1 and 0.7
				// stores 1.
				float axisSign = Mathf.Sign (val);
				inputSetup.SetInputAxis (inputType, axis, axisSign, inputIndex);
				controllerDialog.StopEditing (this);
				controllerDialog.PlayClickSound ();
				break;
			}
		}
	}

	bool IsAxisInUse(string axisName)
	{
		float val = Input.GetAxis (axisName);
		return IsAxisInUse (val);
	}

	bool IsAxisInUse(float value)
	{
		return Mathf.Abs (value) > axisThreshold;
	}
		
	public void StopEditing()
	{
		editing = false;
		UpdateUI ();
	}

	public void StartEditing()
	{
		editing = true;
		waitingForSubmitRelease = true;

		ignoredAxisNames = new List<string> ();
		foreach (string axis in axisNames) {
			if (IsAxisInUse (axis)) {
				ignoredAxisNames.Add (axis);
			}
		}

		UpdateUI ();
	}

	public void OnButtonClicked()
	{
		controllerDialog.PlayClickSound ();
		controllerDialog.StartEditing (this);
	}

	void SetTooltip(bool active, bool mouse)
	{
		tooltipActive = active;
		tooltipMouse = mouse;
	}

	void UpdateOverlapWarning(bool warn)
	{
		// Shows the warning only while hovered or selected and overlapping. When not attached to
		// the mouse, it sits at the button's bottom-right world corner plus the prefab's anchored
		// offset in button space.
		bool show = tooltipActive && warn;
		inputOverlapWarning.gameObject.SetActive (show);
		inputOverlapWarning.attachedToMouse = tooltipMouse;

		if (!tooltipMouse) {
			Vector3[] corners = new Vector3[4];
			button.GetComponent<RectTransform> ().GetWorldCorners (corners);

			// attach as child to button
			var tooltipRect = inputOverlapWarningPrefab.GetComponent<RectTransform> ();
			inputOverlapWarning.transform.position = corners [3] + button.transform.TransformVector (tooltipRect.anchoredPosition);
		}
	}

	bool HasInputOverlap()
	{
		return inputSetup.HasOverlappingAssignment (inputType, inputIndex);
	}

	public void ResetInput()
	{
		inputSetup.ResetInput (inputType, inputIndex);
		UpdateUI ();
	}

	public void UpdateUI()
	{
		label.text = editing ? "Press A Button" : GetInputValueName ();
	}

	public string GetInputValueName()
	{
		return inputSetup.GetInputName (inputType, inputIndex);
	}
}
