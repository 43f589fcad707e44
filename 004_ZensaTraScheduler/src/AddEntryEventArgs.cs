/*
 * Routed event arguments that carry the TimeBlock an add-entry event refers to, fixed at
 * construction.
 */
using System.Windows;

namespace ZensaTra.Scheduler
{
    public class AddEntryEventArgs : RoutedEventArgs
    {
        TimeBlock _timeblock;
        public TimeBlock TimeBlock { get { return _timeblock; } private set { _timeblock = value; } }

        public AddEntryEventArgs(RoutedEvent re, TimeBlock tb)
            : base(re)
        {
            this.TimeBlock = tb;
        }
    }
}
