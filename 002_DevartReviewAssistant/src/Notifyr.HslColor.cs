/*
 * Holds a colour as hue, saturation and luminosity floats in the 0 to 1 range, plus the alpha
 * byte. It converts a WPF Color to these values and back.
 */
using System;
using System.Drawing;
using System.Windows.Media;

namespace Devart.ReviewAssistant
{
    public struct HslColor
    {
        private float h;
        private float s;
        private float l;
        private byte a;

        public HslColor(System.Windows.Media.Color color)
        {
            float max, min;
            float r = color.R / 255f;
            float g = color.G / 255f;
            float b = color.B / 255f;

            min = Math.Min(r, Math.Min(g, b));
            max = Math.Max(r, Math.Max(g, b));
            float diff = max - min;

            float middle = (max + min) / 2;

            float hue;
            float saturation;

            if (diff == 0)
            {
                hue = 0;
                saturation = 0; //color is neutral (white, gray, black)
            }
            else
            {
                // Saturation is divided by different terms on the two sides of mid lightness.
                // Example: pure red (255, 0, 0) gives max 1, min 0 and middle 0.5. That is not
                // below 0.5, so saturation is 1 / (2 − 1 − 0) = 1.
                if (middle < 0.5)
                    saturation = diff / (max + min);
                else
                    saturation = diff / (2 - max - min);
                // Each channel's distance from max is scaled to a sixth of the hue circle. The max
                // channel picks the sector: red starts at 0, green at 1/3 and blue at 2/3. For
                // red, hr = 0.5 and hg = hb ≈ 0.667, so hue = hb − hg = 0.
                float diffCoef = diff * 6.0f;
                float hr = (max - r) / diffCoef + 0.5f;
                float hg = (max - g) / diffCoef + 0.5f;
                float hb = (max - b) / diffCoef + 0.5f;
                if (r == max)
                    hue = hb - hg;
                else if (g == max)
                    hue = (1.0f / 3.0f) + hr - hb;
                else
                    hue = (2.0f / 3.0f) + hg - hr;
                if (hue < 0)
                    hue += 1;
                else if (hue > 1)
                    hue -= 1;
            }
            this.h = hue;
            this.s = saturation;
            this.l = middle;
            this.a = color.A;
        }

        public float Hue { get { return h; } set { h = value; } }

        public float Saturation { get { return s; } set { s = value; } }

        public float Luminosity { get { return l; } set { l = value; } }

        public byte Alpha{ get { return this.a; } set { this.a = value; } }

        public System.Windows.Media.Color ToColor()
        {
            float r, g, b;

            // Only values above 1 are clamped. Because this is a struct, the clamped values are
            // written back into the instance.
            if (h > 1.0f)
                h = 1.0f;
            if (s > 1.0f)
                s = 1.0f;
            if (l > 1.0f)
                l = 1.0f;

            if (s == 0)
            {
                // achromatic or grey
                r = g = b = l;
            }
            else
            {
                float val2;

                // Example: l = 0.5 and s = 1 give val2 = 1 and val1 = 0. With h = 0, HueOffset
                // returns 1 for red, 0 for green and 0 for blue (its offset of −1/3 wraps to 2/3),
                // so the result is (255, 0, 0).
                if (l < 0.5f)
                    val2 = l * (1.0f + s);
                else
                    val2 = (l * (1.0f - s)) + s;

                float val1 = 2.0f * l - val2;

                r = HueOffset(val1, val2, h + (1.0f / 3.0f));
                g = HueOffset(val1, val2, h);
                b = HueOffset(val1, val2, h - (1.0f / 3.0f));
            }

            // Casting to byte truncates, so 0.999 × 255 = 254.7 becomes 254.
            return System.Windows.Media.Color.FromArgb(this.a, (byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        /// <summary>
        /// Wraps val once into 0 to 1. It then ramps from val1 to val2 below 1/6, stays at val2
        /// below 1/2, ramps back down below 2/3, and returns val1 above that.
        /// </summary>
        private float HueOffset(float val1, float val2, float val)
        {
            if (val < 0.0f)
                val += 1.0f;
            else if (val > 1.0f)
                val -= 1.0f;

            if (6 * val < 1)
                return (val1 + (val2 - val1) * 6 * val);
            if (2 * val < 1)
                return val2;
            if (3 * val < 2)
                return (val1 + (val2 - val1) * ((2.0f / 3.0f) - val) * 6);
            return val1;
        }

    }
}
