// Stand-in for UnityEngine.Random: one seedable System.Random behind Unity's static API.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random();

        // The host seeds it (--seed N) so a run is repeatable.
        internal static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        // A float in [0, 1], both ends included.
        public static float value
        {
            get { return generator.Next(0x1000001) / (float)0x1000000; }
        }

        // Both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // max excluded; equal bounds give min; reversed bounds give a value in (max, min].
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return (int)generator.NextInt64(min, max);
            }
            if (min > max)
            {
                return (int)(min - generator.NextInt64(0, (long)min - max));
            }
            return min;
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = generator.NextDouble() * System.Math.PI * 2.0;
                float radius = (float)System.Math.Sqrt(generator.NextDouble());
                return new Vector2((float)System.Math.Cos(angle) * radius, (float)System.Math.Sin(angle) * radius);
            }
        }
    }
}
