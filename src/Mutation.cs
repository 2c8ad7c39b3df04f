/*
 * Tracks one mutation's cooldown. Use sets it to the setup delay, Step counts it down, and TryUse
 * fires only once the cooldown is at or below zero.
 */
using System;

using UnityEngine;

[Serializable]
public class Mutation
{
    public MutationSetup setup;

    private float cooldown;

    public Mutation(MutationSetup setup)
    {
        this.setup = setup;
    }

    public void Step(float deltatime)
    {
        this.cooldown -= deltatime;
    }

    public float GetCooldownAlpha()
    {
        // Step keeps lowering the cooldown below zero, so the clamp keeps the result in 0..1. For
        // example, delay 2 and cooldown 0.5 give 0.25.
        return Mathf.Clamp01(this.cooldown / this.setup.delay);
    }

    public bool IsOnCooldown()
    {
        return this.cooldown > 0;
    }

    public void Use()
    {
        this.cooldown = this.setup.delay;
    }

    public bool TryUse()
    {
        bool result = !IsOnCooldown();
        if(result)
        {
            Use();
        }
        return result;
    }
}
