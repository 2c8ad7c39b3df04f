/*
 * Holds one mutation's configuration on a component: display text, type key, icons, cooldown delay
 * and category.
 */
using UnityEngine;

public class MutationSetup : MonoBehaviour
{
    public enum Category
    {
        Physical,
        Utility,
        Mastery
    }
    
    public string title;
    [TextArea]public string description;
    
    public MutationType type;
    public Sprite iconSingleUser;
    public Sprite[] iconsMultiUser;
    
    public float delay;
    public Category category;

    public Sprite GetIcon(bool coop, int userIndex)
    {
        if(!coop)
        {
            return this.iconSingleUser;
        }
        // In coop, userIndex indexes iconsMultiUser directly and must be within its bounds.
        return this.iconsMultiUser[userIndex];
    }
}
