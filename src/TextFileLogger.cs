using System;
using System.IO;

namespace Installer.InstallTools.Internationalization
{
    public class TextFileLogger : ILogger
    {
        private const string c_DefaultLogPath = ".\\Logs";
        
        private string LogFilePath { get; set; }

        public TextFileLogger()
        {
            LogFilePath = c_DefaultLogPath;
        }

        public TextFileLogger(string logFilePath)
        {
            LogFilePath = logFilePath;
        }

        /// <summary>
        /// Writes one line to a file named by today's date, so a new file starts each day; the file
        /// is opened and closed on every call.
        /// </summary>
        public void Write(string logEntry)
        {
            // For example, a call on 3 March 2016 with the default path goes to
            // .\Logs\Log_03_03_16.txt.
            var fileName = string.Format("{0}\\Log_{1:MM_dd_yy}.txt", LogFilePath, DateTime.Today);
            using (var streamWriter = GetStreamWriter(fileName))
            {
                var entry = string.Format("{0:G}: {1}.", DateTime.Now, logEntry);
                streamWriter.WriteLine(entry);
            }
        }

        /// <summary>
        /// Creates the log directory if needed, then appends to the day's file or creates it.
        /// </summary>
        private StreamWriter GetStreamWriter(string filePath)
        {
            // Make sure the directory for the log file already exists.
            if (!Directory.Exists(LogFilePath))
            {
                Directory.CreateDirectory(LogFilePath);
            }

            // This needs to be AppendText() so it will create a new file if there 
            // doesn't already exist one, and append to an exisiting one.
            StreamWriter streamWriter;
            if (File.Exists(filePath))
            {
                streamWriter = File.AppendText(filePath);
            }
            else
            {
                streamWriter = File.CreateText(filePath);
            }

            return streamWriter;
        }
    }
}
