/*
 * Event arguments carrying a single sensor number to handlers.
 */
using System;

namespace ZenveRen.Events
{
    public class SendCurrentSensor : EventArgs
    {
        public int SensorNum { get; set; }

        public SendCurrentSensor(int sensorNum)
        {
            SensorNum = sensorNum;
        }
    }
}
