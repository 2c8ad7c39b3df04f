using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A nemesis on the world map: its portrait and the icons of the items it took from its victim.
/// </summary>
public class NemesisIcon : MonoBehaviour
{
    public PortraitRenderer portrait;

    /// <summary>
    /// The two held items, then the armor.
    /// </summary>
    public Image[] itemIcons;

    public void ShowUI()
    {
        gameObject.SetActive(true);
    }

    public void HideUI()
    {
        gameObject.SetActive(false);
    }

    public void SetupIcons(EvolvedEvent evolvedEvent)
    {
        portrait.SetCharacterPortrait(evolvedEvent.mutantInfo, true);
        SetItemIcon(itemIcons[0], evolvedEvent.heldItem1);
        SetItemIcon(itemIcons[1], evolvedEvent.heldItem2);
        SetItemIcon(itemIcons[2], evolvedEvent.armorItem);
    }

    private void SetItemIcon(Image icon, Item item)
    {
        Sprite sprite = item != null ? item.GetIcon() : null;
        icon.sprite = sprite;
        icon.gameObject.SetActive(sprite != null);
    }
}
