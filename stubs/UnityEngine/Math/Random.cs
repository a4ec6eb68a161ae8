// Stands in for Unity; not the engine.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        /// <summary>
        /// A seed starts a System.Random sequence here, unlike Unity, which feeds the seed to its
        /// own generator, so the same seed gives different numbers than in the engine.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);

        // Inclusive of both 0 and 1, like Unity.
        public static float value => rng.Next(0, 16777217) / 16777216f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)rng.NextInt64(minInclusive, maxExclusive);
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - rng.NextInt64(0, (long)minInclusive - maxExclusive));
            }
            return minInclusive;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = insideUnitSphere;
                    float sq = v.sqrMagnitude;
                    if (sq > 1e-4f)
                    {
                        return v / Mathf.Sqrt(sq);
                    }
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }
    }
}
