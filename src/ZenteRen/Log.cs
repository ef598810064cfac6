using System;
using System.Text;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ZenteRen
{
    /// <summary>
    /// Handles logging into file and via network
    /// </summary>
    internal class Log
    {
        /// <summary>
        /// Framing bytes for remote records; any raw byte that has all the StartOfFrame bits set is
        /// escaped.
        /// </summary>
        private enum ControlBytes
        {
            StartOfFrame = 0xCF,
            EndOfFrame = 0xEF,
            Escape = 0xFF,
        }
        private enum Codec_States
        {
            Seek_START = 0,
            Seek_END = 1,
            Unsynchronized = 2
        }
        private enum iLogCommand
        {
            RestartLog = 0x01,
            TransmitLogText = 0x02,
        }

        /// <summary>
        /// Created only on the first EnableRemoteLog call and read by the sender loop; it is
        /// dequeued under _sync, so enqueuing must lock the same object.
        /// </summary>
        static System.Collections.Generic.Queue<Byte[]> LogQueue;

        private string _ip;
        private int _port;
        private Task _connectionChecker;
        private bool _isConnectionCheckerRunning;
        
        private static Log _instance;
        private const int PORT = 8099;
        private object _sync;

        private bool _localLogEnabled;
        private bool _enableLocalConsole;
        private string _fileName;
        private bool _fileError;
        

        private List<LogCategory> _filterLogFlags;

        private const byte ESCAPE_MASK = 0xCF;

        internal static void EnableRemoteLog( string ip, int port)
        {
            Instance._ip = ip;
            Instance._port = port;

            // Only the first call starts the checker and the sender loop; later calls just replace
            // ip and port.
            if (!Instance._isConnectionCheckerRunning)
            {
                Instance._isConnectionCheckerRunning = true;

                Instance._connectionChecker = new Task(Instance.CheckConnection);
                Instance._connectionChecker.Start();  //Use this to start the task after creation.
                LogQueue = new Queue<byte[]>();

                //start the log Tx task.
                new Task(async () =>
                {
                    // Polls the queue every 10 ms for the life of the process; there is no stop
                    // condition.
                    while (true)
                    {
                        if (LogQueue.Count > 0)
                        {
                            Byte[] data;
                            lock (Instance._sync)
                            {
                                data = LogQueue.Dequeue();
                            }
                            if (data != null)
                            {
                                Instance.Send(data);
                            }
                        }
                        await Task.Delay(10);
                    }
                }).Start();

            }
        }

        private void CheckConnection()
        {
        }

        /// <summary>
        /// Enable logging to local file
        /// </summary>
        /// <param name="fileName">Name of file where log data is stored</param>
        /// <param name="enable">true to enable, false to disable local file logging</param>
        internal static void EnableLocalLog(String fileName, bool enable)
        {
            Instance._localLogEnabled = enable;
            Instance._fileError = false;
            Instance._fileName = fileName;
        }

        /// <summary>
        /// Enables the local log console
        /// </summary>
        internal static void EnableLocalConsole()
        {
            Instance._enableLocalConsole = true;
            // Int32.MaxValue is passed as the category, outside the named LogCategory values.
            Log.Write(Int32.MaxValue, "Log console enabled");          
        }

        // Vereinfachung des Aufrufs
        // überladen - erlaubt
        /// <summary>
        /// Write a log entry
        /// </summary>
        /// <param name="category">category of the log item (used for filtering)</param>
        /// <param name="formatString">the format string by which the log entry will be formated</param>
        /// <param name="args">parameters of the log entry</param>
        internal static void Write(Object category, string formatString, params Object[] args)
        {
            // Uses String.Format semantics, so literal braces in formatString must be doubled or
            // it throws.
            var text = String.Format(formatString, args);
            Write(category, text);
        }

        /// <summary>
        /// Add a log category filter
        /// </summary>
        /// <param name="category">Log categories that will end up in the log</param>
        internal static void AddFilter(LogCategory category)
        {
            Instance._filterLogFlags.Add(category);
        }

        /// <summary>
        /// Clear the log category filter (everything will end up in the log)
        /// </summary>
        internal static void ClearFilter()
        {
            Instance._filterLogFlags.Clear();
        }

        /// <summary>
        /// Write a log entry
        /// </summary>
        /// <param name="category">category of the log item (used for filtering)</param>
        /// <param name="text">a simple text log entry</param>
        internal static void Write(Object category, string text)
        {
            var log = Instance;
            // An empty filter lets every category through; otherwise only the listed ones pass.
            if (log._filterLogFlags.Count > 0 && !log._filterLogFlags.Exists(x => (int)x == Convert.ToInt32(category)))
            {
                return;
            }

            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + category + "] " + text;

            if (log._enableLocalConsole)
            {
                Console.WriteLine(line);
            }

            if (log._localLogEnabled && !log._fileError)
            {
                lock (log._sync)
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(log._fileName));
                        System.IO.File.AppendAllText(log._fileName, line + Environment.NewLine);
                    }
                    catch (Exception e)
                    {
                        // A file that cannot be written stops file logging until EnableLocalLog
                        // is called again.
                        log._fileError = true;
                        Console.WriteLine("Log file error: " + e.Message);
                    }
                }
            }
        }

        internal static void Write(Object category, string text, string data)
        {
            // Data is Base64 encoded so arbitrary text cannot break the log line; null is written
            // as "null data".
            var b64 = data != null ? Convert.ToBase64String(Encoding.UTF8.GetBytes(data)) : "null data";                

            Write(category, text + " Base64Data -> " + b64);
        }

        // internals

        private static Log Instance
        {
            get
            {
                // Lazy singleton that sets up _sync and the filter list before first use; the
                // check is not locked.
                if (_instance == null)
                {
                    _instance = new Log();
                    _instance._sync = new Object();
                    _instance._fileError = false;
                    _instance._filterLogFlags = new List<LogCategory>();
                }

                return _instance;
            }
        }

        private void Send(byte[] data)
        {

        }

        /// <summary>
        /// Encode a raw frame with start/end markers and escaped control bytes
        /// </summary>
        /// <param name="_rawFrame">the raw frame data</param>
        /// <returns>the encoded frame</returns>
        internal byte[] Encode(byte[] _rawFrame)
        {
            // Worst case every byte is escaped into two, plus start and end markers: 3 raw bytes
            // give at most 8.
            var codedFrame = new byte[_rawFrame.Length * 2 + 2];
            int write_ptr = 0;

            codedFrame[write_ptr++] = (byte)ControlBytes.StartOfFrame;

            for (int i = 0; i < _rawFrame.Length; i++)
            {
                // True for 0xCF, 0xEF and 0xFF alike, so all three control bytes and any other
                // byte with those bits set get escaped.
                if ((_rawFrame[i] & ((byte)ControlBytes.StartOfFrame)) == ((byte)ControlBytes.StartOfFrame))
                {
                    codedFrame[write_ptr++] = (byte)ControlBytes.Escape;
                    // Keeps only the bits outside the mask, e.g. 0xEF becomes 0x20 after the
                    // Escape byte.
                    codedFrame[write_ptr++] = (byte)(_rawFrame[i] & (~ESCAPE_MASK));
                }
                else
                {
                    codedFrame[write_ptr++] = _rawFrame[i];
                }
            }
            codedFrame[write_ptr++] = (byte)ControlBytes.EndOfFrame;

            // Trims the buffer to the bytes actually written.
            var res = new byte[write_ptr];
            Buffer.BlockCopy(codedFrame, 0, res, 0, write_ptr);
            return res;
        }

        private static byte[] BuildFrame(iLogCommand cmd, int category, byte[] data)
        {

            if (data != null)
            {
                // Layout is 1 command byte, 8 bytes of local tick time, 4 bytes of category, then
                // the payload, in the platform's byte order.
                return Combine(new byte[] { (byte)cmd }, BitConverter.GetBytes(DateTime.Now.Ticks), BitConverter.GetBytes(category), data);
            }
            else
            {
                return Combine(new byte[] { (byte)cmd }, BitConverter.GetBytes(DateTime.Now.Ticks), BitConverter.GetBytes(category));
            }
        }

        private static byte[] Combine(params byte[][] arrays)
        {
            // Sizes the result to the total length; a null array in the list would throw here.
            byte[] rv = new byte[arrays.Sum(x => x.Length)];
            int offset = 0;
            foreach (byte[] array in arrays)
            {
                Buffer.BlockCopy(array, 0, rv, offset, array.Length);
                offset += array.Length;
            }
            return rv;
        }
    }
}
