using System;
using ZensaTra.Scheduler;
using ZensaTra.Scheduler.helper;
using ZensaTra.Network.ArtNet;

namespace NetworkPlayer.schedule
{
	/// <summary>
	/// Output Manager for Scheduling
	/// </summary>
	class SchedulePlayManager : IPlayManager
	{
		#region Fields

		private Scheduler _scheduler;
		private StreamArtNetPlayer _player;
		private MainWindow _wnd;

		#endregion

		#region Properties

		public uint CurrentTime
		{
			get { return _player.CurrentTime; }
		}

		public int LastWaitCount
		{
			get { return this._player.lastWaitCount; }
		}

		#endregion

		#region Construction

		internal SchedulePlayManager(Scheduler scheduler, ArtNet anet, MainWindow wnd)
		{
			this.SchedulerHardStartEventHandler = new EventHandler<Scheduler.HardStartEventArgs>(SchedulerHardStartEvent);
			this._wnd = wnd;
			this._scheduler = scheduler;
			this._scheduler.HardStartEvent += SchedulerHardStartEventHandler;

			_player = new StreamArtNetPlayer(anet, null);
#if !SINGLE_SHOT_STREAM_PLAYER
			_player.ReachedEndEvent += PlayerReachedEndEvent;
#endif
		}
		#endregion

		private void PlayerReachedEndEvent(object sender, EventArgs e)
		{
			// null once the block's list is done; the next hard start goes on from there
			ScheduledEntry entry = this._scheduler.GetNextEntry();
			if (entry != null)
				this.PlayFile(entry);
		}

		private EventHandler<Scheduler.HardStartEventArgs> SchedulerHardStartEventHandler;
		private void SchedulerHardStartEvent(object sender, Scheduler.HardStartEventArgs e)
		{
			// the event carries the entry that starts now; GetNextEntry goes on after it
			PlayFile(e.ScheduledEntry);
		}

		/// <summary>
		/// Starts playback of the given scheduled entry - cropping if needed.
		/// Updates GUI at the same time
		/// </summary>
		/// <param name="entry"></param>
		private void PlayFile(ScheduledEntry entry)
		{
			// An entry cropped or stretched to another length loops until its play length ends
			// it; a plain entry plays its file once, with no length left from the entry before.
			bool cropped = entry.PlayLength != entry.Entry.OriginalPlayLength;
			_player.PlayLooped = cropped;
			_player.SetFile(entry.Entry.FileName, cropped ? entry.PlayLength : 0);
			// A player that stopped at the end of the last file starts only on Play.
			_player.Play();
			this._wnd.StartTimes(entry.Entry.FileName, entry.PlayLength);
        }

		#region IPlayManager Members
		/// <summary>
		/// Initializes the Playler with its first file - and starts it
		/// </summary>
		public void Start()
		{
			ITimeBlockEntry firstEntry = _scheduler.Init();
            _player.PlayLooped = true; // start with filler
			_player.File = firstEntry.FileName;
            _player.Play();
		}

		/// <summary>
		/// Deinitializes the Player and Scheduler, releasing all resources
		/// </summary>
		public void Close()
		{
			try {
				this._scheduler.HardStartEvent -= this.SchedulerHardStartEventHandler;
				this._scheduler.Stop();
			} finally {
				this._scheduler = null;
			}
			try {
				this._player.Close();
			} finally {
				this._player = null;
			}
		}

		#endregion
	}
}
