/*
 * Collects magnetometer samples while the base timer runs progress to 100, then fits them with
 * MagCalibration and stores fit goodness, data spread, spike count and outlier detection in a
 * MagCalSession. RunCalibration handles one sensor and blocks its caller throughout.
 * AnalyzeCalibrationBatch reuses data already in DataCollection.ImuMagData and scores every
 * IMU-type sensor in one pass.
 */
using System.Collections.Generic;
using System.Threading;
using ZenveRen.Events;
using ZenveRen.Sessions;
using GalaSoft.MvvmLight.Messaging;
using OrientationFilter;


namespace ZenveRen.Scripting
{
    public class CalibrateMag : CalibrationTaskBase
    {
        public int SensorNumber;

        public CalibrateMag(SdkDataCollection s, SessionBase mcs) : base(s, mcs)
        {
           
        }

        public override void RunCalibration(int sensor)
        {
            
            SensorNumber = sensor;
            LocalSession.SessionProgress.Reset();

            // The prompt shows a one-based number, so sensor index 0 appears as "Calibrate Sensor
            // 1 ?".
            Messenger.Default.Send(new NotificationMessage("Calibrate Sensor " + (SensorNumber + 1) + " ?"));

            Messenger.Default.Send(new LoadingMessage { IsLoading = true });
            DataCollection.Start();
            Messenger.Default.Send(new LoadingMessage { IsLoading = false });

            Thread.Sleep(500);
            StartTimer();

            while (Timer.Enabled)
            {
                Thread.Sleep(1000);
            }

            // Acquisition stops before ImuMagData is read below.
            DataCollection.Stop();

            List<double> input1 = new List<double>();
            List<double> input2 = new List<double>();
            List<double> input3 = new List<double>();

            // Splits each sample into separate X, Y and Z arrays, the form MagCalibration's
            // constructor takes.
            foreach (var c in DataCollection.ImuMagData[sensor])
            {
                input1.Add(c.X);
                input2.Add(c.Y);
                input3.Add(c.Z);
            }

            MagCalibration magCal = new MagCalibration(input1.ToArray(), input2.ToArray(), input3.ToArray());

            // Results are stored only when the session is a MagCalSession; otherwise the fit is
            // computed and discarded.
            var magSession = LocalSession as MagCalSession;
            if (magSession != null)
            {
                // Result slots follow the order of SensorsInSessionIdx, not the raw sensor index:
                // with [2, 5], sensor 5 writes slot 1.
                int offset = magSession.SensorsInSessionIdx.IndexOf(sensor);
                magSession.FitGoodness[offset] = magCal.GetFitGoodness();
                magSession.DataSpread[offset] = magCal.GetDataSpread();
                magSession.SpikeCount[offset] = magCal.SpikeDetector();
                magSession.OutlierDetected[offset] = magCal.DetectOutliers();
                magSession.HasData[offset] = true;
            }
        }

        public void AnalyzeCalibrationBatch()
        {
            List<double> input1 = new List<double>();
            List<double> input2 = new List<double>();
            List<double> input3 = new List<double>();

            int sdx = 0;
            // sdx counts IMU sensors only, so with sensor types [IMU, other, IMU] the results go
            // to slots 0 and 1.
            for (int i = 0; i < DataCollection.ImuMagData.Length; i++)
            {
                if (DataCollection.Sensors[i] == SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU)
                {
                    foreach (var c in DataCollection.ImuMagData[i])
                    {
                        input1.Add(c.X);
                        input2.Add(c.Y);
                        input3.Add(c.Z);
                    }

                    MagCalibration magCal = new MagCalibration(input1.ToArray(), input2.ToArray(), input3.ToArray());

                    var magSession = LocalSession as MagCalSession;
                    if (magSession != null)
                    {
                        magSession.FitGoodness[sdx] = magCal.GetFitGoodness();
                        magSession.DataSpread[sdx] = magCal.GetDataSpread();
                        magSession.SpikeCount[sdx] = magCal.SpikeDetector();
                        magSession.HasData[sdx] = true;
                    }

                    sdx++;
                    // Clearing the buffers keeps one sensor's samples out of the next sensor's
                    // fit.
                    input1.Clear();
                    input2.Clear();
                    input3.Clear();
                }
            }

        }
    }
}
