namespace ZenveRen.Sessions
{
    // holds the functionality for the acc calibration session
    public class AccCalSession : SessionBase
    {
        /// <summary>
        /// 20 s collection with 1000 ms ticks: 20 TickUp calls reach 100%, 5% each.
        /// </summary>
        public AccCalSession()
        {
            SessionProgress = new Progress(20.0, 1000.0);
        }

        // stores the indexes of the IMU sensors found and resizes
        // the containers by their count.
        public override void UpdateSessionSensors(SdkDataCollection dc)
        {
            var count = 0;
            for (var i = 0; i < dc.Sensors.Count; ++i)
            {
                // Only IMU sensors take part; other sensor types are skipped, so positions stay as
                // indexes into dc.Sensors.
                if (dc.Sensors[i] != SdkDataCollection.SensorTypes.SENSOR_TRIGNO_IMU)
                    continue;
                ++count;
                // Entries are added to the existing list, so a second call appends to the indexes
                // already held.
                SensorsInSessionIdx.Add(i);
            }
            UpdateContainers(count);
        }

        // the acc calibration session has no statistics containers to resize.
        public override void UpdateContainers(int x)
        {
        }
    }
}
