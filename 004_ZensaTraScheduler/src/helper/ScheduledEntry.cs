/*
 * Pairs a time block entry with its planned start time and a play length, which defaults to the
 * entry's own.
 */
using System;

namespace ZensaTra.Scheduler.helper
{
    public class ScheduledEntry
    {
        ITimeBlockEntry _entry;

        public ITimeBlockEntry Entry { get { return _entry; } }

        DateTime _start;
        public DateTime StartTime { get { return _start; } set { _start = value; } }

        public bool IsFiller { get { return _entry.IsFiller; } }
        public uint PlayLength { get { return _playlength; } set { _playlength = value; } }
        uint _playlength = 0;

        internal ScheduledEntry(DateTime start, ITimeBlockEntry entry)
        {
            _start = start;
            _entry = entry;
            _playlength = entry.PlayLength;
        }

        /// <summary>
        /// Uses the given play length instead of the entry's own.
        /// </summary>
        internal ScheduledEntry(DateTime start, ITimeBlockEntry entry, uint playlength)
        {
            _start = start;
            _entry = entry;
            _playlength = playlength;
        }

        public override string ToString()
        {
            return "ScheduledEntry: @" + _start + " -> " + _entry.FileName;
        }
    }
}
