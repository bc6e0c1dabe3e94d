using System.Collections.Generic;
using System.Linq;

namespace ZenveRen.Sessions
{
    // holds the logic to deal with the sessions, meaning that each session has its
    // own container that holds the session child class in it. It also holds logic
    // to get the size and amount of complete sessions that have elapsed until the
    // current moment and the amount of sesions held in the container.
    public class SessionManager
    {
        // holds all the tests in a dictionary
        public Dictionary<string, SessionBase> TaskList;

        // returns the size of the container
        public int TotalSessions
        {
            get { return TaskList.Count; }
        }

        // holds whether or not the session has been saved to the container
        public bool SessionsSaved { get; set; }
        // holds a current sensor as a point of reference to show a 
        // progress bar that matches its session
        public int CurrentSensor { get; set; }
        // holds the index of the last sensor in the session.
        public int FinalIdx { get; set; }
        public int SessionsCompleted
        {
            // Counts sessions with Passed set, whatever their progress; 0 when the list is empty.
            get { return TaskList.Count(session => session.Value.Passed); }
        }

        public SessionManager()
        {
            TaskList = new Dictionary<string, SessionBase>();
            // Starts at -1, below every valid sensor index, which begin at 0.
            CurrentSensor = -1;
        }
    }

    // holds a flag as either being results, completed or still running
    public class CheckTaskFinished
    {
        public Status TaskStatus { get; set; }

        public enum Status
        {
            RUN, RESULTS, FINISHED
        }
    }
}
