/// <summary>
/// What a mutant carries into a fight: the held items for each hand, its armor, the item action it
/// opens with and its attachments. Held and armor items are prefabs, instantiated when equipped.
/// </summary>
public class MutantGear
{
	public readonly HeldItem primaryItem;
	public readonly HeldItem secondaryItem;
	public readonly ArmorItem armorItem;
	public readonly AIBehaviour.ItemAction initialItemAction;
	public readonly PlayerAttachment[] attachments;

	public MutantGear(HeldItem primaryItem, HeldItem secondaryItem, ArmorItem armorItem, AIBehaviour.ItemAction initialItemAction, PlayerAttachment[] attachments)
	{
		this.primaryItem = primaryItem;
		this.secondaryItem = secondaryItem;
		this.armorItem = armorItem;
		this.initialItemAction = initialItemAction;
		this.attachments = attachments;
	}
}
