using System;
using System.IO;
using System.Text;

namespace Syretro.Common.Logging
{
    /// <summary>
    /// Appends one line per message to a text file: time, level, source and text. Messages above
    /// LoggerTreshold are dropped.
    /// </summary>
    public class LoggerToTextFileWithMessageSource : ILogger
    {
        public static string LogFileFullExtension = ".log";

        private readonly string _filePath;
        private readonly string _defaultSource;
        private StreamWriter _writer;

        public LoggerToTextFileWithMessageSource(string filePath)
        {
            _filePath = filePath;
            // The default source is the app domain's name without its extension, e.g. App for
            // App.exe.
            _defaultSource = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            LoggerTreshold = LogMessageLevel.Normal;
        }

        public LogMessageLevel LoggerTreshold { get; set; }

        /// <summary>
        /// The file stays locked for writing by others while it is open.
        /// </summary>
        public void Open()
        {
            // Open, Close and writing share one lock, so no line is ever written to a writer that
            // is being disposed.
            lock (this)
            {
                if (_writer != null)
                    return;
                // Append creates a missing file, and FileShare.Read lets others read the log while
                // it is being written.
                var stream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
                // No byte-order mark, so appending to an existing file never puts one mid-file;
                // AutoFlush writes each line straight away.
                _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            }
        }

        public void Close()
        {
            lock (this)
            {
                if (_writer == null)
                    return;
                _writer.Dispose();
                _writer = null;
            }
        }

        public void Log(string message, LogMessageLevel level)
        {
            LogWithSource(_defaultSource, message, level);
        }

        public void LogWithSource(string source, string message, LogMessageLevel level)
        {
            if (level == LogMessageLevel.Disabled || level > LoggerTreshold)
                return;
            lock (this)
            {
                // Messages that arrive before Open or after Close are dropped without notice.
                if (_writer == null)
                    return;
                // Local time with milliseconds.
                _writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, level, source, message);
            }
        }
    }
}
