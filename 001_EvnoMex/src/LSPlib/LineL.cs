using System;

namespace LSPlib
{
    /// <summary>
    /// An unbounded straight line through a point along its unit direction (aX, aY), turned so
    /// that aX >= 0.
    /// </summary>
    public class LineL
    {
        /// <summary>The unit direction of the line, with aX >= 0.</summary>
        public double aX, aY;
        double x0, y0;

        /// <summary>
        /// The straight line that best fits all points: through their mean, along the axis of
        /// their widest spread. Two points give the line through both. Example: (0,0) and (0,5),
        /// a north-south line, give aX 0 (to rounding) and aY 1.
        /// </summary>
        public LineL(PointL[] p)
        {
            foreach (PointL pt in p)
            {
                x0 += pt.X;
                y0 += pt.Y;
            }
            x0 /= p.Length;
            y0 /= p.Length;
            double sxx = 0, syy = 0, sxy = 0;
            foreach (PointL pt in p)
            {
                sxx += (pt.X - x0) * (pt.X - x0);
                syy += (pt.Y - y0) * (pt.Y - y0);
                sxy += (pt.X - x0) * (pt.Y - y0);
            }
            // Half of an angle in (-pi, pi], so the cosine is never negative.
            double ang = Math.Atan2(2 * sxy, sxx - syy) / 2;
            aX = Math.Cos(ang);
            aY = Math.Sin(ang);
        }

        /// <summary>
        /// The point where this line crosses line. Parallel lines give a point with NaN
        /// coordinates.
        /// </summary>
        public PointL IntersectionPointWith(LineL line)
        {
            double den = aX * line.aY - aY * line.aX;
            if (Math.Abs(den) < 1E-12)
                return new PointL(double.NaN, double.NaN);
            double t = ((line.x0 - x0) * line.aY - (line.y0 - y0) * line.aX) / den;
            return new PointL(x0 + t * aX, y0 + t * aY);
        }
    }
}
