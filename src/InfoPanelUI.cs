/*
 * Panel that hides itself on Awake, appears through ShowUI and hides again when OK is clicked.
 */
using UnityEngine;

public class InfoPanelUI : MonoBehaviour 
{
    public void Awake()
    {
        gameObject.SetActive(false);
    }

    #region BUTTONS
    public void OkClicked()
    {
        gameObject.SetActive(false);
    }
    #endregion

    public void ShowUI()
    {
        gameObject.SetActive(true);
    }
}
