/*
 * Event arguments passing an array of float Measurement lists to handlers; the array reference is
 * stored, not copied.
 */
using System;
using System.Collections.Generic;

namespace ZenveRen.Events
{
    public class SendMeasurementData : EventArgs
    {
        public List<Measurement<float>>[] Buffer { get; set; }

        public SendMeasurementData(List<Measurement<float>>[] buffer)
        {
            Buffer = buffer;
        }
    }
}
