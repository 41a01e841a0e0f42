using System;
using System.Globalization;

namespace LSPlib
{
    /// <summary>
    /// Helpers on single values: parsing, fixed-width formatting, comparison and interpolation.
    /// </summary>
    public static class Math0D
    {
        /// <summary>
        /// Parses s with the invariant culture after trimming it. A null, blank or unparsable text
        /// gives value = defaultValue and returns false.
        /// </summary>
        public static bool TryParse(string s, float defaultValue, out float value)
        {
            if (s != null && s.Trim().Length > 0 &&
                float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }

        /// <summary>
        /// Formats value with at most maxDecimals and at least minDecimals decimals, dropping
        /// decimals while the text is longer than width, and pads it left to width. With
        /// noLeadingZero "0.035" becomes ".035" and "-0.5" becomes "-.5"; zero stays "0".
        /// Example: 12.34567 with 4, 0, 8 gives " 12.3457". NaN gives "NaN". A value that is
        /// exactly a float goes through that float's shortest text first, so 0.1f is formatted
        /// as 0.1 and not as the nearest double, 0.100000001490116.
        /// </summary>
        public static string ToStringPad(double value, int maxDecimals, int minDecimals, int width, bool noLeadingZero = true)
        {
            if (double.IsNaN(value))
                return "NaN".PadLeft(width);
            if ((float)value == value)
                value = double.Parse(((float)value).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            if (minDecimals < 0)
                minDecimals = 0;
            if (maxDecimals < minDecimals)
                maxDecimals = minDecimals;
            string s = "";
            for (int d = maxDecimals; d >= minDecimals; d--)
            {
                s = FormatDecimals(value, d, minDecimals, noLeadingZero);
                if (s.Length <= width)
                    break;
            }
            return s.PadLeft(width);
        }

        /// <summary>
        /// Text of value with decimals decimals at most, of which minDecimals are always shown.
        /// </summary>
        static string FormatDecimals(double value, int decimals, int minDecimals, bool noLeadingZero)
        {
            string format = "0";
            if (decimals > 0)
                format += "." + new string('0', minDecimals) + new string('#', decimals - minDecimals);
            string s = value.ToString(format, CultureInfo.InvariantCulture);
            // A value that rounds to zero is written without its sign ("-0" becomes "0").
            if (s.StartsWith("-") && s.Trim('-', '0', '.').Length == 0)
                s = s.Substring(1);
            if (noLeadingZero)
            {
                if (s.StartsWith("0."))
                    s = s.Substring(1);
                else if (s.StartsWith("-0."))
                    s = "-" + s.Substring(2);
            }
            return s;
        }

        /// <summary>
        /// True when a and b differ by tol or less.
        /// </summary>
        public static bool IsEqualTol(double a, double b, double tol)
        {
            return Math.Abs(a - b) <= tol;
        }

        /// <summary>
        /// Linear interpolation at x on the line through (x1, y1) and (x2, y2).
        /// </summary>
        public static float Interpolate(float x, float x1, float y1, float x2, float y2)
        {
            return y1 + (y2 - y1) * (x - x1) / (x2 - x1);
        }

        /// <summary>
        /// Euclidean distance between (x1, y1) and (x2, y2).
        /// </summary>
        public static float Distance(float x1, float y1, float x2, float y2)
        {
            double dx = x2 - x1, dy = y2 - y1;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
