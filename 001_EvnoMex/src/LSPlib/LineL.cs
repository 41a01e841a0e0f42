using System;

namespace LSPlib
{
    /// <summary>
    /// An unbounded straight line, kept as one of its points and its unit direction (aX, aY).
    /// </summary>
    public class LineL
    {
        /// <summary>Unit direction of the line; both are 0 when its points coincide.</summary>
        public double aX, aY;
        double x0, y0;

        /// <summary>
        /// The line through the first two points, directed from the first to the second. With
        /// fewer than two distinct points the direction is (0, 0).
        /// </summary>
        public LineL(PointL[] p)
        {
            aX = 0;
            aY = 0;
            if (p == null || p.Length == 0)
            {
                x0 = double.NaN;
                y0 = double.NaN;
                return;
            }
            x0 = p[0].X;
            y0 = p[0].Y;
            if (p.Length > 1)
            {
                double dx = p[1].X - x0, dy = p[1].Y - y0;
                double d = Math.Sqrt(dx * dx + dy * dy);
                if (d > 0)
                {
                    aX = dx / d;
                    aY = dy / d;
                }
            }
        }

        /// <summary>
        /// The point where this line crosses line. Parallel lines, or a line without direction,
        /// give a point with NaN coordinates.
        /// </summary>
        public PointL IntersectionPointWith(LineL line)
        {
            // x0 + t * a = line.x0 + u * line.a, solved for t by cross products.
            double den = aX * line.aY - aY * line.aX;
            if (Math.Abs(den) < 1E-12 || double.IsNaN(den))
                return new PointL(double.NaN, double.NaN);
            double t = ((line.x0 - x0) * line.aY - (line.y0 - y0) * line.aX) / den;
            return new PointL(x0 + t * aX, y0 + t * aY);
        }
    }
}
