using AlreLio.Interfaces;
using Splat;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.ComponentModel;

namespace AlreLio.Services {
    ///<summary>
    ///  ILogger that writes to the console and to a log file.
    ///</summary>
    public class Logger : ILogger {
        /// <summary>
        /// Only the active file carries this name; archives are renamed to
        /// "iHRLog.Archive.&lt;timestamp&gt;.txt" in the same folder.
        /// </summary>
        public const string LOGFILE_NAME = "iHRLog.txt";

        private const int _numberOfArchiveLogsToPreserve = 2;

        /// <summary>
        /// Held around each append, so two threads never write at the same end offset.
        /// </summary>
        private static readonly object _appendLock = new object();

        public double FileSizeLimitInMB { get; set; } = 0.1;   // default to 100 KB
        public bool EnableAppCenterTracing { get; set; } = true;
        private IAppSettings appSettings;
        private string _deviceId;

        public LogLevel Level { get; set; } = LogLevel.Info;
        public Logger() 
        {
            appSettings = DependencyService.Resolve<IAppSettings>();
            _deviceId = appSettings.DeviceId;
        }

        public void SetDebugLevel(bool debug)
        {
            Level = debug ? LogLevel.Debug : LogLevel.Info;
        }

        ///<summary>
        ///  Write a message to the stdout.
        ///</summary>
        ///<param name="message">the msg to send</param>
        ///<param name="logLevel">the log level of the message to send</param>
        public void Write(string message, LogLevel logLevel)
        {
            // Messages below the current Level are dropped before formatting or any file access.
            if (logLevel >= Level)
            {
                // Replace Splat tag with function and level of log
                message = message.Replace("LogHost: ", "\t"+ logLevel.ToString().Substring(0,1) + "\t");

                Console.WriteLine(message);
                AppendFile(message);
            }
        }

        ///<summary>
        ///  Simple write an exception message to the stdout.
        ///</summary>
        ///<param name="exception">the exception to write</param>
        ///<param name="logLevel">the log level of the message to send</param>
        public void Write(Exception exception, [Localizable(false)] string message, LogLevel logLevel)
        {
            Write(string.Format("{0} - {1}", message, exception.ToString()), logLevel);
        }

        ///<summary>
        ///  Writes types infos.
        ///</summary>
        ///<param name="message">the msg to write</param>
        ///<param name="type">the type of the corresponding object to write infos for</param>
        ///<param name="logLevel">the log level of the message to send</param>
        public void Write(
            [Localizable(false)] string message,
            [Localizable(false)] System.Type type,
            LogLevel logLevel)
        {
            Write(message + " - " + type.Name, logLevel);
        }

        /// <summary>
        ///   Writes types infos.
        /// </summary>
        /// <param name="message">the msg to write</param>
        /// <param name="logLevel">the log level of the message to send</param>
        /// <param name="type">the type of the corresponding object to write infos for</param>
        public void Write(
            Exception exception,
            [Localizable(false)] string message,
            [Localizable(false)] System.Type type,
            LogLevel logLevel)
        {
            Write(string.Format("{0} - {1} - {2}", message, type.Name, exception.ToString()), logLevel);
        }

        public static void DeleteOldArchives()
        {
            string archivePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            List<FileInfo> logFiles = new List<FileInfo>();

            foreach (string file in Directory.GetFiles(archivePath))
            {
                if (file.Contains("iHRLog.Archive", StringComparison.CurrentCultureIgnoreCase))
                {
                    logFiles.Add(new FileInfo(file));
                }
            }

            // Names embed a "yyyy-MM-dd'T'HH:mm:ss:fff" timestamp, so descending name order puts
            // the newest archives first. Any other file whose name contains "iHRLog.Archive" is
            // ranked by name the same way.
            IEnumerable<FileInfo> archivesToKeep = logFiles.OrderByDescending(f => f.Name).Take(_numberOfArchiveLogsToPreserve);

            foreach (FileInfo fileInfo in logFiles)
            {
                // archivesToKeep is a deferred query, so it is re-sorted for every file in the
                // loop. Contains compares FileInfo references, which works because both sequences
                // come from the same logFiles instances.
                if (!archivesToKeep.Contains(fileInfo))
                {
                    fileInfo.Delete();
                }
            }
        }

        public void AppendFile(string contents)
        {
            try
            {
                contents = DateTime.Now.ToString("yyyy-MM-dd' 'HH:mm:ss") + " " + contents + "\n";
                string logFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), LOGFILE_NAME);
                long nextLogLength = 0;

                // ReadWrite sharing lets the upload path open the file at the same time; appends
                // from different threads take turns under the lock.
                lock (_appendLock)
                using (var fileStream = File.Open(logFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    // Always append to the end of the file
                    fileStream.Seek(0,SeekOrigin.End);
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(contents);
                    fileStream.Write(bytes, 0, bytes.Length);
                    nextLogLength = fileStream.Position;
                    fileStream.Close();
                }

                // The limit mixes 1000 and 1024, so the default 0.1 gives 0.1 * 1000 * 1024 =
                // 102,400 bytes. The check runs after the write, so a file can exceed the limit by
                // one message before it is archived.
                if (nextLogLength > (FileSizeLimitInMB * 1000 * 1024))
                {
                    ArchiveLog();
                }
            }
            catch (Exception ex)
            {
                var properties = new Dictionary<string, string> {
                        { "Log Content", contents },
                        { "When", DateTime.Now.ToString("yyyy-MM-dd' 'HH:mm:ss") }
                };
                Crashes.TrackError(ex, properties);
            }
        }

        /// <summary>
        /// Moves the current log aside even when it is small; Send relies on this so the latest
        /// lines are included in the upload. MoveTo throws if the log file does not exist yet.
        /// </summary>
        public static void ArchiveLog()
        {
            // Millisecond precision keeps two archives created in the same second from colliding
            // on MoveTo.
            string now = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss:fff");
            string archivePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            var currLogFile = new FileInfo(Path.Combine(archivePath, LOGFILE_NAME));
            string newFilePath = Path.Combine(archivePath, "iHRLog.Archive." + now + ".txt");
            currLogFile.MoveTo(newFilePath);
            DeleteOldArchives();
        }
    }
}
