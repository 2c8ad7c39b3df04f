/*
 * Sets one animator bool to a fixed value each time the pickup reports being equipped; without an
 * animator nothing happens.
 */
using UnityEngine;

public class EquipAnimatorBool : MonoBehaviour
{
	public ItemPickup pickup;
	public Animator animator;
	public string propertyName = "State";
	public bool propertyValue = true;

	public void Awake()
	{
		pickup.onEquipped += Equipped;
	}

	public void Equipped(ItemPickup source)
	{
		Trigger();
	}

	protected void Trigger()
	{
		if (animator != null)
		{
			animator.SetBool(propertyName, propertyValue);
		}
	}
}
