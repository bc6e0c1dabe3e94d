/*
 * Runs the client against a TrignoServer started in-process on the fixed localhost ports. It
 * covers connecting and reading slot types, start and stop of streaming, accelerometer and
 * magnetometer calibration, batch analysis and the orientation filter. Each test holds the server
 * in a using block, so its listeners are stopped before the next test binds the same ports. Slot
 * codes are L for an IMU and D for a standard sensor, and the still flag freezes the simulated
 * motion at t = 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using TrignoStandIn;
using Xunit;
using ZenveRen.Events;
using ZenveRen.Scripting;
using ZenveRen.Sessions;
using ZenveRen.Utilities;
using SensorTypes = ZenveRen.SdkDataCollection.SensorTypes;

namespace ZenveRen.Tests
{
    // each job against the TCU stand-in, started in-process
    public class TcuTests
    {
        /// <summary>
        /// Asserting CONNECTED here makes a failed connection stop the test at once, not at a later
        /// call.
        /// </summary>
        private static SdkDataCollection Connect()
        {
            var dc = new SdkDataCollection { ServerUrl = "localhost" };
            Assert.Equal(SdkDataCollection.ConnectionStatus.CONNECTED, dc.Connect());
            return dc;
        }

        [Fact]
        public void ConnectReadsTheSlotTypes()
        {
            // No server is running yet, so Connect is expected to report DISCONNECTED.
            Assert.Equal(SdkDataCollection.ConnectionStatus.DISCONNECTED, new SdkDataCollection { ServerUrl = "localhost" }.Connect());
            using (var tcu = new TrignoServer(new[] { "L", "D" }, true))
            {
                tcu.Start();
                var dc = Connect();
                // Slots 3 to 16 have no type, so the server answers "INVALID SENSOR NUMBER" for
                // them. Those slots are expected as NO_SENSOR, giving 16 entries in all.
                Assert.Equal(new[] { SensorTypes.SENSOR_TRIGNO_IMU, SensorTypes.STANDARD_TRIGNO }.Concat(Enumerable.Repeat(SensorTypes.NO_SENSOR, 14)), dc.Sensors);
                Assert.True(dc.Disconnect());
            }
        }

        [Fact]
        public void StartStopCollectsImuData()
        {
            using (var tcu = new TrignoServer(new[] { "L", "D" }, false))
            {
                tcu.Start();
                var dc = Connect();
                // Each list records the size of Buffer[0] for every event raised, one list per
                // sensor kind.
                var batches = new List<int>[] { new List<int>(), new List<int>(), new List<int>() };
                dc.SendAccData += (s, e) => batches[0].Add(e.Buffer[0].Count);
                dc.SendGyroData += (s, e) => batches[1].Add(e.Buffer[0].Count);
                dc.SendMagData += (s, e) => batches[2].Add(e.Buffer[0].Count);
                Assert.True(dc.Start());
                // At 148 frames a second, 500 ms is about 74 frames.
                Thread.Sleep(500);
                Assert.True(dc.Stop());

                // The server writes zeros for non-IMU slots, so every list is expected to hold
                // samples.
                Assert.All(dc.ImuAccData.Concat(dc.ImuGyroData).Concat(dc.ImuMagData), data => Assert.True(data.Count() > 0));
                Assert.All(batches, sizes => Assert.True(sizes.Count > 0 && sizes.All(n => n == 5)));
                MeasurementSet<float> acc = null, mag = null;
                // Null refs are passed, and the filled sets are expected to match slot index 0's
                // stored acc Z and mag X values.
                dc.GetAccData(ref acc, 0);
                dc.GetMagData(ref mag, 0);
                Assert.Equal(dc.ImuAccData[0].Select(m => m.Z), acc.Select(m => m.Z));
                Assert.Equal(dc.ImuMagData[0].Select(m => m.X), mag.Select(m => m.X));
                Assert.True(dc.Disconnect());
            }
        }

        [Fact]
        public void AccCalibrationGivesGravityPlusBias()
        {
            // The IMU sits in slot 2, index 1, and stays still, so its readings are constant apart
            // from noise of deviation 0.002.
            using (var tcu = new TrignoServer(new[] { "D", "L" }, true))
            {
                tcu.Start();
                var dc = Connect();
                var session = new AccCalSession { SessionProgress = new Progress(2.0, 100.0) };
                session.UpdateSessionSensors(dc);
                var loading = new List<bool>();
                var progress = new List<int>();
                var finished = new List<CheckTaskFinished.Status>();
                var recipient = new object();
                Messenger.Default.Register<LoadingMessage>(recipient, m => loading.Add(m.IsLoading));
                Messenger.Default.Register<Progress>(recipient, m => progress.Add(m.ProgMade));
                Messenger.Default.Register<CheckTaskFinished>(recipient, m => finished.Add(m.TaskStatus));

                // The expected messages are loading on and then off, progress ending at 100, and a
                // single RESULTS status.
                new CalibrateAcc(dc, session).RunCalibration(1);

                Assert.Equal(new[] { true, false }, loading);
                Assert.Equal(100, progress.Last());
                Assert.Equal(new[] { CheckTaskFinished.Status.RESULTS }, finished);
                dc.GetAccData(ref session.MeasurementGroup[1], 1);
                var offsets = CalculateAccOffsets.Calculate(session.MeasurementGroup[1]);
                // Acc(2, 0) is gravity in slot 2's frame at t = 0 plus the bias (0.01, -0.02,
                // 0.03). The 0.005 tolerance covers the noise left in the mean.
                var expected = TrignoServer.Acc(2, 0);
                for (var i = 0; i < 3; i++)
                    Assert.Equal(expected[i], offsets[i], 0.005);
                dc.Disconnect();
            }
        }

        [Fact]
        public void MagCalibrationRatesTheTumblingSensor()
        {
            using (var tcu = new TrignoServer(new[] { "D", "L" }, false))
            {
                tcu.Start();
                var dc = Connect();
                var session = new MagCalSession { SessionProgress = new Progress(6.0, 200.0) };
                session.UpdateSessionSensors(dc);
                var notes = new List<string>();
                Messenger.Default.Register<NotificationMessage>(new object(), m => notes.Add(m.Notification));

                // Index 1 is slot 2, which the expected notification text names.
                new CalibrateMag(dc, session).RunCalibration(1);

                Assert.Contains("Calibrate Sensor 2 ?", notes);
                // Index 0 of the session's arrays is the one picked IMU. Its field radius is √(20²
                // + 45²) ≈ 49.2 µT with noise 0.2, so goodness near 1 - 0.2/49.2 ≈ 0.996 is
                // expected.
                Assert.InRange(session.FitGoodness[0], 0.99, 1);
                Assert.InRange(session.DataSpread[0], 0.9, 1);
                Assert.True(session.HasData[0]);
                dc.Disconnect();
            }
        }

        [Fact]
        public void BatchAnalysisRatesEveryImuSlot()
        {
            // Two IMU slots, 1 and 3, should each get a rating.
            using (var tcu = new TrignoServer(new[] { "L", "D", "L" }, false))
            {
                tcu.Start();
                var dc = Connect();
                var session = new MagCalSession { SessionProgress = new Progress(1.0, 200.0), BatchCalibrate = true };
                session.UpdateSessionSensors(dc);
                var calibrator = new CalibrateMag(dc, session);
                calibrator.RunCalibration(0);
                // The batch analysis runs after one recording and is expected to fill a rating for
                // each picked slot.
                calibrator.AnalyzeCalibrationBatch();

                Assert.Equal(new[] { true, true }, session.HasData);
                Assert.All(session.FitGoodness, goodness => Assert.InRange(goodness, 0.99, 1));
                dc.Disconnect();
            }
        }

        [Fact]
        public void OrientationFilterStreamsUnitQuaternions()
        {
            using (var tcu = new TrignoServer(new[] { "L", "D" }, false))
            {
                tcu.Start();
                var dc = Connect();
                var batches = 0;
                dc.SendImOfData += (s, e) => batches++;
                var master = new StartMasterConnection(dc, new OfSession { Path = "of" });
                master.Start("of");
                Thread.Sleep(500);
                master.Stop();

                Assert.True(batches > 0);
                Assert.NotEmpty(dc.ImuQuatData[0]);
                // With the filter on, the server sends the noiseless product of two unit
                // axis-angle quaternions, so each norm should be 1 to three decimals after the
                // float conversion.
                Assert.All(dc.ImuQuatData[0], m => Assert.Equal(1, Math.Sqrt(m.Quat.W * m.Quat.W + m.Quat.X * m.Quat.X + m.Quat.Y * m.Quat.Y + m.Quat.Z * m.Quat.Z), 3));
                dc.Disconnect();
            }
        }
    }
}
