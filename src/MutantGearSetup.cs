using UnityEngine;

/// <summary>
/// Fixed gear for a mutant, set on the prefab or added by AIPlayer.BecomeNemesis; when present at
/// Start it replaces the gear rolled by difficulty.
/// </summary>
public class MutantGearSetup : MonoBehaviour
{
	public HeldItem primaryItem;
	public HeldItem secondaryItem;
	public ArmorItem armor;
	public AIBehaviour.ItemAction initialItemAction;
	public PlayerAttachment[] attachments;

	public MutantGear AsMutantGear()
	{
		return new MutantGear(primaryItem, secondaryItem, armor, initialItemAction, attachments);
	}
}
