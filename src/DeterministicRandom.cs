/*
 * Wraps System.Random so that its seed can be read back; a new instance is seeded from the tick
 * count, and SetSeed replaces the generator so the sequence restarts.
 */
using System;

public class DeterministicRandom {
    public System.Random random;
    int seed;

    public DeterministicRandom() {
        seed = Environment.TickCount;
        random = new System.Random(seed);
    }

    public void SetSeed(int seed) {
        this.seed = seed;
        random = new System.Random(seed);
    }

    public int GetSeed() {
        return seed;
    }

    /// <summary>
    /// As with System.Random.Next, max is exclusive.
    /// </summary>
    public int RandomInt(int min, int max) {
        return random.Next(min, max);
    }
    public float RandomFloat(float min, float max) {
        return (float)(min + random.NextDouble() * (max - min));
    }
}
