/*
 * Builds a timeline of time blocks resolved by priority and drives playback from it with a
 * one-shot timer. Calculate24hPlayingPeriods turns each block's next start and end into sorted
 * events and sweeps them into playing periods, each owned by the highest-priority active block.
 * Init must run first: it drops periods already over, loads the current period's playlist and arms
 * the timer for its next future entry. Each timer firing raises HardStartEvent, makes that
 * playlist current for GetNextEntry, and starts a thread that loads the following period and
 * rearms the timer. Stop ends this cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using ZensaTra.Scheduler.helper;
using System.Collections.ObjectModel;

namespace ZensaTra.Scheduler
{
    public class Scheduler
    {
        /// <summary>
        /// Raised on a thread-pool thread by the timer callback, with the entry that must start
        /// now.
        /// </summary>
        public event EventHandler<HardStartEventArgs> HardStartEvent;

        Timer _hardStartTimer;

        /// <summary>
        /// Holds the remaining playing periods in time order. The first node is the next one to
        /// prepare, and the list is null after Stop.
        /// </summary>
        LinkedList<PlayingPeriod> _flatList;
        /// <summary>
        /// List enumerators are structs, so assigning one copies its position; the current and next
        /// enumerators advance independently.
        /// </summary>
        List<ScheduledEntry>.Enumerator _currListEnum;
        List<ScheduledEntry>.Enumerator _nextListEnum;

        ObservableCollection<TimeBlock> _timeBlocks;
        public ObservableCollection<TimeBlock> TimeBlocks { get { return _timeBlocks; } }

        public Scheduler()
        {
            _timeBlocks = new ObservableCollection<TimeBlock>();
        }

        /// <summary>
        /// Appends the loaded blocks to the existing collection without clearing it.
        /// </summary>
        public void LoadList(string fileName, TimeBlockIO.LoadEntryFromXml entryCallback)
        {
            IList<TimeBlock> tbs = TimeBlockIO.LoadTimeBlockList(fileName, entryCallback);
            foreach (TimeBlock tb in tbs)
            {
                _timeBlocks.Add(tb);
            }
        }

        public void SaveList(string fileName)
        {
            TimeBlockIO.SaveTimeBlockList(fileName, _timeBlocks);
        }

        public ITimeBlockEntry Init()
        {
            Debug.WriteLine("Scheduler: Initializing");
            _flatList = Calculate24hPlayingPeriods(DateTime.Now);

            DateTime now = DateTime.Now;
            // Discards periods whose end has passed, leaving the one running now first.
            while (_flatList.Count > 0 && _flatList.First.Value.EndDate < now)
            {
                _flatList.RemoveFirst();
            }

            List<ScheduledEntry> schedEntryList = _flatList.First.Value.GeneratePlaylist();
            // The returned entry plays until the first hard start: the block's first filler entry,
            // or its first entry where it has no filler.
            ITimeBlockEntry first = _flatList.First.Value.TimeBlock.Entries.FirstOrDefault(entry => entry.IsFiller)
                ?? _flatList.First.Value.TimeBlock.Entries.First();

            now = DateTime.Now;

            _currListEnum = schedEntryList.GetEnumerator();
            // This copies the unstarted enumerator. Advancing _nextListEnum below leaves
            // _currListEnum before the first entry, so GetNextEntry first returns the playlist's
            // first entry.
            _nextListEnum = _currListEnum;

            _nextListEnum.MoveNext();

            // Skips entries whose start has passed; the first entry starting in the future becomes
            // the hard-start target.
            while (_nextListEnum.Current.StartTime < now)
                _nextListEnum.MoveNext();

            _hardStartTimer = new Timer(delegate(Object stateInfo)
            {
                EventHandler<HardStartEventArgs> handler = HardStartEvent;
                if (handler != null)
                {
                    // The current enumerator takes the hard-start position, so the next
                    // GetNextEntry returns the entry after the one just started.
                    _currListEnum = _nextListEnum;
                    handler(this, new HardStartEventArgs(_nextListEnum.Current));
                    new Thread(PrepareNextPlayingPeriod) { Name = "Scheduler - Prepare Next Block" }.Start();
                }
            });

            TimeSpan timeToStart = _nextListEnum.Current.StartTime - DateTime.Now;
            // A period of -1 ms means the timer fires once; PrepareNextPlayingPeriod rearms it for
            // each later hard start.
            _hardStartTimer.Change(timeToStart, TimeSpan.FromMilliseconds(-1));

            Debug.WriteLine(" - scheduled first hard start of " + _nextListEnum.Current.Entry.FileName + " in " + timeToStart);
            // The period just loaded is removed, so the list's first node is the one after it.
            _flatList.RemoveFirst();
            return first;
        }

        /// <summary>
        /// Returns the current playlist's entries in order, or null once they run out. Moving to
        /// the next period's playlist happens only at a hard start.
        /// </summary>
        public ScheduledEntry GetNextEntry()
        {
            if (_currListEnum.MoveNext())
            {
                return _currListEnum.Current;
            }
            else
                return null;
        }

        internal LinkedList<PlayingPeriod> Calculate24hPlayingPeriods(DateTime date)
        {
            Debug.WriteLine("Scheduler: calculating 24h period for " + date);
            List<PlayTime> orderedList = new List<PlayTime>();

            DateTime current = date;
            // Looking from one day before date to one day after catches occurrences that began
            // earlier and are still running, as well as those starting within the next 24 hours.
            for (int day = -1; day <= 1; day++)
            {
                current = date.AddDays(day);
                foreach (TimeBlock tb in _timeBlocks)
                {
                    // Only starts up to one day after date are kept, so a 24h window is covered. A
                    // block with no further start or end (MinValue) takes no part.
                    DateTime start = tb.Timing.NextStart(current);
                    DateTime end = tb.Timing.NextEnd(current);
                    if (start != DateTime.MinValue && end != DateTime.MinValue && (start - date).TotalDays <= 1)
                    {
                        PlayTime pt = new PlayTime();
                        pt.Date = start;
                        pt.IsEndTime = false;
                        pt.TimeBlock = tb;
                        orderedList.Add(pt);

                        pt = new PlayTime();
                        pt.Date = end;
                        pt.IsEndTime = true;
                        pt.TimeBlock = tb;
                        orderedList.Add(pt);
                    }
                }
            }

            // PlayTime orders events by time, then ends before starts, then higher priority first.
            orderedList.Sort();

            TimeBlock currentTimeBlock = null;

            PrioritySortedTimeBlocks sortedTimeBlocks = new PrioritySortedTimeBlocks();
            LinkedList<PlayingPeriod> flatList = new LinkedList<PlayingPeriod>();
            // The sweep keeps the set of active blocks. At the last event of an instant, the
            // highest active block is compared with the one playing; if it changed, the previous
            // period ends here and a new one begins. A at priority 1 from 08–12 and B at priority
            // 5 from 10–11 give periods A 08–10, B 10–11 and A 11–12.
            for (int t = 0; t < orderedList.Count; t++)
            {
                if (orderedList[t].IsEndTime)
                {
                    sortedTimeBlocks.Remove(orderedList[t].TimeBlock);
                }
                else
                {
                    sortedTimeBlocks.Add(orderedList[t].TimeBlock);
                }

                if (t < orderedList.Count - 1 && orderedList[t].Date != orderedList[t + 1].Date)
                {
                    if (currentTimeBlock != sortedTimeBlocks.HighestTimeBlock)
                    {
                        if (flatList.Last != null)
                        {
                            flatList.Last.Value.EndDate = orderedList[t].Date;
                        }

                        flatList.AddLast(new PlayingPeriod(orderedList[t].Date, sortedTimeBlocks.HighestTimeBlock));
                        currentTimeBlock = sortedTimeBlocks.HighestTimeBlock;
                    }
                }
                else if (t == orderedList.Count - 1)
                {
                    // The final event only closes the last period.
                    if (flatList.Last != null)
                    {
                        flatList.Last.Value.EndDate = orderedList[t].Date;
                    }
                }
            }

            foreach (PlayingPeriod p in flatList)
            {
                System.Diagnostics.Debug.WriteLine("   " + p.ToString());
            }

            System.Diagnostics.Debug.WriteLine("  ----------- ");
            return flatList;
        }

        void PrepareNextPlayingPeriod()
        {
            Thread.Sleep(4000); // let the currentplaying entry start otherwise it gets overlappingly scheduled

            // A schedule stopped meanwhile has no periods left to prepare.
            if (_flatList == null)
                return;

            Debug.WriteLine("Preparing next Playing Period");
            // Once the last period has been prepared, the next day's periods are computed. Those
            // starting at or before now are dropped, so only future periods are appended.
            if (_flatList.Count == 0)
            {   // next 24h policies missing! Get now!
                Debug.WriteLine(" - flatList empty -> calculate next playing periods");
                LinkedList<PlayingPeriod> flatList = Calculate24hPlayingPeriods(DateTime.Now.AddDays(1));

                while (flatList.First.Value.StartDate <= DateTime.Now)
                {
                    flatList.RemoveFirst();
                }
                foreach (PlayingPeriod p in flatList)
                {
                    _flatList.AddLast(p);
                }
            }

            PlayingPeriod next = _flatList.First.Value;
            Debug.WriteLine(" - prepare " + next.TimeBlock.Name + " @" + next.StartDate);
            List<ScheduledEntry> nextList = next.GeneratePlaylist();

            // Only the next enumerator is replaced; the current one keeps serving GetNextEntry
            // until the timer fires.
            _nextListEnum = nextList.GetEnumerator();
            // Positions the enumerator on the new playlist's first entry, which the next hard
            // start raises.
            _nextListEnum.MoveNext();

            TimeSpan timeToStart = _nextListEnum.Current.StartTime - DateTime.Now;
            Debug.WriteLine(" - schedule hard start in " + timeToStart);

            // Stop may have cleared the timer during the sleep.
            if (_hardStartTimer != null)
            {
                _hardStartTimer.Change(timeToStart, TimeSpan.FromMilliseconds(-1));
            }
            _flatList.RemoveFirst();
        }

        public void Stop()
        {
            if (_hardStartTimer != null)
            {
                try
                {
                    // Change(-1, -1) disables the timer before it is disposed.
                    _hardStartTimer.Change(-1, -1);
                    _hardStartTimer.Dispose();
                }
                catch { }
                finally
                {
                    _hardStartTimer = null;
                }
            }
            try
            {
                _currListEnum.Dispose();
            }
            catch { }
            try
            {
                _nextListEnum.Dispose();
            }
            catch{}

            // A null list tells a pending PrepareNextPlayingPeriod to return without work.
            if (_flatList != null)
            {
                _flatList = null;
            }
        }

        /// <summary>
        /// Event data holding the scheduled entry to start.
        /// </summary>
        public class HardStartEventArgs : EventArgs
        {
            private ScheduledEntry _entry;
            public ScheduledEntry ScheduledEntry { get { return _entry; } set { _entry = value; } }

            internal HardStartEventArgs(ScheduledEntry entry)
            {
                ScheduledEntry = entry;
            }
        }
    }
}
