// Stand-in for the Delsys Trigno Control Utility (TCU), the server on the sensors' base station,
// with simulated Trigno sensors: the device and its server cannot be had here.
// It listens on localhost only, commands on port 50040 and data on ports 50041-50044, and serves
// one client after another. Run it as `TrignoServer [--still] TYPE...`, one sensor type code a slot
// (L = IMU, D = standard, ...), the slots after the last one empty; the tests start it in-process.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace TrignoStandIn
{
    public class TrignoServer : IDisposable
    {
        public const double FrameRate = 148;
        private static readonly double[] Gravity = { 0, 0, 1 };       // g, what a sensor lying flat reads
        private static readonly double[] EarthField = { 20, 0, -45 }; // µT

        private readonly string[] mSlotTypes = new string[16];
        private readonly bool mStill;
        private readonly TcpListener[] mListeners;
        private readonly Thread mCommandThread;
        private TcpClient mCommandClient;
        private TcpClient[] mDataClients;
        private Thread mStreamThread;
        private volatile bool mStreaming;
        private volatile bool mDisposed;
        private bool mFilterOn;

        public static void Main(string[] args)
        {
            var server = new TrignoServer(args.Where(a => a != "--still").ToArray(), args.Contains("--still"));
            server.Start();
            Console.WriteLine("TCU stand-in listening on localhost, ports 50040-50044; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }

        public TrignoServer(string[] slotTypes, bool still)
        {
            Array.Copy(slotTypes, mSlotTypes, slotTypes.Length);
            mStill = still;
            mListeners = Enumerable.Range(50040, 5).Select(port => new TcpListener(IPAddress.Loopback, port)).ToArray();
            mCommandThread = new Thread(ServeCommands) { IsBackground = true };
        }

        public void Start()
        {
            foreach (var listener in mListeners)
                listener.Start();
            mCommandThread.Start();
        }

        public void Dispose()
        {
            mDisposed = true;
            foreach (var listener in mListeners)
                listener.Stop();
            if (mCommandClient != null)
                mCommandClient.Close();
            mCommandThread.Join();
        }

        // what a slot's IMU sensor reads on its accelerometer at time t, without noise:
        // gravity turned into the sensor's frame plus a bias derived from the slot number.
        public static double[] Acc(int slot, double t)
        {
            return Add(Rotate(Orientation(slot, t), Gravity), new[] { 0.005 * slot, -0.01 * slot, 0.015 * slot });
        }

        private static double[] Mag(int slot, double t)
        {
            return Add(Rotate(Orientation(slot, t), EarthField), new[] { 3.0 * slot, -2.0 * slot, 1.0 * slot });
        }

        // turning rate in the sensor's frame, in deg/s, from q(t)* q(t + h) = (1, w h / 2)
        private static double[] Gyro(int slot, double t)
        {
            const double h = 1e-4;
            var step = Multiply(Conjugate(Orientation(slot, t)), Orientation(slot, t + h));
            return step.Skip(1).Select(v => 2 * v / h * 180 / Math.PI).ToArray();
        }

        // sensor to world, w first: the sensor spins about its z axis once every 5 s and tumbles about
        // the world's y axis twice a second, so that gravity and the field sweep all its directions in 5 s.
        private static double[] Orientation(int slot, double t)
        {
            return Multiply(AxisAngle(1, 4 * Math.PI * t + 0.4 * slot), AxisAngle(2, 0.4 * Math.PI * t + 0.7 * slot));
        }

        private static double[] AxisAngle(int axis, double angle)
        {
            var q = new double[4];
            q[0] = Math.Cos(angle / 2);
            q[axis + 1] = Math.Sin(angle / 2);
            return q;
        }

        private static double[] Multiply(double[] a, double[] b)
        {
            return new[]
            {
                a[0] * b[0] - a[1] * b[1] - a[2] * b[2] - a[3] * b[3],
                a[0] * b[1] + a[1] * b[0] + a[2] * b[3] - a[3] * b[2],
                a[0] * b[2] - a[1] * b[3] + a[2] * b[0] + a[3] * b[1],
                a[0] * b[3] + a[1] * b[2] - a[2] * b[1] + a[3] * b[0]
            };
        }

        private static double[] Conjugate(double[] q)
        {
            return new[] { q[0], -q[1], -q[2], -q[3] };
        }

        // a world vector seen from the sensor: q* v q
        private static double[] Rotate(double[] q, double[] v)
        {
            return Multiply(Multiply(Conjugate(q), new[] { 0, v[0], v[1], v[2] }), q).Skip(1).ToArray();
        }

        private static double[] Add(double[] a, double[] b)
        {
            return a.Select((v, i) => v + b[i]).ToArray();
        }

        private void ServeCommands()
        {
            while (!mDisposed)
            {
                try
                {
                    mCommandClient = mListeners[0].AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is InvalidOperationException)
                {
                    return;
                }
                try
                {
                    var reader = new StreamReader(mCommandClient.GetStream(), Encoding.ASCII);
                    var writer = new StreamWriter(mCommandClient.GetStream(), Encoding.ASCII) { AutoFlush = true };
                    writer.Write("Delsys Trigno System Digital Protocol Version 3.6.0 (stand-in)\r\n\r\n");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length == 0)
                            continue;
                        var answer = Execute(line.Trim());
                        writer.Write(answer + "\r\n\r\n");
                        if (answer == "BYE")
                            break;
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    // the client went away
                }
                StopStream();
                mCommandClient.Close();
            }
        }

        private string Execute(string command)
        {
            var sensor = Regex.Match(command, @"^SENSOR (\d{1,2}) TYPE\?$");
            if (sensor.Success)
            {
                var n = int.Parse(sensor.Groups[1].Value);
                return n >= 1 && n <= 16 && mSlotTypes[n - 1] != null ? mSlotTypes[n - 1] : "INVALID SENSOR NUMBER";
            }
            switch (command)
            {
                case "ORIENTATION FILTER ON":
                case "ORIENTATION FILTER OFF":
                    mFilterOn = command.EndsWith("ON");
                    return "OK";
                case "ORIENTATION DATA QUAT":
                case "UPSAMPLE OFF":
                    return "OK";
                case "START":
                    // the client opens the data connections before it sends START
                    mDataClients = mListeners.Skip(1).Select(l => l.AcceptTcpClient()).ToArray();
                    mStreaming = true;
                    var aux = mDataClients[3].GetStream();
                    var filterOn = mFilterOn;
                    mStreamThread = new Thread(() => Stream(aux, filterOn)) { IsBackground = true };
                    mStreamThread.Start();
                    return "OK";
                case "STOP":
                    StopStream();
                    return "OK";
                case "QUIT":
                    return "BYE";
            }
            return command.StartsWith("ORIENTATION PATH '") ? "OK" : "INVALID COMMAND";
        }

        private void StopStream()
        {
            mStreaming = false;
            if (mStreamThread != null)
                mStreamThread.Join();
            mStreamThread = null;
            if (mDataClients != null)
                foreach (var client in mDataClients)
                    client.Close();
            mDataClients = null;
        }

        // sends one frame of little-endian floats for all 16 slots FrameRate times a second on the IMU AUX
        // port: acc, gyro and mag of each slot, or its quaternion and a reserved float with the filter on.
        private void Stream(NetworkStream aux, bool filterOn)
        {
            var random = new Random(1);
            var clock = Stopwatch.StartNew();
            try
            {
                for (long frame = 0; mStreaming; frame++)
                {
                    var t = frame / FrameRate;
                    while (clock.Elapsed.TotalSeconds < t)
                        Thread.Sleep(1);
                    var buffer = new MemoryStream();
                    var writer = new BinaryWriter(buffer);
                    for (var slot = 1; slot <= 16; slot++)
                        foreach (var value in Sample(slot, mStill ? 0 : t, filterOn, random))
                            writer.Write((float)value);
                    aux.Write(buffer.ToArray(), 0, (int)buffer.Length);
                }
            }
            catch (IOException)
            {
                // the client closed the data connection
            }
        }

        private double[] Sample(int slot, double t, bool filterOn, Random random)
        {
            if (mSlotTypes[slot - 1] != "L")
                return new double[filterOn ? 5 : 9];
            if (filterOn)
                return Orientation(slot, t).Concat(new[] { 0.0 }).ToArray();
            var gyro = mStill ? new double[3] : Gyro(slot, t);
            return Noisy(Acc(slot, t), 0.002, random).Concat(Noisy(gyro, 0.1, random)).Concat(Noisy(Mag(slot, t), 0.2, random)).ToArray();
        }

        // adds gaussian noise of the given deviation (Box-Muller)
        private static double[] Noisy(double[] values, double deviation, Random random)
        {
            return values.Select(v => v + deviation * Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble())).ToArray();
        }
    }
}
