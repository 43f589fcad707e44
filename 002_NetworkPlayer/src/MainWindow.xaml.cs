/*
 * Main player window, built hidden at start-up and shown by StartUpWindow. Its playlist, schedule
 * and DMX library tabs bind to a PlayerModel that is created with a reference back to this window.
 * Buttons, drags and dialogs pass their input to the model. The model reports back through
 * StartTimes, StopTimes and the ProgressOverlay methods, and those methods queue their UI changes
 * on the dispatcher. While a file plays, a 100 ms DispatcherTimer reads the model's current time
 * into the time text and the slider. Pressing the slider pauses that timer until release, when the
 * model seeks. On load the window starts networking on the chosen output interface, then loads and
 * plays AutoPlaylist if it is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using ZensaTra.StreamingFile;
using ZensaTra.Network;
using ZensaTra.Scheduler;
using System.IO;
using ZensaTra.Ticker;
using NetworkPlayer.gui;
using System.Threading;
using Forms = System.Windows.Forms;
using System.Net.NetworkInformation;
using ZensaTra.GuiComponents.Numeric;
using NetworkPlayer.dmx;

namespace NetworkPlayer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created before InitializeComponent, because handlers such as ModeTabChanged read _model
        /// without a null check and could be raised while the XAML builds its controls.
        /// </summary>
        private PlayerModel _model;
        /// <summary>
        /// Absolute playlist path. StartUpWindow sets it before making this window visible, so it
        /// is in place when WindowLoadedHandler runs. Null or empty means no automatic start.
        /// </summary>
        private string _autoplaylist;
        /// <summary>
        /// Runs on the UI thread. StartTimes and a slider release start it; StopTimes and a slider
        /// press stop it.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// True only between mouse down and mouse up on the slider. While it is set, value changes
        /// come from the user's drag and not from the timer.
        /// </summary>
        private bool _sliderPressed;

        #region public properties
        public PlayerModel PlayerModel
        {
            get
            {
                return _model;
            }
        }

        public String AutoPlaylist
        {
            get
            {
                return _autoplaylist;
            }
            set
            {
                _autoplaylist = value;
            }
        }
        #endregion

        #region accessible components
        internal PlaylistEntry SelectedListEntry
        {
            get
            {
                return lbPlaylist.SelectedItem as PlaylistEntry;
            }
        }

        internal int DMXUniverse
        {
            get
            {
                return this.nudUniverse.Value;
            }
        }
        internal int DMXChannel
        {
            get
            {
                return this.nudChannel.Value;
            }
        }
        internal NetIF NetworkIfIn
        {
            get
            {
                NetIF netIn = cbNetIn.SelectedItem as NetIF;
                NetIF netOut = cbNetOut.SelectedItem as NetIF;

                if (!netIn.IP.Equals(netOut.IP))
                    return netIn;
                else
                    return null;
            }
        }
        #endregion

        public MainWindow()
        {
            _model = new PlayerModel(this);
            InitializeComponent();
            // The playlist, the schedule and the DMX library bind to the model.
            DataContext = _model;

            // The machine's interfaces: the output preselected on the Art-Net range (2.x.x.x)
            // where there is one, the input on the same interface, which NetworkIfIn reads as "no
            // separate input".
            List<NetIF> interfaces = NetIF.GetInterfaces();
            cbNetOut.ItemsSource = interfaces;
            cbNetIn.ItemsSource = interfaces;
            // With no interfaces at all, both lookups give null. WindowLoadedHandler then reports
            // that no active link was found.
            cbNetOut.SelectedItem = interfaces.FirstOrDefault(nif => nif.IP.GetAddressBytes()[0] == 0x02) ?? interfaces.FirstOrDefault();
            cbNetIn.SelectedItem = cbNetOut.SelectedItem;

            // A loaded playlist or schedule switches the mode, and so the tab.
            _model.PropertyChanged += (sender, eArgs) =>
            {
                // The tab index is cast from the PlayModes value, so the tab order must match the
                // enum order. BeginInvoke queues the change on the UI thread in case the model
                // raises the event from elsewhere.
                if (eArgs.PropertyName == "PlayMode")
                    Dispatcher.BeginInvoke(new Action(() => tabModes.SelectedIndex = (int)_model.PlayMode));
            };

            // Created stopped; nothing ticks until StartTimes or a slider release.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(100);
            _timer.Tick += TimeUpdateTick;

            //Make sure, save will close as well
            System.Windows.Application.Current.Exit += (sender,eArgs) =>
            {
                _model.Close();
            };
        }

        #region GUI notifiers
        private void LogoClick(object sender, MouseButtonEventArgs e)
        {
            AboutDialog ad = new AboutDialog();
            ad.Owner = this;

            ad.ShowDialog();
        }

        private void ModeTabChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections inside the tabs bubble up here too; only the tab control's own count.
            if (e.Source == tabModes)
            {
                // The reverse of the mapping in the constructor: tab index 0 becomes PlayModes
                // value 0, and so on.
                _model.PlayMode = (PlayModes)tabModes.SelectedIndex;
            }
        }

        private void NewButtonClick(object sender, RoutedEventArgs e)
        {
            this._model.New();
        }

        /// <summary>
        /// Errors from loading are shown in a message box, and the window carries on with whatever
        /// the model still holds.
        /// </summary>
        private void LoadButtonClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "VellaRia Playlist (*.s3l)|*.s3l";
            ofd.Multiselect = false;
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    this._model.Load(ofd.FileName, true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Loading failed.\n" + ex.Message);
                }
            }
        }

        private void SaveButtonClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "VellaRia Playlist (*.s3l)|*.s3l";
            if (sfd.ShowDialog() == true)
            {
                try
                {
                    this._model.Save(sfd.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Could not save file.\n" + ex.Message);
                }
            }
        }

        /** Called when mouse button was pressed over the slider. */
        private void SliderMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            // Stopping the timer first keeps its ticks from pulling the slider back to the play
            // position during the drag.
            _timer.Stop();
            _sliderPressed = true;
        }

        /** Called when mouse button was relesed over the slider */
        private void SliderMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            // The slider's Maximum is the duration in milliseconds, set by StartTimes, so the
            // value is used directly as the seek target. The seek comes before the timer restarts,
            // so the next tick reads the new position.
            _model.SeekTo((uint)sliderTime.Value);
            _timer.Start();
            _sliderPressed = false;
        }

        /** Called when player slider was dragged. Updates time display but does not seek */
        private void SliderValueChangedHandler(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Outside a drag, the timer tick writes tbNow itself. Only a user drag needs the
            // preview here.
            if (_sliderPressed)
            {
                tbNow.Text = MilliSecondsToTimeTextConverter.Convert((uint)sliderTime.Value);
            }
        }

        /// <summary>
        /// The transport buttons share this handler and are told apart by their Tag string, which
        /// is case-sensitive. A sender that is not a Button, a missing tag or an unknown tag does
        /// nothing.
        /// </summary>
        private void ControlButtonClick(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            String type = null;

            if (b != null)
            {
                type = b.Tag as String;
            }

            if (String.IsNullOrEmpty(type))
            {
                return;
            }

            switch (type)
            {
                case "Play":
                    _model.Play();break;
                case "Stop":
                    _model.Stop();break;
                case "Pause":
                    _model.Pause();break;
                case "Prev":
                    _model.Prev();break;
                case "Next":
                    _model.Next();break;
            }
        }

        /// <summary>
        /// Order of work: check that an interface is selected, warn when it is not on 2.x.x.x,
        /// start networking, then autoplay.
        /// </summary>
        private void WindowLoadedHandler(object sender, RoutedEventArgs e)
        {
            NetIF cbOut = cbNetOut.SelectedItem as NetIF;
            if (cbOut == null)
            {
                MessageBoxResult result = MessageBox.Show("No active network link detected! Please make sure, you have an active connection.\n Ignore?",
                              "Network Connection", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.No);

                // OK means ignore and carry on. Only Cancel shuts the application down.
                if (result == MessageBoxResult.Cancel)
                {
                    System.Windows.Application.Current.Shutdown();
                }
            }

            if (cbOut != null)
            {
                // A dialog result other than true, including closing the dialog, shuts the
                // application down.
                if (!cbOut.IP.GetAddressBytes()[0].Equals(0x02))
                {
                    NetworkNotFoundDialog nndWin = new NetworkNotFoundDialog();
                    nndWin.Owner = this;
                    if (nndWin.ShowDialog() != true)
                        System.Windows.Application.Current.Shutdown();
                }

                // Up to five tries, with a one-second sleep on the UI thread after each of the
                // first four failures, so the window can freeze for about four seconds. After the
                // fifth failure the error is shown and loading continues without networking.
                int attempts = 5;
                while (attempts > 0)
                {
                    try
                    {
                        _model.StartNetwork(cbOut);
                        attempts = 0;
                    }
                    catch (Exception ex)
                    {
                        if (attempts > 1)
                        {
                            attempts--;
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            MessageBox.Show("Could not start networking.\n" + ex.Message, "Network", MessageBoxButton.OK, MessageBoxImage.Error);
                            attempts = 0;
                        }
                    }
                }
            }

            // Runs whether or not networking started. A load or play error is reported with the
            // playlist path.
            if (!String.IsNullOrEmpty(AutoPlaylist))
            {
                try
                {
                    _model.Load(AutoPlaylist, false);
                    _model.Play();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Automatic start of playlist '" + AutoPlaylist + "' failed.\n" + ex.Message);
                }
            }
        }

        private void NetOutSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection is taken by WindowLoadedHandler; a later one moves the output.
            NetIF cbOut = cbNetOut.SelectedItem as NetIF;
            if (!IsLoaded || cbOut == null) return;
            // Playback stops and the old network closes before it restarts on the new interface.
            // If StartNetwork fails, networking stays closed until the selection changes again.
            _model.Stop();
            _model.CloseNetwork();
            try
            {
                _model.StartNetwork(cbOut);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not start networking.\n" + ex.Message, "Network", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region update notifiers
        /// <summary>
        /// Called by the model, possibly from a non-UI thread, so the text and slider updates are
        /// queued on the dispatcher. The slider range is set in milliseconds so that it matches
        /// CurrentTime.
        /// </summary>
        internal void StartTimes(String fileName, uint duration)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                tbCurrentFile.Text = fileName;
                tbDuration.Text = MilliSecondsToTimeTextConverter.Convert(duration);
                sliderTime.Maximum = duration;
            }));

            _timer.Start();
        }

        /// <summary>
        /// Resets the display to zero and clears the file name, with the timer stop also queued on
        /// the UI thread.
        /// </summary>
        internal void StopTimes()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                _timer.Stop();
                tbDuration.Text = MilliSecondsToTimeTextConverter.Convert(0);
                tbNow.Text = MilliSecondsToTimeTextConverter.Convert(0);
                tbCurrentFile.Text = "";
                sliderTime.Value = 0;
            }));
        }

        /// <summary>
        /// Does nothing while the model has no Manager. Otherwise it mirrors CurrentTime into both
        /// the text and the slider, and shows LastWaitCount.
        /// </summary>
        public void TimeUpdateTick(object sender, EventArgs eArgs)
        {
            if (_model.Manager != null)
            {
                tbNow.Text = MilliSecondsToTimeTextConverter.Convert(_model.Manager.CurrentTime);
                sliderTime.Value = _model.Manager.CurrentTime;

                tbWait.Text = _model.Manager.LastWaitCount.ToString();
            }
        }
        #endregion

        #region progress overlay
        /// <summary>
        /// Sets the controls directly without the dispatcher, so it must run on the UI thread.
        /// Every caller here is a click or drop handler.
        /// </summary>
        internal void ProgressOverlayInit(String message)
        {
            tbMessage.Text = message;
            tbProgress.Text = "";
            progressBar.Value = 0;
            progressOverlay.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Queued through BeginInvoke, so progress callbacks may come from worker threads.
        /// </summary>
        internal void ProgressOverlayUpdate(String text, int percentage)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                tbProgress.Text = text;
                progressBar.Value = percentage;
            }));
        }

        /// <summary>
        /// Fills the bar to 100 before hiding the overlay.
        /// </summary>
        internal void ProgressOverlayClose()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                progressBar.Value = 100;
                progressOverlay.Visibility = System.Windows.Visibility.Hidden;
            }));
        }
        #endregion

        #region playlist functions

        private void AddEntryClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = StreamingFileConstants.ELLATOR_FILE_FILTER;
            ofd.Multiselect = true;
            ofd.CheckFileExists = true;

            if (ofd.ShowDialog() == true)
            {
                // The overlay is made visible before the files go to the model. This handler never
                // hides it again.
                ProgressOverlayInit("Getting duration of ellator files");
                _model.ListAddFiles(ofd.FileNames);
            }
        }

        private void ListDownClick(object sender, RoutedEventArgs e)
        {
            // The model returns the entry's new index, and selecting it keeps the moved entry
            // highlighted.
            lbPlaylist.SelectedIndex = _model.ListMoveEntryDown(lbPlaylist.SelectedIndex);
        }

        private void ListUpClick(object sender, RoutedEventArgs e)
        {
            lbPlaylist.SelectedIndex = _model.ListMoveEntryUp(lbPlaylist.SelectedIndex);
        }

        //Called when a listboxItem is clicked twice, a entry containing this item is then played.
        private void PlaylistItemDoubleClick(object sender, MouseEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            if (item != null)
            {
                // Each list item's DataContext is the PlaylistEntry it shows.
                PlaylistEntry entry = item.DataContext as PlaylistEntry;
                if (entry != null)
                {
                    _model.Play(entry);
                }
            }
        }

        //Called when a delete button of a listbox entry is clicked
        private void PlaylistDeleteClick(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;

            if (b == null)
            {
                return;
            }

            PlaylistEntry entry = b.DataContext as PlaylistEntry;

            if (entry != null)
            {
                _model.ListDeleteEntry(entry);
            }
        }

        /// <summary>
        /// Handles the drag check. Data that is not a file drop, or any file not ending in
        /// .ellator, sets Effects to None. For example, a.ELLATOR and b.ellator are accepted, but
        /// adding c.txt rejects all three. Accepted drags leave Effects as they are.
        /// </summary>
        private void ListDragCheck(object sender, DragEventArgs e)
        {
            bool accept = false;
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true)
            {
                accept = true;

                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, true);

                foreach (String filePath in files)
                {
                    // One file without the .ellator extension rejects the whole drop; the comparison
                    // ignores case.
                    if (!System.IO.Path.GetExtension(filePath).ToLowerInvariant().Equals(".ellator"))
                    {
                        accept = false;
                        break;
                    }
                }
            }

            if (!accept)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        private void ListDrop(object sender, DragEventArgs e)
        {
            // Extensions are not checked again here; filtering rests on ListDragCheck. Data that
            // is not a file drop gives null and is ignored.
            string[] files = e.Data.GetData(DataFormats.FileDrop, true) as string[];

            if(files != null)
            {
                ProgressOverlayInit("Getting duration of ellator files");
                _model.ListAddFiles(files);
            }
        }

        #endregion

        #region DMX Controls

        /// <summary>
        /// The folder picker comes from Windows Forms. The text box takes the chosen folder, so a
        /// later refresh can reuse it.
        /// </summary>
        private void DMXBrowseLibraryPathClick(object sender, RoutedEventArgs e)
        {
            Forms.FolderBrowserDialog fbd = new Forms.FolderBrowserDialog();
            Forms.DialogResult result = fbd.ShowDialog();

            if (result == Forms.DialogResult.OK)
            {
                tbLibPath.Text = fbd.SelectedPath;

                ProgressOverlayInit("Refreshing Library");
                _model.DMXRefreshLibrary(fbd.SelectedPath);
            }
        }

        /// <summary>
        /// Uses the typed path and checks that it exists first. Unlike the browse handler, it opens
        /// no progress overlay.
        /// </summary>
        private void DMXRefreshLibraryClick(object sender, RoutedEventArgs e)
        {
            String path = tbLibPath.Text;
            if (!Directory.Exists(path))
            {
                MessageBox.Show("Could not find directory " + path);
                return;
            }

            _model.DMXRefreshLibrary(path);
        }

        #endregion



        #region Scheduler Controls

        /// <summary>
        /// Files go into the time block carried by the event args. The progress callback passes the
        /// percentage and the file name to the overlay. Both callbacks go through dispatcher-queued
        /// methods, so the asynchronous add may call them from another thread.
        /// </summary>
        private void SchedAddEntryClick(object o, AddEntryEventArgs args)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = StreamingFileConstants.ELLATOR_FILE_FILTER;
            ofd.Multiselect = true;
            ofd.CheckFileExists = true;

            if (ofd.ShowDialog() == true)
            {
                ProgressOverlayInit("Adding files ...");
                _model.ScheduleAddFilesAsync(ofd.FileNames, args.TimeBlock,
                    (percentage, file) =>
                    {
                        ProgressOverlayUpdate(file, percentage);
                    },
                    () =>
                    {
                        ProgressOverlayClose();
                    });
            }
        }

        #endregion

        #region Common Click Handler

        /// <summary>
        /// The dialog's name, time, priority and random flag are copied into a new TimeBlock.
        /// Cancelling adds nothing.
        /// </summary>
        private void NewTimeBlockHandler(object sender, RoutedEventArgs e)
        {
            TimeBlockEditorDialog tbe = new TimeBlockEditorDialog();
            tbe.Owner = this;

            if (tbe.ShowDialog() == true)
            {
                TimeBlock tb = new TimeBlock(tbe.TimeBlockName, tbe.Time);
                tb.Priority = tbe.Priority;
                tb.IsRandom = tbe.IsRandomTimeBlock;

                _model.Scheduler.TimeBlocks.Add(tb);
            }
        }

        #endregion
    }
}
