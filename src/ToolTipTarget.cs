/*
 * Shows a tooltip while this object is hovered or selected. Start records the tooltip's placed
 * position, reparents it under an anchor and hides it. It then adds pointer and selection
 * listeners to an EventTrigger, creating one if needed. On hover the tooltip follows the mouse; on
 * selection it sits at a reference transform or at the recorded position.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ToolTipTarget : MonoBehaviour
{
    [Header("Tooltip")]
    public TooltipUI tooltipUI;
    private Vector3 tooltipPosition;
    public Transform tooltipAnchor;
    public Transform tooltipPositionReference;

    private void Start()
    {
        // Recorded before reparenting. Passing true to SetParent keeps the world position, so this
        // value still matches where the tooltip sits.
        this.tooltipPosition = this.tooltipUI.transform.position;

        this.tooltipUI.transform.SetParent(this.tooltipAnchor, true);

        SetTooltip(false, false);

        RegisterUiEvents();
    }

    private void RegisterUiEvents()
    {
        EventTrigger eventTrigger = GetComponent<EventTrigger>();

        if (eventTrigger == null)
        {
            eventTrigger = gameObject.AddComponent<EventTrigger>();
        }

        // The entries are appended, so listeners already on an existing EventTrigger are kept.
        var pointerEnter = new EventTrigger.Entry();
        pointerEnter.eventID = EventTriggerType.PointerEnter;
        pointerEnter.callback.AddListener(OnPointerEnter);
        eventTrigger.triggers.Add(pointerEnter);

        var pointerExit = new EventTrigger.Entry();
        pointerExit.eventID = EventTriggerType.PointerExit;
        pointerExit.callback.AddListener(OnPointerExit);
        eventTrigger.triggers.Add(pointerExit);

        var deselect = new EventTrigger.Entry();
        deselect.eventID = EventTriggerType.Deselect;
        deselect.callback.AddListener(OnDeselected);
        eventTrigger.triggers.Add(deselect);

        var select = new EventTrigger.Entry();
        select.eventID = EventTriggerType.Select;
        select.callback.AddListener(OnSelected);
        eventTrigger.triggers.Add(select);
    }

    private void OnPointerEnter(BaseEventData eventData)
    {
        SetTooltip(true, true);
    }

    private void OnPointerExit(BaseEventData eventData)
    {
        SetTooltip(false, false);
    }

    private void OnSelected(BaseEventData eventData)
    {
        // Don't override the current state if a target is already active.
        if (this.tooltipUI.gameObject.activeSelf)
        {
            return;
        }

        // On selection the tooltip goes to a fixed point instead of following the mouse.
        SetTooltip(true, false);
    }

    private void OnDeselected(BaseEventData eventData)
    {
        SetTooltip(false, false);
    }

    private void SetTooltip(bool active, bool mouse)
    {
        this.tooltipUI.gameObject.SetActive(active);
        this.tooltipUI.attachedToMouse = mouse;

        // Every call with mouse false, including a hide, moves the tooltip back to its fixed
        // point, so a hidden tooltip reopens there.
        if (!mouse)
        {
            // If the reference point is null, don't do this call (it sets the position to X:0 Y:0 Z:0)
            if (this.tooltipPositionReference != null)
            {
                this.tooltipUI.transform.position = this.tooltipPositionReference.position;
            }
            else
            {
                this.tooltipUI.transform.position = this.tooltipPosition;
            }
        }
    }
}
