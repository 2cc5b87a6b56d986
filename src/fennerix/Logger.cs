/*
 * Writes log lines to a file from one background thread. Callers filter by level, queue an entry
 * under a lock and signal an auto-reset event. The thread swaps out the queue, formats and appends
 * each entry, and rotates the file when it grows past the size limit. Close sets the stop flag,
 * wakes the thread and waits while it drains queued entries and closes the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.IO;
using System.Diagnostics;

namespace fennerix
{
    internal class Logger
    {
        private readonly string m_path;
        private readonly LogLevel m_logLevel;
        private readonly Thread m_thread;
        private readonly EventWaitHandle m_event;

        /// <summary>
        /// Volatile so the logging thread sees the flag set by Close without taking a lock; it is
        /// checked only between drains.
        /// </summary>
        private volatile bool m_stop = false;

        public enum LogLevel
        {
            /// <summary>
            /// Order matters because Write compares values: a lower member is more severe, so Error
            /// passes every threshold.
            /// </summary>
            Error,Warning,Notice,Information,Debug,Trace
        }

        private class LogEntry
        {
            public LogEntry(string log, LogLevel logLevel)
            {
                Log = log;
                LogLevel = logLevel;
            }

            /// <summary>
            /// Stamped when Write creates the entry, not when the thread writes it, so queued lines
            /// keep their call time.
            /// </summary>
            public readonly DateTimeOffset Date = DateTimeOffset.Now;
            public readonly string Log;
            public readonly LogLevel LogLevel;
        }

        private readonly object m_mutex = new object();
        /// <summary>
        /// The logging thread replaces this list under m_mutex instead of clearing it, so writers
        /// hold the lock only for one Add.
        /// </summary>
        private List<LogEntry> m_logEntries = new List<LogEntry>();

        /// <summary>
        /// Number of rotated files kept beside the current one.
        /// </summary>
        private readonly int MAX_LOG_COUNT = 5;
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes; it is checked before each line, so the file can
        /// pass it by one line before rotating.
        /// </summary>
        private readonly long MAX_LOG_FILE_SIZE = 10 * 1024 * 1024;

        public Logger(string path, LogLevel logLevel)
        {
            m_path = path;
            m_logLevel = logLevel;
            // Auto-reset: several Sets made before the thread waits collapse into one wake, which
            // is why LogThread drains until the queue is empty.
            m_event = new AutoResetEvent(false);
            m_thread = new Thread(LogThread);
            // A background thread, so an exit without Close does not keep the process alive.
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        ~Logger()
        {
            Close();
        }

        public void E(string log) { Write(log, LogLevel.Error); }
        public void W(string log) { Write(log, LogLevel.Warning); }
        public void N(string log) { Write(log, LogLevel.Notice); }
        public void I(string log) { Write(log, LogLevel.Information); }
        public void D(string log) { Write(log, LogLevel.Debug); }
        public void T(string log) { Write(log, LogLevel.Trace); }
        public void Z(string log) { }
    
        public void Write(string log, LogLevel logLevel)
        {
            // Example: with a Notice threshold, Error, Warning and Notice pass, while Information,
            // Debug and Trace return here without taking the lock.
            if (m_logLevel < logLevel)
                return;

            lock(m_mutex)
            {
                m_logEntries.Add(new LogEntry(log, logLevel));
            }

            m_event.Set();
        }

        public void Close()
        {
            if (m_thread != null)
            {
                // The flag is set before the signal so the woken thread, after draining what is
                // queued, sees it at the loop check and exits.
                m_stop = true;
                m_event.Set();
                m_thread.Join();
            }
        }

        private void LogThread()
        {
            FileStream file = null; 
            try
            {
                // OpenOrCreate followed by a seek to the end appends to an existing log;
                // FileShare.Read lets others read the file meanwhile.
                file = new FileStream(
                                  m_path,
                            FileMode.OpenOrCreate,
                              FileAccess.Write,
                               FileShare.Read
                    );
                file.Seek(0, SeekOrigin.End);
            }
            catch(Exception)
            {
                Trace.WriteLine(string.Format("can't open log file({0})", m_path));
            }
            
            // Each wake swaps out and writes the queue repeatedly until a swap yields nothing, so
            // entries added during writing are not left waiting for another Set.
            while(!m_stop)
            {
                m_event.WaitOne();

                bool drained = false;
                try
                {
                    while(!drained)
                    {
                        List<LogEntry> entries = null;
                        lock(m_mutex)
                        {
                            entries = m_logEntries;
                            m_logEntries = new List<LogEntry>();
                        }

                        // Only an empty swap ends the loop; a non-empty batch is written and then
                        // followed by one more swap.
                        drained = entries.Count == 0;

                        foreach (LogEntry one in entries)
                        {
                            // Rotation is checked per entry, so a large batch can rotate partway
                            // through.
                            RotationIf(file);

                            // A line holds the date and time, a one-letter level and the message;
                            // CRLF is replaced before LF so it becomes one literal \r\n escape and
                            // each entry stays on one line.
                            string line =
                                    one.Date.ToString("yyyy/MM/dd-HH:mm:ss") +
                                    " " +
                                    LogLevelText(one.LogLevel) +
                                    " " +
                                    one.Log.Replace("\r\n", @"\r\n").Replace("\n", @"\n") +
                                    "\n"
                                    ;

                            var bytes = Encoding.UTF8.GetBytes(line);
                            file.Write(bytes, 0, bytes.Length);
                        }

                        // Flushed once per batch, not once per line.
                        file.Flush();
                    }
                }
                catch(Exception)
                {
                }
            }

            if (file != null)
            {
                try
                {
                    file.Close();
                }
                catch (Exception)
                {
                }
                file = null;
            }
        }

        /// <summary>
        /// Single-letter codes written to the file; StringValue below gives the full names.
        /// </summary>
        private string LogLevelText(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Error: return "e";
                case LogLevel.Warning: return "w";
                case LogLevel.Information: return "i";
                case LogLevel.Notice: return "n";
                case LogLevel.Debug: return "d";
                case LogLevel.Trace: return "t";
            }

            throw new ArgumentException();
        }

        private void RotationIf(FileStream file)
        {
            try
            {
                // Example with app.log: the names are app001.log to app005.log; app005.log is
                // deleted, each file shifts up one number, the current file is copied to
                // app001.log and then truncated.
                if (MAX_LOG_FILE_SIZE <= file.Length)
                {
                    List<string> paths = new List<string>();
                    for(int index = 0; index < MAX_LOG_COUNT; ++index)
                    {
                        // A three-digit suffix goes before the last period, or after a new period
                        // if the path has none.
                        var suffix = string.Format("{0:000}", index + 1);
                        int lastPeriodIndex = m_path.LastIndexOf(".");
                        if(lastPeriodIndex != -1)
                            paths.Add(m_path.Insert(lastPeriodIndex,  suffix));
                        else
                            paths.Add(m_path + "." + suffix);
                    }

                    try
                    {
                        if (File.Exists(paths.Last()))
                        {
                            File.Delete(paths.Last());
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Walks from the oldest slot downward so each move targets a name that has
                    // already been freed.
                    for(int index = MAX_LOG_COUNT - 1; 1 <= index; --index)
                    {
                        try
                        {
                            if (File.Exists(paths[index - 1]))
                            {
                                File.Move(paths[index - 1], paths[index]);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // Flushed before copying so the rotated file holds every byte written so far.
                    file.Flush();
                    File.Copy(m_path, paths[0]);
                    // Truncating the open stream keeps the same handle, so writing resumes in the
                    // now empty file.
                    file.SetLength(0);
                }
            }
            catch (Exception)
            {
                Trace.WriteLine(string.Format("log rotation failed({0})", m_path));
            }
        }
    }

    internal static class LoggerLogLevelExtensions
    {
        /// <summary>
        /// Full lowercase name of a level; an unlisted value throws ArgumentException.
        /// </summary>
        public static string StringValue(this Logger.LogLevel logLevel)
        {
            switch (logLevel)
            {
                case Logger.LogLevel.Error: return "error";
                case Logger.LogLevel.Warning: return "warning";
                case Logger.LogLevel.Notice: return "notice";
                case Logger.LogLevel.Information: return "information";
                case Logger.LogLevel.Debug: return "debug";
                case Logger.LogLevel.Trace: return "trace";
            }

            throw new ArgumentException();
        }
    }
}
