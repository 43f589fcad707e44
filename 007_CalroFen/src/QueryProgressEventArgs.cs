/*
 * Carries one progress report: a numeric progress value and a text naming the current step.
 */
using System;

namespace CalroFen
{
    public class QueryProgressEventArgs : EventArgs
    {
        public double Progress { get; }
        public string Description { get; }

        public QueryProgressEventArgs(double progress, string description)
        {
            Progress = progress;
            Description = description;
        }
    }
}
