/*
 * Supplies random values from Unity's global Random until an Init overload installs a seeded
 * System.Random. After that, every member draws from the seeded generator, so results repeat for
 * the same seed; Clear goes back to Unity's generator. The ulong and string overloads reduce their
 * seed to an int and call Init(int).
 */
using UnityEngine;

public static class MightyRandom
{
    private static System.Random seededRandom;

    public static void Init(int seed)
    {
        seededRandom = new System.Random(seed);
    }

    public static void Init(ulong seed)
    {
        // XORing the high half into the low half lets both 32-bit halves influence the seed.
        Init(unchecked((int)(seed ^ (seed >> 32))));
    }

    public static void Init(string seed)
    {
        uint hash = 2166136261;
        for (int i = 0; i < seed.Length; i++)
        {
            // Each character is XORed into the hash and then multiplied, so equal strings give the
            // same seed and character order matters.
            hash = unchecked((hash ^ seed[i]) * 16777619);
        }
        Init(unchecked((int)hash));
    }

    public static void Clear()
    {
        seededRandom = null;
    }

    public static float value
    {
        get
        {
            if (seededRandom == null)
            {
                return Random.value;
            }

            return (float)seededRandom.NextDouble();
        }
    }

    public static int Range(int minInclusive, int maxExclusive)
    {
        if (seededRandom == null)
        {
            return Random.Range(minInclusive, maxExclusive);
        }

        // An empty or reversed range returns minInclusive, so Range(5, 3) gives 5.
        if (maxExclusive <= minInclusive)
        {
            return minInclusive;
        }

        return seededRandom.Next(minInclusive, maxExclusive);
    }

    public static float Range(float minInclusive, float maxInclusive)
    {
        if (seededRandom == null)
        {
            return Random.Range(minInclusive, maxInclusive);
        }

        // For example, a range of 2 to 6 with a draw of 0.25 gives 3.
        return minInclusive + (maxInclusive - minInclusive) * (float)seededRandom.NextDouble();
    }

    public static Vector3 onUnitSphere
    {
        get
        {
            if (seededRandom == null)
            {
                return Random.onUnitSphere;
            }

            // A uniform z in [-1, 1] and a uniform angle spread points evenly over the sphere; for
            // example, z = 0.6 gives a circle radius of 0.8.
            float z = Range(-1f, 1f);
            float angle = Range(0f, Mathf.PI * 2f);
            float radius = Mathf.Sqrt(1f - z * z);
            return new Vector3(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle), z);
        }
    }
}
