using System;

namespace LSPlib
{
    /// <summary>
    /// An unbounded straight line aX * x + aY * y = c, where (aX, aY) is its unit normal.
    /// </summary>
    public class LineL
    {
        /// <summary>Coefficients of x and y: the unit normal, to the right of the line's direction.</summary>
        public double aX, aY;
        double c;

        /// <summary>
        /// The line through the first two points. Example: (0,0) and (0,5), a north-south line,
        /// give aX 1 and aY 0, the line x = 0.
        /// </summary>
        public LineL(PointL[] p)
        {
            double dx = p[1].X - p[0].X, dy = p[1].Y - p[0].Y;
            double d = Math.Sqrt(dx * dx + dy * dy);
            aX = dy / d;
            aY = -dx / d;
            c = aX * p[0].X + aY * p[0].Y;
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
            return new PointL((c * line.aY - aY * line.c) / den, (aX * line.c - c * line.aX) / den);
        }
    }
}
