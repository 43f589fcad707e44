/*
 * One start or end event of a time block on the timeline, sorted when the playing periods are
 * built.
 */
using System;

namespace ZensaTra.Scheduler.helper
{
    class PlayTime : IComparable
    {
        DateTime _date;
        bool _isEndTime;
        TimeBlock _timeBlock;

        internal DateTime Date { get { return _date; } set { _date = value; } }
        internal bool IsEndTime { get { return _isEndTime; } set { _isEndTime = value; } }
        internal TimeBlock TimeBlock { get { return _timeBlock; } set { _timeBlock = value; } }

        /// <summary>
        /// Orders by time, then puts ends before starts at the same instant so a block ending as
        /// another begins leaves the active set first, then puts higher priority first. At 10:00,
        /// A's end precedes B's start, and starts at priorities 5 and 1 sort the 5 first.
        /// </summary>
        public int CompareTo(object obj)
        {
            PlayTime pt = obj as PlayTime;
            if (pt == null)
                throw new ArgumentException("Object is not a PlayTime");

            if (this.Date < pt.Date)
                return -1;
            else if (this.Date > pt.Date)
                return 1;
            else
            {
                if (this.IsEndTime && !pt.IsEndTime)
                    return -1;
                else if (!this.IsEndTime && pt.IsEndTime)
                    return 1;
                else
                {
                    if (this.TimeBlock.Priority > pt.TimeBlock.Priority)
                        return -1;
                    else if (this.TimeBlock.Priority < pt.TimeBlock.Priority)
                        return 1;
                    else
                    {
                        return 0;
                    }
                }
            }
        }

        public override string ToString()
        {
            return "PlayTime: " + this.TimeBlock.Name + (this.IsEndTime ? " - End @" : " - Start @") + this.Date;
        }
    }
}
