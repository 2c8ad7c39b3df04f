/*
 * Spawns pickups when SpawnDrops is called. Ammo and health each get one random roll, and liquor
 * gets one roll per user. Experience drops only while the boss has not roared. Each drop is
 * parented to root's parent and launched in a random direction.
 */
using UnityEngine;

public class AIDrops : MonoBehaviour
{
    public Spawner smallAmmoSpawner;
    public Spawner experienceSpawner;
    public SpawnerDistributor liquorDistrubutor;
    public Spawner healthSpawner;
    public Transform root;
    [Range(0, 1)]
    public float ammoDropChance = 1.0f;
    [Range(0, 1)]
    public float liquourDropChance = 0.0f;
    [Range(0, 1)]
    public float healthDropChance = 0.0f;
    public int xpDropAmount = 0;

    public void SpawnDrops()
    {
        var cameraControl = Level.current.cameraControl;
        var intro = cameraControl.bossIntro;
        // Read once before any drops spawn. Experience is skipped entirely once the boss intro
        // reports a roar.
        bool hasBossRoared = intro.HasBossRoared();

        // Small ammo
        ConsiderDropAmmo();

        // Liquor
        ConsiderDropLiqour();

        // Health
        ConsiderDropHealth();

        // Experience
        if (!hasBossRoared)
        {
            DropExperience();
        }
    }

    void ConsiderDropLiqour()
    {
        var level = Level.current;
        foreach (var user in level.users)
        {
            ConsiderDropLiquour(user);
        }
    }

    void DropExperience()
    {
        var spawner = experienceSpawner;
        var drops = spawner.SpawnCount(xpDropAmount);

        foreach (var drop in drops)
        {
            // Parents drops to root's parent, making them siblings of root rather than part of its
            // hierarchy.
            drop.parent = root.parent;
            drop.GetComponent<Pickup>().LaunchAtRandom();
        }
    }

    void ConsiderDropAmmo()
    {
        var randomChance = Random.Range(0.0f, 1.0f);
        var ammoChance = ammoDropChance;
        var spawner = smallAmmoSpawner;
        // Random.Range with floats can return the maximum, so the equality check guarantees a drop
        // at chance 1. Example: chance 0.3 and roll 0.25 gives a drop.
        if (randomChance < ammoChance || ammoChance == 1.0f)
        {
            var drops = spawner.SpawnAll();
            foreach (var drop in drops)
            {
                drop.parent = root.parent;
                drop.GetComponent<Pickup>().LaunchAtRandom();
            }
        }
    }

    void ConsiderDropHealth()
    {
        var randomChance = Random.Range(0.0f, 1.0f);
        var healthChance = healthDropChance;
        if (randomChance < healthChance || healthChance == 1.0f)
        {
            var drops = healthSpawner.SpawnAll();
            foreach (var drop in drops)
            {
                drop.parent = root.parent;
                drop.GetComponent<Pickup>().LaunchAtRandom();
            }
        }
    }

    /// <summary>
    /// Each user rolls independently. Even on a successful roll, liquor spawns only if
    /// TryUseMutation succeeds for KillHeal. The drop spawns at this transform and is bound to that
    /// user.
    /// </summary>
    void ConsiderDropLiquour(UserPlayer user)
    {
        var randomChance = Random.Range(0.0f, 1.0f);
        var liquourChance = liquourDropChance;
        if (randomChance < liquourChance || liquourChance == 1.0f)
        {
            if (user.mutations.TryUseMutation(MutationType.KillHeal))
            {
                var drop = Spawner.Spawn<Pickup>(user.liquorPrefab, transform.position, transform.rotation, root.parent);
                drop.SetUserBound(user);
                drop.LaunchAtRandom();
            }
        }
    }
}
