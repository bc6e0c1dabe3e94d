using System.Collections.Generic;

namespace ZenveRen.Sessions
{
    //holds all logic dealing with the magnetometer calibration sessino 
    public class MagCalSession : SessionBase
    {
        public double[] FitGoodness { get; set; }
        public double[] DataSpread { get; set; }
        public bool[] OutlierDetected { get; set; }
        public double[] SpikeCount { get; set; }
        public bool[] HasData { get; set; }
        public bool BatchCalibrate { get; set; }

        public MagCalSession()
        {
            SessionProgress = new Progress(30.0, 500.0);
        }
        // stores the indexes of the IMU sensors found. Additionally, it also sets the size
        // of the statistics containers given the amount of sensors found in the session
        public override void UpdateSessionSensors(SdkDataCollection dc)
        {
            var count = 0;
            // A fresh list on each call keeps indexes from an earlier sensor scan from piling up.
            SensorsInSessionIdx = new List<int>();
            for (var i = 0; i < dc.Sensors.Count; ++i)
            {
                if (dc.Sensors[i] != SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU)
                    continue;
                ++count;
                // Position j in the statistics arrays belongs to the sensor at
                // SensorsInSessionIdx[j].
                SensorsInSessionIdx.Add(i);
            }
            // Called after the loop so the arrays match the final IMU count; zero IMUs gives empty
            // arrays.
            UpdateContainers(count);
        }

        // resizes all the statistics containers depending on the amount of sensors found to be
        // in the session.
        public override void UpdateContainers(int x)
        {
            // New arrays on each call drop any earlier statistics and start every slot at 0 or
            // false.
            FitGoodness = new double[x];
            DataSpread = new double[x];
            SpikeCount = new double[x];
            OutlierDetected = new bool[x];
            HasData = new bool[x];
        }
    }
}
