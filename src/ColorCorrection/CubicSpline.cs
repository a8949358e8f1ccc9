/*
 * Builds a natural cubic spline through control points and samples it into a dense point array
 * with Y clamped to [0,1]. Setting Points or a different Steps recomputes the samples.
 * SecondDerivatives gives each point's second derivative, and UpdateSplinePoints evaluates each
 * span at evenly spaced x values. GetLutValues and GetNValues then take the first sample at or
 * past a requested x. PointCompare orders by X and, for equal X, puts higher Y first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace VFBPlus2.ColorCorrection
{
    internal class PointCompare : Comparer<PointF>
    {
        public override int Compare(PointF p0, PointF p1)
        {
            int r = p0.X.CompareTo(p1.X);
            if (r != 0)
                return r;
            return p1.Y.CompareTo(p0.Y);
        }
    }
    internal class CubicSpline
    {
        private List<PointF> CtrlPts;
        /// <summary>
        /// The samples hold steps per span plus the exact last control point.
        /// </summary>
        private PointF[] SplinePts;
        private int steps;

        public List<PointF> Points
        {
            get { return this.CtrlPts; }
            // The list is kept by reference, so changes made to it later show only after
            // UpdateSplinePoints runs again.
            set { this.CtrlPts = value; UpdateSplinePoints(); }
        }

        public int Steps
        {
            get { return steps; }
            set
            {
                // The constructor builds the first samples through this setter; since steps starts
                // at 0, passing 0 builds nothing and SplinePts stays null.
                if (this.steps != value)
                {
                    this.steps = value;
                    UpdateSplinePoints();
                }
            }
        }

        /// <summary>
        /// Solves the tridiagonal system (x[i]-x[i-1])/6·M[i-1] + (x[i+1]-x[i-1])/3·M[i] +
        /// (x[i+1]-x[i])/6·M[i+1] = slope difference, where the first and last rows force M to 0. X
        /// must increase strictly, since equal X values give non-finite results, and an empty list
        /// throws.
        /// </summary>
        public static double[] SecondDerivatives(List<PointF> P)
        {
            int size = P.Count;
            double[][] ABC = new double[size][];
            double[] D = new double[size];
            ABC[0] = new double[3];
            ABC[0][1] = 1f;
            for (int i = 1; i < size - 1; i++)
            {
                ABC[i] = new double[3];
                ABC[i][0] = (P[i].X - P[i - 1].X) / 6d;
                ABC[i][1] = (P[i + 1].X - P[i - 1].X) / 3d;
                ABC[i][2] = (P[i + 1].X - P[i].X) / 6d;
                D[i] = (P[i + 1].Y - P[i].Y) / (double)(P[i + 1].X - P[i].X) - (P[i].Y - P[i - 1].Y) / (double)(P[i].X - P[i - 1].X);
            }
            ABC[size - 1] = new double[3];
            ABC[size - 1][1] = 1f;
            // The forward pass removes the sub-diagonal; on the last row the multiplier is 0
            // because that row's A is 0.
            for (int i = 1; i < size; i++)
            {
                double x = ABC[i][0] / ABC[i - 1][1];
                ABC[i][1] = ABC[i][1] - x * ABC[i - 1][2];
                ABC[i][0] = 0;
                D[i] = D[i] - x * D[i - 1];
            }
            // The backward pass removes the super-diagonal, leaving a diagonal system that the
            // last loop divides out.
            for (int i = size - 2; i >= 0; i--)
            {
                double x = ABC[i][2] / ABC[i + 1][1];
                ABC[i][1] = ABC[i][1] - x * ABC[i + 1][0];
                ABC[i][2] = 0;
                D[i] = D[i] - x * D[i + 1];
            }
            double[] resD = new double[size];
            for (int i = 0; i < size; i++)
            {
                resD[i] = D[i] / ABC[i][1];
            }
            return resD;
        }

        public CubicSpline(List<PointF> pts, int step)
        {
            this.CtrlPts = pts;
            Steps = step;
        }

        /// <summary>
        /// Entry i takes the first sample with X &gt;= i/(lutSize-1), without interpolation; e.g.
        /// lutSize 257, entry 128 reads x 0.5. lastIdx carries over because x only grows.
        /// </summary>
        public float[] GetLutValues(int lutSize)
        {
            float[] r = new float[lutSize];
            int lastIdx = 0;
            float lutSizef = lutSize - 1;
            for (int i = 0; i < lutSize-1; i++)
            {
                float x = ((float)i) / lutSizef;
                // This fallback is used when no sample reaches x.
                float y = SplinePts[SplinePts.Length - 1].Y;
                for (int j = lastIdx; j < SplinePts.Length; j++)
                {
                    if (SplinePts[j].X >= x)
                    {
                        lastIdx = j;
                        y = SplinePts[j].Y;
                        break;
                    }
                }
                r[i] = y;
            }
            r[lutSize - 1] = SplinePts[SplinePts.Length - 1].Y;
            return r;
        }
        /// <summary>
        /// Samples n points with x = i/n, so x = 1 is never included (n = 4 gives 0, .25, .5, .75).
        /// Y is flipped to 1-Y and both axes are scaled, and each lookup rescans from the first
        /// sample.
        /// </summary>
        public PointF[] GetNValues(int n, int scaleX, int scaleY)
        {
            PointF[] ptfs = new PointF[n];
            float nf = n;
            for (int i = 0; i < n; i++)
            {
                float in_val = i / nf;
                float out_val = 1 - SplinePts[SplinePts.Length - 1].Y;
                for (int j = 0; j < SplinePts.Length; j++)
                {
                    if (SplinePts[j].X >= in_val)
                    {
                        out_val = 1 - SplinePts[j].Y;
                        break;
                    }
                }
                ptfs[i] = new PointF(in_val * scaleX, out_val * scaleY);
            }
            return ptfs;
        }
        public void UpdateSplinePoints()
        {
            double[] d = SecondDerivatives(CtrlPts);
            // For example, 4 control points at 16 steps give 3·16+1 = 49 samples.
            this.SplinePts = new PointF[steps * (CtrlPts.Count - 1) + 1];
            for (int i = 0; i < CtrlPts.Count - 1; i++)
            {
                PointF p0 = CtrlPts[i];
                PointF p1 = CtrlPts[i + 1];
                float dx = p1.X - p0.X;
                // mul is dx²/6, the factor in front of both second-derivative terms.
                double mul = dx * dx / 6f;
                double delta = (double)dx / (double)steps;
                for (int j = 0; j < steps; j++)
                {
                    double itv = (double)j / (double)steps;
                    double neg_itv = 1 - itv;
                    // At itv = 0 both cubic terms vanish, so the first sample of each span equals
                    // p0.Y exactly.
                    double v = neg_itv * p0.Y + itv * p1.Y +
                        mul * ((neg_itv * neg_itv * neg_itv - neg_itv) * d[i] + (itv * itv * itv - itv) * d[i + 1]);
                    SplinePts[i * steps + j] = new PointF((float)(p0.X + j * delta), (float)Math.Min(Math.Max(v, 0), 1));
                }
            }
            // j never reaches steps, so the closing sample is written here as the last control
            // point itself, without clamping.
            SplinePts[SplinePts.Length - 1] = CtrlPts[CtrlPts.Count - 1];
        }
    }
}
