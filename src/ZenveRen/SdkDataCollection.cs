using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZenveRen.Events;
using OrientationFilter;

namespace ZenveRen
{

    // ========================================================================================
    // External classes used in the process of collecting data from the sensors.
    // Data Collection is responsible for establishing a connection with the server,
    // set up the sensors and it will take charge of starting, stopping the session
    // as well as storing the data from the sensors.

    public class SdkDataCollection
    {
        /// <summary>
        /// Samples per slot collected before a batch event fires. Each aux frame adds one sample
        /// per slot, so with 5 an event goes out after frames 5, 10, 15 and so on.
        /// </summary>
        private const int ImBufferSize = 5;
        public List<SensorTypes> Sensors;

        // Network communications classes
        private TcpClient mCommandSocket;
        private TcpClient mEmgSocket;
        private TcpClient mAccSocket;
        private TcpClient mImuEmgSocket;
        private TcpClient mImuAuxSocket;
        private NetworkStream mCommandStream;
        private NetworkStream mEmgStream;
        private NetworkStream mAccStream;
        private NetworkStream mImuEmgStream;
        private NetworkStream mImuAuxStream;
        private StreamReader mCommandReader;
        private StreamWriter mCommandWriter;

        // Data transfer threads
        private Thread mEmgThread;
        private Thread mAccThread;
        private Thread mImuEmgThread;
        private Thread mImuAuxThread;

        /// <summary>
        /// These are indexed by slot 0 to 15 and are created in Connect, so they are null until a
        /// connect succeeds. Start and StartOF replace their elements rather than clearing them, so
        /// a set a caller still holds keeps the previous session's samples.
        /// </summary>
        public MeasurementSet<float>[] ImuAccData;
        public MeasurementSet<float>[] ImuGyroData;
        public MeasurementSet<float>[] ImuMagData;
        public List<ImOfMeasurement>[] ImuQuatData;

        // Events
        public event SendMeasurementDataEvent SendAccData;
        public event SendMeasurementDataEvent SendGyroData;
        public event SendMeasurementDataEvent SendMagData;
        public event SendImOfMeasurementDataEvent SendImOfData;

        /// <summary>
        /// Maps the type code the server returns for "SENSOR n TYPE?" to a SensorTypes value. A
        /// code missing from this table makes the lookup in Connect throw, and Connect then returns
        /// DISCONNECTED.
        /// </summary>
        private readonly Dictionary<string, SensorTypes> mSensorList = new Dictionary<string, SensorTypes>();

        public bool Connected
        {
            get { return mConnected; }
            set { mConnected = value; }
        }

        public SdkDataCollection()
        {
            mSensorList.Add("AF", SensorTypes.NO_SENSOR);
            mSensorList.Add("A", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("B", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("C", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("D", SensorTypes.STANDARD_TRIGNO);
            mSensorList.Add("E", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("F", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("G", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("H", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("I", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("J", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("K", SensorTypes.OTHER_TRIGNO);
            mSensorList.Add("L", SensorTypes.SENSOR_TRIGNO_IMU);
        }

        // Connect() attempts to make a connection with the server (Trigno Control Utility)
        // it then gets the sensor information and returns DISCONNECTED if something goes wrong
        // or if there is not a sensor list made yet, else it returns CONNECTED
        public ConnectionStatus Connect()
        {
            try
            {
                mCommandSocket = new TcpClient(ServerUrl, WPFChart.DataComms.CommandPort);
                mCommandStream = mCommandSocket.GetStream();
                mCommandReader = new StreamReader(mCommandStream, Encoding.ASCII);
                mCommandWriter = new StreamWriter(mCommandStream, Encoding.ASCII);

                // The two greeting lines are consumed before the first command is sent, so they
                // are not taken as replies to the type queries below.
                Trace.WriteLine(mCommandReader.ReadLine());
                mCommandReader.ReadLine();
                mConnected = true;
                // Sensors is rebuilt on every connect and ends with exactly 16 entries, index 0
                // holding server slot 1.
                Sensors = new List<SensorTypes>();
            }
            catch (Exception)
            {
                return ConnectionStatus.DISCONNECTED;
            }

            try
            {
                // The server numbers slots from 1 to 16, while Sensors and the data arrays are
                // indexed from 0.
                for (var sensorCounter = 1; sensorCounter <= 16; sensorCounter++)
                {
                    var query_str = @"SENSOR " + sensorCounter + @" TYPE?";
                    var response = WPFChart.DataComms.SendCommand(mConnected, query_str, mCommandWriter, mCommandReader);

                    // A reply containing "INVALID" marks an empty slot. Any other reply must be a
                    // key of mSensorList, or a KeyNotFoundException reaches the catch below.
                    Sensors.Add(response.Contains("INVALID") ? SensorTypes.NO_SENSOR : mSensorList[response]);
                }
            }
            catch (Exception)
            {
                // This sends QUIT and closes the command connection, so a failed query does not
                // leave the socket open while DISCONNECTED is reported.
                Disconnect();
                return ConnectionStatus.DISCONNECTED;
            }

            // The arrays are sized for all 16 slots, however many sensors are present, because
            // every frame the workers read carries a value set for each of the 16 slots.
            ImuAccData = new MeasurementSet<float>[16];
            ImuGyroData = new MeasurementSet<float>[16];
            ImuMagData = new MeasurementSet<float>[16];
            ImuQuatData = new List<ImOfMeasurement>[16];
            for (var i = 0; i < ImuAccData.Length; ++i)
            {
                ImuAccData[i] = new MeasurementSet<float>();
                ImuGyroData[i] = new MeasurementSet<float>();
                ImuMagData[i] = new MeasurementSet<float>();
            }

            // The reply to this command is not checked.
            WPFChart.DataComms.SendCommand(mConnected, @"ORIENTATION FILTER OFF", mCommandWriter,
                mCommandReader);

            return ConnectionStatus.CONNECTED;
        }

        // Tests whether or not the SDK is connected to the server(TCU), sends the 
        // command to disconnect from it and closes the command and aux streams and sockets.
        // Returns false if data collection is still running, else it returns true
        public bool Disconnect()
        {
            // Disconnect refuses while collection runs. Stop clears mRunning first, so call Stop
            // before Disconnect.
            if (mRunning)
            {
                return false;
            }

            // mConnected is handed to SendCommand, so it is cleared only after QUIT has gone out.
            WPFChart.DataComms.SendCommand(mConnected, @"QUIT", mCommandWriter, mCommandReader);
            mConnected = false;

            if (mCommandReader != null)
            {
                mCommandReader.Close();
            }
            if (mCommandWriter != null)
            {
                mCommandWriter.Close();
            }
            if (mCommandStream != null)
            {
                mCommandStream.Close();
            }
            if (mCommandSocket != null)
            {
                mCommandSocket.Close();
            }
            if (mImuAuxStream != null)
            {
                mImuAuxStream.Close();
            }
            if (mImuAuxSocket != null)
            {
                mImuAuxSocket.Close();
            }

            return true;
        }

        // sends the command to the server (TCU) and returns
        // its response to the caller
        public string SendCommand(string command)
        {
            return WPFChart.DataComms.SendCommand(mConnected, command, mCommandWriter, mCommandReader);
        }

        // resets the acc, gyro and mag containers, opens the data streams and
        // starts the reading threads, then sends the command to start the collection
        // and waits for a response from the server, if it is not OK
        // it returns false, else it returns true to the caller
        public bool Start()
        {
            // Connect must have succeeded first. Apart from this flag, the containers reset below
            // are only allocated there.
            if (!mConnected)
            {
                return false;
            }

            // Reset containers
            for (var i = 0; i < ImuAccData.Length; ++i)
            {
                ImuAccData[i] = new MeasurementSet<float>();
                ImuGyroData[i] = new MeasurementSet<float>();
                ImuMagData[i] = new MeasurementSet<float>();
            }

            // All four data ports are opened even though only the aux stream's data is kept, and
            // the other three are only drained. TcpClient throws a SocketException if a port
            // refuses, and nothing here catches it.
            mEmgSocket = new TcpClient(ServerUrl, WPFChart.DataComms.EmgPort);
            mAccSocket = new TcpClient(ServerUrl, WPFChart.DataComms.AccPort);
            mImuEmgSocket = new TcpClient(ServerUrl, WPFChart.DataComms.ImuEmgDataPort);
            mImuAuxSocket = new TcpClient(ServerUrl, WPFChart.DataComms.ImuAuxDataPort);

            mEmgStream = mEmgSocket.GetStream();
            mAccStream = mAccSocket.GetStream();
            mImuEmgStream = mImuEmgSocket.GetStream();
            mImuAuxStream = mImuAuxSocket.GetStream();

            mEmgThread = new Thread(EmgWorker) { IsBackground = true };
            mAccThread = new Thread(AccWorker) { IsBackground = true };
            mImuEmgThread = new Thread(ImuEmgWorker) { IsBackground = true };
            mImuAuxThread = new Thread(ImuAuxWorker) { IsBackground = true };
            // mRunning is set before the threads start, because each worker loop exits as soon as
            // it reads false.
            mRunning = true;

            mEmgThread.Start();
            mAccThread.Start();
            mImuEmgThread.Start();
            mImuAuxThread.Start();

            // Turn off upsampling so the data arrives at the native sensor rate.
            WPFChart.DataComms.SendCommand(mConnected, @"UPSAMPLE OFF", mCommandWriter, mCommandReader);

            // Send the start command and wait for response
            var response = WPFChart.DataComms.SendCommand(mConnected, @"START", mCommandWriter, mCommandReader);
            // A reply not starting with "OK" clears mRunning, and the workers then leave their
            // loops within about one read timeout.
            if (response.StartsWith("OK"))
            {
                return true;
            }
            mRunning = false;
            return false;
        }

        // same as start, but for the orientation data of the IMU sensors,
        // resets the quaternion containers instead.
        public bool StartOF()
        {
            if (!mConnected)
            {
                return false;
            }

            // Reset containers
            for (var i = 0; i < ImuQuatData.Length; ++i)
            {
                ImuQuatData[i] = new List<ImOfMeasurement>();
            }

            // The same four ports are used as in Start. Only the aux worker differs, reading
            // orientation records instead of raw IMU samples.
            mEmgSocket = new TcpClient(ServerUrl, WPFChart.DataComms.EmgPort);
            mAccSocket = new TcpClient(ServerUrl, WPFChart.DataComms.AccPort);
            mImuEmgSocket = new TcpClient(ServerUrl, WPFChart.DataComms.ImuEmgDataPort);
            mImuAuxSocket = new TcpClient(ServerUrl, WPFChart.DataComms.ImuAuxDataPort);

            mEmgStream = mEmgSocket.GetStream();
            mAccStream = mAccSocket.GetStream();
            mImuEmgStream = mImuEmgSocket.GetStream();
            mImuAuxStream = mImuAuxSocket.GetStream();

            mEmgThread = new Thread(EmgWorker) { IsBackground = true };
            mAccThread = new Thread(AccWorker) { IsBackground = true };
            mImuEmgThread = new Thread(ImuEmgWorker) { IsBackground = true };
            mImuAuxThread = new Thread(ImuOfWorker) { IsBackground = true };
            mRunning = true;

            mEmgThread.Start();
            mAccThread.Start();
            mImuEmgThread.Start();
            mImuAuxThread.Start();

            // Turn off upsampling so the data arrives at the native sensor rate.
            WPFChart.DataComms.SendCommand(mConnected, @"UPSAMPLE OFF", mCommandWriter, mCommandReader);

            // Send the start command and wait for response
            var response = WPFChart.DataComms.SendCommand(mConnected, @"START", mCommandWriter, mCommandReader);
            if (response.StartsWith("OK"))
            {
                return true;
            }
            mRunning = false;
            return false;
        }

        // Stops the data collection via the SendCommand function and then
        // proceeds to wait for a response from the server (TCU), if it does not 
        // receive OK it returns false, else it returns true to the caller.
        public bool Stop()
        {
            // mRunning is cleared before STOP is sent so the workers wind down while the server
            // stops. The data sockets stay open and the threads are not awaited.
            mRunning = false;

            var response = WPFChart.DataComms.SendCommand(mConnected, @"STOP", mCommandWriter, mCommandReader);
            return response.StartsWith("OK");
        }

        // currently, the method has 
        // no functionality implemented
        public void GetAccData()
        {
        }
        // currently, the method has 
        // no functionality implemented
        public void GetGyroData()
        {
        }
        // reads all the data from the magnetometer sensor and 
        // it updates a parameter measurement variable for the caller
        public void GetMagData(ref MeasurementSet<float> measurements, int sensorNum)
        {
            // The caller's set is always replaced by a new copy, whatever was passed in.
            measurements = new MeasurementSet<float>();
            for (var i = 0; i < ImuMagData[sensorNum].Count(); ++i)
            {
                measurements.Add(ImuMagData[sensorNum][i]);
            }
        }
        // reads all the data from the acc sensor and 
        // it updates a parameter measurement variable for the caller
        public void GetAccData(ref MeasurementSet<float> measurements, int sensorNum)
        {
            // Unlike GetMagData, this appends to a set that is passed in, so passing the same set
            // twice gives both copies.
            if (measurements == null)
            {
                measurements = new MeasurementSet<float>();
            }
            for (var i = 0; i < ImuAccData[sensorNum].Count(); ++i)
            {
                measurements.Add(ImuAccData[sensorNum][i]);
            }
        }

        // reads and discards the EMG data
        private void EmgWorker()
        {
            // With a one-second timeout, a blocked read throws IOException, so the loop rechecks
            // mRunning even when no data arrives after Stop.
            mEmgStream.ReadTimeout = 1000;

            var br = new BinaryReader(mEmgStream);

            while (mRunning)
            {
                try
                {
                    // One EMG frame is 16 floats, one per slot. They are read only to keep the
                    // stream drained.
                    for (var i = 0; i < 16; ++i)
                    {
                        br.ReadSingle();
                    }
                }
                catch (IOException)
                {
                    // Continue looping until mRunning = false.
                }
            }
            br.Close();
        }

        // reads and discards the acc data
        private void AccWorker()
        {
            mAccStream.ReadTimeout = 1000;

            var br = new BinaryReader(mAccStream);

            while (mRunning)
            {
                try
                {
                    // An acc frame holds three floats per slot, 48 in all.
                    for (var i = 0; i < 16; ++i)
                    {
                        br.ReadSingle();
                        br.ReadSingle();
                        br.ReadSingle();
                    }
                }
                catch (IOException)
                {
                    // Continue looping until mRunning = false.
                }
            }
            br.Close();
        }

        // reads and discards the IMU EMG data
        private void ImuEmgWorker()
        {
            mImuEmgStream.ReadTimeout = 1000;

            var br = new BinaryReader(mImuEmgStream);

            while (mRunning)
            {
                try
                {
                    // This is the same 16-float frame layout as the EMG stream.
                    for (var i = 0; i < 16; ++i)
                    {
                        br.ReadSingle();
                    }
                }
                catch (IOException)
                {
                    // Continue looping until mRunning = false.
                }
            }
            br.Close();
        }

        // reads the acc, gyro and mag data from the aux port and stores it
        // into the containers of each sensor.
        // Additionally, it invokes the send data events 
        // for every batch of measurements
        private void ImuAuxWorker()
        {
            mImuAuxStream.ReadTimeout = 1000;

            var br = new BinaryReader(mImuAuxStream);

            // These per-slot lists hold the samples since the last event. After each event they
            // are replaced rather than cleared, so a handler may keep the arrays it receives.
            var accounter =
                Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
            var gyrocounter =
                Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
            var magcounter =
                Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();

            while (mRunning)
            {
                try
                {
                    for (var i = 0; i < 16; ++i)
                    {
                        // Each slot takes nine floats per frame: acc, then gyro, then mag, three
                        // each, for 144 floats per frame. C# evaluates the ReadSingle arguments
                        // left to right, so they reach the constructor in stream order.
                        lock (ImAccDataSync)
                        {
                            ImuAccData[i].Add(new Measurement<float>(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
                            accounter[i].Add(ImuAccData[i].LastMeasurement());
                        }
                        lock (ImGyroDataSync)
                        {
                            ImuGyroData[i].Add(new Measurement<float>(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
                            gyrocounter[i].Add(ImuGyroData[i].LastMeasurement());
                        }
                        lock (ImMagDataSync)
                        {
                            ImuMagData[i].Add(new Measurement<float>(br.ReadSingle(), br.ReadSingle(), br.ReadSingle()));
                            magcounter[i].Add(ImuMagData[i].LastMeasurement());
                        }

                    }
                    // Only slot 0 is checked. Every slot gains one sample per frame, so all 16
                    // lists reach ImBufferSize together.
                    if (accounter[0].Count == ImBufferSize)
                    {
                        if (SendAccData != null)
                        {
                            // Handlers run on this worker thread, and a slow handler delays the
                            // next read from the aux stream.
                            SendAccData(this, new SendMeasurementData(accounter));
                        }
                        accounter =
                            Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
                    }
                    if (gyrocounter[0].Count == ImBufferSize)
                    {
                        if (SendGyroData != null)
                        {
                            SendGyroData(this, new SendMeasurementData(gyrocounter));
                        }
                        gyrocounter =
                            Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
                    }
                    if (magcounter[0].Count == ImBufferSize)
                    {
                        if (SendMagData != null)
                        {
                            SendMagData(this, new SendMeasurementData(magcounter));
                        }
                        magcounter =
                            Enumerable.Range(0, 16).Select(i => new List<Measurement<float>>()).ToArray();
                    }
                }
                catch (IOException)
                {
                    Trace.WriteLine(@"Error in acc found");
                }
            }

            br.Close();
        }

        // reads the orientation data from the aux port and stores it
        // into the quaternion containers of each sensor.
        // Additionally, it invokes the send orientation data event 
        // for every batch of measurements
        private void ImuOfWorker()
        {
            mImuAuxStream.ReadTimeout = 1000;

            var br = new BinaryReader(mImuAuxStream);

            var quatCounter =
                Enumerable.Range(0, 16).Select(i => new List<ImOfMeasurement>()).ToArray();

            while (mRunning)
            {
                try
                {

                    for (var i = 0; i < 16; ++i)
                    {
                        // Each slot's record is five floats: the first four go to the Quaternion
                        // constructor in stream order, and the fifth is the second argument. That
                        // makes 80 floats per frame.
                        var ofQuat = new ImOfMeasurement(
                                new Quaternion(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle()),
                                br.ReadSingle());
                        ImuQuatData[i].Add(ofQuat);
                        quatCounter[i].Add(ofQuat);

                    }
                    // As in ImuAuxWorker, slot 0's count stands for all 16 slots.
                    if (quatCounter[0].Count == ImBufferSize)
                    {
                        if (SendImOfData != null)
                        {
                            SendImOfData(this, new SendImOfMeasurementData(quatCounter));
                        }
                        quatCounter = Enumerable.Range(0, 16).Select(i => new List<ImOfMeasurement>()).ToArray();
                    }
                }
                catch (IOException)
                {
                    Trace.WriteLine(@"Error in acc found");
                }
            }

            br.Close();
        }

        // Holds the different states in which a connection can be in. 
        // those are: disconnected = 0, connected = 1, running(receiving data) = 2
        // and conntedandwaiting(for the sensors to respond)
        public enum ConnectionStatus
        {
            DISCONNECTED,
            CONNECTED,
            RUNNING,
            CONNECTED_AND_WAITING
        }

        // holds the possible types of sensors, 
        // those are: the sensors being used in the app, the older-current type
        // of sensors, the other type of sensors and the nonexistent sensors.
        public enum SensorTypes
        {
            SENSOR_TRIGNO_IMU, STANDARD_TRIGNO, OTHER_TRIGNO, NO_SENSOR
        }

        /// <summary>
        /// Readers on other threads lock these while reading the matching container. The aux worker
        /// holds each one only for a single sample add.
        /// </summary>
        public object ImAccDataSync = new object();
        public object ImGyroDataSync = new object();
        public object ImMagDataSync = new object();

        // flags
        private bool mConnected;
        private bool mRunning;

        // Add server URL here
        public string ServerUrl;
    }
}
