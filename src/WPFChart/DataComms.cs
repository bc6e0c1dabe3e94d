using System.IO;

namespace WPFChart
{
    /// <summary>
    /// Wraps the line-based command exchange with the base station and holds the port numbers used
    /// for each data stream.
    /// </summary>
    class DataComms
    {
        // Port numbers
        public const int CommandPort = 50040;
        public const int EmgPort = 50041;
        public const int AccPort = 50042;
        public const int ImuEmgDataPort = 50043;
        public const int ImuAuxDataPort = 50044;

        /// <summary>
        /// Returns "Not connected." without touching either stream when connected is false.
        /// Otherwise it returns the first reply line, which is null if the stream has ended.
        /// </summary>
        public static string SendCommand(bool connected, string command, StreamWriter commandWriter, StreamReader commandReader)
        {
            string c = "";

            if (connected)
            {
                commandWriter.WriteLine(command); // Send command
                // The blank line ends the command.
                commandWriter.WriteLine(); // Always extra end of line after command
                commandWriter.Flush(); // Needed to send rest of command

                c = commandReader.ReadLine();
                // Discards the blank line after each reply. Otherwise the next command's ReadLine
                // would return it instead of that command's own reply.
                commandReader.ReadLine(); // Always flush extra end of line at end of command
            }
            else return "Not connected.";

            return c;
        }
    }
    public class SDK_CMDS
    {
        public const string COMMAND_QUIT = "QUIT";
        public const string COMMAND_START = "START";
        public const string COMMAND_STOP = "STOP";
        public const string COMMAND_SENSOR_TYPE = "TYPE?";


        /// <summary>
        /// This is the same text that StartMasterConnection sends directly.
        /// </summary>
        public const string RATE = "UPSAMPLE OFF";
        public const string OF_OFF = "ORIENTATION FILTER OFF";
    }
}
