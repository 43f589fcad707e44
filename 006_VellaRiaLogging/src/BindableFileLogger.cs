/*
 * Provides one shared logger that writes each entry to a per-run log file under the user's local
 * application data folder and also adds it to a collection exposed for data binding. The static
 * instance's constructor creates the folder and writer, then logs the file path. If that fails,
 * entries still reach the collection but not the file. AddEntry writes and flushes under a lock
 * before adding to the collection. Dispose or the finalizer closes the writer.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using CollectionMtLib;

namespace VellaRia.Logging
{
    /// <summary>
    /// Can be bound everywhere, log entries are saved to file immediately.
    /// </summary>
    public class BindableFileLogger : ILogger, IDisposable
    {
        private static readonly string BASEDIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VellaRia-Systems GmbH", "ColormanagementTool");
        /// <summary>
        /// Evaluated once, when the type initializes, so each process run gets its own file stamped
        /// with its start time to the second.
        /// </summary>
        private static readonly string LOGFILE = Path.Combine(BASEDIR, "ColorManagement-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".log");

        protected CollectionMtWithAsyncObservableCollectionReadOnlyCopy<LogEntry> _logEntries;
        public ObservableCollection<LogEntry> BindableLogEntries { get => _logEntries.ObsColl; }

        private static readonly BindableFileLogger _instance = new BindableFileLogger();
        public static BindableFileLogger Instance { get => _instance; }

        private bool _writerAvailable = false;
        private StreamWriter _writer;


        protected BindableFileLogger()
        {
            _logEntries = new CollectionMtWithAsyncObservableCollectionReadOnlyCopy<LogEntry>();
            try
            {
                if (!Directory.Exists(BASEDIR)) Directory.CreateDirectory(BASEDIR);
                _writer = new StreamWriter(LOGFILE);
                // Set only after the writer opened, so AddEntry touches the file only when
                // creation succeeded; the catch path leaves it false.
                _writerAvailable = true;
                AddEntry(LogLevel.Trace, "Logging initialized. LogFile = " + LOGFILE);
            }
            catch (Exception e)
            {
                _writer = null;
                AddEntry(LogLevel.Fatal, "Could not create logging file." + e.Message);   
            }
        }

        ~BindableFileLogger()
        {
            try
            {
                _writer?.Close();
            }
            catch { }
            finally { _writer = null; }
        }


        public void AddEntry(LogLevel level, string message)
        {
            LogEntry newEntry = new LogEntry(level, message);
            AddEntry(newEntry);
        }

        public void AddEntry(LogEntry entry)
        {
            if (_writerAvailable) lock (_writer)
                {
                    _writer.WriteLine(entry.ToString());
                    // Flushing after every line keeps the file current even if the process ends
                    // without Dispose.
                    _writer.Flush();
                }
            _logEntries.Add(entry);
        }

        public void Dispose()
        {
            // Cleared first so later AddEntry calls skip the file and go only to the collection.
            _writerAvailable = false;
            try
            {
                _writer?.Close();
            }
            catch { }
            finally { _writer = null; }            
        }      

    }
}
