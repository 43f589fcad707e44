/*
 * Plays a playlist entry by entry through one StreamArtNetPlayer, keeps each entry's IsPlaying
 * flag in step and tells the main window to start or stop its time display. Play, Next, Prev, Stop
 * and the end handler all take _sync, and Play re-enters it from Next and Prev, which Monitor
 * allows. When a file ends, the player raises its end event on the sender thread, and
 * ReachedEndHandler moves on to the next entry unless a Stop or a new entry got in first.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using ZensaTra.Network.ArtNet;
using ZensaTra.Network.RenteTia;

namespace NetworkPlayer.list
{
    public class ListPlayManager : INotifyPropertyChanged, IPlayManager
    {
        Playlist _list;
        PlaylistEntry _currentEntry = null;
        /// <summary>
        /// A single player is reused for every entry; Close sets it to null.
        /// </summary>
        StreamArtNetPlayer _player;
        ArtNet _anet;
        MainWindow _wnd;
        // Guards the current entry between the UI thread and the sender thread's end handler.
        readonly object _sync = new object();

        internal Playlist PlayList { get {
            return _list;
        } }

        public bool LoopFile
        {
            get
            {
                return _player.PlayLooped;
            }
            set
            {
                _player.PlayLooped = value;
                NotifyPropertyChange("LoopFile");
            }
        }

        public bool SendSync
        {
            get
            {
                return _player.SendSync;
            }
            set
            {
                _player.SendSync = value;
                NotifyPropertyChange("SendSync");
            }
        }

        public bool IsPaused
        {
            get
            {
                return _player.IsPaused;
            }
        }

        public uint CurrentTime
        {
            get
            {
                return _player.CurrentTime;
            }
        }

        public int LastWaitCount
        {
            get
            {
                // Exposes the player's minimum spin count in the current window, not its last
                // value.
                return _player.minWaitCount;
            }
        }

        public ListPlayManager(Playlist list, ArtNet anet, RenteTia snet, MainWindow wnd)
        {
            _list = list;
            _anet = anet;
            _player = new StreamArtNetPlayer(_anet, snet);
            _player.ReachedEndEvent += new EventHandler(ReachedEndHandler);
            _wnd = wnd;
        }

        internal void Play(PlaylistEntry entry)
        {
            lock (_sync)
            {
                PlaylistEntry tmp = entry;
                // An entry that is null or no longer in the list falls back to the first entry; an
                // empty list does nothing.
                if (entry == null || _list.IndexOf(entry) < 0)
                {
                    if (_list.Count > 0)
                    {
                        tmp = _list[0];
                    }
                    else
                    {
                        return;
                    }
                }
                if (_currentEntry != null)
                {
                    _currentEntry.IsPlaying = false;
                }
                _currentEntry = tmp;
                // A running player restarts on the new file here. Play then starts a stopped
                // player or resumes a paused one, and does nothing if it is already playing.
                _player.File = _currentEntry.FilePath;
                _player.Play();
                _currentEntry.IsPlaying = true;

                _wnd.StartTimes(tmp.FileName, tmp.Playtime);
            }
        }

        internal void TogglePause()
        {
            _player.TogglePause();
        }

        /// <summary>
        /// Wraps to the first entry after the last one or when nothing is playing; an empty list
        /// does nothing.
        /// </summary>
        public void Next()
        {
            lock (_sync)
            {
                if (_list.Count == 0) return;
                int nextIdx = 0;
                if (_currentEntry != null)
                {
                    int idx = _list.IndexOf(_currentEntry);
                    if (idx > -1 && idx < _list.Count - 1)
                    {
                        nextIdx = idx + 1;
                    }
                }
                this.Play(_list[nextIdx]);
            }
        }

        /// <summary>
        /// From the first entry, with nothing playing, or with the current entry gone from the
        /// list, it wraps to the last entry.
        /// </summary>
        public void Prev()
        {
            lock (_sync)
            {
                if (_list.Count == 0) return;
                int nextIdx = _list.Count - 1;
                if (_currentEntry != null)
                {
                    int idx = _list.IndexOf(_currentEntry);
                    if (idx > 0)
                    {
                        nextIdx = idx - 1;
                    }
                }
                this.Play(_list[nextIdx]);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                if (_currentEntry != null)
                {
                    _currentEntry.IsPlaying = false;
                    // Cleared before the player stops, so an end handler that then gets the lock
                    // sees no current entry and does not advance.
                    _currentEntry = null;
                }
                _player.Stop();
                _wnd.StopTimes();
            }
        }

        public void SeekTo(uint time)
        {
            _player.SeekTo(time);
        }

        /// <summary>
        /// Raised on the sender thread, so playlist advance runs there rather than on the UI
        /// thread. A Stop or another entry chosen on the UI thread meanwhile wins. The UI thread
        /// may be joining this thread while it holds the lock, so the wait for it is bounded.
        /// </summary>
        void ReachedEndHandler(object sender, EventArgs e)
        {
            if (System.Threading.Monitor.TryEnter(_sync, 500))
            {
                try
                {
                    // A null entry means Stop ran. A player that is playing again means another
                    // entry was started. In either case the list does not advance.
                    if (_currentEntry != null && _player.IsStopped)
                    {
                        this.Next();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(_sync);
                }
            }
        }

        /// <summary>
        /// Deleting the entry that is playing stops playback first; the list removal itself happens
        /// outside the lock.
        /// </summary>
        internal void Delete(PlaylistEntry entry)
        {
            lock (_sync)
            {
                if (entry == _currentEntry)
                {
                    Stop();
                }
            }
            _list.Remove(entry);
        }

        #region IPlayManager Members

        /// <summary>
        /// The player is stopped and released; this manager is not usable afterwards.
        /// </summary>
        public void Close()
        {
            Stop();
            _player.Close();
            _player = null;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChange(string propname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propname));
            }
        }

        #endregion
    }
}
