using System;
using System.Collections.Generic;

namespace LSPlib
{
    /// <summary>
    /// Helpers on one-dimensional arrays. Each method returns a new array and leaves its
    /// arguments unchanged.
    /// </summary>
    public static class Math1D
    {
        /// <summary>Copy of a; null gives null.</summary>
        public static float[] Copy(float[] a)
        {
            return CopyOf(a);
        }

        /// <summary>Copy of a; null gives null.</summary>
        public static double[] Copy(double[] a)
        {
            return CopyOf(a);
        }

        /// <summary>Copy of a; null gives null.</summary>
        public static int[] Copy(int[] a)
        {
            return CopyOf(a);
        }

        /// <summary>Copy of a; null gives null.</summary>
        public static bool[] Copy(bool[] a)
        {
            return CopyOf(a);
        }

        /// <summary>Copy of a; null gives null.</summary>
        public static byte[] Copy(byte[] a)
        {
            return CopyOf(a);
        }

        /// <summary>Copy of a; null gives null.</summary>
        public static string[] Copy(string[] a)
        {
            return CopyOf(a);
        }

        /// <summary>
        /// Elements first to last of a, both included: Copy(a, 10, 19) gives ten values. A last
        /// below first gives an empty array; the range is cut to the array's bounds.
        /// </summary>
        public static float[] Copy(float[] a, int first, int last)
        {
            return CopyOf(a, first, last);
        }

        /// <summary>Elements first to last of a, both included (see the float form).</summary>
        public static double[] Copy(double[] a, int first, int last)
        {
            return CopyOf(a, first, last);
        }

        /// <summary>Elements first to last of a, both included (see the float form).</summary>
        public static int[] Copy(int[] a, int first, int last)
        {
            return CopyOf(a, first, last);
        }

        static T[] CopyOf<T>(T[] a)
        {
            if (a == null)
                return null;
            T[] b = new T[a.Length];
            Array.Copy(a, b, a.Length);
            return b;
        }

        static T[] CopyOf<T>(T[] a, int first, int last)
        {
            if (a == null)
                return null;
            if (first < 0)
                first = 0;
            if (last > a.Length - 1)
                last = a.Length - 1;
            int n = last - first + 1;
            if (n <= 0)
                return new T[0];
            T[] b = new T[n];
            Array.Copy(a, first, b, 0, n);
            return b;
        }

        /// <summary>Array of n elements, all equal to value.</summary>
        public static float[] Uniform(int n, float value)
        {
            float[] b = new float[n];
            for (int i = 0; i < n; i++)
                b[i] = value;
            return b;
        }

        /// <summary>Float copy of a double array.</summary>
        public static float[] ToFloat(double[] a)
        {
            float[] b = new float[a.Length];
            for (int i = 0; i < a.Length; i++)
                b[i] = (float)a[i];
            return b;
        }

        /// <summary>Each element rounded to the given number of decimals.</summary>
        public static float[] RoundD(float[] a, int decimals)
        {
            float[] b = new float[a.Length];
            for (int i = 0; i < a.Length; i++)
                b[i] = (float)Math.Round(a[i], decimals);
            return b;
        }

        /// <summary>Each element multiplied by factor.</summary>
        public static float[] MultFactor(float[] a, float factor)
        {
            float[] b = new float[a.Length];
            for (int i = 0; i < a.Length; i++)
                b[i] = a[i] * factor;
            return b;
        }

        /// <summary>Each element plus offset.</summary>
        public static float[] AddOffset(float[] a, float offset)
        {
            float[] b = new float[a.Length];
            for (int i = 0; i < a.Length; i++)
                b[i] = a[i] + offset;
            return b;
        }

        /// <summary>Each element plus offset.</summary>
        public static double[] AddOffset(double[] a, double offset)
        {
            double[] b = new double[a.Length];
            for (int i = 0; i < a.Length; i++)
                b[i] = a[i] + offset;
            return b;
        }

        /// <summary>Index of the first element equal to value, or -1.</summary>
        public static int FindFirstIndex(int[] a, int value)
        {
            return Array.IndexOf(a, value);
        }

        /// <summary>Index of the first element equal to value, or -1.</summary>
        public static int FindFirstIndex(float[] a, float value)
        {
            for (int i = 0; i < a.Length; i++)
                if (a[i] == value)
                    return i;
            return -1;
        }

        /// <summary>Index of the last element equal to value, or -1.</summary>
        public static int FindLastIndex(float[] a, float value)
        {
            for (int i = a.Length - 1; i >= 0; i--)
                if (a[i] == value)
                    return i;
            return -1;
        }

        /// <summary>
        /// Position of each of values in the ascending array x, as a fractional index: an exact
        /// match gives the index of its first occurrence, a value between x[i] and x[i+1] gives i
        /// plus the fraction of the way, so (int) of the result is the point at or before it.
        /// Values outside the range give 0 or x.Length - 1, NaN gives NaN. Example: x {0, 10, 20}
        /// and values {10, 15} give {1, 1.5}.
        /// </summary>
        public static float[] FindIndex(float[] x, float[] values)
        {
            float[] res = new float[values.Length];
            int n = x.Length;
            for (int k = 0; k < values.Length; k++)
            {
                float v = values[k];
                if (float.IsNaN(v) || n == 0)
                {
                    res[k] = float.NaN;
                    continue;
                }
                int i = 0;
                while (i < n && x[i] < v)
                    i++;
                if (i == n)
                    res[k] = n - 1;
                else if (x[i] == v || i == 0)
                    res[k] = i;
                else
                {
                    double f = (v - x[i - 1]) / (double)(x[i] - x[i - 1]);
                    float r = (float)(i - 1 + f);
                    // Rounding to float must not carry the position up to the next index.
                    if (r >= i)
                        r = MathF.BitDecrement(i);
                    res[k] = r;
                }
            }
            return res;
        }

        /// <summary>Index of the first smallest element, NaN skipped; -1 for an empty array.</summary>
        public static int GetMinIndex(float[] a)
        {
            int k = -1;
            for (int i = 0; i < a.Length; i++)
            {
                if (float.IsNaN(a[i]))
                    continue;
                if (k == -1 || a[i] < a[k])
                    k = i;
            }
            return k;
        }

        /// <summary>
        /// The values of a sorted ascending, NaN dropped, with every value within tol of the last
        /// value kept left out. Example: {3, 1, 1.05, 2} with tol 0.1 gives {1, 2, 3}.
        /// </summary>
        public static float[] DeleteRepeated(float[] a, float tol)
        {
            return DeleteRepeated(a, tol, 0, tol);
        }

        /// <summary>
        /// The values of a sorted ascending, NaN dropped, and gathered in groups of repeated
        /// values: a value joins the group of the previous one when it lies within tol of it and
        /// within maxSpan of the group's lowest value. Each group gives one value: its lowest when
        /// keep is 0, its highest otherwise. Example: {0, 0.01, 0.02, 0.5} with tol 0.01, keep 0
        /// and maxSpan 0.011 gives {0, 0.02, 0.5}.
        /// </summary>
        public static float[] DeleteRepeated(float[] a, float tol, int keep, float maxSpan)
        {
            List<float> sorted = new List<float>(a.Length);
            foreach (float v in a)
                if (!float.IsNaN(v))
                    sorted.Add(v);
            sorted.Sort();
            List<float> res = new List<float>(sorted.Count);
            int i = 0;
            while (i < sorted.Count)
            {
                int j = i;
                while (j + 1 < sorted.Count && sorted[j + 1] - sorted[j] <= tol && sorted[j + 1] - sorted[i] <= maxSpan)
                    j++;
                res.Add(keep == 0 ? sorted[i] : sorted[j]);
                i = j + 1;
            }
            return res.ToArray();
        }

        /// <summary>
        /// Copy of the ascending array a with value inserted in order, unless an element already
        /// lies within tol of it (or value is NaN). Example: {0, 10} with 5 gives {0, 5, 10}.
        /// </summary>
        public static float[] InsertNew(float[] a, float value, float tol)
        {
            if (float.IsNaN(value))
                return Copy(a);
            for (int i = 0; i < a.Length; i++)
                if (Math.Abs(a[i] - value) <= tol)
                    return Copy(a);
            int k = 0;
            while (k < a.Length && a[k] <= value)
                k++;
            float[] b = new float[a.Length + 1];
            Array.Copy(a, 0, b, 0, k);
            b[k] = value;
            Array.Copy(a, k, b, k + 1, a.Length - k);
            return b;
        }

        /// <summary>
        /// The values y(x), x ascending, linearly interpolated at the ascending stations xNew.
        /// A station equal to one or more x takes their y values in turn, so a vertical wall
        /// (repeated x) keeps its ends when xNew repeats the station as well. A station before
        /// x[0] by at most maxDistBefore takes y[0], one after the last x by at most maxDistAfter
        /// takes the last y, and one farther out takes noValue. Without any x (a section with no
        /// station) every station takes noValue.
        /// </summary>
        public static float[] Resampling(float[] y, float[] x, float[] xNew, float maxDistBefore, float maxDistAfter, float noValue)
        {
            int n = Math.Min(x.Length, y.Length);
            float[] res = new float[xNew.Length];
            int i = 0;
            for (int j = 0; j < xNew.Length; j++)
            {
                float xj = xNew[j];
                if (n == 0)
                {
                    res[j] = noValue;
                    continue;
                }
                while (i < n && x[i] < xj)
                    i++;
                if (i < n && x[i] == xj)
                {
                    res[j] = y[i];
                    i++;
                }
                else if (i == 0)
                    res[j] = x[0] - xj <= maxDistBefore ? y[0] : noValue;
                else if (i == n)
                    res[j] = xj <= x[n - 1] ? y[n - 1] : (xj - x[n - 1] <= maxDistAfter ? y[n - 1] : noValue);
                else
                    res[j] = Math0D.Interpolate(xj, x[i - 1], y[i - 1], x[i], y[i]);
            }
            return res;
        }

        /// <summary>
        /// Copy of a with n elements: cut, or extended with zeros.
        /// </summary>
        public static float[] ReDim(float[] a, int n)
        {
            float[] b = new float[n];
            Array.Copy(a, b, Math.Min(n, a.Length));
            return b;
        }

        /// <summary>Only the elements of a within [lo, hi], in their order.</summary>
        public static float[] DeleteBound(float[] a, float lo, float hi)
        {
            List<float> res = new List<float>(a.Length);
            foreach (float v in a)
                if (lo <= v && v <= hi)
                    res.Add(v);
            return res.ToArray();
        }

        /// <summary>Each element of a moved into [lo, hi]: below lo gives lo, above hi gives hi.</summary>
        public static float[] Bound(float[] a, float lo, float hi)
        {
            float[] b = new float[a.Length];
            for (int i = 0; i < a.Length; i++)
                b[i] = a[i] < lo ? lo : (a[i] > hi ? hi : a[i]);
            return b;
        }

        /// <summary>The elements of a followed by those of b.</summary>
        public static float[] Concate(float[] a, float[] b)
        {
            float[] c = new float[a.Length + b.Length];
            Array.Copy(a, 0, c, 0, a.Length);
            Array.Copy(b, 0, c, a.Length, b.Length);
            return c;
        }
    }
}
