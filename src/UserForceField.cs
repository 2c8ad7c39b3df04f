/*
 * A user forcefield that may switch itself on when damaged. The chance rises linearly with the
 * hit's size relative to current health: with low 0 and high 0.5, 20 damage against 80 health
 * gives 0.125. A successful roll must also pass the mutation capability check.
 */
using UnityEngine;

public class UserForcefield : CharacterForcefield
{
    [Header("Settings")]
    public MutationType requirement = MutationType.ArmorForcefield;
    public float probabilityDangerLow;
    public float probabilityDangerHigh = 0.5f;

    protected override void CheckSelfActivation(DamageInfo damage)
    {
        float amountRatio = damage.amount / destructible.GetHealthValue();
        float activationProb = Mathf.Lerp(probabilityDangerLow, probabilityDangerHigh, amountRatio);
        // && short-circuits, so the capability is only tried after the roll succeeds.
        if (Random.Range(0, 1f) < activationProb && TryUseForcefield())
        {
            StartForcefield();
            BlockDamage(damage);
        }
    }

    bool TryUseForcefield()
    {
        Player player = equipment.GetOwner();
        return MutationCapability.TryUseCapability(true, requirement, player);
    }
}
