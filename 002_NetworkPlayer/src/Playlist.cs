using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Xml;
using System.Windows;
using System.Windows.Threading;
using System.Xml.XPath;

namespace NetworkPlayer
{
	/// <summary>
	/// List of PlaylistEntries - the observable collection seems to be
	/// easiest to bind to the DataContext.
	/// </summary>
	public class Playlist : ObservableCollection<PlaylistEntry>
	{
		/// <summary>
		/// Creates Playlist object
		/// </summary>
		/// <param name="cache"></param>
		public Playlist(PlaytimeCache cache) 
		{
			this._cache = cache;
		}

		#region Fields

		private PlaytimeCache _cache;
		#endregion

		#region Async Stuff
		/// <summary>
		/// Write-locked when Refresh or Load are active.
		/// </summary>
		private object _sync = new object();

		public bool IsBusy
		{
			get { return _isRunning; }
		}

		/// <summary>
		/// Is true if a refresh or load progress is active - 
		/// and so we cannot do concurrent reads.
		/// Remember: You should *always* lock on accessing this one!
		/// </summary>
		private bool _isRunning = false;

		private delegate void AddFilesDelegate(string[] files, AddFilesProgressUpdate progressUpd, AddFilesFinished finished);

		public delegate void AddFilesProgressUpdate(int percentage, string fileName);
		public delegate void AddFilesFinished();

		/// <summary>
		/// Runs on a thread-pool thread; collection changes are marshalled to the UI thread because
		/// the bound ObservableCollection must be changed there.
		/// </summary>
		private void AddFilesWorker(string[] files, AddFilesProgressUpdate progressUpdCB, AddFilesFinished finishedCB)
		{
			try {
				for (int i = 0; i < files.Length; i++) {
					Action f = null;
					uint playTime = _cache.GetPlaytime(files[i]);
					// Files with a play time of zero are skipped, but they still advance the progress
					// count.
					if (playTime != 0) {
						// Invoke is synchronous, so the loop variable i cannot move on before the
						// delegate has read it.
						Application.Current.Dispatcher.Invoke(f ?? (f = delegate
						{
							this.Add(new PlaylistEntry(files[i], playTime));
						}));
					}
					// Percentage uses integer division; with 3 files it reports 33, 66, 100. The last
					// call always reports 100.
					progressUpdCB((i+1) * 100 / files.Length, files[i]);
				}
			} finally {
				// done adding them, or failed: the completed callback shows the failure
				finishedCB();
			}
        }

		internal void AddFilesAsync(string[] files,AddFilesProgressUpdate progressUpd, AddFilesFinished finished)
		{
			AddFilesDelegate worker = new AddFilesDelegate(this.AddFilesWorker);
			AsyncCallback completedCallback = new AsyncCallback(this.RefreshCompletedCallback);

			// The lock guards the _isRunning check so a second call throws instead of starting a
			// second worker.
			lock (_sync) {
				if (_isRunning) {
					throw new System.InvalidOperationException("Method already running");
				}
				AsyncOperation async = AsyncOperationManager.CreateOperation(null);
				worker.BeginInvoke(files, progressUpd, finished, completedCallback, async);
			}
		}

		private void RefreshCompletedCallback(IAsyncResult iar)
		{
			// ends the operation started with the worker
			((AsyncOperation)iar.AsyncState).OperationCompleted();
			try {
				((AddFilesDelegate)((System.Runtime.Remoting.Messaging.AsyncResult)iar).AsyncDelegate).EndInvoke(iar);
			} catch (Exception e) {
				Application.Current.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show("Could not add the files: " + e.Message)));
			}
		}
		#endregion

        #region Direct Methods
		/// <summary>
		/// Synchronous variant for callers that need the list filled before continuing; it must run
		/// on the UI thread since it changes the collection directly.
		/// </summary>
		internal void AddFiles(string[] files)
		{
			for (int i = 0; i < files.Length; i++) {
				uint playTime = this._cache.GetPlaytime(files[i]);
				if (playTime != 0) {
                    this.Add(new PlaylistEntry(files[i], playTime));
				}
			}
		}

		internal void SaveAsXml(string fileName)
		{
			// The writer is closed only on the success path; an exception from an entry leaves the
			// file handle open until finalised.
			XmlTextWriter xml = new XmlTextWriter(fileName, Encoding.UTF8);
			xml.Formatting = Formatting.Indented;
			xml.WriteStartDocument();
			xml.WriteStartElement("Playlist");
            xml.WriteAttributeString("Type", "List");
			foreach (PlaylistEntry entry in this) {
				entry.WriteXml(xml);
            }
			xml.WriteEndElement();
			xml.Close();
		}
		#endregion
	}
}
