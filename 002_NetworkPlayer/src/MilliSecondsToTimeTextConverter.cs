using System;

namespace NetworkPlayer
{
    /// <summary>
    /// The time as the time text boxes show it.
    /// </summary>
    static class MilliSecondsToTimeTextConverter
    {
        /// <summary>
        /// Hours, minutes, seconds and tenths, e.g. 65300 ms gives "00:01:05.3".
        /// </summary>
        public static string Convert(uint ms)
        {
            return TimeSpan.FromMilliseconds(ms).ToString(@"hh\:mm\:ss\.f");
        }
    }
}
