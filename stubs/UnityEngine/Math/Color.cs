// Stand-in for UnityEngine's Color and ColorUtility (working: RGBA arithmetic, Lerp, HSV and hex conversion).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color cyan => new Color(0f, 1f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);
        // One of the named web colours Unity 6 added (152, 251, 152).
        public static Color paleGreen => new Color(152f / 255f, 251f / 255f, 152f / 255f, 1f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        public static Color operator *(Color a, float f) => new Color(a.r * f, a.g * f, a.b * f, a.a * f);

        // Approximate, like Unity's (compared as a Vector4).
        public static bool operator ==(Color lhs, Color rhs)
        {
            float dr = lhs.r - rhs.r, dg = lhs.g - rhs.g, db = lhs.b - rhs.b, da = lhs.a - rhs.a;
            return dr * dr + dg * dg + db * db + da * da < 1e-10f;
        }

        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);

        public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);

        // H, S, V in 0..1; with hdr false the result is clamped to 0..1.
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            Color result = new Color(V, V, V, 1f);
            if (S != 0f)
            {
                float h = (H - (float)Math.Floor(H)) * 6f;
                int sector = (int)Math.Floor(h);
                float f = h - sector;
                float p = V * (1f - S);
                float q = V * (1f - S * f);
                float t = V * (1f - S * (1f - f));
                switch (sector)
                {
                    case 0: result = new Color(V, t, p); break;
                    case 1: result = new Color(q, V, p); break;
                    case 2: result = new Color(p, V, t); break;
                    case 3: result = new Color(p, q, V); break;
                    case 4: result = new Color(t, p, V); break;
                    default: result = new Color(V, p, q); break;
                }
            }
            if (!hdr)
            {
                result.r = Mathf.Clamp01(result.r);
                result.g = Mathf.Clamp01(result.g);
                result.b = Mathf.Clamp01(result.b);
            }
            return result;
        }

        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            float max = Math.Max(rgbColor.r, Math.Max(rgbColor.g, rgbColor.b));
            float min = Math.Min(rgbColor.r, Math.Min(rgbColor.g, rgbColor.b));
            float delta = max - min;
            V = max;
            if (delta <= 0f || max <= 0f)
            {
                H = 0f;
                S = 0f;
                return;
            }
            S = delta / max;
            float h;
            if (max == rgbColor.r)
            {
                h = (rgbColor.g - rgbColor.b) / delta;
            }
            else if (max == rgbColor.g)
            {
                h = 2f + (rgbColor.b - rgbColor.r) / delta;
            }
            else
            {
                h = 4f + (rgbColor.r - rgbColor.g) / delta;
            }
            h /= 6f;
            H = h < 0f ? h + 1f : h;
        }

        /// <summary>
        /// Channels are compared with ==, so a colour with a NaN channel is not Equal to itself,
        /// unlike Unity, which compares each channel with float.Equals, where NaN equals NaN.
        /// </summary>
        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);

        public override string ToString()
        {
            var c = CultureInfo.InvariantCulture;
            return "RGBA(" + r.ToString("F3", c) + ", " + g.ToString("F3", c) + ", " + b.ToString("F3", c) + ", " + a.ToString("F3", c) + ")";
        }
    }

    public static class ColorUtility
    {
        // "RRGGBB", each channel clamped to 0..1 and rounded to a byte as Color32 does.
        public static string ToHtmlStringRGB(Color color)
        {
            return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
        }

        private static byte ToByte(float channel) => (byte)Math.Round(Mathf.Clamp01(channel) * 255f);
    }
}
