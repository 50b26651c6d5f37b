/*
 * Writes lines to one text log and rotates it by size. Open must run before Write, because Write
 * uses the writer and the path that Open sets. Each Write first checks the file's length on disk.
 * Once that length passes the limit, the file is copied to a timestamp-prefixed archive in the
 * same folder and the live file is reopened empty. The oldest files matching the log name are then
 * deleted until the count limit holds.
 */
using System;
using System.IO;

namespace TELRANOR
{
    class LogFile
    {
        private StreamWriter _log;
        private string _logFilePath;
        private string _logFileName;
        private string _logFileDirectory;
        private Int64 _maxLogFileSize = 524288;
        /// <summary>
        /// This count includes the live file as well as the archives, because the delete pattern
        /// matches both.
        /// </summary>
        private int _maxLogFileCount = 10;

        public LogFile(Int64 maxLogFileSize, int maxLogFileCount)
        {
            _maxLogFileSize = maxLogFileSize;
            _maxLogFileCount = maxLogFileCount;
        }
        public LogFile()
        {
        }

        public void Open(String path)
        {
            Open(path, false);
        }

        public void Open(String path, bool overWrite)
        {
            _logFilePath = path;
            _logFileDirectory = Path.GetDirectoryName(path);
            _logFileName = Path.GetFileName(path);

            // If the file is missing or overWrite is set, the file is created or truncated.
            // Otherwise new lines are appended to the existing content.
            if (!File.Exists(_logFilePath) | overWrite)
            {
                _log = new StreamWriter(_logFilePath);
            }
            else
            {
                _log = File.AppendText(_logFilePath);
            }
        }

        public void Close()
        {
            _log.Close();
        }

        public void Write(String message)
        {
            Write(message, true);
        }

        public void Write(String message, bool timeStamp)
        {
            // Rotation runs before the line is written. The line that pushes the file past the
            // limit still goes into that file, and the next Write archives it.
            MaintainLogFiles();
            if (timeStamp)
            {
                message = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss") + " - " + message;
            }
            _log.WriteLine(message);
            _log.Flush();
        }

        private void MaintainLogFiles()
        {
            if (IsLogFileTooBig())
            {
                ArchiveLogFile();
                DeleteOldLogFiles();
            }
        }

        private bool IsLogFileTooBig()
        {
            FileInfo fileInfo = new FileInfo(_logFilePath);
            if (fileInfo.Length > _maxLogFileSize)
            {
                return true;
            }
            return false;
        }

        private void ArchiveLogFile()
        {
            String timeStamp = DateTime.Now.ToString("yyMMdd_HHmmss_");
            String newFileName = timeStamp + _logFileName;
            String newFilePath = Path.Combine(_logFileDirectory, newFileName);
            File.Copy(_logFilePath, newFilePath);
            Close();
            Open(_logFilePath, true);
        }

        private void DeleteOldLogFiles()
        {
            string[] fileNames;
            // The leading "*" also matches an empty prefix, so the live file itself is in this
            // list.
            fileNames = Directory.GetFiles(_logFileDirectory, "*" + _logFileName, SearchOption.TopDirectoryOnly);
            Array.Sort(fileNames);
            // Archive names start with yyMMdd_HHmmss, so sorting puts older archives first. With a
            // limit of 10 and 12 matches, the first 2 are deleted; a zero or negative difference
            // deletes nothing.
            int numFilesToDelete = fileNames.Length - _maxLogFileCount;
            for (int i = 0; i < numFilesToDelete; i++)
            {
                try
                {
                    File.Delete(fileNames[i]);
                }
                catch
                {
                    // A file that cannot be deleted is skipped and nothing else is deleted in its
                    // place, so the count can stay above the limit.
                    continue;
                }
            }
        }

    } //End of Class 
} //End of NameSpace 
