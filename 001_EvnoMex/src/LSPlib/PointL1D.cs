using System;

namespace LSPlib
{
    /// <summary>
    /// Helpers on arrays of points.
    /// </summary>
    public static class PointL1D
    {
        /// <summary>A copy of the array and of each point in it.</summary>
        public static PointL[] Copy(PointL[] p)
        {
            PointL[] c = new PointL[p.Length];
            for (int i = 0; i < p.Length; i++)
                c[i] = p[i].Copy();
            return c;
        }

        /// <summary>The points (x[i], y[i]) for every index of the shorter array.</summary>
        public static PointL[] GetPointLArray(double[] x, double[] y)
        {
            int n = Math.Min(x.Length, y.Length);
            PointL[] p = new PointL[n];
            for (int i = 0; i < n; i++)
                p[i] = new PointL(x[i], y[i]);
            return p;
        }

        /// <summary>The first n points (x[i], z[i]).</summary>
        public static PointL[] GetPointLArray(float[] x, float[] z, int n)
        {
            n = Math.Min(n, Math.Min(x.Length, z.Length));
            PointL[] p = new PointL[n];
            for (int i = 0; i < n; i++)
                p[i] = new PointL(x[i], z[i]);
            return p;
        }
    }
}
