// Stand-in for Unity: Gradient with its colour and alpha keys (linear blend between keys).
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        // Unity's default: opaque white throughout.
        public GradientColorKey[] colorKeys { get; set; } =
            { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        public GradientAlphaKey[] alphaKeys { get; set; } =
            { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// Unity's Gradient copies the key arrays on SetKeys and hands out fresh copies from
        /// colorKeys and alphaKeys. This stub keeps and returns the very same arrays, so editing
        /// one afterwards changes what Evaluate gives.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            var ck = colorKeys;
            if (ck != null && ck.Length > 0)
            {
                int i = Span(ck.Length, k => ck[k].time, time, out float t);
                c = Color.Lerp(ck[i].color, ck[System.Math.Min(i + 1, ck.Length - 1)].color, t);
            }
            var ak = alphaKeys;
            c.a = 1f;
            if (ak != null && ak.Length > 0)
            {
                int i = Span(ak.Length, k => ak[k].time, time, out float t);
                c.a = Mathf.Lerp(ak[i].alpha, ak[System.Math.Min(i + 1, ak.Length - 1)].alpha, t);
            }
            return c;
        }

        // Index of the key at or before time (keys in time order), and the blend towards the next one.
        static int Span(int count, System.Func<int, float> timeOf, float time, out float t)
        {
            t = 0f;
            if (time <= timeOf(0))
            {
                return 0;
            }
            for (int i = 0; i < count - 1; i++)
            {
                float t0 = timeOf(i), t1 = timeOf(i + 1);
                if (time <= t1)
                {
                    t = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    return i;
                }
            }
            return count - 1;
        }
    }
}
