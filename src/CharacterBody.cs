/*
 * Switches the character's visuals and routes damage to effects. Spawn turns the ragdoll off,
 * shows the default skin and stops the electrified effect. The electrified calls toggle an
 * optional skin and the emission of each listed particle system. OnDamageTaken evaluates the
 * single damage effect and then the ordered list.
 */
using UnityEngine;
using UnityEngine.Events;

public class CharacterBody : MonoBehaviour {
    
    [Header("Character Components")]

    public SkinnedMeshRenderer defaultSkin;
    public GameObject[] destroyOnDeath;
    public CharacterRagdoll ragdoll;

    [Header("Damage Effects")]

    public DamageEffect damageEffect;
    public DamageEffect[] orderedDamageEffects;

    [Header("Electrified Effects")]

    public ParticleSystem[] electrifiedParticles;
    public SkinnedMeshRenderer electricSkin;

    protected bool electrified;

    protected Transform root {
        get {
            return transform;
        }
    }

    public virtual void Initialize(Transform anchor) {
        Spawn();
    }

    public virtual void Spawn() {
        ragdoll.SetRagdollActive(false);
        defaultSkin.enabled = true;

        StopElectrified();
    }

    public void StartElectrified() {
        if (electricSkin != null) {
            electricSkin.enabled = true;
        }
        foreach (ParticleSystem particleSystem in electrifiedParticles) {
            // EmissionModule is a struct, but it refers to the particle system itself, so setting
            // enabled on the copy changes the system.
            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.enabled = true;   
        }
    }

    public void StopElectrified() {
        if (electricSkin != null) {
            electricSkin.enabled = false;
        }
        foreach (ParticleSystem particleSystem in electrifiedParticles) {
            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.enabled = false;
        }
    }
    
    public virtual void OnDamageTaken(Destructible victim, DamageInfo info, float absorbed) {
        // damageEffect is always evaluated when set. The ordered effects stop at the first one
        // that returns true, so later entries run only when earlier ones decline.
        if (damageEffect != null) {
            damageEffect.EvaluateDamage(info, absorbed);
        }
        foreach (DamageEffect effect in orderedDamageEffects) {
            if (effect.EvaluateDamage(info, absorbed)) {
                break;
            }
        }
    }
}
