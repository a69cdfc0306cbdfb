// Stand-in for UnityEngine.Random (Unity is not on this machine): a seeded generator with Unity's ranges (int max exclusive, float max inclusive).
namespace UnityEngine
{
    public static partial class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            // Unlike Unity, a seed gives System.Random's sequence here, so seeded values differ
            // from those Unity would draw.
            generator = new System.Random(seed);
        }

        public static float value
        {
            // NextDouble never reaches 1, so this never returns 1 and float Range never returns
            // its max, while in Unity both can.
            get { return (float)generator.NextDouble(); }
        }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive)
            {
                return minInclusive;
            }
            return generator.Next(minInclusive, maxExclusive);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, Mathf.PI * 2f);
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, Mathf.PI * 2f);
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); }
        }

        public static Quaternion rotation
        {
            get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); }
        }

        public static Color ColorHSV()
        {
            return Color.HSVToRGB(value, value, value);
        }
    }
}
