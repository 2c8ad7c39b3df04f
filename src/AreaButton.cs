/*
 * Drives one clickable area marker on a travel map. Initialize stores the area id and wires up
 * pointer and selection events. The Set family then refreshes the marker from the current
 * PlaySession and GameSession data: each call rebuilds the tooltip text and the resource and
 * generic icons, and shows or hides the reachable marker. Hover and selection handlers show the
 * tooltip, either following the mouse or at its saved position, and open the shared killer info
 * panel when persistent data holds a nemesis for the area. The two visibility flags are read only
 * while tooltip text is built, so they take effect on the next Set call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AreaButton : MonoBehaviour
{
    public TravelNode enterNode;
    public TravelNode exitNode;
    public UILine enterLine;
    public UILine exitLine;
    public AreaButton[] destinations;

    [Header("Components")]
    public Button button;
    public NemesisIcon nemesisIcon;
    public GameObject corpseRoot;
    public Image resourceIcon;
    public Image[] genericIcons;
    public Image nodeIcon;
    public GameObject reachableRoot;

    public GridPoint gridPoint;
    /// <summary>
    /// Assigned in Initialize, and every lookup in this class keys on it, so it must be set before
    /// any Set, UpdateNemesis or tooltip handler runs.
    /// </summary>
    private int areaId;

    [Header("Animation")]
    public Animator[] animators;
    public bool canBeEntered = true;
    public bool canBeExited = true;

    [Header("Tooltip")]
    public Text headerText;
    public Text tooltipText;
    public string containsPrefix;
    public string containsSuffix;
    public TooltipUI tooltip;
    /// <summary>
    /// Name of the animator bool parameter that OnTravellingTo raises and every Set call clears.
    /// </summary>
    public string animatorTravellingToBool = "DestinationSelected";
    
    /// <summary>
    /// World position of the tooltip, captured in Initialize before reparenting; it puts the
    /// tooltip back whenever it is not following the mouse.
    /// </summary>
    private Vector3 tooltipPosition;
    /// <summary>
    /// These two flags decide whether resource and generic hints appear in the tooltip's contents
    /// list, while the setters toggle the icons themselves directly.
    /// </summary>
    private bool resourceTypeVisible;
    private bool genericTypesVisible;
    /// <summary>
    /// Guards RegisterUiEvents so repeated Initialize calls do not add duplicate trigger entries,
    /// which would fire each handler more than once per event.
    /// </summary>
    private bool uiEventsRegistered;

    public void Initialize(int areaId, Transform tooltipAnchor)
    {
        this.areaId = areaId;
        // The position is read first and the reparent keeps world position, so the tooltip stays
        // where it was placed while now living under the anchor.
        tooltipPosition = tooltip.transform.position;
        tooltip.transform.SetParent(tooltipAnchor, true);
        RegisterUiEvents();

        foreach (Animator animator in animators)
        {
            // Rebind resets each animator to its default state, which clears a travelling flag
            // left from an earlier showing.
            animator.Rebind();
        }
    }

    private void RegisterUiEvents()
    {
        // The trigger is looked up and added on the button's object, and its entries are added
        // once, however often the map shows the button again.
        if (uiEventsRegistered) return;
        uiEventsRegistered = true;
        EventTrigger eventTrigger = button.GetComponent<EventTrigger>();
        if (eventTrigger == null) eventTrigger = button.gameObject.AddComponent<EventTrigger>();

        // Four entries are registered: pointer enter and exit for hover, select and deselect for
        // keyboard or controller focus.
        EventTrigger.Entry pointerEnterEntry = new EventTrigger.Entry();
        pointerEnterEntry.eventID = EventTriggerType.PointerEnter;
        pointerEnterEntry.callback.AddListener(OnPointerEnter);
        eventTrigger.triggers.Add(pointerEnterEntry);

        EventTrigger.Entry pointerExitEntry = new EventTrigger.Entry();
        pointerExitEntry.eventID = EventTriggerType.PointerExit;
        pointerExitEntry.callback.AddListener(OnPointerExit);
        eventTrigger.triggers.Add(pointerExitEntry);

        EventTrigger.Entry deselectEntry = new EventTrigger.Entry();
        deselectEntry.eventID = EventTriggerType.Deselect;
        deselectEntry.callback.AddListener(OnDeselected);
        eventTrigger.triggers.Add(deselectEntry);

        EventTrigger.Entry selectEntry = new EventTrigger.Entry();
        selectEntry.eventID = EventTriggerType.Select;
        selectEntry.callback.AddListener(OnSelected);
        eventTrigger.triggers.Add(selectEntry);
    }

    private void OnPointerEnter(BaseEventData eventData)
    {
        SetTooltip(true, true);
        UpdateKillerInfo(true);
    }

    private void OnPointerExit(BaseEventData eventData)
    {
        SetTooltip(false, false);
        UpdateKillerInfo(false);
    }

    private void OnSelected(BaseEventData eventData)
    {
        // Shown only when hidden, so a tooltip already opened by the pointer stays attached to the
        // mouse instead of snapping back to the saved position.
        if (!tooltip.gameObject.activeSelf)
        {
            SetTooltip(true, false);
        }

        UpdateKillerInfo(true);
    }

    private void OnDeselected(BaseEventData eventData)
    {
        SetTooltip(false, false);
        UpdateKillerInfo(false);
    }

    /// <summary>
    /// With mouse true the tooltip follows the pointer; with mouse false it is pinned at the
    /// position saved in Initialize, even when hiding, so the next non-mouse show starts there.
    /// </summary>
    private void SetTooltip(bool active, bool mouse)
    {
        tooltip.gameObject.SetActive(active);
        tooltip.attachedToMouse = mouse;

        if (!mouse)
        {
            tooltip.transform.position = tooltipPosition;
        }
    }

    /// <summary>
    /// The killer info panel is shared, so the button hovered or selected most recently decides
    /// whether it shows; it hides when allow is false or the area has no nemesis.
    /// </summary>
    private void UpdateKillerInfo(bool allow)
    {
        Persistency persistency = GameSession.current.persistency;

        EvolvedEvent evolvedEvent = persistency.GetNemesis(areaId);
        if (!allow || evolvedEvent == null)
        {
            IngameUI.current.killerInfoUi.HideUI();
        }
        else
        {
            CharacterProfile profile = evolvedEvent.mutantInfo;
            IngameUI.current.killerInfoUi.ShowUI();
            IngameUI.current.InitializeKillerInfo(profile, evolvedEvent, false);
            IngameUI.current.killerInfoUi.SetRenderLines(false);
        }
    }

    /// <summary>
    /// Projects the marker's world position through the canvas camera, giving pixel coordinates
    /// with z as the distance from the camera.
    /// </summary>
    public Vector3 ScreenPosition()
    {
        Camera canvasCamera = IngameUI.current.canvas.worldCamera;
        return canvasCamera.WorldToScreenPoint(transform.position);
    }

    /// <summary>
    /// Same nemesis test as the killer panel, applied to this button's own icon.
    /// </summary>
    public void UpdateNemesis(bool allow)
    {
        Persistency persistency = GameSession.current.persistency;

        EvolvedEvent evolvedEvent = persistency.GetNemesis(areaId);
        if (!allow || evolvedEvent == null)
        {
            nemesisIcon.HideUI();
        }
        else
        {
            nemesisIcon.ShowUI();
            nemesisIcon.SetupIcons(evolvedEvent);
        }
    }

    /// <summary>
    /// Raises the travel animation on every animator; the next Set call lowers it again.
    /// </summary>
    public void OnTravellingTo()
    {
        foreach (var animator in animators)
        {
            animator.SetBool(animatorTravellingToBool, true);
        }
    }

    public void UpdateUI()
    {
        SetTooltip(false, false);
    }

    public int GetAreaId()
    {
        return areaId;
    }

    /// <summary>
    /// True when the area id appears anywhere in the route, found by a linear search of the list.
    /// </summary>
    public bool IsOnRoute(List<int> route)
    {
        return route.Contains(areaId);
    }

    /// <summary>
    /// The states differ only in the tooltip header and the active flag; only SetReachable passes
    /// true, which shows reachableRoot.
    /// </summary>
    public void SetDied(bool onPath)
    {
        Set(false, "You died here.", onPath);
    }

    public void SetVisited(bool onPath)
    {
        Set(false, "Visited.", onPath);
    }

    public void SetUnvisited(bool onPath)
    {
        Set(false, "Unvisited.", onPath);
    }

    public void SetCurrent(bool onPath)
    {
        Set(false, "You are here.", onPath);
    }

    public void SetOutOfReach(bool onPath)
    {
        Set(false, "Unreachable.", onPath);
    }

    public void SetReachable(bool onPath)
    {
        Set(true, "Click to travel.", onPath);
    }

    /// <summary>
    /// The flag is read by CreateTooltipText, so the tooltip list changes only at the next Set
    /// call.
    /// </summary>
    public void SetResourcesVisible(bool visible)
    {
        resourceTypeVisible = visible;
        resourceIcon.gameObject.SetActive(visible);
    }

    public void SetGenericTypesVisible(bool visible)
    {
        genericTypesVisible = visible;

        foreach (var icon in genericIcons)
        {
            icon.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// active shows or hides reachableRoot; onPath picks the default icons when true and the
    /// disabled icons when false.
    /// </summary>
    public void Set(bool active, string header, bool onPath)
    {
        foreach (var animator in animators)
        {
            animator.SetBool(animatorTravellingToBool, false);
        }

        var play = PlaySession.current;
        var settings = GameSession.current.settings;
        AreaInfo areaInfo = play.GetAreaInfo(areaId);

        ResourceType resourceType = play.GetAreaResource(areaId);
        PlaySession.GenericType[] genericTypes = play.GetAreaGenericTypes(areaId);
        // The tooltip is rebuilt from scratch on each call, so the header, hint and contents
        // always match the latest area data.
        tooltipText.text = CreateTooltipText(header, areaInfo, resourceType, genericTypes);

        GameSettings.ResourceTypeInfo resourceInfo = settings.FindResourceTypeInfo(resourceType);
        resourceIcon.sprite = onPath ? resourceInfo.iconDefault : resourceInfo.iconDisabled;
        // An image with no sprite is disabled rather than drawn blank.
        resourceIcon.enabled = (resourceIcon.sprite != null);

        // Slots are filled by index: slot i shows the area's i-th generic type, and a None slot is
        // cleared and hidden. For example, an area with one generic type and three icons shows
        // only the first.
        for (int i = 0; i < genericIcons.Length; i++)
        {
            PlaySession.GenericType genericType = play.GetAreaGenericType(areaId, i);
            if (genericType == PlaySession.GenericType.None)
            {
                genericIcons[i].sprite = null;
                genericIcons[i].enabled = false;
            }
            else
            {
                GameSettings.GenericTypeInfo genericInfo = settings.FindGenericTypeInfo(genericType);
                genericIcons[i].sprite = onPath ? genericInfo.iconDefault : genericInfo.iconDisabled;
                genericIcons[i].enabled = (genericIcons[i].sprite != null);
            }
        }

        reachableRoot.SetActive(active);
    }

    /// <summary>
    /// Builds rich text: the italic header, an italic hint when the area has one, then the visible
    /// hints joined as a list between containsPrefix and containsSuffix.
    /// </summary>
    private string CreateTooltipText(string header, AreaInfo areaInfo, ResourceType resourceType, IEnumerable<PlaySession.GenericType> genericTypes)
    {
        string result = "<i>" + header + "</i>";

        if (!string.IsNullOrEmpty(areaInfo.hint))
        {
            result += "\n\n<i>" + areaInfo.hint + "</i>";
        }
        var containedTypes = new List<string>();
        AppendContentResource(resourceType, containedTypes);
        AppendContentGeneric(genericTypes, containedTypes);

        // Joining trace: for A, B and C the first goes in as is, the loop adds ", B" and the last
        // is added with " and ", giving "A, B and C"; two give "A and B" and one gives just "A".
        if (containedTypes.Count > 0)
        {
            result += "\n\n" + containsPrefix;
            result += containedTypes[0];
            for (int i = 1; i < containedTypes.Count - 1; i++)
            {
                result += ", " + containedTypes[i];
            }
            if (containedTypes.Count > 1)
            {
                result += " and " + containedTypes[containedTypes.Count - 1];
            }
            result += containsSuffix;
        }

        return result;
    }

    private string DescribeCorpse()
    {
        GameSession session = GameSession.current;
        Persistency persistency = session.persistency;

        bool hasEvent = persistency.HasCorpseEvent(areaId);
        if (!hasEvent)
        {
            return string.Empty;
        }
        else
        {
            return "\n<i>- Recent death in vicinity.</i>";
        }
    }

    private string DescribeKiller()
    {
        GameSession session = GameSession.current;
        Persistency persistency = session.persistency;

        bool hasEvent = persistency.HasNemesis(areaId);
        if (!hasEvent)
        {
            return string.Empty;
        }
        else
        {
            EvolvedEvent nemesis = persistency.GetNemesis(areaId);
            var item1 = nemesis.heldItem1;
            var item2 = nemesis.heldItem2;

            string itemDescription = string.Empty;

            bool hasItems = false;
            if (!hasItems)
            {
                itemDescription += "\n<i>- Known killer in vicinity.</i>";
            }
            else
            {
                itemDescription += "\n<i>- Known killer in vicinity armed with: </i>";
                if (item1 != null)
                {
                    itemDescription += "<i>" + GetRichItemName(item1) + "</i>";
                }
                if (nemesis.heldItem1 != null && nemesis.heldItem2 != null)
                {
                    itemDescription += " & ";
                }
                if (item2 != null)
                {
                    itemDescription += "<i>" + GetRichItemName(item2) + "</i>";
                }
                itemDescription += ".";
            }

            return itemDescription;
        }
    }

    /// <summary>
    /// Adds the resource type's area hint only when resources are visible and the hint is
    /// non-empty.
    /// </summary>
    private void AppendContentResource(ResourceType resourceType, List<string> descriptions)
    {
        if (!resourceTypeVisible)
        {
            return;
        }

        GameSettings settings = GameSession.current.settings;
        var resourceInfo = settings.FindResourceTypeInfo(resourceType);

        if (!string.IsNullOrEmpty(resourceInfo.areaHint))
        {
            descriptions.Add(resourceInfo.areaHint);
        }
    }

    private void AppendContentGeneric(IEnumerable<PlaySession.GenericType> genericTypes, List<string> descriptions)
    {
        if (!genericTypesVisible)
        {
            return;
        }

        GameSettings settings = GameSession.current.settings;

        // None entries and empty hints are skipped, so the list follows the area's generic types
        // in order, with those gaps removed.
        foreach (var genericType in genericTypes)
        {
            if (genericType == PlaySession.GenericType.None)
            {
                continue;
            }

            var genericInfo = settings.FindGenericTypeInfo(genericType);

            if (!string.IsNullOrEmpty(genericInfo.areaHint))
            {
                descriptions.Add(genericInfo.areaHint);
            }
        }
    }

    /// <summary>
    /// Wraps the item's short name in a rich-text color tag: the color of its resource type, or for
    /// rusty items the rusty color, with the rusty prefix added to the name.
    /// </summary>
    private string GetRichItemName(Item item)
    {
        GameSettings settings = GameSession.current.settings;

        ResourceType resourceType = item.pickupPrefab.resourceType;
        Color color = settings.FindResourceTypeInfo(resourceType).color;
        string name = item.shortName;
        if (item.rusty)
        {
            color = settings.rustyColor;
            name = settings.rustyPrefix + name;
        }
        // ToHtmlStringRGBA yields eight hex digits without a leading hash, which is why the tag
        // adds one.
        string htmlColor = ColorUtility.ToHtmlStringRGBA(color);

        return "<color=#" + htmlColor + ">" + name + "</color>";
    }

    /// <summary>
    /// True if any evolved event in this area was recorded under the current session index; it
    /// scans all evolved events on each call.
    /// </summary>
    public bool HasNewNemesis()
    {
        int sessionIndex = PlaySession.current.GetSessionIndex();
        Persistency persistency = GameSession.current.persistency;
        foreach (EvolvedEvent evolvedEvent in persistency.IterateEvents<EvolvedEvent>())
        {
            if (evolvedEvent.areaId == areaId && evolvedEvent.sessionIndex == sessionIndex)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Mirror of HasNewNemesis for events from any other session; both can be true for the same
    /// area.
    /// </summary>
    public bool HasOldNemesis()
    {
        int sessionIndex = PlaySession.current.GetSessionIndex();
        Persistency persistency = GameSession.current.persistency;
        foreach (EvolvedEvent evolvedEvent in persistency.IterateEvents<EvolvedEvent>())
        {
            if (evolvedEvent.areaId == areaId && evolvedEvent.sessionIndex != sessionIndex)
            {
                return true;
            }
        }
        return false;
    }
}
