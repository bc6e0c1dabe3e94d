using System;
using System.Linq;

namespace ZenveRen.Sessions
{
    // Holds all the logic to calculate the percentage of time that has passed
    // in a session. It also holds the collection time of a session and the interval
    // time which is the receiver sleep time.
    public class Progress
    {
        // holds the current time that has transpired.
        private double CurrentTime { get; set; }
        // holds the amount of time that a session will take to finish
        private double CollectionTime { get; set; }
        // holds the sleep time between the receivers awakening from sleep.
        private double Interval { get; set; }

        // computes the current percentage by dividing the current time by
        // the collection time and then taking this number and multiplying it
        // by 100. This number is only returned if it is less than 100, else its
        // returned as 100.
        public int ProgMade
        {
            // Example: 7000 of 20000 ms gives 35. The int cast truncates, so 34.9 shows as 34.
            get
            {
                if ((CurrentTime/CollectionTime*100.0) < 100.0)
                    return (int) ((CurrentTime/CollectionTime*100.0));
                // Ticks can overshoot the collection time, so the value is capped at 100.
                return 100;
            }
        }
        
        // constructor that sets the collection time and interval in milliseconds
        public Progress(double collectionTime, double interval)
        {
            // Seconds become milliseconds to match Interval, e.g. 30.0 becomes 30000.
            CollectionTime = collectionTime*1000.0;
            Interval = interval;
        }

        // updates the current time by interval value.
        public void TickUp()
        {
            // No upper bound; time keeps growing until Reset, and only ProgMade caps it.
            CurrentTime += Interval;
        }

        // sets the current time back to 0
        public void Reset()
        {
            CurrentTime = 0;
        }

        public double GetCollectionTime()
        {
            // Converts back to seconds, the unit passed to the constructor.
            return CollectionTime/1000.0;
        }

        public double GetInterval()
        {
            return Interval;
        }
    }
}
