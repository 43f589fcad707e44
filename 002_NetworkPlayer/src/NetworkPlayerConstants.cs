using System;
using System.IO;

namespace NetworkPlayer
{
    static class NetworkPlayerConstants
    {
        /// <summary>
        /// Takes the text between the leading quote and the next quote of the command line, so it
        /// assumes the executable path was passed quoted.
        /// </summary>
        internal static readonly string EXECUTABLE_PATH = Environment.CommandLine.Substring(1, Environment.CommandLine.IndexOf('"', 1) - 1);
        internal static readonly string APP_PATH = EXECUTABLE_PATH.Substring(0, EXECUTABLE_PATH.LastIndexOf(Path.DirectorySeparatorChar));
        internal static readonly string FILLER_PATH = APP_PATH + Path.DirectorySeparatorChar + "blackbg.ellator";
        internal static bool BROADCAST = false;
    }
}
