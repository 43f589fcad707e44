using System;
using System.IO;

namespace NetworkPlayer
{
    static class NetworkPlayerConstants
    {
        /// <summary>
        /// The program in the folder it runs from, however the command line quotes it.
        /// </summary>
        internal static readonly string EXECUTABLE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
        internal static readonly string APP_PATH = EXECUTABLE_PATH.Substring(0, EXECUTABLE_PATH.LastIndexOf(Path.DirectorySeparatorChar));
        internal static readonly string FILLER_PATH = APP_PATH + Path.DirectorySeparatorChar + "blackbg.ellator";
        internal static bool BROADCAST = false;
    }
}
