using System;

namespace LSPlib
{
    /// <summary>
    /// The straight segment from P1 to P2.
    /// </summary>
    public class SegmentL
    {
        /// <summary>Length of the segment; 0 when the ends lie within tol of each other.</summary>
        public double D12;
        /// <summary>Unit direction from P1 to P2; (0, 0) when D12 is 0.</summary>
        public PointL V12;
        /// <summary>The line that carries the segment.</summary>
        public LineL LE;
        PointL p1, p2;

        /// <summary>The segment from p1 to p2; ends within tol of each other make it a point.</summary>
        public SegmentL(PointL p1, PointL p2, double tol)
        {
            this.p1 = p1.Copy();
            this.p2 = p2.Copy();
            double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
            D12 = Math.Sqrt(dx * dx + dy * dy);
            if (D12 <= tol)
            {
                D12 = 0;
                V12 = new PointL(0, 0);
            }
            else
                V12 = new PointL(dx / D12, dy / D12);
            LE = new LineL(new PointL[] { this.p1, this.p2 });
        }

        /// <summary>
        /// True when p lies on the segment within tol. dist is then the distance from P1 along
        /// the segment to p.
        /// </summary>
        public bool IsPointOnSegment(PointL p, double tol, ref double dist)
        {
            double dx = p.X - p1.X, dy = p.Y - p1.Y;
            if (D12 == 0)
            {
                dist = 0;
                return Math.Sqrt(dx * dx + dy * dy) <= tol;
            }
            double along = dx * V12.X + dy * V12.Y;
            double across = Math.Abs(dx * V12.Y - dy * V12.X);
            dist = along < 0 ? 0 : (along > D12 ? D12 : along);
            return across <= tol && -tol <= along && along <= D12 + tol;
        }
    }
}
