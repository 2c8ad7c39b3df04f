/*
 * Holds the item slots of one tier.
 */
using UnityEngine;

public class ItemTier : MonoBehaviour
{
	public ItemInfo2[] itemInfos;
}
