using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.IO;

namespace NetworkPlayer.dmx
{
    /// <summary>
    /// Holds at most one entry per folder:file pair, both 0-255, indexed by the two numbers taken
    /// from directory and file names.
    /// </summary>
    public class DMXLibrary : IEnumerable<DMXLibraryEntry>, System.Collections.IEnumerable, INotifyCollectionChanged
    {
        //Pairs of numbers: byte:byte (folder:file)
        private DMXLibraryEntry[,] _entries = new DMXLibraryEntry[256, 256];
        private PlaytimeCache _timeCache;

        private int _entryCount;

        //Contains number of entries. Means number of ellator files found in the library
        public int EntryCount { get { return _entryCount; } }

        private bool _isRunning;

        private object _sync = new object();
        private object _refreshSync = new object();

        /// <summary>
        /// Matches three digits in the last path segment (after the last \ or /), e.g.
        /// "...\007 Intro" gives folder 7; a later three-digit group wins because of \z.
        /// </summary>
        private Regex _rxpNumberedDir = new Regex(@"(\d{3})[^\\/]*\z");
        /// <summary>
        /// Only .ellator files count; "012 show.ellator" gives file 12. Values 256-999 parse but are
        /// dropped by the range check below.
        /// </summary>
        private Regex _rxpNumberedELLATOR = new Regex(@"(\d{3})[^\\/]*\.ellator\z");

        private delegate void RefreshDelegate(string libPath, RefreshProgressUpdate progressUpd, RefreshFinished finished);
        public delegate void RefreshProgressUpdate(int percentage, string fileName);
        public delegate void RefreshFinished();

        public DMXLibrary(PlaytimeCache cache)
        {
            _timeCache = cache;
        }

        public bool IsBusy
        {
            get
            {
                return _isRunning;
            }
        }

        //async method called by RefreshAsync
        //only files at the root of each subdirectory are taken into account
        //this improves speed
        private void RefreshWorker(string libPath, RefreshProgressUpdate progressUpd, RefreshFinished finishedCB)
        {
            // One refresh at a time: a second one waits, so two never fill the table together.
            lock (_refreshSync)
            {
                try
                {
                    // Replaces the whole table rather than clearing it, so a missing library
                    // directory leaves the library empty with count zero.
                    _entries = new DMXLibraryEntry[256, 256];
                    _entryCount = 0;
                    if (Directory.Exists(libPath))
                    {
                        int folder = -1;
                        int file = -1;
                        uint no_time;
                        foreach (string folderPath in Directory.EnumerateDirectories(libPath))
                        {
                            Match mDir = _rxpNumberedDir.Match(folderPath);
                            if (mDir.Success)
                            {
                                folder = int.Parse(mDir.Groups[1].Value);
                                foreach (string filePath in Directory.EnumerateFiles(folderPath))
                                {
                                    Match mELLATOR = _rxpNumberedELLATOR.Match(filePath);
                                    if (mELLATOR.Success)
                                    {
                                        file = int.Parse(mELLATOR.Groups[1].Value);
                                        // Keeps indices inside the 256x256 table; a duplicate
                                        // folder:file pair overwrites the earlier entry and is
                                        // counted once.
                                        if (folder < 256 && file < 256)
                                        {
                                            no_time = _timeCache.GetPlaytime(filePath);
                                            if (_entries[folder, file] == null)
                                            {
                                                _entryCount++;
                                            }
                                            _entries[folder, file] = new DMXLibraryEntry(folder, file, filePath, no_time);
                                            // The position in the 256 x 256 table as a percentage:
                                            // folder 128, file 0 gives 50.
                                            progressUpd.Invoke((folder * 256 + file) * 100 / (256 * 256), filePath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Called even when the directory does not exist or reading fails, so callers
                    // always get a finish notification.
                    finishedCB.Invoke();
                }
            }
        }

        /// <summary>
        /// Runs RefreshWorker on a thread-pool thread; progress and finish callbacks are invoked on
        /// that thread, not the caller's.
        /// </summary>
        internal void RefreshAsync(string libPath, RefreshProgressUpdate progressUpd, RefreshFinished finished)
        {

            RefreshDelegate d = new RefreshDelegate(RefreshWorker);
            AsyncCallback cb = new AsyncCallback(RefreshCompletedCallback);
            AsyncOperation ao;

            lock (_sync)
            {
                // Nothing in the shown code sets _isRunning, so this check only fires if another
                // path sets it.
                if (_isRunning)
                    throw new InvalidOperationException("Method already running");

                ao = AsyncOperationManager.CreateOperation(null);

                d.BeginInvoke(libPath, progressUpd, finished, cb, ao);
            }
        }

        private void RefreshCompletedCallback(IAsyncResult iar)
        {
            // ends the operation started with the worker
            ((AsyncOperation)iar.AsyncState).OperationCompleted();
            try
            {
                ((RefreshDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)iar).AsyncDelegate).EndInvoke(iar);
            }
            catch (Exception e)
            {
                ShowRefreshFailure(e);
            }
            FireCollectionChanged();
        }

        private static void ShowRefreshFailure(Exception e)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => System.Windows.MessageBox.Show("Could not refresh the library: " + e.Message)));
        }

        //returns an object containing the path to an ellator file and the precalculated total playtime.
        //if no entry exists, null is returned
        public DMXLibraryEntry GetEntry(byte folder, byte file)
        {
            // Byte arguments keep the index inside the table, so this never throws for range;
            // returns null for empty slots.
            return _entries[folder, file];
        }

        public string[] GetFiles()
        {
            // Sized from _entryCount, the number of filled slots.
            string[] files = new string[_entryCount];
            int headPos = 0;
            for (int f = 0; f < 256; f++)
                for (int i = 0; i < 256; i++)
                    if (_entries[f,i] != null)
                        files[headPos++] = _entries[f, i].FilePath;

            return files;
        }

        public IEnumerator<DMXLibraryEntry> GetEnumerator()
        {
            for (int x = 0; x < 256; x++)
                for (int y = 0; y < 256; y++)
                    if (_entries[x, y] != null)
                        yield return _entries[x, y];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            for (int x = 0; x < 256; x++)
                for (int y = 0; y < 256; y++)
                    if (_entries[x, y] != null)
                        yield return _entries[x, y];
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private void FireCollectionChanged()
        {
            // Raised on the application dispatcher so WPF bindings see the Reset on the UI thread.
            if(CollectionChanged != null)
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => { CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); }));
        }
    }
}
