using System;

namespace ColorManagementTool.helper
{
    /// <summary>
    /// The kinds of work the tool model runs in the background.
    /// </summary>
    public enum WorkNames
    {
        ApplyDevicesSetCM
    }

    public class FinishedWorkEventArgs : EventArgs
    {
        public WorkNames WorkName { get; }
        /// <summary>What the work produced, e.g. SetColorManagementStatistics.</summary>
        public object ResultObject { get; }

        public FinishedWorkEventArgs(WorkNames workName, object resultObject)
        {
            WorkName = workName;
            ResultObject = resultObject;
        }
    }
}
