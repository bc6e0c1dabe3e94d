using System;
using System.Collections.Generic;
using System.Linq;

namespace OrientationFilter
{
    // Fits a sphere to one sensor's raw magnetometer samples by linear least squares:
    // the centre is the hard-iron offset and the radius is the field strength.
    // The statistics tell how well the samples can be trusted for a calibration.
    public class MagCalibration
    {
        private readonly double[][] mSamples;
        private readonly double[] mCentre = new double[3];
        private readonly double mRadius;
        // distance of each sample to the centre less the radius, empty when there is nothing to fit
        private readonly double[] mResiduals = new double[0];

        public MagCalibration(double[] x, double[] y, double[] z)
        {
            mSamples = Enumerable.Range(0, x.Length).Select(i => new[] { x[i], y[i], z[i] }).ToArray();
            if (mSamples.Length < 4)
                return;

            // x² + y² + z² = 2a·x + 2b·y + 2c·z + d, solved through its normal equations
            var normal = new double[4, 5];
            foreach (var s in mSamples)
            {
                var row = new[] { 2 * s[0], 2 * s[1], 2 * s[2], 1.0, s[0] * s[0] + s[1] * s[1] + s[2] * s[2] };
                for (var r = 0; r < 4; r++)
                    for (var c = 0; c < 5; c++)
                        normal[r, c] += row[r] * row[c];
            }
            var p = Solve(normal);
            Array.Copy(p, mCentre, 3);
            mRadius = Math.Sqrt(p[3] + p[0] * p[0] + p[1] * p[1] + p[2] * p[2]);
            mResiduals = mSamples.Select(s => Distance(s, mCentre) - mRadius).ToArray();
        }

        // 1 - RMS(distance to centre - radius) / radius, at least 0. A perfect sphere gives 1.
        public double GetFitGoodness()
        {
            if (mResiduals.Length == 0)
                return 0;
            return Math.Max(0, 1 - Rms() / mRadius);
        }

        // share of the 12 azimuth x 6 elevation sectors of 30° around the centre that hold a sample.
        public double GetDataSpread()
        {
            if (mResiduals.Length == 0)
                return 0;
            var sector = Math.PI / 6;
            var occupied = new HashSet<int>();
            foreach (var s in mSamples)
            {
                double dx = s[0] - mCentre[0], dy = s[1] - mCentre[1], dz = s[2] - mCentre[2];
                var azimuth = Math.Min(11, (int)((Math.Atan2(dy, dx) + Math.PI) / sector));
                var elevation = Math.Min(5, (int)((Math.Asin(dz / Distance(s, mCentre)) + Math.PI / 2) / sector));
                occupied.Add(azimuth * 6 + elevation);
            }
            return occupied.Count / 72.0;
        }

        // number of steps between consecutive samples longer than 5 times the median step.
        public int SpikeDetector()
        {
            if (mResiduals.Length == 0)
                return 0;
            var steps = Enumerable.Range(1, mSamples.Length - 1).Select(i => Distance(mSamples[i], mSamples[i - 1])).ToArray();
            var median = steps.OrderBy(d => d).ElementAt(steps.Length / 2);
            return steps.Count(d => d > 5 * median);
        }

        // true when a sample lies farther from the sphere than 5 times the RMS of the distances.
        public bool DetectOutliers()
        {
            if (mResiduals.Length == 0)
                return false;
            var limit = 5 * Rms();
            return mResiduals.Any(r => Math.Abs(r) > limit);
        }

        private double Rms()
        {
            return Math.Sqrt(mResiduals.Average(r => r * r));
        }

        private static double Distance(double[] a, double[] b)
        {
            return Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]) + (a[2] - b[2]) * (a[2] - b[2]));
        }

        // Gauss-Jordan elimination with partial pivoting of a 4 x 5 augmented matrix.
        private static double[] Solve(double[,] m)
        {
            for (var col = 0; col < 4; col++)
            {
                var pivot = col;
                for (var r = col + 1; r < 4; r++)
                    if (Math.Abs(m[r, col]) > Math.Abs(m[pivot, col]))
                        pivot = r;
                for (var c = 0; c < 5; c++)
                {
                    var t = m[col, c];
                    m[col, c] = m[pivot, c];
                    m[pivot, c] = t;
                }
                for (var r = 0; r < 4; r++)
                {
                    if (r == col)
                        continue;
                    var f = m[r, col] / m[col, col];
                    for (var c = col; c < 5; c++)
                        m[r, c] -= f * m[col, c];
                }
            }
            return Enumerable.Range(0, 4).Select(i => m[i, 4] / m[i, i]).ToArray();
        }
    }
}
