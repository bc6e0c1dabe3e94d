/*
 * Puts the data collection into orientation-output mode. Start records the path, posts a
 * notification, sends four setup commands with a 200 ms pause after each, then calls StartOF. Stop
 * simply stops collection.
 */
using System.Threading;
using ZenveRen.Sessions;
using GalaSoft.MvvmLight.Messaging;

namespace ZenveRen.Scripting
{
    public class StartMasterConnection
    {
        private SdkDataCollection mDataCollection;
        private SessionBase mSession;
        private string mPath;

        public StartMasterConnection(SdkDataCollection s, SessionBase mcs)
        {
            mDataCollection = s;
            mSession = mcs;
        }

        public void Start(string path)
        {
            mPath = path;

            Messenger.Default.Send(new NotificationMessage("Starting Master"));
            SetupOf();

            mDataCollection.StartOF();
        }
        public void Stop()
        {
            mDataCollection.Stop();
        }

        void SetupOf()
        {
            // Removing CR and LF keeps the path on one command line; a null path is sent as empty
            // quotes.
            string safePath = (mPath ?? "").Replace("\r", "").Replace("\n", "");
            mDataCollection.SendCommand("ORIENTATION PATH '" + safePath + "'");
            Thread.Sleep(200);

            mDataCollection.SendCommand("ORIENTATION DATA QUAT");
            Thread.Sleep(200);

            // Same text as SDK_CMDS.RATE.
            mDataCollection.SendCommand("UPSAMPLE OFF");
            Thread.Sleep(200);

            mDataCollection.SendCommand("ORIENTATION FILTER ON");
            Thread.Sleep(200);
        }
    }
}
