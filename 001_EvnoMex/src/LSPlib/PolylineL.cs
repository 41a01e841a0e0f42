using System;
using System.Collections.Generic;

namespace LSPlib
{
    /// <summary>
    /// An open line through the nP vertices P, in order.
    /// </summary>
    public class PolylineL
    {
        public PointL[] P;
        public int nP;

        /// <summary>The polyline through copies of the points p.</summary>
        public PolylineL(PointL[] p)
        {
            P = PointL1D.Copy(p);
            nP = P.Length;
        }

        /// <summary>
        /// The polyline through copies of the points p, leaving out each point that lies within
        /// tol of the previous one kept, so no segment is shorter than tol.
        /// </summary>
        public PolylineL(PointL[] p, double tol)
        {
            List<PointL> kept = new List<PointL>();
            foreach (PointL q in p)
            {
                if (kept.Count > 0 && Dist(kept[kept.Count - 1], q) <= tol)
                    continue;
                kept.Add(q.Copy());
            }
            P = kept.ToArray();
            nP = P.Length;
        }

        /// <summary>The polyline through the points (x[i], y[i]).</summary>
        public PolylineL(double[] x, double[] y)
        {
            P = PointL1D.GetPointLArray(x, y);
            nP = P.Length;
        }

        static double Dist(PointL a, PointL b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Length along the polyline from its start to each vertex; the first is 0. Example:
        /// (0,0), (3,4), (3,10) give {0, 5, 11}.
        /// </summary>
        public double[] GetPerimeterAtVertices()
        {
            double[] per = new double[nP];
            for (int i = 1; i < nP; i++)
                per[i] = per[i - 1] + Dist(P[i - 1], P[i]);
            return per;
        }

        /// <summary>
        /// The point at distance dist along the polyline from its start. p1 gets the vertex that
        /// starts the segment holding the point and direction the unit normal to the left of that
        /// segment, looking along it. A dist outside the polyline is held at its nearer end.
        /// Example: (0,0), (10,0), (10,10) with dist 15 give (10,5), p1 (10,0) and direction (-1,0).
        /// </summary>
        public PointL GetPointFromPerimeter(double dist, ref PointL p1, ref PointL direction)
        {
            // k is the last segment with some length that starts at or before dist, so that
            // zero-length segments give no direction.
            int k = -1;
            double start = 0, len = 0, per = 0;
            for (int i = 0; i + 1 < nP; i++)
            {
                double d = Dist(P[i], P[i + 1]);
                if (d > 0 && (k == -1 || per <= dist))
                {
                    k = i;
                    start = per;
                    len = d;
                }
                per += d;
            }
            if (k == -1)
            {
                p1 = P[0].Copy();
                direction = new PointL(0, 0);
                return P[0].Copy();
            }
            double ux = (P[k + 1].X - P[k].X) / len, uy = (P[k + 1].Y - P[k].Y) / len;
            double t = dist - start;
            if (t < 0)
                t = 0;
            if (t > len)
                t = len;
            p1 = P[k].Copy();
            direction = new PointL(-uy, ux);
            return new PointL(P[k].X + ux * t, P[k].Y + uy * t);
        }

        /// <summary>
        /// The points where this polyline meets other, in order along this polyline, with points
        /// within tol of each other counted once and points within tol of a vertex taken as that
        /// vertex. Where segments overlap, the ends of the other's segment on this one are
        /// returned. With insert set, the points that are not vertices yet are inserted into P
        /// and nP in their order.
        /// </summary>
        public PointL[] GetIntersectionPoints(PolylineL other, bool insert, double tol)
        {
            // Each point found is kept with its segment i of this polyline and its distance s
            // from P[i].
            List<int> seg = new List<int>();
            List<double> along = new List<double>();
            for (int i = 0; i + 1 < nP; i++)
            {
                double rx = P[i + 1].X - P[i].X, ry = P[i + 1].Y - P[i].Y;
                double lr = Math.Sqrt(rx * rx + ry * ry);
                if (lr == 0)
                    continue;
                rx /= lr;
                ry /= lr;
                for (int j = 0; j + 1 < other.nP; j++)
                {
                    PointL b1 = other.P[j], b2 = other.P[j + 1];
                    double sx = b2.X - b1.X, sy = b2.Y - b1.Y;
                    double ls = Math.Sqrt(sx * sx + sy * sy);
                    double qx = b1.X - P[i].X, qy = b1.Y - P[i].Y;
                    double den = ls == 0 ? 0 : (rx * sy - ry * sx) / ls;
                    if (Math.Abs(den) > 1E-12)
                    {
                        sx /= ls;
                        sy /= ls;
                        double t = (qx * sy - qy * sx) / den;
                        double u = (qx * ry - qy * rx) / den;
                        if (-tol <= t && t <= lr + tol && -tol <= u && u <= ls + tol)
                        {
                            seg.Add(i);
                            along.Add(Math.Max(0, Math.Min(lr, t)));
                        }
                    }
                    else
                    {
                        // Parallel (or a zero-length segment of other): its ends that lie on this
                        // segment are the meeting points.
                        AddIfOnSegment(b1, i, rx, ry, lr, tol, seg, along);
                        if (ls > 0)
                            AddIfOnSegment(b2, i, rx, ry, lr, tol, seg, along);
                    }
                }
            }
            // Order along this polyline and drop the points found twice.
            double[] perV = GetPerimeterAtVertices();
            int n = seg.Count;
            int[] order = new int[n];
            double[] pos = new double[n];
            for (int k = 0; k < n; k++)
            {
                order[k] = k;
                pos[k] = perV[seg[k]] + along[k];
            }
            Array.Sort((double[])pos.Clone(), order);
            List<PointL> found = new List<PointL>();
            List<bool> isNew = new List<bool>();
            List<int> foundSeg = new List<int>();
            double lastPos = double.NaN;
            foreach (int k in order)
            {
                if (!double.IsNaN(lastPos) && pos[k] - lastPos <= tol)
                    continue;
                lastPos = pos[k];
                int i = seg[k];
                double lr = Dist(P[i], P[i + 1]);
                PointL p;
                bool nw = false;
                if (along[k] <= tol)
                    p = P[i].Copy();
                else if (lr - along[k] <= tol)
                    p = P[i + 1].Copy();
                else
                {
                    double f = along[k] / lr;
                    p = new PointL(P[i].X + (P[i + 1].X - P[i].X) * f, P[i].Y + (P[i + 1].Y - P[i].Y) * f);
                    nw = true;
                }
                found.Add(p);
                isNew.Add(nw);
                foundSeg.Add(i);
            }
            if (insert && isNew.Contains(true))
            {
                List<PointL> pts = new List<PointL>(nP + found.Count);
                int m = 0;
                for (int i = 0; i < nP; i++)
                {
                    pts.Add(P[i]);
                    for (; m < found.Count && foundSeg[m] <= i; m++)
                        if (isNew[m])
                            pts.Add(found[m].Copy());
                }
                P = pts.ToArray();
                nP = P.Length;
            }
            return found.ToArray();
        }

        /// <summary>
        /// Adds q to the points found when it lies within tol of segment i, of unit direction
        /// (rx, ry) and length lr.
        /// </summary>
        void AddIfOnSegment(PointL q, int i, double rx, double ry, double lr, double tol, List<int> seg, List<double> along)
        {
            double qx = q.X - P[i].X, qy = q.Y - P[i].Y;
            double t = qx * rx + qy * ry;
            double d = Math.Abs(qx * ry - qy * rx);
            if (d <= tol && -tol <= t && t <= lr + tol)
            {
                seg.Add(i);
                along.Add(Math.Max(0, Math.Min(lr, t)));
            }
        }
    }
}
