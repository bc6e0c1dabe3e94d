using System.Collections.Generic;

namespace ZenveRen.Sessions
{
    // holds the base functionality with addition of firther data containers
    // that children might use to hold data, the path to where the data will be saved
    // and wheter or not it has passed.
    public abstract class SessionBase
    {
        public Progress SessionProgress;

        protected SessionBase()
        {
            SensorsInSessionIdx = new List<int>();
            // Fixed length of 16; every entry stays null until assigned.
            MeasurementGroup = new MeasurementSet<float>[16];
        }

        public bool Passed { get; set; }

        public string SavePath { get; set; }

        public List<int> SensorsInSessionIdx { get; protected set; }
        public MeasurementSet<float>[] MeasurementGroup { get; set; }

        public abstract void UpdateContainers(int x);
        public abstract void UpdateSessionSensors(SdkDataCollection dc);
    }
}
