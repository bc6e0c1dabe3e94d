/*
 * Reads the command line, connects to the TCU and routes messenger notifications, loading state,
 * progress and task status to the console. It then builds one session of the chosen kind. For "of"
 * it streams orientation data until Enter is pressed and reports each IMU sensor's quaternions.
 * For the other commands it calibrates the session's sensors and prints accelerometer offsets or
 * magnetometer fit statistics.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using ZenveRen.Events;
using ZenveRen.Scripting;
using ZenveRen.Sessions;
using ZenveRen.Utilities;

namespace ZenveRen
{
    // console start in place of the original window: connects to the TCU at HOST (localhost by default)
    // and runs one session, printing what the calibrators send through the Messenger.
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The arguments are copied into a list so a leading "--server HOST" pair can be
            // removed: "--server host1 of run1" leaves server "host1" and rest ["of", "run1"].
            var rest = args.ToList();
            var server = "localhost";
            if (rest.Count > 1 && rest[0] == "--server")
            {
                server = rest[1];
                rest.RemoveRange(0, 2);
            }
            var command = rest.FirstOrDefault();
            // && binds tighter than ||, so this accepts exactly one word (acc, mag or mag-batch)
            // or "of" followed by one path; anything else prints usage and exits with 2.
            if (!(rest.Count == 1 && new[] { "acc", "mag", "mag-batch" }.Contains(command) || rest.Count == 2 && command == "of"))
            {
                Console.WriteLine("Usage: ZenveRen [--server HOST] acc | mag | mag-batch | of PATH");
                return 2;
            }

            var dc = new SdkDataCollection { ServerUrl = server };
            // Exit code 1 separates an unreachable server from a usage error.
            if (dc.Connect() == SdkDataCollection.ConnectionStatus.DISCONNECTED)
            {
                Console.WriteLine("The TCU at " + server + " could not be reached.");
                return 1;
            }

            var recipient = new object();
            Messenger.Default.Register<NotificationMessage>(recipient, m =>
            {
                Console.WriteLine(m.Notification);
                // A "Calibrate Sensor" prompt makes the handler wait for Enter before it returns.
                if (m.Notification.StartsWith("Calibrate Sensor"))
                    Console.ReadLine();
            });
            Messenger.Default.Register<LoadingMessage>(recipient, m => Console.WriteLine(m.IsLoading ? "Loading..." : "Loaded."));
            Messenger.Default.Register<Progress>(recipient, m => Console.WriteLine("Progress: " + m.ProgMade + "%"));
            Messenger.Default.Register<CheckTaskFinished>(recipient, m => Console.WriteLine("Task " + m.TaskStatus));

            var manager = new SessionManager();
            // Any command other than acc and of, so mag or mag-batch, gets a MagCalSession, with
            // BatchCalibrate set only for mag-batch.
            SessionBase session = command == "acc" ? new AccCalSession()
                : command == "of" ? new OfSession { Path = rest[1] }
                : new MagCalSession { BatchCalibrate = command == "mag-batch" };
            manager.TaskList.Add(command, session);
            session.UpdateSessionSensors(dc);
            // SensorsInSessionIdx is read only after UpdateSessionSensors(dc); with no sensors,
            // FinalIdx becomes 0.
            manager.FinalIdx = session.SensorsInSessionIdx.LastOrDefault();

            if (command == "of")
            {
                var master = new StartMasterConnection(dc, session);
                master.Start(rest[1]);
                Console.ReadLine();
                master.Stop();
                // Only Trigno IMU slots are reported, with "none" when a slot received no
                // quaternion.
                for (var i = 0; i < dc.Sensors.Count; i++)
                {
                    if (dc.Sensors[i] != SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU)
                        continue;
                    var last = dc.ImuQuatData[i].Select(m => m.Quat.W + " " + m.Quat.X + " " + m.Quat.Y + " " + m.Quat.Z).LastOrDefault();
                    Console.WriteLine("Sensor " + (i + 1) + ": " + dc.ImuQuatData[i].Count + " quaternions, last " + (last ?? "none"));
                }
            }
            else
            {
                CalibrationTaskBase calibrator = command == "acc" ? new CalibrateAcc(dc, session) : new CalibrateMag(dc, session);
                // mag-batch calibrates only the first sensor in the session, then analyses the
                // batch after the loop.
                foreach (var sensor in command == "mag-batch" ? session.SensorsInSessionIdx.Take(1) : session.SensorsInSessionIdx)
                {
                    manager.CurrentSensor = sensor;
                    calibrator.RunCalibration(sensor);
                    if (command != "acc")
                        continue;
                    // For acc, the measurements are read after each sensor's calibration and
                    // turned into offsets printed to four decimals.
                    dc.GetAccData(ref session.MeasurementGroup[sensor], sensor);
                    var offsets = CalculateAccOffsets.Calculate(session.MeasurementGroup[sensor]);
                    Console.WriteLine("Sensor " + (sensor + 1) + " offsets: " + string.Join(" ", offsets.Select(o => o.ToString("F4"))));
                }
                if (command == "mag-batch")
                    ((CalibrateMag)calibrator).AnalyzeCalibrationBatch();
                var mag = session as MagCalSession;
                // The loop runs only for a MagCalSession, and k indexes the statistic arrays in
                // the same order as SensorsInSessionIdx.
                for (var k = 0; mag != null && k < mag.SensorsInSessionIdx.Count; k++)
                {
                    Console.WriteLine("Sensor " + (mag.SensorsInSessionIdx[k] + 1) + ": FitGoodness " + mag.FitGoodness[k].ToString("F3")
                        + ", DataSpread " + mag.DataSpread[k].ToString("F2") + ", SpikeCount " + mag.SpikeCount[k]
                        + ", OutlierDetected " + mag.OutlierDetected[k]);
                }
                session.Passed = true;
            }

            Console.WriteLine("Sessions completed: " + manager.SessionsCompleted + " of " + manager.TotalSessions);
            dc.Disconnect();
            return 0;
        }
    }
}
