/*
 * Defines a session that is passed from construction and keeps no per-sensor indexes or
 * statistics.
 */
namespace ZenveRen.Sessions
{
    public class OfSession : SessionBase
    {
        public string Path;

        public OfSession()
        {
            // SessionManager.SessionsCompleted counts this session from creation, without any data
            // collection.
            Passed = true;
        }

        public override void UpdateContainers(int x)
        {
        }

        public override void UpdateSessionSensors(SdkDataCollection dc)
        {
        }
    }

}
