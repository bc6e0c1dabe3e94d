/*
 * Runs one accelerometer calibration pass on the calling thread: it resets progress, starts
 * acquisition between two loading messages, lets the base timer run progress up to 100, then
 * reports results and stops acquisition.
 */
using System.Threading;
using ZenveRen.Events;
using ZenveRen.Sessions;
using GalaSoft.MvvmLight.Messaging;

namespace ZenveRen.Scripting
{
    public class CalibrateAcc : CalibrationTaskBase
    {
        public int SensorNumber;

        public CalibrateAcc(SdkDataCollection s, SessionBase mcs) : base(s, mcs)
        {
            
        }

        public override void RunCalibration(int sensor)
        {
            SensorNumber = sensor;
            LocalSession.SessionProgress.Reset();

            Messenger.Default.Send(new LoadingMessage { IsLoading = true });
            DataCollection.Start();
            Messenger.Default.Send(new LoadingMessage { IsLoading = false });

            Thread.Sleep(500);
            StartTimer();

            // Polls once a second, so the method can return up to a second after the timer stops.
            while (Timer.Enabled)
            {
                Thread.Sleep(1000);
            }

            Messenger.Default.Send(new CheckTaskFinished { TaskStatus = CheckTaskFinished.Status.RESULTS });

            DataCollection.Stop();
        }
    }
}
