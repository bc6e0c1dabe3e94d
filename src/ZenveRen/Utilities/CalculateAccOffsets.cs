/*
 * Estimates per-axis accelerometer offsets by averaging the X, Y and Z readings while skipping
 * about the first and last tenth of the samples. The double and float overloads bound that window
 * slightly differently.
 */
using System;
using System.Linq;

namespace ZenveRen.Utilities
{
    public class CalculateAccOffsets
    {
        public static double[] Calculate(MeasurementSet<double> rawAccMeasurements)
        {
            // With 100 samples, start is 10 and total is 90, and Take(total - start + 1) keeps
            // indexes 10 through 90, which is 81 samples. An empty set makes Average throw
            // InvalidOperationException.
            int start = (int)(rawAccMeasurements.Count() * 0.1f);
            int total = (int)(rawAccMeasurements.Count() * 0.9f);

            var averageX =
                rawAccMeasurements.Skip(start)
                    .Take(total - start + 1)
                    .Select(s => s.X)
                    .Average();
            var averageY =
                rawAccMeasurements.Skip(start)
                    .Take(total - start + 1)
                    .Select(s => s.Y)
                    .Average();
            var averageZ =
                rawAccMeasurements.Skip(start)
                    .Take(total - start + 1)
                    .Select(s => s.Z)
                    .Average();
            return new double[] { averageX, averageY, averageZ };
        }

        public static float[] Calculate(MeasurementSet<float> rawAccMeasurements)
        {
            int start = (int)(rawAccMeasurements.Count() * 0.1f);
            int total = (int)(rawAccMeasurements.Count() * 0.9f);
            float averageX=0, averageY=0, averageZ=0;
            // Unlike the double overload, this loop stops before index total, so 100 samples
            // average indexes 10 through 89.
            for (var i = start; i < total; i++)
            {
                averageX += rawAccMeasurements[i].X;
                averageY += rawAccMeasurements[i].Y;
                averageZ += rawAccMeasurements[i].Z;
            }
            // With an empty or single-sample set, total equals start, and the float division of
            // zero by zero yields NaN.
            averageX = averageX/(total-start);
            averageY = averageY / (total - start);
            averageZ = averageZ / (total - start);
            return new float[] { averageX, averageY, averageZ };
        }

    }
}
