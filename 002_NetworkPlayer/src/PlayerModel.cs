/*
 * Holds the player's shared state (playlist, schedule, DMX library and playtime cache) and turns
 * GUI commands into work on whichever play manager fits the current PlayMode. The playtime cache
 * is created first and handed to the playlist and DMX library, so all three share one cache, which
 * Close saves. StartNetwork must run before Play, because each manager is built over the Art-Net
 * and RenteTia objects it opens. A manager is created lazily on Play and dropped by Stop, by Close
 * or by a change of PlayMode. Load and Save switch on the mode, reading or writing a Playlist XML
 * root whose Type attribute selects list or schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Threading;

using ZensaTra.Ticker;
using ZensaTra.Scheduler;
using ZensaTra.Network.ArtNet;
using ZensaTra.Network.RenteTia;
using ZensaTra.Network;

using NetworkPlayer.dmx;

namespace NetworkPlayer
{
	/// <summary>
	/// Contains all the gui- and computer- configuration of the player application.
	/// File loading and initialization purposes.
	/// </summary>
	public class PlayerModel : INotifyPropertyChanged
	{
		#region Constructor
		/// <summary>
		/// Constructor needs the parent window
		/// </summary>
		/// <param name="wnd"></param>
		public PlayerModel(MainWindow wnd)
		{
			this._window = wnd;

			this._timeCache = new PlaytimeCache();
			this._playList = new Playlist(this._timeCache);

			this._scheduler = new Scheduler();
			// A new model starts with the Background block already in the schedule, the same state
			// New restores in schedule mode.
			ScheduleCreateBackgroundBlock();

			this._dmxFileEntries = new DMXLibrary(this._timeCache);
		}

		public void Close()
		{
			// The manager is closed before the network objects below, since managers are built
			// over _anet and _snet.
			if (this._manager != null) {
				this._manager.Close();
				this._manager = null;
				_isManagInit = false;
			}
			if (this._timeCache != null) {
				// If saving throws, the finally still clears the field, but the exception leaves
				// Close here, before CloseNetwork runs.
				try {
					this._timeCache.SaveCaches();
				} finally {
					this._timeCache = null;
				}
			}
			CloseNetwork();
		}

		/// <summary>
		/// Closes Art-Net and S3Net; StartNetwork opens them again.
		/// </summary>
		internal void CloseNetwork()
		{
			// Each object is nulled in a finally, so its field is cleared even when its Close
			// throws; such an exception propagates before the next object is reached.
			if (this._anet != null) {
				try {
					this._anet.Close();
				} finally {
					this._anet = null;
				}
			}
			if (this._snet != null) {
				try {
					this._snet.Close();
				} finally {
					this._snet = null;
				}
			}
		}
		#endregion

		#region Destructor
		#endregion

		#region PropertyUpdate

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChange(string propName)
		{
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}
		#endregion

		#region Properties

		private PlayModes _playMode;
		public PlayModes PlayMode
		{
			get { return _playMode; }
			set {
				// Changing the mode drops the running manager, because each manager kind serves
				// one mode; the next Play builds one for the new mode. Assigning the current mode
				// again changes nothing.
				if (value != this._playMode) {
					this._playMode = value;
					if (this._manager != null) {
						this._manager.Close();
						this._manager = null;
					}
					NotifyPropertyChange("PlayMode");
                }
			}
		}

		private bool _loop = false;
		public bool PlayLooped
		{
			get { return _loop; }
			set { if (value != this._loop) {
				this._loop = value;
				// The new value is pushed into a live list manager so playback in progress follows
				// it; Play copies the flag when it creates one.
				list.ListPlayManager lpm = this._manager as list.ListPlayManager;
				if (lpm != null)
					lpm.LoopFile = value;
				NotifyPropertyChange("PlayLooped");
				} }
		}

		private bool _netsync = false;
		public bool SendSync
		{
			get { return _netsync; }
			set
			{
				if (value != this._netsync) {
					this._netsync = value;
					// As with PlayLooped, a live list manager takes the value at once and other
					// managers ignore it.
					list.ListPlayManager lpm = this._manager as list.ListPlayManager;
					if (lpm != null)
						lpm.SendSync = value;
					NotifyPropertyChange("SendSync");
				}
			}
		}
		#region LoadedFiles
		private PlaytimeCache _timeCache;
		public PlaytimeCache PlaytimeCache { get { return _timeCache; } }

		private Playlist _playList;
		public Playlist PlayList { get { return _playList; } }

		private Scheduler _scheduler;
		public Scheduler Scheduler { get { return _scheduler; } }

		private DMXLibrary _dmxFileEntries;
		public DMXLibrary DMXFileEntries { get { return _dmxFileEntries; } }
		#endregion

		#endregion

		#region Play Manager
		private IPlayManager _manager;
		internal IPlayManager Manager { get { return _manager; } }

		private bool _isManagInit = false;

		public bool IsManagerInitialized { get { return _isManagInit; } }


		private ArtNet _anet;
		private RenteTia _snet;
		#endregion

		#region Set by GUI
		private MainWindow _window;
        #endregion


		#region List Editing
		public bool IsBusy
		{
			get { return _isRunning; }
		}

		private object _sync = new object();

		/// <summary>
		/// Is true if a refresh or load progress is active - 
		/// and so we cannot do concurrent reads.
		/// Remember: You should *always* lock on accessing this one!
		/// </summary>
		private bool _isRunning = false;
		
		public void ListAddFiles(string[] fileNames)
		{
			// The overlay opened here is closed by the finished callback, which the worker runs in
			// a finally, so it closes even when adding fails.
			_window.ProgressOverlayInit("adding files...");
			PlayList.AddFilesAsync(fileNames,
				(percentage, file) => { _window.ProgressOverlayUpdate(file, percentage); }
				,
				() => { _window.ProgressOverlayClose(); }
				);
		}

		/// <summary>
		/// Move an entry of the playlist one place up
		/// </summary>
		/// <param name="entryIndex">the index of the entry to move</param>
		/// <returns>the index of the moved entry, or -1 if no movement was done</returns>
		public int ListMoveEntryUp(int entryIndex)
		{
			// Index 0 is already first and returns -1; index 3 moves to 2 and returns 2.
			if (entryIndex > 0) {
				this._playList.Move(entryIndex, entryIndex - 1);
				return entryIndex - 1;
			}
			return -1;
        }

		/// <summary>
		/// Move an entry of the playlist one place down
		/// </summary>
		/// <param name="entryIndex">the index of the entry to move</param>
		/// <returns>the index of the moved entry, or -1 if no movement was done</returns>
		public int ListMoveEntryDown(int entryIndex)
		{
			// The last index cannot move down: with 5 entries, index 4 returns -1 while index 3
			// moves to 4. A negative index also returns -1.
			if (entryIndex > -1 && entryIndex < this._playList.Count - 1) {
				this._playList.Move(entryIndex, entryIndex + 1);
				return entryIndex + 1;
			}
			return -1;
		}

		public void ListDeleteEntry(PlaylistEntry entry)
		{
			// The list manager stops the entry first when it is the one playing.
			list.ListPlayManager lpm = this._manager as list.ListPlayManager;
			// With no list manager the entry is removed from the playlist directly.
			if (lpm != null)
				lpm.Delete(entry);
			else
				this._playList.Remove(entry);
		}
		#endregion

		#region Schedule Editing

		private void ScheduleCreateBackgroundBlock()
		{
			// Builds the Background block: a daily recurrence whose start and end time of day are
			// both 04:00, priority 0, holding a single filler entry.
			TimeBlock tb = new TimeBlock(
				"Background",
				new DailyRecurrentTime(
					1,
					new DateTime(2011, 1, 1),
					new DateTime(2199, 12, 31),
					new TimeSpan(04, 00, 00),
					new TimeSpan(04, 00, 00)
				)
			);
			tb.Priority = 0;
			// The filler is built with a file length of 65 and then given a play length of 10000;
			// because the two differ, SchedulePlayManager.PlayFile treats it as cropped and loops
			// the file until the play length ends.
			ITimeBlockEntry filler =
				new NetworkPlayer.schedule.ELLATORTimeBlockEntry(NetworkPlayerConstants.FILLER_PATH, 65);
			filler.PlayLength = 10000;
			tb.Entries.Add(filler);

			this._scheduler.TimeBlocks.Add(tb);
        }

		private delegate void ScheduleAddFilesDelegate(string[] files, TimeBlock tb, ScheduleAddFilesProgressUpdate progressUpd, ScheduleAddFilesFinished finished);

		public delegate void ScheduleAddFilesProgressUpdate(int percentage, string fileName);
		public delegate void ScheduleAddFilesFinished();

		private void ScheduleAddFilesWorker(string[] files, TimeBlock tb, ScheduleAddFilesProgressUpdate progressUpdCB, ScheduleAddFilesFinished finishedCB)
		{
			try {
				for (int i = 0; i < files.Length; i++) {
					// Unlike the playlist worker, a cached playtime of 0 still adds an entry here.
					uint playTime = this._timeCache.GetPlaytime(files[i]);
					// Invoke blocks until the UI thread has added the entry, so files[i] read
					// inside the delegate is still the current index; the block's entry list is
					// only changed on the dispatcher thread.
					Application.Current.Dispatcher.Invoke(new Action(delegate
					{
						tb.Entries.Add(new NetworkPlayer.schedule.ELLATORTimeBlockEntry(files[i], playTime));
					}));
					// Progress is the share of files done: the first of 4 files reports 25, the
					// last 100.
					progressUpdCB((i + 1) * 100 / files.Length, files[i]);
				}
			} finally {
				// done adding them, or failed: the completed callback shows the failure
				finishedCB();
			}
        }

		internal void ScheduleAddFilesAsync(string[] files, TimeBlock tb, ScheduleAddFilesProgressUpdate progressUpd, ScheduleAddFilesFinished finished)
		{
			ScheduleAddFilesDelegate worker = new ScheduleAddFilesDelegate(this.ScheduleAddFilesWorker);
			AsyncCallback completedCallback = new AsyncCallback(this.ScheduleAddFilesCompletedCallback);
			
			// Starting is refused with InvalidOperationException while _isRunning is set; the
			// check and BeginInvoke both happen under _sync.
			lock (_sync) {
				if (_isRunning) {
					throw new System.InvalidOperationException("Method already running");
				}
				AsyncOperation async = AsyncOperationManager.CreateOperation(null);
				// BeginInvoke runs the worker on a thread-pool thread and, when it ends, calls the
				// completion callback there with the AsyncOperation as state.
				worker.BeginInvoke(files, tb, progressUpd, finished, completedCallback, async);
			}
		}
		
		private void ScheduleAddFilesCompletedCallback(IAsyncResult iar)
		{
			// ends the operation started with the worker
			((AsyncOperation)iar.AsyncState).OperationCompleted();
			// EndInvoke rethrows any exception from the worker, which is then shown in a message
			// box on the UI thread; the worker's finally has already run the finished callback by
			// then.
			try {
				((ScheduleAddFilesDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)iar).AsyncDelegate).EndInvoke(iar);
			} catch (Exception e) {
				Application.Current.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show("Could not add the files: " + e.Message)));
			}
		}
		#endregion

		#region DMX Library Editing

		internal void DMXRefreshLibrary(string libPath)
		{
			// Progress and completion go to the window's overlay, as in ListAddFiles.
			DMXFileEntries.RefreshAsync(libPath,
					(percentage, file) => { _window.ProgressOverlayUpdate(file, percentage); }
					,
					() => { _window.ProgressOverlayClose(); }
					);
		}
		#endregion

		#region New / Load / Save
		public void New()
		{
			switch (this.PlayMode) {
				case PlayModes.List:
					this._playList.Clear();
					break;
				case PlayModes.Schedule:
					// back to an empty schedule: only the always-on Background block
					this._scheduler.TimeBlocks.Clear();
					ScheduleCreateBackgroundBlock();
					break;
				case PlayModes.DMX:
					// DMX mode keeps no document, so there is nothing to reset.
					break;
			}
		}

		public void Load(string fileName, bool async = true)
		{
			XPathDocument doc;
			// The whole file is parsed here; an unreadable or malformed file throws before the
			// mode is changed.
			doc = new XPathDocument(fileName);
			XPathNavigator nav = doc.CreateNavigator();

			XPathNavigator root = nav.SelectSingleNode("/Playlist");
			if (root == null) {
				throw new IOException("File is not a valid VellaRia Playlist.");
			}
			// A root with a Type other than List or Schedule, or with none, leaves both flags
			// false and Load returns without changes.
			bool isList = root.HasAttributes && root.GetAttribute("Type", "").Equals("List");
			bool isSched = root.HasAttributes && root.GetAttribute("Type", "").Equals("Schedule");
			if (isList) {
					// Setting the mode first closes any running manager before the playlist is
					// cleared.
					PlayMode = PlayModes.List;
					this._playList.Clear();
					XPathNodeIterator entries = nav.Select("/Playlist/Entry");
					// Only the File attribute of each Entry is read; playtimes come from the cache
					// when the files are added.
					string[] nodes = new string[entries.Count];
					int i = 0;
					foreach (XPathNavigator entry in entries) {
						nodes[i++] = entry.GetAttribute("File", "");
					}
					// The async path returns before the entries appear, while AddFiles has the
					// list filled on return; both skip files whose cached playtime is 0.
					if (async) {
						this.ListAddFiles(nodes);
					} else {
						_playList.AddFiles(nodes);
                    }
			} else if (isSched) {
				PlayMode = PlayModes.Schedule;
				// The file's blocks replace the whole schedule, including the Background block
				// that New and the constructor add; TimeBlockIO reads the file a second time by
				// name.
				this._scheduler.TimeBlocks.Clear();
				var blocks =
					ZensaTra.Scheduler.TimeBlockIO.LoadTimeBlockList(
						fileName,
						delegate(XmlTextReader reader) {
							// Only ELLATOREntry elements are turned into entries; for any other
							// element the reader delegate returns null.
							if (reader.LocalName == "ELLATOREntry") {
								return schedule.ELLATORTimeBlockEntry.LoadFromXml(reader);
							} else return null;
                        }
					);
				foreach (var block in blocks) {
					this._scheduler.TimeBlocks.Add(block);
                }
			}
		}

		public void Save(string fileName)
		{
			switch (this.PlayMode) {
				case PlayModes.List:
					// The list is written with Type="List" on the Playlist root, which is what
					// Load checks for.
					this._playList.SaveAsXml(fileName);
					break;
				case PlayModes.Schedule:
					this._scheduler.SaveList(fileName);
					break;
				case PlayModes.DMX:
					break; // nothing to save ... 
			}
			
        }
		#endregion

		#region Play Control
		internal void StartNetwork(NetIF nic)
		{
			try {
				// If either constructor throws, CloseNetwork closes whichever object was already
				// opened and the exception is rethrown to the caller.
				this._anet = new ArtNet(nic.IP, true);
				this._snet = new RenteTia(nic.IP, false, false);
			} catch (Exception e) {
				CloseNetwork();
				throw e;
			}
		}

		internal void Play()
		{
			this.Play(null);
		}

		internal void Play(PlaylistEntry entry)
		{
			if (this._manager == null) {
				// depending on playmode
				switch (PlayMode) {
					case PlayModes.List:
						// The list manager copies the current loop and sync flags; later changes
						// reach it through the property setters.
						var lpm = new list.ListPlayManager(this._playList, this._anet, this._snet, this._window);
						lpm.LoopFile = this._loop;
						lpm.SendSync = this._netsync;
						this._manager = lpm;
						break;
					case PlayModes.DMX:
						int universe = _window.DMXUniverse;
						int channel = _window.DMXChannel;
						NetIF lightNIF = _window.NetworkIfIn;
						ArtNet lightAnet = null;
						
						// When the window names an input interface, a second Art-Net object is
						// opened on it for the light input; otherwise the output object serves
						// both.
						if (lightNIF != null) {
							// special in/out LAN
							lightAnet = new ArtNet(lightNIF.IP, false);
						} else {
							lightAnet = this._anet;
						}
						this._manager = new NetworkPlayer.dmx.DMXPlayManager(_dmxFileEntries, this._anet, lightAnet, universe, channel, _window);
						break;
					case PlayModes.Schedule:
						var spm = new schedule.SchedulePlayManager(_scheduler, this._anet, this._window);
						// The schedule manager starts playing at once, so no entry is needed.
						spm.Start();
						this._manager = spm;
						break;
				}
			}
			// Only list mode uses the entry and pause state below; for DMX and Schedule, Play only
			// creates the manager.
			list.ListPlayManager lpm2 = this._manager as list.ListPlayManager;
			
			if (lpm2 != null) {
				if (entry != null) {
					lpm2.Play(entry);
				} else if (lpm2.IsPaused) {
					lpm2.TogglePause();
				} else {
					entry = _window.SelectedListEntry;
					if (entry == null && _playList.Count > 0) {
						entry = _playList[0];
					}
					if (entry != null) {
						lpm2.Play(entry);
					}
				}
			}
		}

		internal void SeekTo(uint seekTime)
		{
			list.ListPlayManager lpm2 = this._manager as list.ListPlayManager;
			// Seeking, Next, Prev and Pause act only on a list manager; in other modes they do
			// nothing.
			if (lpm2 != null) {
				lpm2.SeekTo(seekTime);
			}
		}

		internal void Stop()
		{
			// Stop keeps the network open, so a later Play builds a new manager over the same
			// objects.
			if (this._manager != null) {
				this._manager.Close();
				this._manager = null;
			}
		}

		internal void Next()
		{
			list.ListPlayManager lpm2 = this._manager as list.ListPlayManager;
			if (lpm2 != null) {
				lpm2.Next();
			}
		}

		internal void Prev()
		{
			list.ListPlayManager lpm2 = this._manager as list.ListPlayManager;
			if (lpm2 != null) {
				lpm2.Prev();
			}
		}

		internal void Pause()
		{
			list.ListPlayManager lpm2 = this._manager as list.ListPlayManager;
			if (lpm2 != null) {
				lpm2.TogglePause();
			}
		}
		#endregion
	}
}
