/*
 * Shows the world map for picking the next area. UpdateUI marks each area button as current,
 * reachable by a path from the current area, or out of reach. AreaClicked starts travel only to a
 * different area that has a path. When travel finishes, the reached-area achievement hook runs,
 * the dialog closes and the session moves to the new area.
 */
using System.Collections.Generic;
using UnityEngine;

public class TravelDialogUI : DialogUI
{
    public InfoPanelUI outOfReachPanel;
    public InfoPanelUI youAreHerePanel;
    public Transform mapAnchor;
    public WorldMap map;

    public void UpdateUI()
    {
        AreaButton currentButton = this.map.GetCurrentButton();

        List<int> areaRoute = PlaySession.current.GetAreaRoute();

        this.map.UpdateConnections(areaRoute, currentButton);

        foreach (AreaButton button in this.map.buttons)
        {
            button.SetResourcesVisible(true);
            button.button.interactable = true;
            button.UpdateNemesis(true);
            button.UpdateUI();

            // An area counts as reachable if the map still treats it as alive or if it lies on the
            // travelled route.
            bool reachable = this.map.IsAreaAlive(button) || button.IsOnRoute(areaRoute);

            if (button == currentButton)
            {
                button.SetGenericTypesVisible(false);
                button.SetCurrent(reachable);
                this.map.MoveUserIcon(button.transform.position);
            }
            else if (this.map.HasPath(currentButton, button))
            {
                button.SetGenericTypesVisible(true);
                button.SetReachable(reachable);
            }
            else
            {
                button.SetGenericTypesVisible(false);
                button.SetOutOfReach(reachable);
            }
        }
    }

    protected override void TrySelectDefaultButton()
    {
        // Gives the current area's button first focus, or the dialog's default button if there is
        // no current area.
        if (UnityEngine.EventSystems.EventSystem.current == null)
        {
            return;
        }

        AreaButton currentButton = map.GetCurrentButton();
        if (currentButton != null)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(currentButton.gameObject);
        }
        else if (defaultButton != null)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(defaultButton.gameObject);
        }
    }

    public override void ShowUI()
    {
        // The map is shown under this dialog's anchor with AreaClicked as its click handler.
        map.ShowUI(AreaClicked, mapAnchor);

        base.ShowUI();

        UpdateUI();
    }

    public override void HideUI()
    {
        base.HideUI();

        map.HideUI();
    }

    public void AreaClicked(AreaButton button)
    {
        AreaButton currentButton = this.map.GetCurrentButton();

        Debug.Log("Area clicked: " + button, this);

        // Clicking the current area, or an area with no path, only plays the click sound. Travel
        // finishes later through CompleteTravel.
        if (currentButton != button && this.map.HasPath(currentButton, button))
        {
            map.TravelToArea(currentButton, button, CompleteTravel);
        }

        PlayClickSound();
    }

    private void CompleteTravel(int areaId)
    {
        GameSession.current.achievements.OnReachedArea(areaId);

        // The dialog closes before the session travels to the area id passed back by the map.
        CloseDialog();
        PlaySession.current.TravelToArea(areaId);
    }
}
