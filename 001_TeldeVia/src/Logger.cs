using System;
using System.IO;
using System.Linq;

namespace TeldeVia
{
     public class Logger
    {
        /// <summary>
        /// Lazily created singleton. Creation is not guarded by a lock.
        /// </summary>
        private static Logger _instance = null;
        
        bool readyState;

        private const string DEFAULT_LOG_FILE_NAME = "InstantRecall.log";
        /// <summary>
        /// All log files live in this folder. Rotation and pruning match files by name inside it.
        /// </summary>
        private string DEFAULT_LOG_FILE_PATH =  Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Contoso Systems\\Instant Recall\\Logs\\";
        /// <summary>
        /// Once the active file grows past 512000 bytes after a write, it is renamed and the next
        /// write starts a new file.
        /// </summary>
        private const long DEFAULT_MAX_LOG_FILE_LENGTH = 512000; //500K
        private const int MAX_LOG_FILE_NUMBER = 100;

        public static Logger Instance
        {
            get {
                if (_instance == null)
                {
                    _instance = new Logger();
                }
                return _instance;
            }
        }

        ///
        /// <c>private Logger()</c>
        /// <summary>
        /// Creates the log directory and writes a separator line.
        /// </summary>
        private Logger()
        {
            // Directory failure only sets readyState false. The separator write below still runs,
            // and its failure is swallowed by UpdateLogFile.
            CreateLogFileDirectory();
            
            // Add Separater if it is the first log
            AddToLog("============================================================================");
        }
        /// <summary>
        /// <c>private bool CreateLogFileDirectory()</c>
        /// </summary>
        /// <returns>false and false readyState variable if the DEFAULT_LOG_FILE_PATH does not exist and unable to create one</returns>
        /// <returns>true and true readyState variable if the DEFAULT_LOG_FILE_PATH does exist or was able to create one</returns>
        private bool CreateLogFileDirectory()
        {
            try
            {
                if (!Directory.Exists(DEFAULT_LOG_FILE_PATH))
                {
                    Directory.CreateDirectory(DEFAULT_LOG_FILE_PATH);
                }
                readyState = true;
            }
            catch (Exception) // roll-up any errors that may occur during Directory existence verification and creation
            {
                readyState = false;
            }
            return readyState;
        }

        /// <summary>
        ///<c>private bool UpdateLogFile(string data)</c> 
        ///<para>Creates a file stream and writes the log with a timestamp to a file.</para>
        /// </summary>
        /// <param name="data">String containing the log text to be written.</param>
        /// <returns>true and true readyState variable if file stream output triggers no exception</returns>
        /// <returns>false and false readyState variable if file stream output triggers an exception</returns>
        private bool UpdateLogFile(string data)
        {
            StreamWriter streamWriter = null;
            string fullPath = DEFAULT_LOG_FILE_PATH + DEFAULT_LOG_FILE_NAME;
                        
            try
            {
                if (File.Exists(fullPath))
                {
                    // save to an existing file.
                    streamWriter = new StreamWriter(fullPath, true);
                }
                else
                {
                     // create a new file.
                     streamWriter = new StreamWriter(fullPath);
                    
                }
                // Each line is prefixed with the local date and time. The writer is closed before
                // the size check so FileInfo sees the flushed length and the file can be moved, and
                // also when the write fails, so the file is not left open.
                using (streamWriter)
                {
                    streamWriter.WriteLine(GetLogHeader() + data);
                    streamWriter.Flush();
                }
                FileInfo logFile = new FileInfo(fullPath);
                // Rotation happens after the write, so one rotated file can exceed the limit by
                // the size of its last line.
                if (logFile.Length > DEFAULT_MAX_LOG_FILE_LENGTH)
                {
                    TimeStampLogFile(fullPath);
                }
                // Pruning runs after every write, whether or not a rotation happened.
                DeleteOlderLogs();
                readyState = true;
            }
            catch (Exception)
            {
                readyState = false;
            }

            return readyState;
        }
        
        private void DeleteOlderLogs()
        {
            DirectoryInfo logfiles = new DirectoryInfo(DEFAULT_LOG_FILE_PATH);
            int count = 0;
            // Newest first by creation time. Only names containing the base log name are counted,
            // which also matches rotated files.
            foreach(FileInfo file in logfiles.GetFiles().OrderBy(x => x.CreationTime).Reverse())
            {
                if(file.Name.Contains(DEFAULT_LOG_FILE_NAME))
                {
                    // The post-increment keeps the newest 101 matching files (counts 0 to 100) and
                    // deletes the rest.
                    if(count++ > MAX_LOG_FILE_NUMBER)
                    {
                        file.Delete();
                    }                    
                }
            }
        }
        /// <summary>
        /// <c>private string GetLogHeader()</c>
        /// <para>Generates the log header to preceed log data uses the string format timestamped by day followed by</para>
        /// <para>clock time followed by "==>" for example 9/29/2018 5:53:46 AM==></para>
        /// </summary>
        /// <returns>String of the timestamp generated</returns>
        private string GetLogHeader()
        {
            return DateTime.Now.ToShortDateString()
                + " "
                + DateTime.Now.ToLongTimeString()
                + "==>";
        }
        /// <summary>
        /// <c>private string TimeStampLogFile(string fileName)</c>
        /// <para>Creates a filename by prepending the current time in the formate yyMMdd-HHmmss_ followed by the </para>
        /// <para>DEFAULT_LOG_FILE_NAME for example 180929-055346_InstantRecall.log and appends the file path to create</para>
        /// <para>and move the current log file to the new filename.</para>
        /// </summary>
        /// <param name="fileName">String containing the path of the log file to be moved.</param>
        private void TimeStampLogFile(string fileName)
        {
            // Names carry second-level precision. Two rotations in the same second target the same
            // name, which makes File.Move throw.
            var timeStampFileName = DateTime.Now.ToString("yyMMdd-HHmmss_");
            File.Move(fileName, DEFAULT_LOG_FILE_PATH + timeStampFileName + DEFAULT_LOG_FILE_NAME);
        }
        /// <summary>
        /// <c>public void AddToLog(string log, LOG_LEVEL level)</c>
        /// </summary>
        /// <param name="log">String of the log text to be added</param>
        /// <param name="level">Log level defined in LOG_LEVEL</param>
        public void AddToLog(string log, LOG_LEVEL level)
        {
            UpdateLogFile("[" + level.ToString() + "]" + "-" + log);
        }
        
        /// <summary>
        /// <c>public void AddToLog(string log)</c>
        /// </summary>
        /// <param name="log">String of the log text to be added</param>
        public void AddToLog(string log)
        {
            // Defaults to the INF0 level.
            AddToLog(log, LOG_LEVEL.INF0);
        }
    }
}
