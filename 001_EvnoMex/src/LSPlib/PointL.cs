namespace LSPlib
{
    /// <summary>
    /// A point, or a vector, in the plane.
    /// </summary>
    public class PointL
    {
        public double X;
        public double Y;

        /// <summary>The point (0, 0).</summary>
        public PointL()
        {
            X = 0;
            Y = 0;
        }

        /// <summary>The point (x, y).</summary>
        public PointL(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>A new point with the same coordinates.</summary>
        public PointL Copy()
        {
            return new PointL(X, Y);
        }

        /// <summary>
        /// A new point moved from this one by length times direction. Example: (1, 1) with
        /// direction (0, 1) and length 2 gives (1, 3).
        /// </summary>
        public PointL VectorSum(PointL direction, double length)
        {
            return new PointL(X + direction.X * length, Y + direction.Y * length);
        }
    }
}
