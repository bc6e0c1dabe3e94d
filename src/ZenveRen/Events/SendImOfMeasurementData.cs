/*
 * Event arguments passing an array of ImOfMeasurement lists to handlers; the array reference is
 * stored, not copied.
 */
using System;
using System.Collections.Generic;


namespace ZenveRen.Events
{
    public class SendImOfMeasurementData : EventArgs
    {
        public List<ImOfMeasurement>[] Buffer { get; set; }

        public SendImOfMeasurementData(List<ImOfMeasurement>[] buffer)
        {
            Buffer = buffer;
        }
    }
}
