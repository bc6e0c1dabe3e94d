/*
 * Tests rules that need no server. MagCalibration's four ratings are checked on synthetic spheres,
 * and the rest covers progress ticking, counting passed sessions, averaging accelerometer offsets
 * and picking IMU slots from a slot list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OrientationFilter;
using Xunit;
using ZenveRen;
using ZenveRen.Sessions;
using ZenveRen.Utilities;

// the TCU's ports are fixed, so the tests that start its stand-in must not overlap
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenveRen.Tests
{
    public class RuleTests
    {
        // rings of samples 15° apart on a sphere of radius 50 (with a ripple of 0.1) around (10, -20, 5)
        private static List<double[]> Sphere(Func<int, bool> keepElevation)
        {
            var samples = new List<double[]>();
            // Eleven rings from -75° to 75°, each with 24 azimuths, give 264 samples when every
            // elevation is kept.
            for (var el = -75; el <= 75; el += 15)
                for (var az = 0; az < 360; az += 15)
                {
                    if (!keepElevation(el))
                        continue;
                    // The ripple leaves the fitted residuals an RMS of about 0.07 rather than
                    // zero. This puts goodness near 1 - 0.07/50 ≈ 0.9986 and gives DetectOutliers
                    // a real limit of roughly 0.35.
                    double e = el * Math.PI / 180, a = az * Math.PI / 180, r = 50 + 0.1 * Math.Sin(7 * samples.Count);
                    samples.Add(new[] { 10 + r * Math.Cos(e) * Math.Cos(a), -20 + r * Math.Cos(e) * Math.Sin(a), 5 + r * Math.Sin(e) });
                }
            return samples;
        }

        private static MagCalibration Fit(List<double[]> s)
        {
            // MagCalibration takes the coordinates as three parallel arrays, so each point is
            // split by axis.
            return new MagCalibration(s.Select(p => p[0]).ToArray(), s.Select(p => p[1]).ToArray(), s.Select(p => p[2]).ToArray());
        }

        [Fact]
        public void MagCalibrationRatesTheSamples()
        {
            var full = Fit(Sphere(el => true));
            Assert.InRange(full.GetFitGoodness(), 0.995, 1.0);
            Assert.Equal(1.0, full.GetDataSpread());
            Assert.Equal(0, full.SpikeDetector());
            Assert.False(full.DetectOutliers());

            // Keeping only the rings above the equator (15° to 75°) should fill half of the 72
            // sectors, that is 36.
            Assert.Equal(0.5, Fit(Sphere(el => el > 0)).GetDataSpread(), 2);

            var jumped = Sphere(el => true);
            // The second half, from sample 132 on, is moved 200 along x. Only the step from sample
            // 131 to 132 grows, to about 200, far beyond five times the unchanged median, so
            // exactly one spike is expected.
            for (var i = jumped.Count / 2; i < jumped.Count; i++)
                jumped[i][0] += 200;
            Assert.Equal(1, Fit(jumped).SpikeDetector());

            var far = Sphere(el => true);
            // This point lies 150 from the centre, about 100 outside the radius of 50, which is
            // well over five times the ripple's RMS.
            far.Add(new[] { 160.0, -20, 5 });
            Assert.True(Fit(far).DetectOutliers());

            // With three samples the constructor stops before fitting, so the residuals stay empty
            // and every rating falls back to 0 or false.
            var few = Fit(Sphere(el => true).Take(3).ToList());
            Assert.Equal(new[] { 0.0, 0, 0 }, new[] { few.GetFitGoodness(), few.GetDataSpread(), few.SpikeDetector() });
            Assert.False(few.DetectOutliers());
        }

        [Fact]
        public void ProgressClimbsStopsAtHundredAndResets()
        {
            // One tick is expected to give 40. A third tick at that rate would pass 100, so the
            // value is expected to be held at 100 there.
            var progress = new Progress(1.0, 400.0);
            progress.TickUp();
            Assert.Equal(40, progress.ProgMade);
            progress.TickUp();
            progress.TickUp();
            Assert.Equal(100, progress.ProgMade);
            progress.Reset();
            Assert.Equal(0, progress.ProgMade);
        }

        [Fact]
        public void SessionsCompletedCountsThePassedSessions()
        {
            var manager = new SessionManager();
            // Only the acc session sets Passed explicitly; the other two keep their defaults, and
            // 2 is asserted over all three.
            manager.TaskList.Add("of", new OfSession());
            manager.TaskList.Add("acc", new AccCalSession { Passed = true });
            manager.TaskList.Add("mag", new MagCalSession());
            Assert.Equal(2, manager.SessionsCompleted);
        }

        [Fact]
        public void AccOffsetsAverageTheMiddleOfTheSamples()
        {
            // X runs 0 to 9. If the double overload reaches index 9, a mean of 5 means it starts
            // at index 1. The float mean of 4.5 then covers indices 1 to 8.
            var samples = Enumerable.Range(0, 10).Select(i => new Measurement<double>(i, 2 * i, -i)).ToList();
            // the double overload takes the sample at 90% too, the float overload stops before it
            Assert.Equal(new[] { 5.0, 10, -5 }, CalculateAccOffsets.Calculate(new MeasurementSet<double>(samples)));
            var floats = samples.Select(m => new Measurement<float>((float)m.X, (float)m.Y, (float)m.Z));
            Assert.Equal(new[] { 4.5f, 9, -4.5f }, CalculateAccOffsets.Calculate(new MeasurementSet<float>(floats)));
        }

        [Fact]
        public void SessionsPickTheImuSlots()
        {
            var dc = new SdkDataCollection { Sensors = new List<SdkDataCollection.SensorTypes>() };
            // Slots IMU, standard, IMU, none should give the indices 0 and 2. The mag session's
            // per-sensor arrays are sized to those two picks.
            dc.Sensors.AddRange(new[] { SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU, SdkDataCollection.SensorTypes.STANDARD_TRIGNO,
                SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU, SdkDataCollection.SensorTypes.NO_SENSOR });
            var acc = new AccCalSession();
            acc.UpdateSessionSensors(dc);
            Assert.Equal(new[] { 0, 2 }, acc.SensorsInSessionIdx);
            var mag = new MagCalSession();
            mag.UpdateSessionSensors(dc);
            Assert.Equal(new[] { 0, 2 }, mag.SensorsInSessionIdx);
            Assert.Equal(2, mag.FitGoodness.Length);
            Assert.Equal(2, mag.HasData.Length);
        }
    }
}
