/*
 * Shared base for calibration tasks: it owns a timer whose interval comes from the session's
 * progress object, and each tick advances that progress and broadcasts it through the MVVM Light
 * messenger. Subclasses implement RunCalibration, call StartTimer, and can watch Timer.Enabled,
 * which turns false once progress reaches exactly 100.
 */
using System.Timers;
using ZenveRen.Events;
using ZenveRen.Sessions;
using GalaSoft.MvvmLight.Messaging;

namespace ZenveRen.Scripting
{
    public abstract class CalibrationTaskBase
    {
        protected readonly Timer Timer;
        protected SessionBase LocalSession;
        protected SdkDataCollection.ConnectionStatus Connection;
        protected SdkDataCollection DataCollection;
        public abstract void RunCalibration(int sensor);

        protected CalibrationTaskBase(SdkDataCollection s, SessionBase mcs)
        {
            LocalSession = mcs;
            DataCollection = s;

            Timer = new Timer();
            Timer.Elapsed += timer_tick;
            // The interval is read once here, so later changes to the session's interval do not
            // affect this timer.
            Timer.Interval = LocalSession.SessionProgress.GetInterval();

        }

        protected void StartTimer()
        {
            Timer.Start();
        }

        protected void StopTimer()
        {
            Timer.Stop();
        }

        private void timer_tick(object source, ElapsedEventArgs e)
        {
            LocalSession.SessionProgress.TickUp();
            Messenger.Default.Send(LocalSession.SessionProgress);
            if (LocalSession.SessionProgress.ProgMade == 100)
            {
                Timer.Stop();
            }
        }
    }
}
