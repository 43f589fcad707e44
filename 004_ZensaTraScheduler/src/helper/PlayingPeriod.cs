/*
 * Turns a TimeBlock and a time window into an ordered playlist of ScheduledEntry items.
 * GeneratePlaylist cycles the block's entries, randomly or in list order, until the window
 * overflows, then drops the overflowing entry and packs further non-filler entries into the gap.
 * Filler entries then get their natural length in a spread-out order, and whatever time is left is
 * divided among them. Fillers are added with a zero length argument during packing, so start times
 * are recomputed at the end from StartDate and the final lengths. The constructor leaves EndDate
 * at its default, so it must be assigned before GeneratePlaylist.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZensaTra.Scheduler.helper
{
    class PlayingPeriod
    {
        internal DateTime StartDate { get; set; }
        /// <summary>
        /// Must be later than StartDate before GeneratePlaylist runs, because the first loop has to
        /// add at least one entry for the removal that follows it.
        /// </summary>
        internal DateTime EndDate { get; set; }
        internal TimeBlock TimeBlock { get; set; }

        internal PlayingPeriod(DateTime start, TimeBlock tb)
        {
            StartDate = start;
            TimeBlock = tb;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Produces name (priority) @start - end, with dates in the current culture's default
            // format.
            sb.Append(TimeBlock.Name).Append(" (").Append(TimeBlock.Priority).Append(") @");
            sb.Append(StartDate).Append(" - ").Append(EndDate);
            return sb.ToString();
        }
        public List<ScheduledEntry> GeneratePlaylist()
        {
            Debug.WriteLine("Generating Playlist from PlayingPeriod " + ToString());
            List<ScheduledEntry> playlist = new List<ScheduledEntry>();
            TimeBlock tb = this.TimeBlock;
            DateTime currentTime = StartDate;
            // A block with a single entry takes the ordered branch, since the no-repeat draw loop
            // below needs a second index to pick from.
            if (tb.IsRandom && tb.Entries.Count > 1)
            {
                // random, so first long entries,
                SchedulerRNG rng = new SchedulerRNG(StartDate, tb.Entries.Count);
                // Both indexes start at -1, so the first draw always runs. After that the draw
                // repeats until it differs from the previous pick, so no entry plays twice in a
                // row in this phase.
                int currIndex = -1;
                int nextIndex = -1;
                // The loop can only end after a non-filler advances currentTime, so the last entry
                // added is always the one that overshot EndDate; the removal below relies on this.
                while (currentTime < EndDate)
                {
                    while (nextIndex == currIndex)
                        nextIndex = rng.GetNext();
                    // get entry and add it to playlist
                    ITimeBlockEntry currEntry = tb.Entries[nextIndex];
                    if (currEntry.IsFiller)
                    {
                        // add it without advancing current time, so fillers are the perfect "filling" material
                        playlist.Add(new ScheduledEntry(currentTime, currEntry, 0));
                    }
                    else
                    {
                        playlist.Add(new ScheduledEntry(currentTime, currEntry));
                        currentTime = currentTime.AddMilliseconds(currEntry.PlayLength);
                    }
                    currIndex = nextIndex;
                }
                // reduce current time to account for the last iteration that went beyond EndDate
                currentTime = currentTime.AddMilliseconds(-playlist[playlist.Count - 1].PlayLength);
                playlist.RemoveAt(playlist.Count - 1);
                // Once the gap is shorter than every non-filler entry, nothing more can be packed,
                // so this length is the stop threshold.
                uint shortestEntryLength = tb.Entries.Where(tbe => !tbe.IsFiller).Min(tbe => tbe.PlayLength);
                // randomly insert the remaining large entries
                int remainingTimeMS = (int)(EndDate - currentTime).TotalMilliseconds;
                // Draws repeat until an entry fits, and draws of fillers or too-long entries are
                // discarded. Unlike the first phase, this one allows the same entry twice in a
                // row.
                while (remainingTimeMS >= shortestEntryLength)
                {
                    nextIndex = rng.GetNext();
                    ITimeBlockEntry nextEntry = tb.Entries[nextIndex];
                    if (!nextEntry.IsFiller && nextEntry.PlayLength <= remainingTimeMS)
                    {
                        playlist.Add(new ScheduledEntry(currentTime, nextEntry));
                        currentTime = currentTime.AddMilliseconds(nextEntry.PlayLength);
                        remainingTimeMS = (int)(EndDate - currentTime).TotalMilliseconds;
                    }
                }
                // The only fillers in the list are those placed during the first phase, since
                // packing adds non-fillers only.
                var fillers = new List<ScheduledEntry>();
                foreach (var schedEntry in playlist)
                {
                    var current = schedEntry;
                    if (current.IsFiller)
                        fillers.Add(current);
                }
                // Fillers are visited from the middle, then by jumps of half the remaining count;
                // with five fillers A–E the order is C, A, D, B, E.
                int currentFillerIndex = fillers.Count / 2;
                int fillersDone = 0;
                while (fillers.Count > 0)
                {
                    var currentFiller = fillers[currentFillerIndex];
                    // A filler gets its natural length only if it fits the remaining gap; one that
                    // does not fit is removed later. Unlike the ordered branch, every filler is
                    // visited even after the gap reaches zero.
                    if (currentFiller.Entry.PlayLength <= remainingTimeMS)
                    {
                        currentFiller.PlayLength = currentFiller.Entry.PlayLength;
                        remainingTimeMS -= (int)currentFiller.PlayLength;
                        fillersDone++;
                    }
                    fillers.RemoveAt(currentFillerIndex);
                    //                  current index + (#left / 2 >= 1 ? #left / 2 : 1) % #left
                    if (fillers.Count > 0)
                        currentFillerIndex = (currentFillerIndex + Math.Max(fillers.Count / 2, 1)) % fillers.Count;
                }
                if (fillersDone == 0 && remainingTimeMS > 0)
                {
                    Debug.WriteLine("!! Could not divide remaining time among fillers (remaining time = " + remainingTimeMS);
                }
                else if (fillersDone > 0)
                {
                    // Leftover time is shared evenly by the fillers that received a length, and
                    // integer division drops the remainder. For example, 1000 ms over 3 fillers
                    // adds 333 ms each and leaves 1 ms unused.
                    uint extensionLength = (uint)(remainingTimeMS / fillersDone);
                    foreach (var schedEntry in playlist)
                    {
                        var current = schedEntry;
                        if (current.IsFiller && current.PlayLength != 0)
                            current.PlayLength += extensionLength;
                    }
                }
                // Fillers that were never given a length are dropped here.
                playlist.RemoveAll(schedEntry => schedEntry.IsFiller && schedEntry.PlayLength == 0);
            }
            else
            {
                // not random, so start at top
                int currIndex = 0;
                // Walks the entries from the top and wraps to index 0, placing fillers with zero
                // length as in the random branch.
                while (currentTime < EndDate)
                {
                    if (tb.Entries[currIndex].IsFiller)
                    {
                        playlist.Add(new ScheduledEntry(currentTime, tb.Entries[currIndex], 0));
                    }
                    else
                    {
                        playlist.Add(new ScheduledEntry(currentTime, tb.Entries[currIndex]));
                        if (!tb.Entries[currIndex].IsFiller)
                            currentTime = currentTime.AddMilliseconds(tb.Entries[currIndex].PlayLength);
                    }
                    currIndex++;
                    if (currIndex >= tb.Entries.Count)
                        currIndex = 0;
                }
                // reduce current time to account for the last iteration that went beyond EndDate
                currentTime = currentTime.AddMilliseconds(-playlist[playlist.Count - 1].PlayLength);
                playlist.RemoveAt(playlist.Count - 1);
                uint shortestEntryLength = tb.Entries.Where(tbe => !tbe.IsFiller).Min(tbe => tbe.PlayLength);
                int remainingTimeMS = (int)(EndDate - currentTime).TotalMilliseconds;
                // fill remaining with more entries
                while (remainingTimeMS >= shortestEntryLength)
                {
                    // Packing resumes at the entry after the removed one and keeps cycling in list
                    // order, skipping fillers and entries longer than the gap.
                    if (!tb.Entries[currIndex].IsFiller && tb.Entries[currIndex].PlayLength <= remainingTimeMS)
                    {
                        playlist.Add(new ScheduledEntry(currentTime, tb.Entries[currIndex]));
                        currentTime = currentTime.AddMilliseconds(tb.Entries[currIndex].PlayLength);
                        remainingTimeMS = (int)(EndDate - currentTime).TotalMilliseconds;
                    }
                    currIndex++;
                    if (currIndex >= tb.Entries.Count)
                        currIndex = 0;
                }
                if (remainingTimeMS > 0)
                {
                    // fill rest with filler, but only if it fits

                    // now fill in fillers distributed with equal distance
                    var fillers = new List<ScheduledEntry>();
                    foreach (var schedEntry in playlist)
                    {
                        var current = schedEntry;
                        if (current.IsFiller)
                            fillers.Add(current);
                    }
                    // Uses the same middle-first, half-jump visiting order as the random branch.
                    int currentFillerIndex = fillers.Count / 2;
                    int fillersDone = 0;
                    // As in the random branch, each filler is tried while time remains; the gap left
                    // here is always shorter than the shortest non-filler entry.
                    while (fillers.Count > 0 && remainingTimeMS > 0)
                    {
                        var currentFiller = fillers[currentFillerIndex];
                        if (currentFiller.Entry.PlayLength <= remainingTimeMS)
                        {
                            currentFiller.PlayLength = currentFiller.Entry.PlayLength;
                            remainingTimeMS -= (int)currentFiller.PlayLength;
                            fillersDone++;
                        }
                        fillers.RemoveAt(currentFillerIndex);
                        //                  current index + (#left / 2 >= 1 ? #left / 2 : 1) % #left
                        if (fillers.Count > 0)
                            currentFillerIndex = (currentFillerIndex + Math.Max(fillers.Count / 2, 1)) % fillers.Count;
                    }
                    if (fillersDone == 0 && remainingTimeMS > 0)
                    {
                        Debug.WriteLine("!! Could not divide remaining time among fillers (remaining time = " + remainingTimeMS);
                    }
                    if (fillersDone > 0 && remainingTimeMS > 0)
                    {
                        // Same even split as in the random branch, done only when some filler got
                        // its length and time still remains.
                        uint extensionLength = (uint)(remainingTimeMS / fillersDone);
                        foreach (var schedEntry in playlist)
                        {
                            var current = schedEntry;
                            if (current.IsFiller && current.PlayLength != 0)
                                current.PlayLength += extensionLength;
                        }
                    }
                }
                playlist.RemoveAll(schedEntry => schedEntry.IsFiller && schedEntry.PlayLength == 0);
            }

            // adjust startTimes
            currentTime = StartDate;
            // Start times set during packing ignore filler lengths, which were decided afterwards,
            // so each start is recomputed back to back from StartDate. A 30000 ms entry followed
            // by a filler given 5000 ms puts the next entry at StartDate plus 35 s.
            foreach (var schedEntry in playlist)
            {
                var current = schedEntry;
                current.StartTime = currentTime;
                currentTime = currentTime.AddMilliseconds(current.PlayLength);
            }

            foreach (ScheduledEntry currEntry in playlist)
            {
                Debug.WriteLine("  " + currEntry.StartTime + " " + currEntry.Entry.FileName + " " + currEntry.PlayLength);
            }
            return playlist;
        }
        
    }
}
