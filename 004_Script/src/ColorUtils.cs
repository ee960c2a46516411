/*
 * Converts colors between CMYK, RGB, HSV, XYZ and CIELAB, and scores how different two colors
 * look. The CMYK and HSV helpers are standalone static functions that take 0–1 floats and return
 * through out parameters. The difference score runs each rgbColor through rgbToXyz and then
 * xyzToCIELAB, and measures the straight-line distance between the two Lab results. The nested
 * classes only hold values, and the static methods share no state, so they can be called in any
 * order.
 */
using UnityEngine;

public class ColorUtils
{
    //Linear
    public static void ConvertCMYKToRGB(float c, float m, float y, float k, out float r, out float g, out float b)
    {
        // Each channel is the ink's complement dimmed by black, e.g. c=0, m=0.5, y=1, k=0.2 gives
        // r=0.8, g=0.4, b=0.
        r = (1f - c) * (1f - k);
        g = (1f - m) * (1f - k);
        b = (1f - y) * (1f - k);
    }

    public static void ConvertRGBToCMYK(float r, float g, float b, out float c, out float m, out float y, out float k)
    {
        // Black is the brightest channel's complement, so r=0.8, g=0.4, b=0 gives k=0.2 and then
        // c=0, m=0.5, y=1, which inverts the example above.
        k = 1f - Mathf.Max(r, g, b);
        // When every channel is 0 or below, k reaches 1 and the divisions below would divide by
        // zero, so black returns only k.
        if (k >= 1f)
        {
            c = m = y = 0f;
            return;
        }
        c = (1f - r - k) / (1f - k);
        m = (1f - g - k) / (1f - k);
        y = (1f - b - k) / (1f - k);
    }

    /// <summary>
    /// Holds one color as both 0–255 ints and 0–1 floats; equality and hashing use the packed int
    /// channels.
    /// </summary>
    public class rgbColor
    {
        public int r;  //  [ 0 , 255]
        public int g;
        public int b;
        public float rF;  //  [ 0.0 f , 1.0 f]
        public float gF;
        public float bF;
        private int hashCode;

        /// <summary>
        /// Leaves everything at zero, so after setting fields a caller must run initFloats or
        /// initInts and then updateHashCode to keep both forms and the hash in step.
        /// </summary>
        public rgbColor()
        {

        }

        public rgbColor(int r, int g, int b)
        {
            // Values past 255 wrap around, e.g. 300 becomes 44.
            this.r = r % 256;
            this.g = g % 256;
            this.b = b % 256;
            this.initFloats();
            this.updateHashCode();
        }

        public rgbColor(float r, float g, float b)
        {
            this.rF = r;
            this.gF = g;
            this.bF = b;
            // The conversion truncates rather than rounds, so 0.5 becomes 127.
            this.initInts();
            this.updateHashCode();
        }

        public void initFloats()
        {
            rF = r / 255.0f;
            gF = g / 255.0f;
            bF = b / 255.0f;
        }

        public void initInts()
        {
            r = (int)(rF * 255.0f);
            g = (int)(gF * 255.0f);
            b = (int)(bF * 255.0f);
        }

        public void updateHashCode()
        {
            // Packs the channels as 0xRRGGBB, e.g. (255,128,0) gives 0xFF8000; it must be rerun
            // after any channel change or Equals and GetHashCode go stale.
            this.hashCode = r << 16 | g << 8 | b;
        }

        public override bool Equals(object obj)
        {
            // Two colors count as equal when their packed channels match.
            return this.hashCode == obj.GetHashCode();
        }

        public override int GetHashCode()
        {
            return this.hashCode;
        }
    };

    public class xyzColor
    {
        public float x;
        public float y;
        public float z;

        public xyzColor()
        {

        }

        public xyzColor(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public xyzColor(xyzColor c)
        {
            this.x = c.x;
            this.y = c.y;
            this.z = c.z;
        }

        public void Set(xyzColor c)
        {
            this.x = c.x;
            this.y = c.y;
            this.z = c.z;
        }
    };

    public class CIELABColorSpace
    {
        public float l;
        public float a;
        public float b;

        public CIELABColorSpace()
        {
        }

        public CIELABColorSpace(float l, float a, float b)
        {
            this.l = l;
            this.a = a;
            this.b = b;
        }

        public CIELABColorSpace(CIELABColorSpace c)
        {
            this.l = c.l;
            this.a = c.a;
            this.b = c.b;
        }

        public void Set(CIELABColorSpace c)
        {
            this.l = c.l;
            this.a = c.a;
            this.b = c.b;
        }
    };

    //Helps determine similarity of colors.
    //Higher vals means less similarity b/w colors
    //Lab* color space
    public static float getColorDeltaE(rgbColor c1, rgbColor c2)
    {
        // Only the int channels feed the conversion, so the float fields do not affect the score.
        xyzColor xyz1 = rgbToXyz(c1);
        xyzColor xyz2 = rgbToXyz(c2);

        // The distance is Euclidean in Lab, so black against white scores about 100 and identical
        // colors score 0.
        CIELABColorSpace lab1 = xyzToCIELAB(xyz1);
        CIELABColorSpace lab2 = xyzToCIELAB(xyz2);

        //Computated delta E*
        return Mathf.Sqrt(Mathf.Pow(lab1.l - lab2.l, 2) + Mathf.Pow(lab1.a - lab2.a, 2) + Mathf.Pow(lab1.b - lab2.b, 2));
    }

    public static xyzColor rgbToXyz(rgbColor c)
    {
        // Undoes the sRGB gamma curve: small values are linear (divided by 12.92) and larger ones
        // follow the 2.4 power, so 1.0 stays 1.0.
        float _R = (c.r / 255.0f);
        float _G = (c.g / 255.0f);
        float _B = (c.b / 255.0f);

        if (_R > 0.04045) { _R = Mathf.Pow((_R + 0.055f) / 1.055f, 2.4f); }
        else { _R /= 12.92f; }

        if (_G > 0.04045) { _G = Mathf.Pow((_G + 0.055f) / 1.055f, 2.4f); }
        else { _G /= 12.92f; }

        if (_B > 0.04045) { _B = Mathf.Pow((_B + 0.055f) / 1.055f, 2.4f); }
        else { _B /= 12.92f; }

        // Scaled to 0–100 to match the reference white divided out in xyzToCIELAB.
        _R *= 100.0f;
        _G *= 100.0f;
        _B *= 100.0f;

        //Observer. = 2 A@10 deg D65 daylight
        //Out must be (0.0 - 100.0)
        //https://www.easyrgb.com/en/math.php
        //The X reference and the exponent
        float X = (_R * 0.4124f) + (_G * 0.3576f) + (_B * 0.1805f);
        // With all three channels at 100, as for white, this matrix gives about X=95.05, Y=100,
        // Z=108.9.
        float Y = (_R * 0.2126f) + (_G * 0.7152f) + (_B * 0.0722f);
        float Z = (_R * 0.0193f) + (_G * 0.1192f) + (_B * 0.9505f);

        return new xyzColor(X, Y, Z);
    }

    public static CIELABColorSpace xyzToCIELAB(xyzColor c)
    {
        // Dividing by the D65 white brings white to roughly 1 on each axis.
        float _X = c.x / 95.047f;  //Observer = 2 A@10 deg D65 daylight
        float _Y = c.y / 100.000f;  //Y/100.00000
        float _Z = c.z / 108.883f;

        // Above the threshold the cube root is used; below it a straight line joins the curve and
        // avoids its steep slope near zero. Black ends at 16/116, which gives L=0.
        if (_X > 0.008856) { _X = Mathf.Pow(_X, (1.0f / 3.0f)); }
        else { _X = (7.787f * _X) + (16.0f / 116.0f); }

        if (_Y > 0.008856) { _Y = Mathf.Pow(_Y, (1.0f / 3.0f)); }
        else { _Y = (7.787f * _Y) + (16.0f / 116.0f); }

        if (_Z > 0.008856) { _Z = Mathf.Pow(_Z, (1.0f / 3.0f)); }
        else { _Z = (7.787f * _Z) + (16.0f / 116.0f); }

        //https://www.easyrgb.com/index.php?X=MATH&H=07#text7
        //1976 CIE L*a*b* (CIELAB)
        float L = (116.0f * _Y) - 16.0f;  //1 - 100
        // White gives ratios near 1, so L=100 and a and b near 0; a compares X against Y, and b
        // compares Y against Z.
        float A = 500.0f * (_X - _Y);  //-128 - 127
        float B = 200.0f * (_Y - _Z);  //-128 - 127

        return new CIELABColorSpace(L, A, B);
    }

    //Functions for converting between hsv and rgb
    public static void RGBToHSV(float r, float g, float b, out float h, out float s, out float v)
    {
        // Inputs are expected in 0–1; v and s come out in 0–1 and h in degrees, e.g. r=1, g=0.5,
        // b=0 gives v=1, s=1 and h=0.5*60=30.
        float max = Mathf.Max(r, g, b), min = Mathf.Min(r, g, b);
        v = max;
        s = (!Equals(max, 0f)) ? (max - min) / max : 0f;
        // Gray or black has no defined hue, so h is set to 0.
        if (Equals(s, 0f)) h = 0f;
        else
        {
            float d = (max - min);
            if (r == max) h = (g - b) / d;
            else if (g == max) h = 2f + (b - r) / d;
            else h = 4f + (r - g) / d;

            h = h * 60f;
            // A red-dominant color with blue above green lands below zero, e.g. r=1, g=0, b=0.5
            // gives -30, wrapped to 330.
            if (h < 0f) h = h + 360f;
        }
    }

    public static void HSVToRGB(float h, float s, float v, out float r, out float g, out float b)
    {
        // Zeroed first so all outputs are assigned even when h falls outside 0–360 and no sector
        // case matches.
        r = g = b = 0f;
        if (Equals(s, 0f))
        {
            r = g = b = v;
        }
        else
        {
            //tmp vars
            int i = 0;
            float tF1, tF2, tF3, tF4;

            // 360 would give sector 6, which has no case; it is the same hue as 0.
            if (Equals(h, 360.0f)) h = 0.0f;

            h /= 60.0f;
            // i is the sector index 0–5 and tF1 the position within it; h=30 gives i=0, tF1=0.5.
            i = (int)h;

            tF1 = (h - i);
            tF2 = (v * (1.0f - s));
            tF3 = (v * (1.0f - s * (tF1)));
            // tF3 falls and tF4 rises across a sector; for h=30, s=1, v=1 these give tF2=0,
            // tF3=0.5, tF4=0.5, so case 0 returns 1, 0.5, 0, matching the RGBToHSV example.
            tF4 = (v * (1.0f - s * (1.0f - tF1)));

            switch (i)
            {
                case 0:
                    r = v;
                    g = tF4;
                    b = tF2;
                    break;
                case 1:
                    r = tF3;
                    g = v;
                    b = tF2;
                    break;
                case 2:
                    r = tF2;
                    g = v;
                    b = tF4;
                    break;
                case 3:
                    r = tF2;
                    g = tF3;
                    b = v;
                    break;
                case 4:
                    r = tF4;
                    g = tF2;
                    b = v;
                    break;
                case 5:
                    r = v;
                    g = tF2;
                    b = tF3;
                    break;
            }
        }
    }
};
